using System.Windows;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace App.Login;

/// <summary>
/// MainWindow.xaml 的交互逻辑
/// </summary>
public sealed partial class MainWindow : Wpf.Ui.Controls.FluentWindow
{
	private bool _allowClose;

	public MainWindow()
	{
		InitializeComponent();
		// The default page is chosen on Loaded, once the navigation view exists.
		base.Loaded += NavigateToDefault;
	}

	public void NavigateToSettings()
	{
		MainNavigation.Navigate(typeof(SettingsPage));
	}

	public void NavigateToLogin()
	{
		MainNavigation.Navigate(typeof(LoginPage));
	}

	public void NavigateToOptions()
	{
		MainNavigation.Navigate(typeof(PaymentPage));
	}

	public void NavigateToAbout()
	{
		MainNavigation.Navigate(typeof(AboutPage));
	}

	public void ForceClose()
	{
		// Lets OnClosing pass through. Without this flag, Close only hides the window.
		_allowClose = true;
		Close();
	}

	private void OnNavigationSelectionChanged(Wpf.Ui.Controls.NavigationView sender, RoutedEventArgs e)
	{
		if (sender.SelectedItem is NavigationViewItem navigationViewItem && navigationViewItem.TargetPageType != null)
		{
			sender.Navigate(navigationViewItem.TargetPageType);
		}
	}

	protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
	{
		// A normal close hides the window instead, so the same instance is reused when it is shown
		// again.
		if (!_allowClose)
		{
			e.Cancel = true;
			Hide();
		}
	}

	private void NavigateToDefault(object sender, RoutedEventArgs e)
	{
		SystemThemeWatcher.Watch(this, WindowBackdropType.Mica, true);
		// An already selected page is kept rather than reset to the default.
		if (MainNavigation.SelectedItem != null)
		{
			return;
		}
		if (!AppSettings.GetInstance().IsLoggedIn)
		{
			MainNavigation.Navigate(typeof(LoginPage));
		}
		else
		{
			MainNavigation.Navigate(typeof(StatsPage));
		}
	}
}
