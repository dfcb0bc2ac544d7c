/*
 * Holds the account screen's bindable state: login status, login, register and SMS mode flags, an
 * SMS resend countdown, profile and membership details, monthly quota figures, invite details and
 * the QR payment dialog state. Every setter goes through SetProperty, and some setters also raise
 * notifications for read-only properties computed from them, so bound views refresh. The mode
 * flags, the dialog-open flag and the payment status and error texts have public setters. All
 * other state has private setters. Display strings such as VipStatusText and QuotaText are rebuilt
 * on every read rather than stored.
 */
using System;
using System.Threading;
using System.Windows.Threading;

public sealed partial class AccountViewModel : ViewModelBase {
    private readonly ApiClient _api;

    // ---------- 登录状态 ----------
    private bool _isLoggedIn;
    /// <summary>
    /// IsNotLoggedIn has no backing field or setter of its own, so this setter raises its
    /// notification as well.
    /// </summary>
    public bool IsLoggedIn { get => _isLoggedIn; private set { SetProperty(ref _isLoggedIn, value); OnPropertyChanged(nameof(IsNotLoggedIn)); } }
    public bool IsNotLoggedIn => !IsLoggedIn;

    private bool _isLoading;
    public bool IsLoading { get => _isLoading; private set => SetProperty(ref _isLoading, value); }

    private string? _errorMessage;
    public string? ErrorMessage { get => _errorMessage; private set => SetProperty(ref _errorMessage, value); }

    // ---------- 登录/注册模式切换 ----------
    private bool _isRegisterMode;
    public bool IsRegisterMode { get => _isRegisterMode; set => SetProperty(ref _isRegisterMode, value); }

    private bool _isSmsLoginMode;
    public bool IsSmsLoginMode { get => _isSmsLoginMode; set => SetProperty(ref _isSmsLoginMode, value); }

    // ---------- 验证码倒计时 ----------
    private int _smsCountdown;
    private DispatcherTimer? _smsTimer;
    public int SmsCountdown {
        get => _smsCountdown;
        // CanSendSms and SendSmsText are computed from the countdown, so they are notified here.
        // For example, setting 60 makes CanSendSms false and the text "60s". Reaching 0 restores
        // the default label.
        private set { SetProperty(ref _smsCountdown, value); OnPropertyChanged(nameof(CanSendSms)); OnPropertyChanged(nameof(SendSmsText)); }
    }
    /// <summary>
    /// Bindings re-read this only when the SmsCountdown setter notifies it, because the IsLoading
    /// setter raises no notification for it.
    /// </summary>
    public bool CanSendSms => SmsCountdown <= 0 && !IsLoading;
    public string SendSmsText => SmsCountdown > 0 ? $"{SmsCountdown}s" : "获取验证码";

    // ---------- 用户资料 ----------
    private string? _displayUsername;
    public string? DisplayUsername { get => _displayUsername; private set => SetProperty(ref _displayUsername, value); }

    private string? _displayEmail;
    public string? DisplayEmail { get => _displayEmail; private set => SetProperty(ref _displayEmail, value); }

    private bool _isVip;
    public bool IsVip { get => _isVip; private set => SetProperty(ref _isVip, value); }

    private DateTime? _vipExpireAt;
    public DateTime? VipExpireAt { get => _vipExpireAt; private set => SetProperty(ref _vipExpireAt, value); }

    /// <summary>
    /// An active membership with a null expiry date is shown as a lifetime membership. Otherwise
    /// the date is formatted as yyyy-MM-dd.
    /// </summary>
    public string VipStatusText => IsVip
        ? (VipExpireAt == null ? "终身会员" : $"会员至 {VipExpireAt:yyyy-MM-dd}")
        : "未开通会员";

    // ---------- 配额 ----------
    private int _monthlyQuota;
    public int MonthlyQuota { get => _monthlyQuota; private set => SetProperty(ref _monthlyQuota, value); }

    private int _monthlyUsed;
    public int MonthlyUsed { get => _monthlyUsed; private set => SetProperty(ref _monthlyUsed, value); }

    private int _monthlyRemaining;
    public int MonthlyRemaining { get => _monthlyRemaining; private set => SetProperty(ref _monthlyRemaining, value); }

