// 替身（stand-in）：代替 Lingji 的后端服务（账号与短信登录、写作风格、大模型润色与翻译、更新检查、会员支付）。
// 真正的后端无法获得，这里在内存中保存状态，只提供客户端调用的接口。
// 短信无法发送：验证码打印在控制台；大模型无法提供：只把文本标上所要求的风格或语言；支付永远未付，只有测试自己的调用能标记已付。
// 启动：dotnet run --project stubs/backend -- --urls http://localhost:5080
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using QRCoder;

var app = BackendStub.Build(args);
app.Run();

public static class BackendStub
{
    private static readonly (string Key, string Name, string Description, string Icon)[] BuiltInStyles =
    {
        ("ghost", "原样", "尽量保留原话，只修正错别字和标点", "ghost"),
        ("formal", "正式", "书面、严谨的表达", "briefcase"),
        ("casual", "轻松", "口语化、亲切的表达", "chat"),
    };

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
        builder.Services.AddSingleton(new BackendState(
            builder.Configuration.GetValue("FreeMonthlyQuota", 2000),
            builder.Configuration["LatestVersion"] ?? "1.0.0",
            builder.Configuration["DownloadUrl"] ?? "http://localhost:5080/download/Lingji.zip"));
        var app = builder.Build();
        Map(app);
        return app;
    }

    /// <summary>
    /// 只供测试调用：把订单标记为已付，用户成为会员
    /// </summary>
    public static void MarkPaid(WebApplication app, string outTradeNo)
    {
        var state = app.Services.GetRequiredService<BackendState>();
        var order = state.Orders[outTradeNo];
        order.Paid = true;
        order.Account.IsVip = true;
        order.Account.VipExpireAt = DateTime.UtcNow.AddDays(31);
    }

    private static IResult Error(string message, int status = 400) => Results.Json(new { error = message }, statusCode: status);

    private static void Map(WebApplication app)
    {
        var state = app.Services.GetRequiredService<BackendState>();

        Account? Caller(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") ? state.Accounts.Values.FirstOrDefault(a => a.Token == header[7..]) : null;
        }

        bool TakeCode(string phone, string? code) =>
            !string.IsNullOrEmpty(code) && state.SmsCodes.TryGetValue(phone, out var sent) && sent == code && state.SmsCodes.TryRemove(phone, out _);

        IResult SignIn(Account account)
        {
            account.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            return Results.Ok(new { token = account.Token });
        }

        app.MapPost("/api/v1/auth/sms/send", (SmsRequest r) =>
        {
            if (string.IsNullOrWhiteSpace(r.Phone)) return Error("请输入手机号");
            var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
            state.SmsCodes[r.Phone] = code;
            Console.WriteLine($"[短信] {r.Phone} 的验证码：{code}");
            return Results.Ok(new { message = "验证码已发送" });
        });

        app.MapPost("/api/v1/auth/register", (RegisterRequest r) =>
        {
            if (state.Accounts.ContainsKey(r.Phone)) return Error("该手机号已注册", 409);
            if (!TakeCode(r.Phone, r.Code)) return Error("验证码错误");
            var account = new Account(r.Phone, r.Password);
            var inviter = state.Accounts.Values.FirstOrDefault(a => a.InviteCode == r.InviteCode);
            if (inviter is not null) inviter.InviteCount++;
            state.Accounts[r.Phone] = account;
            return SignIn(account);
        });

        app.MapPost("/api/v1/auth/login", (LoginRequest r) =>
        {
            if (!state.Accounts.TryGetValue(r.Phone, out var account)) return Error("用户不存在", 404);
            return account.Password == r.Password ? SignIn(account) : Error("密码错误", 401);
        });

        app.MapPost("/api/v1/auth/sms/login", (SmsLoginRequest r) =>
        {
            if (!state.Accounts.TryGetValue(r.Phone, out var account)) return Error("用户不存在", 404);
            return TakeCode(r.Phone, r.Code) ? SignIn(account) : Error("验证码错误", 401);
        });

        app.MapPost("/api/v1/auth/logout", (HttpRequest request) =>
        {
            if (Caller(request) is { } account) account.Token = null;
            return Results.Ok(new { });
        });

        app.MapGet("/api/v1/account/profile", (HttpRequest request) =>
        {
            if (Caller(request) is not { } a) return Error("请先登录", 401);
            int quota = a.IsVip ? 0 : state.FreeMonthlyQuota;
            return Results.Ok(new
            {
                username = a.Phone,
                email = string.Empty,
                is_vip = a.IsVip,
                vip_expire_at = a.VipExpireAt,
                monthly_quota = quota,
                monthly_used = a.MonthlyUsed,
                monthly_remaining = quota <= 0 ? 0 : Math.Max(0, quota - a.MonthlyUsed),
                member_since = a.MemberSince.ToString("yyyy-MM-dd"),
                invite_code = a.InviteCode,
                invite_count = a.InviteCount,
                invite_reward_days = 0,
                free_monthly_quota = state.FreeMonthlyQuota,
                vip_monthly_quota = 0,
            });
        });

        app.MapGet("/api/v1/writing-styles", () =>
            BuiltInStyles.Select((s, i) => new { key = s.Key, name = s.Name, description = s.Description, icon = s.Icon, sort_order = i }));

        app.MapGet("/api/v1/writing-styles/custom", (HttpRequest request) =>
            Caller(request) is { } a ? Results.Ok(a.CustomStyles) : Error("请先登录", 401));

        app.MapPost("/api/v1/writing-styles/custom", (HttpRequest request, StyleRequest r) =>
        {
            if (Caller(request) is not { } a) return Error("请先登录", 401);
            if (!a.IsVip) return Error("自定义风格是会员功能", 403);
            var style = new CustomStyle(Guid.NewGuid().ToString("N"), r.Name, r.Prompt);
            a.CustomStyles.Add(style);
            return Results.Ok(style);
        });

        app.MapPut("/api/v1/writing-styles/custom/{id}", (HttpRequest request, string id, StyleRequest r) =>
        {
            if (Caller(request) is not { } a) return Error("请先登录", 401);
            int index = a.CustomStyles.FindIndex(s => s.Id == id);
            if (index < 0) return Error("风格不存在", 404);
            a.CustomStyles[index] = new CustomStyle(id, r.Name, r.Prompt);
            return Results.Ok(a.CustomStyles[index]);
        });

        app.MapDelete("/api/v1/writing-styles/custom/{id}", (HttpRequest request, string id) =>
        {
            if (Caller(request) is not { } a) return Error("请先登录", 401);
            return a.CustomStyles.RemoveAll(s => s.Id == id) > 0 ? Results.Ok(new { }) : Error("风格不存在", 404);
        });

        // 大模型的替身：不能润色或翻译，只把文本标上所要求的语言或风格
        app.MapPost("/api/v1/optimize", (HttpRequest request, OptimizeRequest r) =>
        {
            if (Caller(request) is not { } a) return Error("请先登录", 401);
            if (!a.IsVip && a.MonthlyUsed + r.Text.Length > state.FreeMonthlyQuota) return Error("本月额度已用完", 402);
            a.MonthlyUsed += r.Text.Length;
            string mark = r.TargetLanguage ?? (r.CustomPrompt is not null ? "custom" : r.WritingStyle ?? "ghost");
            string words = r.Dictionary is { Count: > 0 } ? " {" + string.Join(",", r.Dictionary.Select(d => d.Word)) + "}" : string.Empty;
            return Results.Ok(new
            {
                original_text = r.Text,
                optimized_text = $"[{mark}] {r.Text}{words}",
                provider_name = "stand-in",
                model = "none",
                truncated = false,
            });
        });

        app.MapGet("/api/v1/app/version", () => Results.Ok(new { latest_version = state.LatestVersion, download_url = state.DownloadUrl }));

        app.MapPost("/api/v1/payment/orders", (HttpRequest request) =>
        {
            if (Caller(request) is not { } a) return Error("请先登录", 401);
            var no = "LJ" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + RandomNumberGenerator.GetInt32(1000, 10000);
            state.Orders[no] = new Order(a);
            return Results.Ok(new { out_trade_no = no, qr_code_url = $"{request.Scheme}://{request.Host}/api/v1/payment/qr/{no}.png" });
        });

        app.MapGet("/api/v1/payment/orders/{no}", (string no) =>
            state.Orders.TryGetValue(no, out var order) ? Results.Ok(new { status = order.Paid ? "paid" : "unpaid" }) : Error("订单不存在", 404));

        app.MapGet("/api/v1/payment/qr/{no}.png", (string no) =>
        {
            if (!state.Orders.ContainsKey(no)) return Error("订单不存在", 404);
            using var data = QRCodeGenerator.GenerateQrCode("lingji-stand-in-pay:" + no, QRCodeGenerator.ECCLevel.M);
            return Results.File(new PngByteQRCode(data).GetGraphic(8), "image/png");
        });
    }
}

