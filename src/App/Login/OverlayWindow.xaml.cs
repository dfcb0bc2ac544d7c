/*
 * Shows a small overlay near the bottom of the work area that switches among waveform, spinner,
 * output-warning, confirmed and error views according to OverlayViewModel.DisplayMode. View-model
 * property changes are marshalled onto the UI thread with Dispatcher.Invoke and then routed to
 * ApplyDisplayMode, ApplyAudioLevel or UpdateBackgroundColor. Showing and hiding go through
 * RunReveal and RunDismiss, which animate opacity and a ScaleTransform, while _isClosing tells a
 * late dismiss completion whether it may still hide the window. The shimmer storyboard runs only
 * in Spinner mode, and the 16 ms arc timer runs only in OutputWarning mode.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Path = System.Windows.Shapes.Path;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace App.Login
{
    /// <summary>
    /// OverlayWindow.xaml 的交互逻辑
    /// </summary>
    public sealed partial class OverlayWindow
    {
        /// <summary>
        /// ARGB brushes: alpha 224 or 204 leaves each background partly translucent, and the
        /// translate pair replaces the default pair while IsTranslateMode is set.
        /// </summary>
        private static readonly SolidColorBrush ActiveBackground = new SolidColorBrush(Color.FromArgb(224, 0, 0, 0));
        private static readonly SolidColorBrush InactiveBackground = new SolidColorBrush(Color.FromArgb(204, 51, 51, 51));
        private static readonly SolidColorBrush TranslateBackground = new SolidColorBrush(Color.FromArgb(224, 13, 71, 161));
        private static readonly SolidColorBrush TranslateInactiveBackground = new SolidColorBrush(Color.FromArgb(204, 26, 85, 168));

        private readonly OverlayViewModel _viewModel = new OverlayViewModel();
        private readonly Rectangle[] _bars = new Rectangle[3];
        /// <summary>
        /// Per-bar phase offsets in radians, added inside the sine in ApplyAudioLevel so the three
        /// bars wobble out of step.
        /// </summary>
        private readonly double[] _phases = [0, 1.5, 3.0];
        private Storyboard? _spinStoryboard;
        /// <summary>
        /// RunDismiss sets this and RunReveal clears it. DismissAnimation_Completed hides only
        /// while it is still true, so a reveal started mid-dismiss keeps the window up, and
        /// ApplyDisplayMode treats a closing window as one that needs a fresh reveal.
        /// </summary>
        private bool _isClosing;
        private DispatcherTimer? _timer;
        /// <summary>
        /// Start angle of the warning arc in degrees; TimerTick advances it and entering
        /// OutputWarning resets it to 0.
        /// </summary>
        private double _arcAngle;

        public OverlayWindow()
        {
            InitializeComponent();
            DataContext = _viewModel;

            BuildBars();
            BuildSpinAnimation();
            BuildTimer();
            spinnerBorder.SizeChanged += SpinnerBorder_SizeChanged;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            Loaded += OnWindowLoaded;
            // Initial placement only; RunReveal and ApplyDisplayMode call this again, so the
            // overlay follows later work-area changes.
            PositionNearTaskbar();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // WindowInteropHelper.Handle is zero until the native window exists, so the extended
            // style is applied on Loaded rather than in the constructor.
            EnableNoActivate();
        }

        private void EnableNoActivate()
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            const int GWL_EXSTYLE = -20;
            var exStyle = NativeWindowMethods.GetWindowLong(helper.Handle, GWL_EXSTYLE);
            const int WS_EX_NOACTIVATE = 0x08000000;
            const int WS_EX_TOOLWINDOW = 0x00000080;
            // The new flags are ORed into the existing extended style so the other bits survive:
            // WS_EX_NOACTIVATE stops the window from taking activation when shown or clicked, and
            // WS_EX_TOOLWINDOW keeps it off the taskbar and Alt+Tab.
            NativeWindowMethods.SetWindowLong(helper.Handle, GWL_EXSTYLE,
                exStyle | WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW);
        }

        private void PositionNearTaskbar()
        {
            var workArea = SystemParameters.WorkArea;
            // Centres a 40-wide window horizontally and sets its top 88 above the work-area
            // bottom; for a work area 1920 wide at Left 0 with Bottom 1040, Left becomes 940 and
            // Top 952.
            Left = (workArea.Width - 40) / 2 + workArea.Left;
            Top = workArea.Bottom - 40 - 48;
        }

        private void UpdateBackgroundColor(bool translate)
        {
            waveformBorder.Background = translate
                ? TranslateBackground
                : ActiveBackground;
            spinnerBorder.Background = translate
                ? TranslateInactiveBackground
                : InactiveBackground;
        }

        /// <summary>
        /// At most one border is visible per mode, and Hidden collapses all five. The timer is
        /// stopped first unless the mode is OutputWarning. Hidden then dismisses and returns early;
        /// any other mode reveals or repositions before the storyboard and timer are started or
        /// stopped.
        /// </summary>
        private void ApplyDisplayMode(OverlayState mode)
        {
            waveformBorder.Visibility = mode == OverlayState.RecordingWaveform
                ? Visibility.Visible : Visibility.Collapsed;
            spinnerBorder.Visibility = mode == OverlayState.Spinner
                ? Visibility.Visible : Visibility.Collapsed;
            outputWarningBorder.Visibility = mode == OverlayState.OutputWarning
                ? Visibility.Visible : Visibility.Collapsed;
            confirmedBorder.Visibility = mode == OverlayState.Confirmed
                ? Visibility.Visible : Visibility.Collapsed;
            errorBorder.Visibility = mode == OverlayState.Error
                ? Visibility.Visible : Visibility.Collapsed;

            if (mode != OverlayState.OutputWarning)
            {
                _timer?.Stop();
            }

            if (mode == OverlayState.Hidden)
            {
                _spinStoryboard?.Stop();
                if (IsVisible)
                {
                    RunDismiss();
                }
                return;
            }

            // A window that is mid-dismiss is still visible, so _isClosing forces a reveal that
            // cancels the pending hide instead of only repositioning it.
            if (!IsVisible || _isClosing)
            {
                RunReveal();
            }
            else
            {
                PositionNearTaskbar();
            }

            if (mode == OverlayState.Spinner)
            {
                _spinStoryboard?.Begin();
            }
            else
            {
                _spinStoryboard?.Stop();
            }

            if (mode == OverlayState.OutputWarning)
            {
                // Each entry restarts the arc at 0 degrees; nothing is drawn until the timer's
                // first tick.
                _arcAngle = 0;
                _timer?.Start();
            }
        }

        private void RunReveal()
        {
            _isClosing = false;
            // Passing null removes any running or held opacity animation, so the local Opacity = 0
            // below takes effect instead of being masked by a leftover dismiss value.
            BeginAnimation(OpacityProperty, null);

            Width = 40;
            Height = 40;
            PositionNearTaskbar();
            Opacity = 0;
            // The centre (20, 20) is the middle of the 40x40 window, so the overlay grows outward
            // from its centre.
            rootGrid.RenderTransform = new ScaleTransform(0.5, 0.5, 20, 20);
            Show();

            var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
            var fade = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(180)) { EasingFunction = ease };
            var scaleX = new DoubleAnimation(0.5, 1, TimeSpan.FromMilliseconds(180))
            {
                EasingFunction = ease,
            };
            var scaleY = new DoubleAnimation(0.5, 1, TimeSpan.FromMilliseconds(180))
            {
                EasingFunction = ease,
            };
            // On completion the fade's held value is swapped for a plain local Opacity of 1, so
            // later direct assignments are not overridden.
            fade.Completed += FadeAnimation_Completed;

            BeginAnimation(OpacityProperty, fade);
            rootGrid.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);
            rootGrid.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);
        }

        private void RunDismiss()
        {
            if (!IsVisible)
            {
                return;
            }

            _isClosing = true;
            BeginAnimation(OpacityProperty, null);
            // A fresh transform at full scale replaces whatever an interrupted reveal left behind,
            // so the shrink always starts from 1.
            rootGrid.RenderTransform = new ScaleTransform(1, 1, 20, 20);

            var ease = new CubicEase { EasingMode = EasingMode.EaseIn };
            var fade = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(120)) { EasingFunction = ease };
            var scaleX = new DoubleAnimation(1, 0.5, TimeSpan.FromMilliseconds(120))
            {
                EasingFunction = ease,
            };
            var scaleY = new DoubleAnimation(1, 0.5, TimeSpan.FromMilliseconds(120))
            {
                EasingFunction = ease,
            };
            // The completion handler hides the window only if no reveal has cleared _isClosing in
            // the meantime.
            fade.Completed += DismissAnimation_Completed;

            BeginAnimation(OpacityProperty, fade);
            rootGrid.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);
            rootGrid.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);
        }

        private void BuildBars()
        {
            barsCanvas.Children.Clear();
            var barWidth = 3d;
            // Spreads three bars across 24 units: the gap is 24 - 9 = 15, spacing is 7.5, and the
            // lefts are 0, 10.5 and 21, so the last bar ends exactly at 24.
            var totalGap = 24 - barWidth * 3;
            var spacing = totalGap / 2;
            for (int i = 0; i < 3; i++)
            {
                var bar = new Rectangle
                {
                    Width = barWidth,
                    Height = 3,
                    Fill = Brushes.White,
                    RadiusX = 1.5,
                    RadiusY = 1.5,
                    Opacity = 0.5,
                };
                Canvas.SetLeft(bar, i * (barWidth + spacing));
                // The value 8.5 is (20 - 3) / 2, which centres the 3-high bar in the 20-high band,
                // the same centring ApplyAudioLevel keeps.
                Canvas.SetTop(bar, 8.5);
                barsCanvas.Children.Add(bar);
                _bars[i] = bar;
            }
        }

        /// <summary>
        /// Each height is 3 plus level * 14 plus a time-based sine wobble of ±2.5 * level, clamped
        /// to 3..20 and re-centred with top (20 - h) / 2. For example, level 0.5 gives 10 ± 1.25.
        /// Opacity steps to 0.5 below 0.25, 0.8 below 0.6, and 1.0 otherwise.
        /// </summary>
        private void ApplyAudioLevel()
        {
            var level = _viewModel.AudioLevel;
            // Converts milliseconds to seconds; with the factor 5 the wobble repeats about every
            // 1.26 s.
            var time = Environment.TickCount64 / 1000.0;
            for (int index = 0; index < 3; index++)
            {
                var baseHeight = 3.0;
                var waveform = level * 14f;
                var wobble = Math.Sin(time * 5.0 + _phases[index]) * 2.5 * level;
                var height = Math.Max(baseHeight, baseHeight + waveform + wobble);
                height = Math.Min(height, 20);
                _bars[index].Height = height;
                Canvas.SetTop(_bars[index], (20 - height) / 2);
                _bars[index].Opacity = level < 0.25 ? 0.5 : level < 0.6 ? 0.8 : 1.0;
            }
        }

        private void BuildSpinAnimation()
        {
            // Slides the shimmer from -40 to 40 every 1.6 s, repeating forever once the storyboard
            // begins.
            var translate = new TranslateTransform(-40, 0);
            shimmerBorder.RenderTransform = translate;
            var animation = new DoubleAnimation
            {
                From = -40,
                To = 40,
                Duration = TimeSpan.FromSeconds(1.6),
                RepeatBehavior = RepeatBehavior.Forever,
            };
            _spinStoryboard = new Storyboard();
            _spinStoryboard.Children.Add(animation);
            Storyboard.SetTarget(animation, shimmerBorder);
            // The path goes through RenderTransform, so it depends on shimmerBorder keeping the
            // TranslateTransform set above.
            Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath("RenderTransform.X"));
        }

        private void BuildTimer()
        {
            // Ticks about 60 times a second; at 4.8 degrees per tick the arc makes one turn in 75
            // ticks, about 1.2 s.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            _timer.Tick += TimerTick;
        }

        /// <summary>
        /// Rebuilds the arc on every tick: it clears the canvas and draws a 270-degree arc of
        /// radius 17 around (20, 20), starting at _arcAngle. At angle 0 it runs clockwise in y-down
        /// coordinates from (37, 20) to (20, 3), and IsLargeArc is needed because the sweep exceeds
        /// 180 degrees.
        /// </summary>
        private void DrawOutputWarningArc()
        {
            arcCanvas.Children.Clear();
            var centerX = 40.0 / 2;
            var centerY = 40.0 / 2;
            var radius = 17.0;
            var startAngle = _arcAngle * Math.PI / 180;
            var sweepAngle = Math.PI * 1.5;
            var endAngle = startAngle + sweepAngle;
            var startX = centerX + radius * Math.Cos(startAngle);
            var startY = centerY + radius * Math.Sin(startAngle);
            var endX = centerX + radius * Math.Cos(endAngle);
            var endY = centerY + radius * Math.Sin(endAngle);
            var path = new Path
            {
                Stroke = new LinearGradientBrush(
                    Color.FromRgb(33, 150, 243),
                    Color.FromRgb(156, 39, 176),
                    new Point(0, 0),
                    new Point(1, 1)),
                StrokeThickness = 3,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
            };
            var figure = new PathFigure
            {
                StartPoint = new Point(startX, startY),
            };
            figure.Segments.Add(new ArcSegment
            {
                Point = new Point(endX, endY),
                Size = new Size(radius, radius),
                IsLargeArc = true,
                SweepDirection = SweepDirection.Clockwise,
            });
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            path.Data = geometry;
            arcCanvas.Children.Add(path);
        }

        private void SpinnerBorder_SizeChanged(object sender, System.Windows.SizeChangedEventArgs args)
        {
            // The rounded clip with radius 20 is rebuilt on every size change so it always matches
            // the border's actual size.
            spinnerBorder.Clip = new RectangleGeometry(
                new Rect(0, 0, spinnerBorder.ActualWidth, spinnerBorder.ActualHeight),
                20,
                20);
        }

        /// <summary>
        /// Events may be raised off the UI thread; Invoke runs each update synchronously on the
        /// dispatcher, blocking the raiser until it finishes. Each property name is checked
        /// independently.
        /// </summary>
        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(OverlayViewModel.DisplayMode))
            {
                Dispatcher.Invoke(() => ApplyDisplayMode(_viewModel.DisplayMode));
            }

            if (args.PropertyName == nameof(OverlayViewModel.AudioLevel))
            {
                Dispatcher.Invoke(ApplyAudioLevel);
            }

            if (args.PropertyName == nameof(OverlayViewModel.IsTranslateMode))
            {
                Dispatcher.Invoke(() => UpdateBackgroundColor(_viewModel.IsTranslateMode));
            }
        }

        private void FadeAnimation_Completed(object? sender, EventArgs args)
        {
            BeginAnimation(OpacityProperty, null);
            Opacity = 1;
        }

        private void DismissAnimation_Completed(object? sender, EventArgs args)
        {
            if (!_isClosing)
            {
                return;
            }

            BeginAnimation(OpacityProperty, null);
            Opacity = 1;
            Hide();
        }

        private void TimerTick(object? sender, EventArgs args)
        {
            // The modulo keeps the angle in [0, 360) so it does not grow without bound.
            _arcAngle = (_arcAngle + 4.8) % 360;
            DrawOutputWarningArc();
        }
    }
}
