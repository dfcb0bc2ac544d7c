using System;
using System.Windows;
using Wpf.Ui.Appearance;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace App.Login
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed class DesktopApp : System.Windows.Application
    {
        private OverlayWindow? overlayWindow;
        private MainWindow? mainWindow;
        private System.Windows.Forms.NotifyIcon? trayIcon;
        private Mutex? singleInstanceMutex;
        private bool ownsMutex;
        private bool contentLoaded;

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            singleInstanceMutex = new Mutex(true, StringCache.Get(1849987237), out bool createdNew);
            if (!createdNew)
            {
                singleInstanceMutex.Dispose();
                singleInstanceMutex = null;
                System.Windows.MessageBox.Show(StringCache.Get(1849987209), StringCache.Get(1849987180), MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }
            ownsMutex = true;
            base.OnStartup(e);
            ApplicationThemeManager.Apply(global::Wpf.Ui.Appearance.ApplicationTheme.Unknown, global::Wpf.Ui.Controls.WindowBackdropType.Mica, true);
            if (!IsSpeechModelAvailable())
            {
                var downloadWindow = new DownloadWindow();
                var result = downloadWindow.ShowDialog();
                if (result != true)
                {
                    ReleaseSingleInstanceMutex();
                    Shutdown();
                    return;
                }
            }
            SpeechRecognizer.GetInstance().LoadModel();
            AppState.Start();
            UsageStatistics.Load();
            HotkeyManager.GetInstance().SetHotkeys(AppSettings.GetInstance().ActivateHotkey, AppSettings.GetInstance().TranslateHotkey);
            AppHost.Instance.SubscribeSettingsChanged(() => CheckForUpdatesAsync());
            overlayWindow = new OverlayWindow();
            CreateTrayIcon();
            if (!AppSettings.GetInstance().HideOnStartup)
            {
                ShowMainWindow(null);
            }
            _ = CheckForUpdatesAsync();
        }

        private void CreateTrayIcon()
        {
            trayIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = new System.Drawing.Icon(GetResourceStream(new Uri(StringCache.Get(1849987199))).Stream),
                Text = StringCache.Get(1849987180),
                Visible = true
            };
            var contextMenu = new System.Windows.Forms.ContextMenuStrip();
            _ = contextMenu.Items.Add(StringCache.Get(1849987155), null, OnOpenClicked);
            _ = contextMenu.Items.Add(StringCache.Get(1849987134), null, OnSettingsClicked);
            _ = contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            _ = contextMenu.Items.Add(StringCache.Get(1849987125), null, OnExitClicked);
            trayIcon.ContextMenuStrip = contextMenu;
            trayIcon.MouseClick += OnTrayIconMouseClick;
        }

        private void ShowMainWindow(string? page)
        {
            if (mainWindow == null)
            {
                mainWindow = new MainWindow();
            }
            mainWindow.WindowState = System.Windows.WindowState.Normal;
            mainWindow.Show();
            mainWindow.Activate();
            mainWindow.Topmost = true;
            mainWindow.Topmost = false;
            mainWindow.Focus();
            if (page == StringCache.Get(1849987080))
            {
                mainWindow.NavigateToSettings();
            }
        }

        private async Task CheckForUpdatesAsync()
        {
            try
            {
                var (latestVer, downloadUrl) = await ApiClient.GetInstance().CheckForUpdateAsync();
                if (!string.IsNullOrEmpty(latestVer) && !string.IsNullOrEmpty(downloadUrl))
                {
                    var cur = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    if (cur != null && new Version(latestVer) > cur)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            if (System.Windows.MessageBox.Show($"发现新版本 {latestVer}，是否下载？", StringCache.Get(1849987180), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(downloadUrl) { UseShellExecute = true });
                            }
                        });
                    }
                }
            }
            catch
            {
            }
        }

        private void ExitApplication()
        {
            HotkeyManager.GetInstance().Unhook();
            SpeechRecognizer.GetInstance().Dispose();
            trayIcon?.Dispose();
            overlayWindow?.Close();
            mainWindow?.ForceClose();
            ReleaseSingleInstanceMutex();
            Shutdown();
        }

        private static bool IsSpeechModelAvailable()
        {
            {
                string local = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), StringCache.Get(1849987099), StringCache.Get(1849988073), StringCache.Get(1849988090));
                if (System.IO.Directory.Exists(local))
                {
                    foreach (var d in System.IO.Directory.GetDirectories(local))
                    {
                        if (System.IO.File.Exists(System.IO.Path.Combine(d, StringCache.Get(1849988080))) || System.IO.File.Exists(System.IO.Path.Combine(d, StringCache.Get(1849988058))))
                        {
                            return true;
                        }
                    }
                    if (System.IO.File.Exists(System.IO.Path.Combine(local, StringCache.Get(1849988080))) || System.IO.File.Exists(System.IO.Path.Combine(local, StringCache.Get(1849988058))))
                    {
                        return true;
                    }
                }
            }

            {
                string app = System.AppDomain.CurrentDomain.BaseDirectory;
                foreach (var r in new[]
                {
                    System.IO.Path.Combine(app, StringCache.Get(1849988011), StringCache.Get(1849988073), StringCache.Get(1849988090)),
                    System.IO.Path.Combine(app, StringCache.Get(1849988073), StringCache.Get(1849988090)),
                    System.IO.Path.Combine(app, StringCache.Get(1849988027)),
                    app
                })
                {
                    if (System.IO.Directory.Exists(r))
                    {
                        foreach (var d in System.IO.Directory.GetDirectories(r))
                        {
                            if (System.IO.File.Exists(System.IO.Path.Combine(d, StringCache.Get(1849988080))) || System.IO.File.Exists(System.IO.Path.Combine(d, StringCache.Get(1849988058))))
                            {
                                return true;
                            }
                        }
                        if (System.IO.File.Exists(System.IO.Path.Combine(r, StringCache.Get(1849988080))) || System.IO.File.Exists(System.IO.Path.Combine(r, StringCache.Get(1849988058))))
                        {
                            return true;
                        }
                    }
                }
            }

            {
                var s = AppSettings.GetInstance();
                if (!string.IsNullOrWhiteSpace(s.AsrModelPath))
                {
                    if (System.IO.Directory.Exists(s.AsrModelPath))
                    {
                        if (System.IO.File.Exists(System.IO.Path.Combine(s.AsrModelPath, StringCache.Get(1849988080))) || System.IO.File.Exists(System.IO.Path.Combine(s.AsrModelPath, StringCache.Get(1849988058))))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;

        }

        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            HotkeyManager.GetInstance().Unhook();
            SpeechRecognizer.GetInstance().Dispose();
            trayIcon?.Dispose();
            ReleaseSingleInstanceMutex();
            base.OnExit(e);
        }

        private void ReleaseSingleInstanceMutex()
        {
            if (ownsMutex && singleInstanceMutex != null)
            {
                try
                {
                    singleInstanceMutex.ReleaseMutex();
                }
                catch
                {
                }
                ownsMutex = false;
            }

            singleInstanceMutex?.Dispose();
            singleInstanceMutex = null;
        }

        private void OnOpenClicked(object? sender, EventArgs e)
        {
            ShowMainWindow(null);
        }

        private void OnSettingsClicked(object? sender, EventArgs e)
        {
            ShowMainWindow(StringCache.Get(1849987080));
        }

        private void OnExitClicked(object? sender, EventArgs e)
        {
            ExitApplication();
        }

        private void OnTrayIconMouseClick(object? sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                ShowMainWindow(null);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.2.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringCache.Get(1849987980), System.UriKind.Relative);
            LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThread()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.2.0")]
        public static void Main()
        {
            if (!LaunchGuard.IsSystemSupported())
            {
                return;
            }
            DesktopApp app = new DesktopApp();
            app.InitializeComponent();
            app.Run();
        }
    }
}
