/*
 * Shows statistics from StatsViewModel by copying its text properties into named text blocks, once
 * at construction and again whenever Stats raises PropertyChanged for any property. On load it
 * ties the scroller's maximum height to the hosting window's height and follows window resizes
 * until the page unloads. Clearing history asks for a Yes/No confirmation first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace App.Login
{
    /// <summary>
    /// StatsPage.xaml 的交互逻辑
    /// </summary>
    public sealed partial class StatsPage
    {
        private readonly StatsViewModel _viewModel = new StatsViewModel();

        public StatsPage()
        {
            InitializeComponent();
            DataContext = _viewModel;

            UpdateSummaryLabels();
            _viewModel.Stats.PropertyChanged += Stats_PropertyChanged;
            Loaded += OnPageLoaded;
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }

            // Keeps at least 200 even in small windows; a window 600 high gives 568, while one 150
            // high gives 200.
            ContentScroller.MaxHeight = Math.Max(200, window.ActualHeight - 32);
            window.SizeChanged += Window_SizeChanged;
            // Unsubscribing on Unloaded stops the window's event from holding and updating a page
            // that is no longer shown.
            Unloaded += (_, _) => window.SizeChanged -= Window_SizeChanged;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ContentScroller.MaxHeight = Math.Max(200, e.NewSize.Height - 32);
        }

        private void Stats_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Refreshes every label for any Stats property change and marshals the work onto the
            // UI thread.
            Dispatcher.Invoke(UpdateSummaryLabels);
        }

        private void UpdateSummaryLabels()
        {
            TotalDurationBlock.Text = _viewModel.TotalDurationText;
            TotalCharactersBlock.Text = _viewModel.TotalCharactersText;
            TotalSessionsBlock.Text = _viewModel.TotalSessionsText;
            TodayDurationBlock.Text = _viewModel.TodayDurationText;
            TodayCharactersBlock.Text = _viewModel.TodayCharactersText;
            TodaySessionsBlock.Text = _viewModel.TodaySessionsText;
            WeekDurationBlock.Text = _viewModel.WeekDurationText;
            WeekCharactersBlock.Text = _viewModel.WeekCharactersText;
            WeekSessionsBlock.Text = _viewModel.WeekSessionsText;
            AvgDurationBlock.Text = _viewModel.AvgDurationText;
            AvgCharactersBlock.Text = _viewModel.AvgCharactersText;
            LlmOptimizedBlock.Text = _viewModel.LlmOptimizedText;
            LlmOptimizedRateBlock.Text = _viewModel.LlmOptimizedRateText;
        }

        private void ClearHistory(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(
                "确定要清空所有历史记录吗？\n此操作不可恢复。",
                "确认清空",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Only an explicit Yes clears the history; any other result leaves it untouched.
            if (result == MessageBoxResult.Yes)
            {
                _viewModel.ClearHistory();
            }
        }
    }
}
