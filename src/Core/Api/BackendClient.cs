/*
 * Keeps a local cache of the user's custom writing styles and edits them on the backend through
 * ApiClient.SendAsync. ReloadStylesAsync replaces the cache only on success, and FindStyle and
 * GetStyles read from that cache. Create, update and delete talk to the server without touching
 * the cache, so callers reload to see their effect. Whether styles may be added follows the VIP
 * flag in AppSettings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

/// <summary>
/// 自定义写作风格
/// </summary>
public sealed class CustomWritingStyle
{
    /// <summary>
    /// Id has no JsonPropertyName, so ApiClient's snake_case policy matches it as "id".
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// 风格名称
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 风格说明（提示词）
    /// </summary>
    [JsonPropertyName("prompt")]
    public string Prompt { get; set; } = string.Empty;
}

/// <summary>
/// 当前用户的自定义写作风格
/// </summary>
public sealed class BackendClient
{
    /// <summary>
    /// Collection path; a single style is addressed by appending "/" and its id.
    /// </summary>
    private const string CustomStylesPath = "/api/v1/writing-styles/custom";
    private static readonly BackendClient _instance = new();
    /// <summary>
    /// Replaced as a whole by ReloadStylesAsync, never modified in place.
    /// </summary>
    private List<CustomWritingStyle> _styles = new();

    /// <summary>
    /// 单例
    /// </summary>
    public static BackendClient GetInstance() => _instance;

    /// <summary>
    /// 重新载入自定义风格；失败时保留已载入的风格并返回 false
    /// </summary>
    public async Task<bool> ReloadStylesAsync()
    {
        var (styles, error) = await ApiClient.GetInstance().SendAsync<List<CustomWritingStyle>>(HttpMethod.Get, CustomStylesPath);
        // A successful reply with a null body empties the cache instead of keeping the old styles.
        if (error is null)
            _styles = styles ?? new List<CustomWritingStyle>();
        return error is null;
    }

    /// <summary>
    /// 已载入的自定义风格
    /// </summary>
    public List<CustomWritingStyle> GetStyles() => _styles;

    /// <summary>
    /// 按编号查找已载入的风格
    /// </summary>
    public CustomWritingStyle? FindStyle(string id) => _styles.FirstOrDefault(s => s.Id == id);

    /// <summary>
    /// 新建风格，失败时为 null
    /// </summary>
    public async Task<CustomWritingStyle?> CreateStyleAsync(string name, string prompt) =>
        (await ApiClient.GetInstance().SendAsync<CustomWritingStyle>(HttpMethod.Post, CustomStylesPath, new { name, prompt })).Value;

    /// <summary>
    /// 修改风格
    /// </summary>
    public async Task<bool> UpdateStyleAsync(string id, string name, string prompt) =>
        (await ApiClient.GetInstance().SendAsync<CustomWritingStyle>(HttpMethod.Put, CustomStylesPath + "/" + id, new { name, prompt })).Error is null;

    /// <summary>
    /// 删除风格
    /// </summary>
    public async Task<bool> DeleteStyleAsync(string id) =>
        (await ApiClient.GetInstance().SendAsync<JsonElement>(HttpMethod.Delete, CustomStylesPath + "/" + id)).Error is null;

    /// <summary>
    /// 是否可以添加自定义风格（会员）
    /// </summary>
    public bool cwy() => AppSettings.GetInstance().IsVip;
}
