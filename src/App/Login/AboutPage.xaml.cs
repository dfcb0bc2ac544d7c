/*
 * Shows the running assembly's version and a license text file on an about page, and keeps its
 * scroll area within the hosting window's height. The height limit is applied when the page loads
 * and again on each window resize, and the resize handler is detached when the page unloads.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace App.Login;

public sealed partial class AboutPage : Page
{
    public AboutPage()
    {
        InitializeComponent();

        Version? version = Assembly.GetExecutingAssembly().GetName().Version;
        VersionText.Text = $"当前版本：{version?.Major}.{version?.Minor}.{version?.Build}";

        LoadLicenseText();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Window? window = Window.GetWindow(this);
        if (window is null)
        {
            return;
        }

        // Sets the limit immediately, because SizeChanged fires only on later resizes.
        UpdateMaxHeight(window.ActualHeight);
        window.SizeChanged += OnWindowSizeChanged;
        // Each Loaded attaches the handler and each Unloaded detaches it, so the window does not
        // keep calling into an unloaded page.
        Unloaded += (_, _) => window.SizeChanged -= OnWindowSizeChanged;
    }

    private void UpdateMaxHeight(double windowHeight)
    {
        // Leaves 32 units of the window height free, with a floor of 200: a 600-high window gives
        // 568, and a 150-high window gives 200.
        ContentScroller.MaxHeight = Math.Max(200, windowHeight - 32);
    }

    private void LoadLicenseText()
    {
        try
        {
            string baseDirectory = AppContext.BaseDirectory;
            string licensePath = Path.Combine(baseDirectory, "COMMERCIAL_LICENSE.md");
            if (File.Exists(licensePath))
            {
                FileContentBox.Text = File.ReadAllText(licensePath);
                return;
            }

            // The fallback climbs six directories above the base directory.
            string sourceLicensePath = Path.Combine(baseDirectory, "..", "..", "..", "..", "..", "..", "COMMERCIAL_LICENSE.md");
            if (File.Exists(sourceLicensePath))
            {
                FileContentBox.Text = File.ReadAllText(sourceLicensePath);
                return;
            }

            FileContentBox.Text = "未找到授权协议文件。";
        }
        catch
        {
            // Any exception while reading shows this message instead of escaping the constructor.
            FileContentBox.Text = "授权协议读取失败。";
        }
    }

    private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateMaxHeight(e.NewSize.Height);
    }
}