    /// <summary>
    /// A quota of zero or below means unlimited, and the quota members below branch on the same
    /// test.
    /// </summary>
    public bool IsQuotaUnlimited => MonthlyQuota <= 0;

    /// <summary>
    /// Returns a percentage and avoids dividing by zero when the quota is unlimited. For example,
    /// 250 used of 1000 gives 25. The value is not clamped, so 1200 of 1000 gives 120.
    /// </summary>
    public double QuotaProgress => MonthlyQuota <= 0 ? 0 : (double)MonthlyUsed / MonthlyQuota * 100;

    /// <summary>
    /// With an unlimited quota, only the used count and the character unit are shown. Otherwise the
    /// text is "used / quota", such as "250 / 1000".
    /// </summary>
    public string QuotaText => MonthlyQuota <= 0
        ? $"{MonthlyUsed} 字"
        : $"{MonthlyUsed} / {MonthlyQuota}";

    private string? _memberSince;
    public string? MemberSince { get => _memberSince; private set => SetProperty(ref _memberSince, value); }

    private string? _inviteCode;
    public string? InviteCode { get => _inviteCode; private set => SetProperty(ref _inviteCode, value); }

    private int _inviteCount;
    public int InviteCount { get => _inviteCount; private set => SetProperty(ref _inviteCount, value); }

    private int _inviteRewardDays;
    public int InviteRewardDays { get => _inviteRewardDays; private set => SetProperty(ref _inviteRewardDays, value); }

    private int _freeMonthlyQuota;
    public int FreeMonthlyQuota { get => _freeMonthlyQuota; private set => SetProperty(ref _freeMonthlyQuota, value); }
    private int _vipMonthlyQuota;
    public int VipMonthlyQuota { get => _vipMonthlyQuota; private set => SetProperty(ref _vipMonthlyQuota, value); }

    /// <summary>
    /// With no positive reward days, a generic sharing message without a day count is used. A null
    /// InviteCode prints as empty in either branch.
    /// </summary>
    public string InviteText =>
        InviteRewardDays > 0
            ? $"邀请码 {InviteCode}，好友注册后你和好友各得 {InviteRewardDays} 天会员"
            : "邀请码 " + InviteCode + "，分享给好友注册后双方都享受优惠";

    /// <summary>
    /// Yields an empty string when there are no reward days, which leaves the bound text blank.
    /// </summary>
    public string InviteRewardText =>
        InviteRewardDays > 0
            ? $"已获得 {InviteRewardDays} 天会员奖励"
            : "";

    // ---------- 扫码支付对话框状态 ----------
    private bool _isPaymentDialogOpen;
    public bool IsPaymentDialogOpen {
        get => _isPaymentDialogOpen;
        set => SetProperty(ref _isPaymentDialogOpen, value);
    }

    private string? _qrCodeUrl;
    public string? QrCodeUrl {
        get => _qrCodeUrl;
        private set => SetProperty(ref _qrCodeUrl, value);
    }

    private string? _currentOutTradeNo;
    public string? CurrentOutTradeNo {
        get => _currentOutTradeNo;
        private set => SetProperty(ref _currentOutTradeNo, value);
    }

    private string? _paymentStatusText;
    public string? PaymentStatusText {
        get => _paymentStatusText;
        set => SetProperty(ref _paymentStatusText, value);
    }

    private string? _paymentError;
    public string? PaymentError {
        get => _paymentError;
        set => SetProperty(ref _paymentError, value);
    }

    private CancellationTokenSource? _paymentCts;

    public AccountViewModel() {
        // Backing fields, including the readonly _api, are passed by reference to InitializeFields
        // before Initialize runs. Assigning a readonly field through ref is only allowed inside a
        // constructor.
        InitializeFields(ref _api, ref _errorMessage, ref _displayUsername, ref _displayEmail, ref _memberSince, ref _inviteCode,
            ref _freeMonthlyQuota, ref _vipMonthlyQuota, ref _qrCodeUrl, ref _currentOutTradeNo, ref _paymentStatusText, ref _paymentError);
        Initialize();
    }
}
