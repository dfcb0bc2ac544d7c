/*
 * Runs a WPF page that switches between login, SMS-login and registration forms and a signed-in
 * account panel, all driven by one AccountViewModel. Any property change on the view model is
 * marshalled to the UI thread and repaints the mode panels, account fields, error banner and SMS
 * buttons together. On load the page ties its scroll area's height to the host window and chooses
 * between the logged-out forms and the account panel. Each action handler disables the buttons
 * around its awaited view-model call, then refreshes the error banner, and after a successful
 * login or registration it shows and syncs the account panel.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Login
{
    public sealed partial class LoginPage : Page
    {
        /// <summary>
        /// The page owns this view model. Form mode, account data and errors are read back from it,
        /// while typed input goes to it only as arguments to its async methods.
        /// </summary>
        private readonly AccountViewModel _vm = new();

        public LoginPage()
        {
            InitializeComponent();
            // Dispatcher.Invoke keeps control updates on the UI thread wherever the event is
            // raised and blocks the raiser until the repaint ends; the property name is ignored,
            // so any change repaints everything.
            _vm.PropertyChanged += (_, _) => Dispatcher.Invoke(() =>
            {
                UpdateVisibility();
                UpdateAccountPanel();
                UpdateError();
                UpdateSendSmsButton();
            });

            Loaded += (_, _) =>
            {
                Window? window = Window.GetWindow(this);
                // With no hosting window, this load neither binds the height nor refreshes the
                // login state.
                if (window == null)
                {
                    return;
                }

                UpdateDialogHeight(window.ActualHeight);
                // Holding the delegate in a local lets the Unloaded handler detach this exact
                // instance, so an unloaded page stops resizing with the window.
                SizeChangedEventHandler onWindowSizeChanged = (_, e) => UpdateDialogHeight(e.NewSize.Height);
                window.SizeChanged += onWindowSizeChanged;
                Unloaded += (_, _) => window.SizeChanged -= onWindowSizeChanged;
                RefreshLoginState();
            };
        }

        private void UpdateDialogHeight(double windowHeight)
        {
            // Subtracts 32 from the window height with a floor of 200: a 600-high window gives
            // 568, a 150-high window gives 200.
            ContentScroller.MaxHeight = Math.Max(200, windowHeight - 32);
        }

        private void RegisterLink_Click(object sender, MouseButtonEventArgs e)
        {
            // Flips the mode and resets the form before repainting; a reset that raises
            // PropertyChanged repaints again through the constructor's handler.
            _vm.IsRegisterMode = !_vm.IsRegisterMode;
            _vm.ResetForm();
            UpdateVisibility();
        }

        private void OpenSmsLogin(object sender, MouseButtonEventArgs e)
        {
            _vm.IsSmsLoginMode = true;
            UpdateVisibility();
        }

        private void CloseSmsLogin(object sender, MouseButtonEventArgs e)
        {
            _vm.IsSmsLoginMode = false;
            UpdateVisibility();
        }

        /// <summary>
        /// Register mode takes precedence: while IsRegisterMode is true the SMS flag is ignored and
        /// both login panels stay hidden. Titles and captions follow the chosen mode, and the error
        /// banner is refreshed last.
        /// </summary>
        private void UpdateVisibility()
        {
            if (_vm.IsRegisterMode)
            {
                TitleText.Text = "\u521b\u5efa\u8d26\u53f7";
                SubtitleText.Text = "\u6ce8\u518c\u540e\u5373\u53ef\u4f7f\u7528\u77ed\u4fe1\u767b\u5f55";
                RegisterPanel.Visibility = Visibility.Visible;
                SmsLoginPanel.Visibility = Visibility.Collapsed;
                PasswordLoginPanel.Visibility = Visibility.Collapsed;
                PrimaryActionText.Text = "\u6ce8\u518c\u5e76\u767b\u5f55";
                ToggleModeText.Text = "\u5df2\u6709\u8d26\u53f7\uff0c\u76f4\u63a5\u767b\u5f55";
            }
            else
            {
                TitleText.Text = "\u767b\u5f55\u8d26\u53f7";
                SubtitleText.Text = "\u8fde\u63a5\u8d26\u53f7\u540e\u4e91\u7aef\u5e8f\u5217\u81ea\u52a8\u5f00\u542f";
                RegisterPanel.Visibility = Visibility.Collapsed;

                if (_vm.IsSmsLoginMode)
                {
                    PasswordLoginPanel.Visibility = Visibility.Collapsed;
                    SmsLoginPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    PasswordLoginPanel.Visibility = Visibility.Visible;
                    SmsLoginPanel.Visibility = Visibility.Collapsed;
                }

                PrimaryActionText.Text = "\u767b\u5f55";
                ToggleModeText.Text = "\u8fd8\u6ca1\u6709\u8d26\u53f7\uff0c\u7acb\u5373\u6ce8\u518c";
            }

            UpdateError();
        }

        /// <summary>
        /// async void so event handlers can call it without awaiting. Logged out, it shows the
        /// forms and returns without syncing; logged in, it first paints the fields already held,
        /// then awaits a sync that repaints them.
        /// </summary>
        private async void RefreshLoginState()
        {
            if (!_vm.IsLoggedIn)
            {
                LoggedOutPanel.Visibility = Visibility.Visible;
                AccountPanel.Visibility = Visibility.Collapsed;
                UpdateVisibility();
                return;
            }

            LoggedOutPanel.Visibility = Visibility.Collapsed;
            AccountPanel.Visibility = Visibility.Visible;
            UpdateAccountPanel();
            await SyncAccountAsync();
        }

        /// <summary>
        /// Shows the syncing panel only while LoadAsync is awaited, then swaps in the synced panel
        /// and repaints with the loaded data.
        /// </summary>
        private async Task SyncAccountAsync()
        {
            SyncingPanel.Visibility = Visibility.Visible;
            SyncedPanel.Visibility = Visibility.Collapsed;

            await _vm.LoadAsync();

            SyncingPanel.Visibility = Visibility.Collapsed;
            SyncedPanel.Visibility = Visibility.Visible;
            UpdateAccountPanel();
        }

        private void UpdateAccountPanel()
        {
            DisplayNameText.Text = _vm.DisplayUsername;
            EmailText.Text = _vm.DisplayEmail;
            // Uses the first UTF-16 character uppercased, or "?" for a null or empty name; "alice"
            // gives "A".
            AvatarInitialText.Text = string.IsNullOrEmpty(_vm.DisplayUsername) ? "?" : _vm.DisplayUsername.Substring(0, 1).ToUpper();
            VipBadge.Visibility = _vm.IsVip ? Visibility.Visible : Visibility.Collapsed;
            VipStatusText.Text = _vm.VipStatusText;
            VipLabelText.Text = _vm.IsVip ? "\u7eed\u8d39" : "\u5347\u7ea7";
            QuotaText.Text = _vm.QuotaText;

            // Unlimited quota hides the bar and clears the detail; otherwise QuotaProgress feeds
            // the bar and a whole-number percent, so 42.6 shows "43%".
            if (_vm.IsQuotaUnlimited)
            {
                QuotaProgressBar.Visibility = Visibility.Collapsed;
                QuotaUnlimitedText.Text = "\u65e0\u9650";
                QuotaDetailText.Text = string.Empty;
            }
            else
            {
                QuotaProgressBar.Visibility = Visibility.Visible;
                QuotaProgressBar.Value = _vm.QuotaProgress;
                QuotaUnlimitedText.Text = $"\u5269\u4f59 {_vm.MonthlyRemaining} \u6b21";
                QuotaDetailText.Text = $"{_vm.QuotaProgress:F0}%";
            }

            InviteCodeText.Text = _vm.InviteCode;
            InviteCountText.Text = $"\u5df2\u9080\u8bf7 {_vm.InviteCount} \u4eba";
            InviteRewardText.Text = _vm.InviteRewardText;
            MemberSinceText.Text = _vm.MemberSince;
        }

        private void UpdateError()
        {
            if (string.IsNullOrEmpty(_vm.ErrorMessage))
            {
                ErrorBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                ErrorBorder.Visibility = Visibility.Visible;
                ErrorText.Text = _vm.ErrorMessage;
            }
        }

        /// <summary>
        /// Two send-code buttons mirror the same caption and enabled state from the view model.
        /// </summary>
        private void UpdateSendSmsButton()
        {
            SendSmsButton.Content = _vm.SendSmsText;
            SendSmsButton.IsEnabled = _vm.CanSendSms;
            SmsSendButton.Content = _vm.SendSmsText;
            SmsSendButton.IsEnabled = _vm.CanSendSms;
        }

        private void SetLoading(bool loading)
        {
            LoadingRing.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
            RegisterButton.IsEnabled = !loading;
            LoginButton.IsEnabled = !loading;
            SmsLoginButton.IsEnabled = !loading;
            // Send buttons need both idle and CanSendSms, so ending a load does not enable a
            // button the view model still blocks.
            SendSmsButton.IsEnabled = !loading && _vm.CanSendSms;
            SmsSendButton.IsEnabled = !loading && _vm.CanSendSms;
        }

        /// <summary>
        /// Button state and error are repainted explicitly after the await, alongside any
        /// PropertyChanged repaint.
        /// </summary>
        private async void SendSms_Click(object sender, RoutedEventArgs e)
        {
            SetLoading(true);
            await _vm.SendSmsAsync(PhoneBox.Text.Trim());
            SetLoading(false);
            UpdateError();
            UpdateSendSmsButton();
        }

        private async void SyncButton_Click(object sender, RoutedEventArgs e)
        {
            await SyncAccountAsync();
        }

        private async void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            await _vm.LogoutAsync();
            // Re-reads IsLoggedIn after logout to choose which panel appears.
            RefreshLoginState();
        }

        private void CopyInvite_Click(object sender, RoutedEventArgs e)
        {
            // The guard checks InviteCode, but the clipboard receives InviteText.
            if (!string.IsNullOrEmpty(_vm.InviteCode))
            {
                Clipboard.SetText(_vm.InviteText);
            }
        }

        private void OpenOptions_Click(object sender, MouseButtonEventArgs e)
        {
            // Navigation happens only when the host window is a MainWindow; otherwise the click
            // does nothing.
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.NavigateToOptions();
            }
        }

        private async void PasswordLogin_Click(object sender, RoutedEventArgs e)
        {
            SetLoading(true);
            // Phone and password are trimmed here; any further checks are left to the view model.
            await _vm.LoginAsync(PhoneBox.Text.Trim(), LoginPasswordBox.Password.Trim());
            SetLoading(false);
            UpdateError();

            // On failure the form stays with its error shown; on success the account panel appears
            // and syncs.
            if (_vm.IsLoggedIn)
            {
                RefreshLoginState();
            }
        }

        private async void SmsLogin_Click(object sender, RoutedEventArgs e)
        {
            SetLoading(true);
            // Uses the same phone box as password login, with the code from the SMS panel.
            await _vm.SmsLoginAsync(PhoneBox.Text.Trim(), SmsCodeBox.Text.Trim());
            SetLoading(false);
            UpdateError();

            if (_vm.IsLoggedIn)
            {
                RefreshLoginState();
            }
        }

        private async void Register_Click(object sender, RoutedEventArgs e)
        {
            SetLoading(true);
            // Registration also reads the shared phone box, plus its own code, password and invite
            // code fields.
            await _vm.RegisterAsync(PhoneBox.Text.Trim(), RegisterCodeBox.Text.Trim(), RegisterPasswordBox.Password.Trim(), InviteCodeBox.Text.Trim());
            SetLoading(false);
            UpdateError();

            if (_vm.IsLoggedIn)
            {
                RefreshLoginState();
            }
        }
    }
}