public sealed record BackendState(int FreeMonthlyQuota, string LatestVersion, string DownloadUrl)
{
    public ConcurrentDictionary<string, Account> Accounts { get; } = new();
    public ConcurrentDictionary<string, string> SmsCodes { get; } = new();
    public ConcurrentDictionary<string, Order> Orders { get; } = new();
}

public sealed class Account(string phone, string password)
{
    public string Phone { get; } = phone;
    public string Password { get; } = password;
    public string? Token { get; set; }
    public bool IsVip { get; set; }
    public DateTime? VipExpireAt { get; set; }
    public int MonthlyUsed { get; set; }
    public DateTime MemberSince { get; } = DateTime.UtcNow;
    public string InviteCode { get; } = Convert.ToHexString(RandomNumberGenerator.GetBytes(3));
    public int InviteCount { get; set; }
    public List<CustomStyle> CustomStyles { get; } = new();
}

public sealed class Order(Account account)
{
    public Account Account { get; } = account;
    public bool Paid { get; set; }
}

public sealed record CustomStyle(string Id, string Name, string Prompt);
public sealed record SmsRequest(string Phone);
public sealed record RegisterRequest(string Phone, string Code, string Password, string? InviteCode);
public sealed record LoginRequest(string Phone, string Password);
public sealed record SmsLoginRequest(string Phone, string Code);
public sealed record StyleRequest(string Name, string Prompt);
public sealed record DictionaryWord(string Word, string Category);
public sealed record OptimizeRequest(string Text, string? WritingStyle, string? CustomPrompt, List<DictionaryWord>? Dictionary, string? TargetLanguage);
