// 替身（stand-in）：代替 WPF-UI 控件库（Wpf.Ui，XAML 命名空间 http://schemas.lepo.co/wpfui/2022/xaml）。
// 只有 Lingji 的 XAML 和代码用到的类型与成员，每个都是对应 WPF 控件的简单子类，没有 Fluent 样式与 Mica 背景。
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]

namespace Wpf.Ui.Controls
{
    public delegate void TypedEventHandler<TSender, TArgs>(TSender sender, TArgs args);

    public enum WindowBackdropType { None, Auto, Mica, Acrylic, Tabbed }

    public enum ControlAppearance { Primary, Secondary, Transparent }

    public enum NavigationViewPaneDisplayMode { Left, LeftMinimal, LeftFluent, Top, Bottom }

    public enum NavigationViewBackButtonVisible { Collapsed, Visible, Auto }

    public enum SymbolRegular { Mic24, Translate24 }

    public class FluentWindow : Window
    {
    }

    public class Button : System.Windows.Controls.Button
    {
        public ControlAppearance Appearance { get; set; }
    }

    public class TextBox : System.Windows.Controls.TextBox
    {
        public string PlaceholderText { get; set; } = string.Empty;
    }

    /// <summary>
    /// WPF 的 PasswordBox 是密封类，这里把它放在内容里
    /// </summary>
    public class PasswordBox : ContentControl
    {
        private readonly System.Windows.Controls.PasswordBox _box = new();

        public PasswordBox()
        {
            Content = _box;
        }

        public string Password { get => _box.Password; set => _box.Password = value; }

        /// <summary>
        /// This value is stored but never displayed, unlike WPF-UI, which shows the placeholder
        /// while the box is empty.
        /// </summary>
        public string PlaceholderText { get; set; } = string.Empty;
    }

    /// <summary>
    /// This is drawn as a plain horizontal progress bar, not the spinning ring that WPF-UI shows.
    /// </summary>
    public class ProgressRing : ProgressBar
    {
    }

    public class SymbolIcon : TextBlock
    {
        private SymbolRegular _symbol;

        public SymbolRegular Symbol
        {
            get => _symbol;
            set
            {
                _symbol = value;
                // Any symbol other than Mic24 shows the globe emoji as plain text, whereas WPF-UI
                // draws each symbol from its icon font.
                Text = value == SymbolRegular.Mic24 ? "🎤" : "🌐";
            }
        }
    }

    public class Card : ContentControl
    {
    }

    public class CardControl : HeaderedContentControl
    {
    }

    public class ToggleSwitch : CheckBox
    {
    }

    public class NavigationViewItem : ListBoxItem
    {
        public Type? TargetPageType { get; set; }
    }

    /// <summary>
    /// 左侧是可点击的菜单项列表，右侧的框架显示所导航到的页面
    /// </summary>
    public class NavigationView : ContentControl
    {
        private readonly ListBox _list = new() { Width = 160 };
        private readonly Frame _frame = new() { NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden };
        private bool _navigating;

        public NavigationView()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_list, Dock.Left);
            panel.Children.Add(_list);
            panel.Children.Add(_frame);
            Content = panel;
            _list.SelectionChanged += (_, _) =>
            {
                SelectedItem = _list.SelectedItem;
                if (!_navigating)
                    SelectionChanged?.Invoke(this, new RoutedEventArgs());
            };
        }

        public event TypedEventHandler<NavigationView, RoutedEventArgs>? SelectionChanged;

        public ObservableCollection<object> MenuItems { get; } = new();

        public ObservableCollection<object> FooterMenuItems { get; } = new();

        public NavigationViewPaneDisplayMode PaneDisplayMode { get; set; }

        public NavigationViewBackButtonVisible IsBackButtonVisible { get; set; }

        public object? SelectedItem { get; private set; }

        /// <summary>
        /// 选中目标页面对应的菜单项（没有则不选），创建页面并显示
        /// </summary>
        public bool Navigate(Type pageType)
        {
            _navigating = true;
            _list.SelectedItem = _list.Items.OfType<NavigationViewItem>().FirstOrDefault(item => item.TargetPageType == pageType);
            _navigating = false;
            return _frame.Navigate(Activator.CreateInstance(pageType));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            foreach (var item in MenuItems.Concat(FooterMenuItems))
                _list.Items.Add(item);
        }
    }
}

namespace Wpf.Ui.Appearance
{
    public enum ApplicationTheme { Unknown, Dark, Light, HighContrast }

    /// <summary>
    /// 替身不切换主题，程序使用系统的 WPF 外观
    /// </summary>
    public static class ApplicationThemeManager
    {
        /// <summary>
        /// This is empty in this stub, so no theme or backdrop is applied, unlike WPF-UI, which
        /// applies the chosen theme.
        /// </summary>
        public static void Apply(ApplicationTheme theme, Wpf.Ui.Controls.WindowBackdropType backdrop, bool updateAccent)
        {
        }
    }

    public static class SystemThemeWatcher
    {
        /// <summary>
        /// This does nothing in the stub, whereas WPF-UI's watcher makes the window follow system
        /// theme changes.
        /// </summary>
        public static void Watch(Window window, Wpf.Ui.Controls.WindowBackdropType backdrop, bool updateAccents)
        {
        }
    }
}
