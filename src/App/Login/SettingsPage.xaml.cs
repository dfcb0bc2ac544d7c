using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Login
{
	/// <summary>
	/// SettingsPage.xaml 的交互逻辑
	/// </summary>
	public sealed partial class SettingsPage : System.Windows.Controls.Page
	{
		private readonly MainViewModel _viewModel = new MainViewModel();

		/// <summary>
		/// OnPreviewKeyDown checks the activate flag first. If both flags are set, only the
		/// activate hotkey is captured.
		/// </summary>
		private bool _isCapturingActivateHotkey;

		private bool _isCapturingTranslateHotkey;

		public SettingsPage()
		{
			this.InitializeComponent();
			this.DataContext = this._viewModel;
			this.LoadSettings();
			this.Loaded += this.OnLoaded;
			// Version can be null. The null-conditional reads then add nothing for those parts.
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			this.VersionText.Text = StringCache.Get(1849997510) + version?.Major + StringCache.Get(1849989417) + version?.Minor + StringCache.Get(1849989417) + version?.Build;
		}

		/// <summary>
		/// Keys go to whichever capture is active. With no capture active, they pass through
		/// untouched.
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (this._isCapturingActivateHotkey)
			{
				this.CaptureActivateHotkey(sender, e);
			}
			else if (this._isCapturingTranslateHotkey)
			{
				this.CaptureTranslateHotkey(sender, e);
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			System.Windows.Window window = System.Windows.Window.GetWindow(this);
			if (window == null)
			{
				return;
			}
			// Same rule as the window resize: height minus 32, but at least 200. For example, 500
			// gives 468.
			this.UpdateMaxHeight(window.ActualHeight);
			SizeChangedEventHandler onWindowSizeChanged = delegate(object _, SizeChangedEventArgs args)
			{
				this.UpdateMaxHeight(args.NewSize.Height);
			};
			window.SizeChanged += onWindowSizeChanged;
			// Detaches on Unloaded so a removed page no longer reacts to the window resizing.
			this.Unloaded += delegate { window.SizeChanged -= onWindowSizeChanged; };
		}

		private void UpdateMaxHeight(double windowHeight)
		{
			this.ContentScrollViewer.MaxHeight = Math.Max(200.0, windowHeight - 32.0);
		}

		private void LoadSettings()
		{
			AppSettings settings = AppSettings.GetInstance();
			this.ActivateHotkeyText.Text = settings.ActivateHotkey.DisplayString;
			this.ActivateHintText.Text = StringCache.Get(1849997525) + settings.ActivateHotkey.DisplayString + StringCache.Get(1849997480);
			// A missing translate hotkey shows a placeholder instead of an empty box.
			this.TranslateHotkeyText.Text = (settings.TranslateHotkey?.DisplayString) ?? StringCache.Get(1849983819);
			this.TranslateHintText.Text = ((!string.IsNullOrEmpty(settings.TranslateHotkey?.DisplayString)) ? (StringCache.Get(1849997525) + settings.TranslateHotkey?.DisplayString + StringCache.Get(1849997480)) : StringCache.Get(1849997491));
			this.SelectTargetLanguage();
			this.LaunchAtLoginSwitch.IsChecked = settings.LaunchAtLogin;
			this.HideOnStartupSwitch.IsChecked = settings.HideOnStartup;
			this.AsrModelPathBox.Text = (string.IsNullOrEmpty(settings.AsrModelPath) ? string.Empty : settings.AsrModelPath);
			this.UpdateStatus();
		}

		private void OnActivateHotkeyBorderMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking the border toggles capture. A second click ends it without saving anything.
			this._isCapturingActivateHotkey = !this._isCapturingActivateHotkey;
			if (this._isCapturingActivateHotkey)
			{
				this.ActivateHintText.Text = StringCache.Get(1849997464);
				this.ActivateHotkeyBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringCache.Get(1849997439)));
				this.ActivateHotkeyBorder.BorderThickness = new Thickness(2.0);
				this.ActivateHotkeyBorder.Focus();
			}
			else
			{
				this.EndActivateHotkeyCapture();
			}
		}

		private void CaptureActivateHotkey(object sender, KeyEventArgs e)
		{
			if (!this._isCapturingActivateHotkey)
			{
				return;
			}
			if (e.Key == Key.Escape)
			{
				this.EndActivateHotkeyCapture();
				return;
			}
			// Alt combinations arrive as Key.System, with the real key in SystemKey.
			int virtualKey = KeyInterop.VirtualKeyFromKey((e.Key == Key.System) ? e.SystemKey : e.Key);
			// A key with no virtual-key equivalent is ignored and capture stays on.
			if (virtualKey == 0)
			{
				return;
			}
			// A modifier alone can be the hotkey. Shift, Ctrl and Alt are pinned to their
			// left/right-specific virtual-key codes 160–165. Win keys keep the converted value.
			if ((Key.LWin <= e.Key && e.Key <= Key.RWin) || (Key.LeftShift <= e.Key && e.Key <= Key.RightAlt))
			{
				switch (e.Key)
				{
				case Key.RightCtrl:
					virtualKey = 163;
					break;
				case Key.LeftCtrl:
					virtualKey = 162;
					break;
				case Key.RightAlt:
					virtualKey = 165;
					break;
				case Key.LeftAlt:
					virtualKey = 164;
					break;
				case Key.RightShift:
					virtualKey = 161;
					break;
				case Key.LeftShift:
					virtualKey = 160;
					break;
				}
			}
			// Combines the key with the modifiers held at this moment.
			KeyGesture hotkeyToSave = new KeyGesture(virtualKey, Keyboard.Modifiers);
			this._viewModel.SetActivateHotkey(hotkeyToSave);
			this.ActivateHotkeyText.Text = hotkeyToSave.DisplayString;
			this.EndActivateHotkeyCapture();
			// Only a saved key is marked handled. Escape and ignored keys keep routing.
			e.Handled = true;
		}

		private void EndActivateHotkeyCapture()
		{
			this._isCapturingActivateHotkey = false;
			// The hint is rebuilt from the stored setting, so an aborted capture still shows the
			// previous hotkey.
			string displayString = AppSettings.GetInstance().ActivateHotkey.DisplayString;
			this.ActivateHintText.Text = StringCache.Get(1849997525) + displayString + StringCache.Get(1849997480);
			// Falls back to gray when the theme resource is absent.
			this.ActivateHotkeyBorder.BorderBrush = (base.TryFindResource(StringCache.Get(1849997425)) as Brush) ?? System.Windows.Media.Brushes.Gray;
			this.ActivateHotkeyBorder.BorderThickness = new Thickness(1.0);
		}

		private void OnResetActivateHotkeyClick(object sender, RoutedEventArgs e)
		{
			this._viewModel.ResetActivateHotkey();
			this.ActivateHotkeyText.Text = AppSettings.GetInstance().ActivateHotkey.DisplayString;
		}

		private void OnTranslateHotkeyBorderMouseDown(object sender, MouseButtonEventArgs e)
		{
			this._isCapturingTranslateHotkey = !this._isCapturingTranslateHotkey;
			if (this._isCapturingTranslateHotkey)
			{
				this.TranslateHintText.Text = StringCache.Get(1849997464);
				this.TranslateHotkeyBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringCache.Get(1849997439)));
				this.TranslateHotkeyBorder.BorderThickness = new Thickness(2.0);
				this.TranslateHotkeyBorder.Focus();
			}
			else
			{
				this.EndTranslateHotkeyCapture();
			}
		}

		private void CaptureTranslateHotkey(object sender, KeyEventArgs e)
		{
			if (!this._isCapturingTranslateHotkey)
			{
				return;
			}
			if (e.Key == Key.Escape)
			{
				this.EndTranslateHotkeyCapture();
				return;
			}
			int virtualKey = KeyInterop.VirtualKeyFromKey((e.Key == Key.System) ? e.SystemKey : e.Key);
			if (virtualKey == 0)
			{
				return;
			}
			if ((Key.LWin <= e.Key && e.Key <= Key.RWin) || (Key.LeftShift <= e.Key && e.Key <= Key.RightAlt))
			{
				switch (e.Key)
				{
				case Key.RightCtrl:
					virtualKey = 163;
					break;
				case Key.LeftCtrl:
					virtualKey = 162;
					break;
				case Key.RightAlt:
					virtualKey = 165;
					break;
				case Key.LeftAlt:
					virtualKey = 164;
					break;
				case Key.RightShift:
					virtualKey = 161;
					break;
				case Key.LeftShift:
					virtualKey = 160;
					break;
				}
			}
			KeyGesture hotkeyToSave = new KeyGesture(virtualKey, Keyboard.Modifiers);
			this._viewModel.SetTranslateHotkey(hotkeyToSave);
			this.TranslateHotkeyText.Text = hotkeyToSave.DisplayString;
			this.EndTranslateHotkeyCapture();
			e.Handled = true;
		}

		private void EndTranslateHotkeyCapture()
		{
			this._isCapturingTranslateHotkey = false;
			string displayString = AppSettings.GetInstance().TranslateHotkey?.DisplayString;
			this.TranslateHintText.Text = ((!string.IsNullOrEmpty(displayString)) ? (StringCache.Get(1849997525) + displayString + StringCache.Get(1849997480)) : StringCache.Get(1849997491));
			this.TranslateHotkeyBorder.BorderBrush = (base.TryFindResource(StringCache.Get(1849997425)) as Brush) ?? System.Windows.Media.Brushes.Gray;
			this.TranslateHotkeyBorder.BorderThickness = new Thickness(1.0);
		}

		private void OnClearTranslateHotkeyClick(object sender, RoutedEventArgs e)
		{
			this._viewModel.ClearTranslateHotkey();
			this.TranslateHotkeyText.Text = StringCache.Get(1849983819);
			this.TranslateHintText.Text = StringCache.Get(1849997491);
		}

		private void OnDefaultTranslateHotkeyClick(object sender, RoutedEventArgs e)
		{
			// The default translate hotkey is left Shift alone, virtual-key 160, with no
			// modifiers.
			KeyGesture hotkeyToSave = new KeyGesture(160, ModifierKeys.None);
			this._viewModel.SetTranslateHotkey(hotkeyToSave);
			this.TranslateHotkeyText.Text = hotkeyToSave.DisplayString;
			// Also leaves capture mode if it was on.
			this.EndTranslateHotkeyCapture();
		}

		private void SelectTargetLanguage()
		{
			string targetLanguage = AppSettings.GetInstance().TranslateTargetLanguage;
			for (int i = 0; i < this.TargetLanguageCombo.Items.Count; i++)
			{
				ComboBoxItem comboBoxItem = this.TargetLanguageCombo.Items[i] as ComboBoxItem;
				if (comboBoxItem == null)
				{
					continue;
				}
				if (comboBoxItem.Tag?.ToString() == targetLanguage)
				{
					this.TargetLanguageCombo.SelectedIndex = i;
					return;
				}
			}
			// An unset or unknown language falls back to the first item.
			this.TargetLanguageCombo.SelectedIndex = 0;
		}

		private void OnTargetLanguageChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.TargetLanguageCombo.SelectedItem is ComboBoxItem comboBoxItem)
			{
				// An item without a string Tag leaves the setting unchanged.
				if (comboBoxItem.Tag is string language)
				{
					AppSettings.GetInstance().TranslateTargetLanguage = language;
				}
			}
		}

		private void OnLaunchAtLoginToggled(object sender, RoutedEventArgs e)
		{
			// IsChecked is nullable, and only true counts as enabled.
			bool isEnabled = this.LaunchAtLoginSwitch.IsChecked == true;
			AppSettings.GetInstance().LaunchAtLogin = isEnabled;
			// The setting is stored first. The registry write below ignores its own failures, so
			// the two can differ.
			SetLaunchAtLogin(isEnabled);
		}

		private void OnHideOnStartupToggled(object sender, RoutedEventArgs e)
		{
			AppSettings.GetInstance().HideOnStartup = this.HideOnStartupSwitch.IsChecked == true;
		}

		private void OnBrowseModelClick(object sender, RoutedEventArgs e)
		{
			using System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
			{
				Description = StringCache.Get(1849997354),
				UseDescriptionForTitle = true
			};
			if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				AppSettings.GetInstance().AsrModelPath = folderBrowserDialog.SelectedPath;
				this.AsrModelPathBox.Text = folderBrowserDialog.SelectedPath;
			}
		}

		private void OnClearModelClick(object sender, RoutedEventArgs e)
		{
			AppSettings.GetInstance().AsrModelPath = string.Empty;
			this.AsrModelPathBox.Text = string.Empty;
		}

		private void UpdateStatus()
		{
			// Called only from LoadSettings, so the status shows readiness at the time the page
			// was built.
			bool isReady = SpeechRecognizer.GetInstance().IsReady();
			this.ModelStatusText.Text = (isReady ? StringCache.Get(1849997312) : StringCache.Get(1849997327));
			this.ModelStatusText.Foreground = (isReady ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringCache.Get(1849998321))) : ((TryFindResource(StringCache.Get(1849997331)) as Brush) ?? System.Windows.Media.Brushes.Gray));
		}

		private void OnVersionTextClick(object sender, MouseButtonEventArgs e)
		{
			(System.Windows.Window.GetWindow(this) as MainWindow)?.NavigateToAbout();
		}

		private static void SetLaunchAtLogin(bool enabled)
		{
			try
			{
				using Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StringCache.Get(1849998275), writable: true);
				// If the per-user key cannot be opened, nothing is written.
				if (registryKey == null)
				{
					return;
				}
				if (enabled)
				{
					// ProcessPath can be null; in that case enabling writes nothing.
					string path = Environment.ProcessPath;
					if (path != null)
					{
						// The process path is wrapped with the same string on both sides.
						registryKey.SetValue(StringCache.Get(1849987609), StringCache.Get(1849998223) + path + StringCache.Get(1849998223));
					}
				}
				else
				{
					// Removing a value that is absent is not an error.
					registryKey.DeleteValue(StringCache.Get(1849987609), throwOnMissingValue: false);
				}
			}
			catch
			{
			}
		}
	}
}
