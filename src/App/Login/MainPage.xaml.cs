/*
 * Runs a WPF page that follows the dictation and translation state pushed from AppHost events,
 * switching among mode, status and result panels. The constructor subscribes the page's handlers
 * to AppHost and OnUnloaded removes the same ones. Each handler passes its work through
 * Dispatcher.Invoke, so panel changes run on the page's UI thread. The tabs set isTranslateMode,
 * which ShowModePanel reads. A translate-mode event sets lastWasTranslation, which the processing
 * panel reads to choose its text. After a result arrives, statusTimer brings back the mode panel
 * three seconds later unless a newer status stops it first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace App.Login
{
    public sealed partial class MainPage
    {
        /// <summary>
        /// Holds the tab the user clicked, and ShowModePanel reads it to choose between the
        /// activate and translate panels. OnTranslateModeChanged does not change it.
        /// </summary>
        private bool isTranslateMode;
        /// <summary>
        /// The translate-mode event sets this and ShowListeningStatus clears it.
        /// ShowProcessingStatus reads it to pick which cached text to show.
        /// </summary>
        private bool lastWasTranslation;
        /// <summary>
        /// TextUpdateState shares this timer with the page. Mode and listening changes stop it, so
        /// an old three-second tick can't hide a newer panel.
        /// </summary>
        private DispatcherTimer? statusTimer;

        public MainPage()
        {
            // InitializeComponent must run before UpdateHotkeyTexts, because that method writes to
            // the named text elements.
            InitializeComponent();

            UpdateHotkeyTexts();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Each subscription here has a matching removal in OnUnloaded. Keep the two lists in
            // step when adding or removing events.
            AppHost.Instance.SubscribeRecordingStarted(OnRecordingStarted);
            AppHost.Instance.SubscribeRecordingStopped(OnProcessing);
            AppHost.Instance.TextUpdated += OnTextUpdated;
            AppHost.Instance.SubscribeErrorOccurred(OnModeReset);
            AppHost.Instance.SubscribeRecordingCancelled(OnModeReset);
            AppHost.Instance.SubscribeTranslateModeChanged(OnTranslateModeChanged);
            AppHost.Instance.SubscribeSettingsChanged(OnSettingsChanged);
            AppHost.Instance.SubscribeQuotaExhausted(OnQuotaExhausted);
        }

        /// <summary>
        /// Being static, this is resolved once, on the class's first use, from application
        /// resources. Application.Current must exist and hold that resource by then.
        /// </summary>
        private static readonly Brush ActiveTabBrush = (Brush)System.Windows.Application.Current.FindResource(StringCache.Get(1849996318));

        private static readonly Brush InactiveTabBrush = Brushes.Transparent;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateHotkeyTexts();
            // Within this page only OnLoaded can collapse the banner again, because
            // ShowQuotaBanner only ever makes it visible.
            QuotaBanner.Visibility = AppSettings.GetInstance().IsQuotaExhausted ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer here keeps a pending return-to-mode tick from firing on a page
            // that is no longer loaded.
            statusTimer?.Stop();
            AppHost.Instance.UnsubscribeRecordingStarted(OnRecordingStarted);
            AppHost.Instance.UnsubscribeRecordingStopped(OnProcessing);
            AppHost.Instance.TextUpdated -= OnTextUpdated;
            AppHost.Instance.UnsubscribeErrorOccurred(OnModeReset);
            AppHost.Instance.UnsubscribeRecordingCancelled(OnModeReset);
            AppHost.Instance.UnsubscribeTranslateModeChanged(OnTranslateModeChanged);
            AppHost.Instance.UnsubscribeSettingsChanged(OnSettingsChanged);
            AppHost.Instance.UnsubscribeQuotaExhausted(OnQuotaExhausted);
        }

        private void OnActivateTabClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking a tab drops any status or result display and shows that mode's panel at
            // once.
            isTranslateMode = false;
            UpdateTabStyles();
            ShowModePanel();
        }

        private void OnTranslateTabClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            isTranslateMode = true;
            UpdateTabStyles();
            ShowModePanel();
        }

        private void UpdateTabStyles()
        {
            // The two branches mirror each other. The selected tab gets ActiveTabBrush with a
            // white, fully opaque icon and label. The other tab gets a transparent background, the
            // resource brush, and opacity 0.6.
            if (isTranslateMode)
            {
                ActivateTab.Background = InactiveTabBrush;
                ActivateIcon.Foreground = (Brush)FindResource(StringCache.Get(1849997306));
                ActivateIcon.Opacity = 0.6;
                ActivateLabel.Foreground = (Brush)FindResource(StringCache.Get(1849997306));
                ActivateLabel.Opacity = 0.6;
                TranslateTab.Background = ActiveTabBrush;
                TranslateIcon.Foreground = System.Windows.Media.Brushes.White;
                TranslateIcon.Opacity = 1.0;
                TranslateLabel.Foreground = System.Windows.Media.Brushes.White;
                TranslateLabel.Opacity = 1.0;
                return;
            }
            ActivateTab.Background = ActiveTabBrush;
            ActivateIcon.Foreground = System.Windows.Media.Brushes.White;
            ActivateIcon.Opacity = 1.0;
            ActivateLabel.Foreground = System.Windows.Media.Brushes.White;
            ActivateLabel.Opacity = 1.0;
            TranslateTab.Background = InactiveTabBrush;
            TranslateIcon.Foreground = (Brush)FindResource(StringCache.Get(1849997306));
            TranslateIcon.Opacity = 0.6;
            TranslateLabel.Foreground = (Brush)FindResource(StringCache.Get(1849997306));
            TranslateLabel.Opacity = 0.6;
        }

        private void HideAllPanels()
        {
            // Every state display starts here, and each caller then makes a single panel visible.
            ActivatePanel.Visibility = Visibility.Collapsed;
            TranslatePanel.Visibility = Visibility.Collapsed;
            StatusPanel.Visibility = Visibility.Collapsed;
            TranslationPanel.Visibility = Visibility.Collapsed;
            ErrorPanel.Visibility = Visibility.Collapsed;
        }

        private void ShowModePanel()
        {
            statusTimer?.Stop();
            HideAllPanels();
            if (isTranslateMode)
            {
                TranslatePanel.Visibility = Visibility.Visible;
                return;
            }
            ActivatePanel.Visibility = Visibility.Visible;
        }

        private void UpdateHotkeyTexts()
        {
            var activateHotkey = AppSettings.GetInstance().ActivateHotkey.DisplayString;
            // TranslateHotkey may be null, and then a fixed cached string is shown in its place.
            // ActivateHotkey is read without a null check.
            var translateHotkey = AppSettings.GetInstance().TranslateHotkey?.DisplayString ?? StringCache.Get(1849983819);

            ActivateHotkeyText.Text = activateHotkey;
            TranslateHotkeyText.Text = translateHotkey;
            ActivateHotkeyHint.Text = activateHotkey;
            TranslateHotkeyHint.Text = translateHotkey;
            // The displayed target language is a cached prefix joined to the setting's value.
            TargetLanguageText.Text = StringCache.Get(1849997274) + AppSettings.GetInstance().TranslateTargetLanguage;
        }

        private void OnRecordingStarted()
        {
            // Dispatcher.Invoke is synchronous, so the thread that raised the event waits until
            // the UI update has finished.
            Dispatcher.Invoke(ShowListeningStatus);
        }

        private void OnTranslateModeChanged(bool isTranslate)
        {
            // The state object carries the event's value into the parameterless dispatcher
            // callback.
            var state = new ToggleUpdateState();
            state.PageOwner = this;
            state.IsTranslate = isTranslate;
            Dispatcher.Invoke(state.Apply);
        }

        private void OnProcessing()
        {
            Dispatcher.Invoke(ShowProcessingStatus);
        }

        private void OnTextUpdated(string source, string result)
        {
            var state = new TextUpdateState();
            state.PageOwner = this;
            state.ResultText = result;
            state.SourceText = source;
            Dispatcher.Invoke(state.Apply);
        }

        /// <summary>
        /// Both errors and cancellations go back to the current tab's panel, and ShowModePanel also
        /// stops the timer.
        /// </summary>
        private void OnModeReset()
        {
            Dispatcher.Invoke(ShowModePanel);
        }

        private void OnSettingsChanged()
        {
            Dispatcher.Invoke(UpdateHotkeyTexts);
        }

        private void OnQuotaExhausted()
        {
            Dispatcher.Invoke(ShowQuotaBanner);
        }

        private void OnVipButtonClick(object sender, RoutedEventArgs e)
        {
            // Navigation happens only when the page sits inside a MainWindow. Anywhere else, the
            // click does nothing.
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.NavigateToOptions();
            }
        }

        private void OnClearClick(object sender, RoutedEventArgs e)
        {
            InputTextBox.Text = string.Empty;
            OutputTextBox.Text = string.Empty;
        }

        private void ShowListeningStatus()
        {
            // A new recording clears the flag, so the processing text uses the non-translation
            // wording unless a translate-mode event arrives later.
            lastWasTranslation = false;
            statusTimer?.Stop();
            HideAllPanels();
            StatusPanel.Visibility = Visibility.Visible;
            StatusText.Text = StringCache.Get(1849997163);
            // The text and the dot use one color parsed from a cached string, and new brushes are
            // created on each call.
            StatusText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringCache.Get(1849997172)));
            StatusDot.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringCache.Get(1849997172)));
        }

        private void ShowProcessingStatus()
        {
            // Unlike ShowListeningStatus, this method leaves statusTimer running.
            HideAllPanels();
            TranslationPanel.Visibility = Visibility.Visible;
            TranslationText.Text = lastWasTranslation ? StringCache.Get(1849997139) : StringCache.Get(1849997126);
        }

        private void ShowQuotaBanner()
        {
            QuotaBanner.Visibility = Visibility.Visible;
        }

        private sealed partial class TextUpdateState
        {
            public MainPage? PageOwner;
            public string? ResultText;
            public string? SourceText;
            public EventHandler? CompletedHandler;

            /// <summary>
            /// 显示原文与结果，几秒后回到模式面板
            /// </summary>
            public void Apply()
            {
                // PageOwner must be set before Apply runs, because the null-forgiving operator
                // lets a missing owner throw NullReferenceException.
                var page = PageOwner!;
                page.InputTextBox.Text = SourceText;
                page.OutputTextBox.Text = ResultText;
                page.HideAllPanels();
                page.TranslationPanel.Visibility = Visibility.Visible;
                page.TranslationText.Text = ResultText;
                // Any earlier timer is replaced. For example, with one result at t=0 and another
                // at t=2, the second stops the first timer, so the mode panel comes back at t=5,
                // not at t=3.
                page.statusTimer?.Stop();
                page.statusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                // The tick calls ShowModePanel, which stops statusTimer, so this timer fires only
                // once.
                CompletedHandler = (_, _) => page.ShowModePanel();
                page.statusTimer.Tick += CompletedHandler;
                page.statusTimer.Start();
            }
        }

        private sealed partial class ToggleUpdateState
        {
            public MainPage? PageOwner;
            public bool IsTranslate;

            /// <summary>
            /// 记录这次录音是否翻译
            /// </summary>
            public void Apply()
            {
                // This runs on the UI thread through the dispatcher, and the value stays until the
                // next recording start clears it.
                PageOwner!.lastWasTranslation = IsTranslate;
            }
        }
    }
}
