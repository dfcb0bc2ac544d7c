/*
 * Wraps the backend HTTP API as one shared client. Every call goes through SendAsync, which builds
 * the request with CreateRequest: the base URL from settings, plus a bearer token when logged in.
 * It serializes bodies with snake_case names and returns a (value, error) pair instead of throwing
 * for network, timeout or JSON failures. Sign-in calls store the returned token in AppSettings and
 * logout clears it. Reading the profile refreshes the stored VIP and quota flags, so the rest of
 * the app reads account state from settings.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

/// <summary>
/// 账号资料
/// </summary>
public sealed class AccountProfile
{
    public string Username { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public bool IsVip { get; set; }
    public DateTime? VipExpireAt { get; set; }
    public int MonthlyQuota { get; set; }
    public int MonthlyUsed { get; set; }
    public int MonthlyRemaining { get; set; }
    public string MemberSince { get; set; } = string.Empty;
    public string InviteCode { get; set; } = string.Empty;
    public int InviteCount { get; set; }
    public int InviteRewardDays { get; set; }
    public int FreeMonthlyQuota { get; set; }
    public int VipMonthlyQuota { get; set; }
}

/// <summary>
/// 会员订单：商户订单号与支付二维码图片地址
/// </summary>
public sealed record PaymentOrder(string OutTradeNo, string QrCodeUrl);

/// <summary>
/// 后端客户端：账号、短信登录、更新检查与会员支付；失败时返回服务器的错误信息
/// </summary>
public sealed class ApiClient
{
    private static readonly ApiClient _instance = new();
    /// <summary>
    /// Snake-case naming maps LatestVersion to latest_version and OutTradeNo to out_trade_no, for
    /// both request bodies and replies. Null properties, such as an empty invite code, are left out
    /// of request bodies.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
    /// <summary>
    /// One HttpClient serves every request, with the timeout taken from ApiConfig. A timeout
    /// surfaces as TaskCanceledException, which SendAsync turns into the connection message.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(ApiConfig.DefaultTimeout) };

    /// <summary>
    /// 单例
    /// </summary>
    public static ApiClient GetInstance() => _instance;

    /// <summary>
    /// 检查更新：最新版本号与下载地址，失败时为空字符串
    /// </summary>
    public async Task<(string, string)> CheckForUpdateAsync()
    {
        var (version, _) = await SendAsync<VersionInfo>(HttpMethod.Get, "/api/v1/app/version");
        // Any failure gives two empty strings, so a caller cannot tell a network error from a
        // server error here.
        return version is null ? (string.Empty, string.Empty) : (version.LatestVersion, version.DownloadUrl);
    }

    /// <summary>
    /// Only the error text is returned; null means the server accepted the request.
    /// </summary>
    public async Task<string?> SendSmsCodeAsync(string phone) =>
        (await SendAsync<JsonElement>(HttpMethod.Post, "/api/v1/auth/sms/send", new { phone })).Error;

    /// <summary>
    /// An empty invite code is sent as null, so the serializer drops the field from the body.
    /// </summary>
    public Task<string?> RegisterAsync(string phone, string code, string password, string? inviteCode) =>
        SignInAsync("/api/v1/auth/register", new { phone, code, password, inviteCode = string.IsNullOrEmpty(inviteCode) ? null : inviteCode });

    public Task<string?> LoginAsync(string phone, string password) =>
        SignInAsync("/api/v1/auth/login", new { phone, password });

    public Task<string?> SmsLoginAsync(string phone, string code) =>
        SignInAsync("/api/v1/auth/sms/login", new { phone, code });

    public async Task LogoutAsync()
    {
        // The request is built before the token is cleared, so it still carries the old token. The
        // local token and VIP flag are then cleared whatever the server answers, because the
        // returned error is ignored.
        await SendAsync<JsonElement>(HttpMethod.Post, "/api/v1/auth/logout");
        AppSettings.GetInstance().AuthToken = null;
        AppSettings.GetInstance().IsVip = false;
    }

    /// <summary>
    /// 读取账号资料，同时更新本地的会员与额度状态
    /// </summary>
    public async Task<(AccountProfile? Profile, string? Error)> GetProfileAsync()
    {
        var result = await SendAsync<AccountProfile>(HttpMethod.Get, "/api/v1/account/profile");
        if (result.Value is { } profile)
        {
            var settings = AppSettings.GetInstance();
            settings.IsVip = profile.IsVip;
            // The exhausted flag is cleared when the plan has no limit (quota 0 or less) or when
            // quota remains. For example, quota 100 with 5 remaining clears it, while quota 100
            // with 0 remaining leaves it unchanged. This method never sets the flag to true.
            if (profile.MonthlyQuota <= 0 || profile.MonthlyRemaining > 0)
                settings.IsQuotaExhausted = false;
        }
        return result;
    }

    public Task<(PaymentOrder? Value, string? Error)> CreateOrderAsync() =>
        SendAsync<PaymentOrder>(HttpMethod.Post, "/api/v1/payment/orders", new { plan = "vip" });

    /// <summary>
    /// 订单状态：paid 或 unpaid
    /// </summary>
    public async Task<(string? Status, string? Error)> GetOrderStatusAsync(string outTradeNo)
    {
        // The trade number is escaped so characters such as / or ? cannot change the request path.
        var (status, error) = await SendAsync<OrderStatus>(HttpMethod.Get, "/api/v1/payment/orders/" + Uri.EscapeDataString(outTradeNo));
        return (status?.Status, error);
    }

    /// <summary>
    /// 发送请求（带登录令牌），返回结果或服务器的错误信息，从不抛出异常
    /// </summary>
    internal async Task<(T? Value, string? Error)> SendAsync<T>(HttpMethod method, string path, object? body = null)
    {
        // The filter maps HTTP, timeout or cancellation, JSON and unsupported-content failures to
        // one connection message. Exception types not listed propagate to the caller.
        try
        {
            using var request = CreateRequest(method, path);
            // The body's runtime type is passed so that anonymous objects serialize with all their
            // properties.
            if (body is not null)
                request.Content = JsonContent.Create(body, body.GetType(), options: _jsonOptions);

            using var response = await _httpClient.SendAsync(request);
            // A success reply whose body is the JSON literal null yields a null value together
            // with a null error.
            if (response.IsSuccessStatusCode)
                return (await response.Content.ReadFromJsonAsync<T>(_jsonOptions), null);

            // Error bodies are read as {"error": ...}. JSON without that field falls back to the
            // status code, e.g. 请求失败（500）. A non-JSON body throws JsonException and ends in the
            // catch below.
            var error = await response.Content.ReadFromJsonAsync<ErrorReply>(_jsonOptions);
            return (default, error?.Error ?? $"请求失败（{(int)response.StatusCode}）");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or NotSupportedException)
        {
            return (default, "无法连接服务器，请稍后重试");
        }
    }

    /// <summary>
    /// 发往后端的请求：BackendUrl 加路径，登录后带上令牌
    /// </summary>
    internal static HttpRequestMessage CreateRequest(HttpMethod method, string path)
    {
        var settings = AppSettings.GetInstance();
        // Trailing slashes on BackendUrl are trimmed so that joining it with a path that starts
        // with / never doubles the slash.
        var request = new HttpRequestMessage(method, settings.BackendUrl.TrimEnd('/') + path);
        // The bearer header is added only when a non-empty token is stored.
        if (settings.IsLoggedIn)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", settings.AuthToken);
        return request;
    }

    private async Task<string?> SignInAsync(string path, object body)
    {
        var (reply, error) = await SendAsync<TokenReply>(HttpMethod.Post, path, body);
        // A token is stored only when a reply body was parsed. The error is returned either way,
        // and it is null on success.
        if (reply is not null)
            AppSettings.GetInstance().AuthToken = reply.Token;
        return error;
    }

    /// <summary>
    /// Reply shapes for single endpoints, read with the snake_case options.
    /// </summary>
    private sealed record VersionInfo(string LatestVersion, string DownloadUrl);
    private sealed record TokenReply(string Token);
    private sealed record OrderStatus(string Status);
    private sealed record ErrorReply(string Error);
}
