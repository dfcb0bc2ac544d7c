/*
 * Drives the account page: signing in by password, SMS code or registration, loading the profile
 * into bindable properties, the SMS resend countdown, and the VIP purchase, which polls the order
 * status. Each sign-in goes through SignInAsync, which sets IsLoggedIn only when the request
 * returns no error message and then loads the profile. The purchase loop and CancelPayment share
 * _paymentCts, so closing the dialog or the ten-minute timeout ends the polling.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

public sealed partial class AccountViewModel
{
    /// <summary>
    /// Fills the backing fields through ref parameters: display strings empty, quotas zero and
    /// payment fields null.
    /// </summary>
    private static void InitializeFields(ref ApiClient api, ref string? errorMessage, ref string? displayUsername, ref string? displayEmail,
        ref string? memberSince, ref string? inviteCode, ref int freeMonthlyQuota, ref int vipMonthlyQuota, ref string? qrCodeUrl,
        ref string? currentOutTradeNo, ref string? paymentStatusText, ref string? paymentError)
    {
        api = ApiClient.GetInstance();
        errorMessage = null;
        displayUsername = string.Empty;
        displayEmail = string.Empty;
        memberSince = string.Empty;
        inviteCode = string.Empty;
        freeMonthlyQuota = 0;
        vipMonthlyQuota = 0;
        qrCodeUrl = null;
        currentOutTradeNo = null;
        paymentStatusText = null;
        paymentError = null;
    }

    /// <summary>
    /// 从设置读取登录状态与缓存的会员状态
    /// </summary>
    private void Initialize()
    {
        var settings = AppSettings.GetInstance();
        IsLoggedIn = settings.IsLoggedIn;
        IsVip = settings.IsVip;
    }

    public void ResetForm()
    {
        ErrorMessage = null;
    }

    /// <summary>
    /// 同步账号资料
    /// </summary>
    public async Task LoadAsync()
    {
        if (!IsLoggedIn)
            return;

        IsLoading = true;
        var (profile, error) = await _api.GetProfileAsync();
        // IsLoading is cleared before the result is checked, and ErrorMessage is overwritten even
        // with null, which clears an earlier error.
        IsLoading = false;
        ErrorMessage = error;
        if (profile is null)
            return;

        DisplayUsername = profile.Username;
        DisplayEmail = profile.Email;
        IsVip = profile.IsVip;
        VipExpireAt = profile.VipExpireAt;
        MonthlyQuota = profile.MonthlyQuota;
        MonthlyUsed = profile.MonthlyUsed;
        MonthlyRemaining = profile.MonthlyRemaining;
        MemberSince = profile.MemberSince;
        InviteCode = profile.InviteCode;
        InviteCount = profile.InviteCount;
        InviteRewardDays = profile.InviteRewardDays;
        FreeMonthlyQuota = profile.FreeMonthlyQuota;
        VipMonthlyQuota = profile.VipMonthlyQuota;
        // These properties are computed from the fields set above, so their changes are raised by
        // name.
        foreach (var name in new[] { nameof(VipStatusText), nameof(IsQuotaUnlimited), nameof(QuotaProgress), nameof(QuotaText), nameof(InviteText), nameof(InviteRewardText) })
            OnPropertyChanged(name);
    }

    /// <summary>
    /// 发送短信验证码，成功后开始 60 秒倒计时
    /// </summary>
    public async Task SendSmsAsync(string phone)
    {
        if (IsMissing(phone))
            return;

        IsLoading = true;
        ErrorMessage = await _api.SendSmsCodeAsync(phone);
        IsLoading = false;
        if (ErrorMessage is not null)
            return;

        SmsCountdown = 60;
        // The timer is made once and reused. Another successful send resets the count to 60 and
        // restarts the timer, which then ticks down to 0 in 60 seconds and stops.
        if (_smsTimer is null)
        {
            _smsTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _smsTimer.Tick += (_, _) =>
            {
                SmsCountdown--;
                if (SmsCountdown <= 0)
                    _smsTimer.Stop();
            };
        }
        _smsTimer.Start();
    }

    public Task LoginAsync(string phone, string password) =>
        IsMissing(phone, password) ? Task.CompletedTask : SignInAsync(_api.LoginAsync(phone, password));

    public Task SmsLoginAsync(string phone, string code) =>
        IsMissing(phone, code) ? Task.CompletedTask : SignInAsync(_api.SmsLoginAsync(phone, code));

    public Task RegisterAsync(string phone, string code, string password, string inviteCode) =>
        IsMissing(phone, code, password) ? Task.CompletedTask : SignInAsync(_api.RegisterAsync(phone, code, password, inviteCode));

    public async Task LogoutAsync()
    {
        // Payment polling is stopped first; local state is cleared after the server call, whatever
        // that call returns.
        CancelPayment();
        await _api.LogoutAsync();
        IsLoggedIn = false;
        IsVip = false;
        DisplayUsername = string.Empty;
        DisplayEmail = string.Empty;
    }

    /// <summary>
    /// 下单购买会员，显示支付二维码，并每隔几秒查询订单，直到支付、取消或超时
    /// </summary>
    public async Task BuyVipAsync()
    {
        // Cancels any earlier polling loop before a new order is made.
        CancelPayment();
        PaymentError = null;
        var (order, error) = await _api.CreateOrderAsync();
        if (order is null)
        {
            PaymentError = error;
            return;
        }

        CurrentOutTradeNo = order.OutTradeNo;
        QrCodeUrl = order.QrCodeUrl;
        PaymentStatusText = "请使用手机扫码支付";
        IsPaymentDialogOpen = true;
        _paymentCts?.Dispose();
        _paymentCts = new CancellationTokenSource(TimeSpan.FromMinutes(10));
        var cancellation = _paymentCts.Token;
        try
        {
            while (true)
            {
                // The first check comes three seconds after the dialog opens; a status error is
                // shown, but the loop keeps polling until the order is paid.
                await Task.Delay(TimeSpan.FromSeconds(3), cancellation);
                var (status, statusError) = await _api.GetOrderStatusAsync(order.OutTradeNo);
                PaymentError = statusError;
                if (status == "paid")
                    break;
            }
            PaymentStatusText = "支付成功";
            IsPaymentDialogOpen = false;
            await LoadAsync();
        }
        catch (OperationCanceledException)
        {
            // CancelPayment closes the dialog before cancelling, so the dialog is still open only
            // on timeout: a user cancel ends quietly, while a timeout shows the message.
            if (IsPaymentDialogOpen)
                PaymentError = "支付超时，请重新下单";
            IsPaymentDialogOpen = false;
        }
    }

    public void CancelPayment()
    {
        IsPaymentDialogOpen = false;
        _paymentCts?.Cancel();
    }

    /// <summary>
    /// Takes an already started request, so the API call begins before IsLoading is set.
    /// </summary>
    private async Task SignInAsync(Task<string?> request)
    {
        IsLoading = true;
        ErrorMessage = await request;
        IsLoading = false;
        if (ErrorMessage is not null)
            return;

        IsLoggedIn = true;
        await LoadAsync();
    }

    /// <summary>
    /// 有空字段时显示提示，不发送请求
    /// </summary>
    private bool IsMissing(params string[] fields)
    {
        // Whitespace-only fields count as missing, e.g. ("138", " ") sets the prompt and returns
        // true.
        if (Array.TrueForAll(fields, f => !string.IsNullOrWhiteSpace(f)))
            return false;

        ErrorMessage = "请填写完整信息";
        return true;
    }
}
