/*
 * Runs the backend stub inside the test process as an xUnit class fixture. InitializeAsync starts
 * it on a free loopback port and points the app's BackendUrl at it. DisposeAsync signs out and
 * stops it. SignUpAsync registers a new user through ApiClient, reading the SMS code from the
 * stub's BackendState.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;

/// <summary>
/// 在本进程内启动替身后端（127.0.0.1 的空闲端口），并把 BackendUrl 指向它
/// </summary>
public sealed class BackendFixture : IAsyncLifetime
{
    public WebApplication App { get; } = BackendStub.Build(new[] { "--urls", "http://127.0.0.1:0", "--FreeMonthlyQuota", "60", "--LatestVersion", "1.2.0" });

    public async Task InitializeAsync()
    {
        await App.StartAsync();
        AppSettings.GetInstance().BackendUrl = App.Urls.First() + "/";
    }

    public async Task DisposeAsync()
    {
        AppSettings.GetInstance().AuthToken = null;
        await App.StopAsync();
    }

    private static int _phone;

    /// <summary>
    /// 注册一个新用户并登录
    /// </summary>
    public static async Task<string> SignUpAsync(BackendFixture backend)
    {
        // Interlocked gives each call a new number, so the first call uses 13800000001 and no
        // phone number repeats within a run.
        string phone = "138" + Interlocked.Increment(ref _phone).ToString("D8");
        Assert.Null(await ApiClient.GetInstance().SendSmsCodeAsync(phone));
        string code = backend.App.Services.GetRequiredService<BackendState>().SmsCodes[phone];
        Assert.Null(await ApiClient.GetInstance().RegisterAsync(phone, code, "pw123456", null));
        return phone;
    }
}
