/*
 * Runs ApiClient, BackendClient and PromptOptimizer against the in-memory backend that
 * BackendFixture hosts for the whole class. The clients are shared singletons that keep login and
 * quota state in AppSettings, so the constructor resets the writing style and quota flag before
 * each test, and tests that need an account sign up a fresh one. Text assertions rely on that
 * backend tagging text with [style] or [language] and appending dictionary words in braces.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Json;

public class BackendClientTests : IClassFixture<BackendFixture>
{
    private readonly BackendFixture _backend;
    private readonly ApiClient _api = ApiClient.GetInstance();

    public BackendClientTests(BackendFixture backend)
    {
        _backend = backend;
        AppSettings.GetInstance().WritingStyleKey = "ghost";
        AppSettings.GetInstance().IsQuotaExhausted = false;
    }

    [Fact]
    public async Task RegisterAfterAnSmsCodeThenSeeTheProfile()
    {
        string phone = await BackendFixture.SignUpAsync(_backend);

        var (profile, error) = await _api.GetProfileAsync();

        Assert.Null(error);
        Assert.True(AppSettings.GetInstance().IsLoggedIn);
        Assert.Equal(phone, profile!.Username);
        // Remaining is the free monthly quota minus zero used, so 60 is the quota this backend
        // runs with.
        Assert.Equal(60, profile.MonthlyRemaining);
        Assert.False(profile.IsVip);
    }

    [Fact]
    public async Task PasswordLoginAndSmsLogin()
    {
        string phone = await BackendFixture.SignUpAsync(_backend);
        await _api.LogoutAsync();
        Assert.False(AppSettings.GetInstance().IsLoggedIn);

        Assert.Equal("密码错误", await _api.LoginAsync(phone, "wrong"));
        Assert.Equal("用户不存在", await _api.LoginAsync("100", "pw123456"));
        Assert.Null(await _api.LoginAsync(phone, "pw123456"));
        Assert.True(AppSettings.GetInstance().IsLoggedIn);

        await _api.LogoutAsync();
        // No code is stored for the phone yet, so the backend rejects this before any code is
        // sent.
        Assert.Equal("验证码错误", await _api.SmsLoginAsync(phone, "000000x"));
        await _api.SendSmsCodeAsync(phone);
        // The code is read from the backend's state, since the backend only prints it to the
        // console.
        string code = _backend.App.Services.GetRequiredService<BackendState>().SmsCodes[phone];
        Assert.Null(await _api.SmsLoginAsync(phone, code));
        Assert.True(AppSettings.GetInstance().IsLoggedIn);
        // The SMS login consumed the code, but registration is refused earlier, on the duplicate
        // phone.
        Assert.Equal("该手机号已注册", await _api.RegisterAsync(phone, code, "x", null));
    }

    [Fact]
    public async Task UpdateCheckGivesTheLatestVersion()
    {
        var (version, url) = await _api.CheckForUpdateAsync();
        Assert.Equal("1.2.0", version);
        Assert.StartsWith("http", url);
    }

    [Fact]
    public async Task CustomStylesNeedVipThenAreCreatedEditedAndDeleted()
    {
        await BackendFixture.SignUpAsync(_backend);
        var styles = BackendClient.GetInstance();
        Assert.False(styles.cwy());
        Assert.Null(await styles.CreateStyleAsync("会议纪要", "整理成要点"));

        var (order, _) = await _api.CreateOrderAsync();
        // MarkPaid makes the account VIP on the server; GetProfileAsync then pulls that state into
        // the client.
        BackendStub.MarkPaid(_backend.App, order!.OutTradeNo);
        await _api.GetProfileAsync();
        Assert.True(styles.cwy());

        var created = await styles.CreateStyleAsync("会议纪要", "整理成要点");
        Assert.True(await styles.UpdateStyleAsync(created!.Id, "纪要", "整理成三条要点"));
        await styles.ReloadStylesAsync();
        Assert.Equal("整理成三条要点", styles.FindStyle(created.Id)!.Prompt);

        AppSettings.GetInstance().WritingStyleKey = "custom:" + created.Id;
        Assert.StartsWith("[custom]", await PromptOptimizer.Instance.OptimizeAsync("你好", null));

        Assert.True(await styles.DeleteStyleAsync(created.Id));
        // The id is already gone, so the backend answers 404 and the client reports false.
        Assert.False(await styles.DeleteStyleAsync(created.Id));
        await styles.ReloadStylesAsync();
        Assert.Empty(styles.GetStyles());
    }

    [Fact]
    public async Task BuiltInStylesAreListed()
    {
        using var http = new HttpClient();
        var styles = await http.GetFromJsonAsync<List<Dictionary<string, object>>>(AppSettings.GetInstance().BackendUrl + "api/v1/writing-styles");
        Assert.Contains(styles!, s => s["key"].ToString() == "ghost");
    }

    [Fact]
    public async Task DictationIsOptimizedWithTheStyleAndDictionaryAndTranslated()
    {
        await BackendFixture.SignUpAsync(_backend);
        EntryStore.Instance.AddWord("Lingji", PageCategory.ProperNoun);

        Assert.Equal("[ghost] 你好 {Lingji}", await PromptOptimizer.Instance.OptimizeAsync("你好", null));
        // A target language replaces the style tag, while dictionary words are still appended.
        Assert.Equal("[ja] 你好 {Lingji}", await PromptOptimizer.Instance.OptimizeAsync("你好", "ja"));
        EntryStore.Instance.RemoveWord("Lingji");
    }

    [Fact]
    public async Task ACreatedOrderStaysUnpaid()
    {
        await BackendFixture.SignUpAsync(_backend);
        var (order, error) = await _api.CreateOrderAsync();
        Assert.Null(error);

        Assert.Equal("unpaid", (await _api.GetOrderStatusAsync(order!.OutTradeNo)).Status);
    }

    [Fact]
    public async Task UsedUpQuotaIsReportedAndRemembered()
    {
        await BackendFixture.SignUpAsync(_backend);
        bool raised = false;
        Action onExhausted = () => raised = true;
        AppHost.Instance.SubscribeQuotaExhausted(onExhausted);

        // With the same 60-character quota, 50 characters fit; 50 used plus 20 makes 70, which is
        // over the quota. The backend then answers 402 and OptimizeAsync gives null, which raises
        // the event and sets the flag.
        Assert.NotNull(await PromptOptimizer.Instance.OptimizeAsync(new string('字', 50), null));
        Assert.Null(await PromptOptimizer.Instance.OptimizeAsync(new string('字', 20), null));

        AppHost.Instance.UnsubscribeQuotaExhausted(onExhausted);
        Assert.True(raised);
        Assert.True(AppSettings.GetInstance().IsQuotaExhausted);
    }

    [Fact]
    public async Task ABackendThatDoesNotAnswerGivesAMessage()
    {
        var settings = AppSettings.GetInstance();
        string url = settings.BackendUrl;
        // Nothing is expected to listen on port 9 of the loopback address, so each call fails to
        // connect.
        settings.BackendUrl = "http://127.0.0.1:9";
        try
        {
            Assert.Equal("无法连接服务器，请稍后重试", await _api.LoginAsync("138", "pw"));
            Assert.Equal((string.Empty, string.Empty), await _api.CheckForUpdateAsync());
            settings.AuthToken = "t";
            Assert.Null(await PromptOptimizer.Instance.OptimizeAsync("你好", null));
        }
        finally
        {
            // Restored in finally so later tests that share the settings singleton still reach the
            // backend.
            settings.BackendUrl = url;
        }
    }
}
