/*
 * Sends text to the backend's optimize endpoint along with the user's dictionary words and the
 * selected writing style, optionally asking for a translation. A style key that starts with a
 * cached prefix names a custom style. Its prompt is sent in place of a built-in style key, and the
 * style list is reloaded once if the id is not cached. A 402 reply marks the quota as exhausted
 * and raises the app-wide event. Other non-success replies, and network or timeout errors, return
 * null.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

public sealed partial class PromptOptimizer
{
    public static PromptOptimizer Instance => _instance.Value;

    /// <summary>
    /// 按所选写作风格和词典润色文本，指定目标语言时翻译；失败时为 null
    /// </summary>
    public async Task<string?> OptimizeAsync(string text, string? targetLanguage)
    {
        var settings = AppSettings.GetInstance();
        var request = new OptimizeRequest
        {
            Text = text,
            TargetLanguage = targetLanguage,
            Dictionary = EntryStore.Instance.Entries
                .Select(e => new Suggestion { Word = e.Word, Category = e.Category.ToString() }).ToList(),
        };
        // This prefix marks a custom style key, and the rest of the key after it is the style id.
        string prefix = StringCache.Get(1849985988);
        if (settings.WritingStyleKey.StartsWith(prefix))
        {
            string id = settings.WritingStyleKey[prefix.Length..];
            if (BackendClient.GetInstance().FindStyle(id) is null)
                await BackendClient.GetInstance().ReloadStylesAsync();
            // If the style is still missing after the reload, CustomPrompt stays null.
            request.CustomPrompt = BackendClient.GetInstance().FindStyle(id)?.Prompt;
        }
        else
        {
            request.WritingStyle = settings.WritingStyleKey;
        }

        try
        {
            using var message = ApiClient.CreateRequest(HttpMethod.Post, "/api/v1/optimize");
            message.Content = JsonContent.Create(request, options: _jsonOptions);
            using var response = await _httpClient.SendAsync(message);
            // 402 Payment Required is the quota signal. The flag is stored before the event is
            // raised, so handlers already see it set.
            if (response.StatusCode == HttpStatusCode.PaymentRequired)
            {
                settings.IsQuotaExhausted = true;
                AppHost.Instance.RaiseQuotaExhausted();
                return null;
            }
            if (!response.IsSuccessStatusCode)
                return null;

            // A JSON body without the optimized text also gives null, the same as a failure.
            return (await response.Content.ReadFromJsonAsync<OptimizeResult>(_jsonOptions))?.OptimizedText;
        }
        catch (HttpRequestException)
        {
            return null;
        }
        catch (TaskCanceledException)
        {
            return null;
        }
    }
}
