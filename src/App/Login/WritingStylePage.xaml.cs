/*
 * Lets the signed-in user pick a writing style, either from a built-in list fetched from the
 * backend or from custom styles managed through BackendClient. On load the page caps its scrollers
 * to the window height, fetches the built-in list, then reconciles the saved selection and renders
 * the custom cards, in that order. The chosen style is held only in AppSettings.WritingStyleKey:
 * built-in cards carry their key in Tag, custom cards carry a StringCache prefix plus their id,
 * and UpdateSelection outlines each card whose Tag equals the saved key. Custom styles are
 * created, edited and deleted through a modal dialog built in code, and each success is followed
 * by a reload and re-render.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace App.Login
{
    public sealed partial class WritingStylePage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Stays null until a fetch succeeds, and Deserialize can also leave it null for a JSON
        /// null body; readers use ?. so a missing list falls back to "ghost" as the selected key.
        /// </summary>
        private List<WritingStyleItem>? builtInStyles;
        /// <summary>
        /// The single client used for the built-in style request; each request message is built
        /// fresh, so the bearer header is set per request rather than on the client.
        /// </summary>
        private readonly HttpClient httpClient = new();
        private bool showBuiltIn = true; // true = 内置风格, false = 自定义风格

        /// <summary>
        /// Quota notifications are subscribed here and removed in OnUnloaded, so the banner only
        /// reacts while the page is attached.
        /// </summary>
        public WritingStylePage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            AppHost.Instance.SubscribeQuotaExhausted(OnQuotaExhausted);
        }

        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            AppHost.Instance.UnsubscribeQuotaExhausted(OnQuotaExhausted);
        }

        private void OnQuotaExhausted()
        {
            // Dispatcher.Invoke runs the banner change on the page's UI thread, so the visibility
            // update is valid even if the quota event is raised from another thread.
            Dispatcher.Invoke(ShowQuotaBanner);
        }

        private void ShowQuotaBanner()
        {
            quotaBanner.Visibility = System.Windows.Visibility.Visible;
        }

        private async void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // GetWindow returns null when the page is not hosted in a window; the height cap and
            // resize tracking are then skipped.
            var win = System.Windows.Window.GetWindow(this);
            if (win is not null)
            {
                ApplyMaxHeight(win.ActualHeight);
                win.SizeChanged += OnWindowSizeChanged;
                // The lambda captures this window, so the same handler is detached from it on
                // unload and a window that outlives the page stops resizing its scrollers.
                Unloaded += (_, _) => win.SizeChanged -= OnWindowSizeChanged;
            }
            // The fetch must finish first: EnsureSelectedStyleAsync falls back to the first
            // built-in key, which exists only once builtInStyles is filled.
            await FetchStylesAsync();
            await EnsureSelectedStyleAsync();
        }

        private void OnWindowSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            ApplyMaxHeight(e.NewSize.Height);
        }

        private void ApplyMaxHeight(double windowHeight)
        {
            // Leaves 32 units of room and never goes below 200, so a 600-high window gives 568
            // while a 180-high window still gives 200.
            double mh = System.Math.Max(200, windowHeight - 32);
            builtInScroller.MaxHeight = mh;
            customScroller.MaxHeight = mh;
        }

        private async Task FetchStylesAsync()
        {
            var token = AppSettings.GetInstance().AuthToken;
            // Without a token nothing is requested: the loading panel stays up with a message and
            // no spinner, and the content grid stays hidden until a later load.
            if (string.IsNullOrEmpty(token))
            {
                contentGrid.Visibility = System.Windows.Visibility.Collapsed;
                loadingPanel.Visibility = System.Windows.Visibility.Visible;
                loadingText.Text = StringCache.Get(1849996773);
                if (loadingPanel.Children[0] is Wpf.Ui.Controls.ProgressRing ring)
                    ring.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            contentGrid.Visibility = System.Windows.Visibility.Collapsed;
            loadingPanel.Visibility = System.Windows.Visibility.Visible;
            loadingText.Text = StringCache.Get(1849996766);
            if (loadingPanel.Children[0] is Wpf.Ui.Controls.ProgressRing spinner)
                spinner.Visibility = System.Windows.Visibility.Visible;

            // Stays false on a non-success status or any exception, so both cases reach the same
            // warning box below.
            bool loaded = false;
            try
            {
                var baseUrl = AppSettings.GetInstance().BackendUrl.TrimEnd('/');
                var request = new HttpRequestMessage(HttpMethod.Get,
                    $"{baseUrl}/api/v1/writing-styles");
                if (!string.IsNullOrEmpty(token))
                    request.Headers.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                var response = await httpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // Snake-case naming maps JSON fields such as "sort_order" onto the record's
                    // SortOrder property.
                    var options = new System.Text.Json.JsonSerializerOptions
                        { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.SnakeCaseLower };
                    builtInStyles = System.Text.Json.JsonSerializer.Deserialize<List<WritingStyleItem>>(json, options);
                    RenderBuiltInStyles();
                    loaded = true;
                }
            }
            catch { }
            if (!loaded)
                System.Windows.MessageBox.Show("写作风格加载失败，请稍后重试", StringCache.Get(1849998025), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            // Runs whether or not the fetch succeeded, so the content grid is always shown again
            // and the custom tab stays usable after a failure.
            contentGrid.Visibility = System.Windows.Visibility.Visible;
            loadingPanel.Visibility = System.Windows.Visibility.Collapsed;
            quotaBanner.Visibility = AppSettings.GetInstance().IsQuotaExhausted ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // A saved key with the custom prefix opens the custom tab, since custom card tags and
            // new-style keys are built from that same prefix.
            showBuiltIn = !AppSettings.GetInstance().WritingStyleKey.StartsWith(StringCache.Get(1849985988));
            UpdateTabs();
            UpdateSelection();
        }

        private async Task EnsureSelectedStyleAsync()
        {
            var token = AppSettings.GetInstance().AuthToken;
            if (string.IsNullOrEmpty(token)) return;

            // The reload result gates the fallback below, so the saved custom selection is only
            // discarded when the style list was actually refreshed.
            bool reloaded = await BackendClient.GetInstance().ReloadStylesAsync();

            string saved = AppSettings.GetInstance().WritingStyleKey;
            if (saved.StartsWith(StringCache.Get(1849985988)))
            {
                // Takes the text from index 7 onward as the id handed to FindStyle.
                string id = saved[7..];
                var item = BackendClient.GetInstance().FindStyle(id);
                // A custom id that is missing after a successful reload is replaced by the first
                // built-in key, or "ghost" when no built-in list is loaded.
                if (item is null && reloaded)
                    AppSettings.GetInstance().WritingStyleKey = builtInStyles?.FirstOrDefault()?.Key ?? "ghost";
            }

            // The upgrade badge is shown only to users whose IsVip flag is false.
            upgradeBadge.Visibility = AppSettings.GetInstance().IsVip ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // Rendering the custom cards also reapplies the selection outline, which covers a key
            // changed by the fallback above.
            RenderCustomStyles();
        }

        private void RenderBuiltInStyles()
        {
            // Clearing first makes repeated fetches replace the cards instead of appending
            // duplicates.
            builtInStylesPanel.Children.Clear();
            if (builtInStyles is null) return;

            foreach (var s in builtInStyles)
            {
                // Tag holds the style key that OnBuiltInCardClick saves and UpdateSelection
                // compares against.
                var card = new System.Windows.Controls.Border
                {
                    Padding = new System.Windows.Thickness(14),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    CornerRadius = new System.Windows.CornerRadius(8),
                    Background = (System.Windows.Media.Brush)FindResource("brCard"),
                    Tag = s.Key,
                    Margin = new System.Windows.Thickness(0, 0, 0, 6),
                };
                // Built-in cards contain no buttons, so this handler needs no check for clicks on
                // child controls.
                card.PreviewMouseLeftButtonDown += OnBuiltInCardClick;

                var inner = new System.Windows.Controls.StackPanel();
                inner.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = s.Name,
                    FontSize = 13,
                    FontWeight = System.Windows.FontWeights.SemiBold,
                });
                var desc = new System.Windows.Controls.TextBlock
                {
                    Text = s.Description,
                    FontSize = 11,
                    Opacity = 0.5,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    Margin = new System.Windows.Thickness(0, 2, 0, 0),
                };
                inner.Children.Add(desc);

                card.Child = inner;
                builtInStylesPanel.Children.Add(card);
            }
        }

        private void RenderCustomStyles()
        {
            customStylesPanel.Children.Clear();
            // The list comes from BackendClient's cached state, so callers reload it before
            // re-rendering after a change.
            var styles = BackendClient.GetInstance().GetStyles();

            // With no custom styles only the empty-state text is shown, and the early return skips
            // the selection pass because there are no cards to outline.
            if (styles.Count == 0)
            {
                emptyCustomText.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            emptyCustomText.Visibility = System.Windows.Visibility.Collapsed;

            foreach (var d in styles)
            {
                // The prefixed Tag keeps custom keys in the same AppSettings field as built-in
                // keys while letting the prefix check tell them apart.
                var card = new System.Windows.Controls.Border
                {
                    Padding = new System.Windows.Thickness(14),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    CornerRadius = new System.Windows.CornerRadius(8),
                    Background = (System.Windows.Media.Brush)FindResource("brCard"),
                    Tag = StringCache.Get(1849985988) + d.Id,
                    Margin = new System.Windows.Thickness(0, 0, 0, 6),
                };

                var inner = new System.Windows.Controls.StackPanel();
                var headerRow = new System.Windows.Controls.DockPanel();
                var nameText = new System.Windows.Controls.TextBlock
                {
                    Text = d.Name,
                    FontSize = 13,
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                };

                var btnPanel = new System.Windows.Controls.StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                };
                var btnEdit = new System.Windows.Controls.Button
                {
                    Content = StringCache.Get(1849996544),
                    FontSize = 11,
                    Padding = new System.Windows.Thickness(8, 2, 8, 2),
                    Margin = new System.Windows.Thickness(4, 0, 0, 0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                // Each loop pass has its own d, so this handler edits the style of the card it was
                // built for; cancelling the dialog returns null and leaves everything unchanged.
                btnEdit.Click += async (_, _) =>
                {
                    var result = ShowStyleDialog(d.Name, d.Prompt);
                    if (result is null) return;
                    if (await BackendClient.GetInstance().UpdateStyleAsync(d.Id, result.Value.Item1, result.Value.Item2))
                    {
                        await BackendClient.GetInstance().ReloadStylesAsync();
                        RenderCustomStyles();
                    }
                    else
                        System.Windows.MessageBox.Show(StringCache.Get(1849998052), StringCache.Get(1849998025), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                };

                var btnDelete = new System.Windows.Controls.Button
                {
                    Content = "删除",
                    FontSize = 11,
                    Padding = new System.Windows.Thickness(8, 2, 8, 2),
                    Margin = new System.Windows.Thickness(4, 0, 0, 0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                // A Yes answer is required before the backend delete is attempted.
                btnDelete.Click += async (_, _) =>
                {
                    if (System.Windows.MessageBox.Show("确认删除？", "确认", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes) return;
                    if (await BackendClient.GetInstance().DeleteStyleAsync(d.Id))
                    {
                        // If the deleted style was the saved choice, the key falls back to the
                        // first built-in style or "ghost" before the list is reloaded.
                        if (AppSettings.GetInstance().WritingStyleKey == StringCache.Get(1849985988) + d.Id)
                            AppSettings.GetInstance().WritingStyleKey = builtInStyles?.FirstOrDefault()?.Key ?? "ghost";
                        await BackendClient.GetInstance().ReloadStylesAsync();
                        RenderCustomStyles();
                    }
                    else
                        System.Windows.MessageBox.Show("删除失败", StringCache.Get(1849998025), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                };

                btnPanel.Children.Add(btnEdit);
                btnPanel.Children.Add(btnDelete);
                // The button panel is added first and docked right, so the name text, added last,
                // fills the remaining width on the left.
                System.Windows.Controls.DockPanel.SetDock(btnPanel, System.Windows.Controls.Dock.Right);

                headerRow.Children.Add(btnPanel);
                headerRow.Children.Add(nameText);

                // Long prompts are cut to 60 characters plus an ellipsis: a 75-character prompt
                // shows its first 60, while one of exactly 60 is shown whole.
                string descText = d.Prompt.Length > 60 ? d.Prompt[..60] + "…" : d.Prompt;
                var desc = new System.Windows.Controls.TextBlock
                {
                    Text = descText,
                    FontSize = 11,
                    Opacity = 0.5,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    Margin = new System.Windows.Thickness(0, 4, 0, 0),
                };

                inner.Children.Add(headerRow);
                inner.Children.Add(desc);
                card.Child = inner;

                // Click to select
                card.PreviewMouseLeftButtonDown += OnCustomCardClick;

                customStylesPanel.Children.Add(card);
            }

            // The rebuilt cards start with no outline, so the saved selection is reapplied after
            // each render.
            UpdateSelection();
        }

        private void OnBuiltInTabClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showBuiltIn = true;
            UpdateTabs();
        }
        private void OnCustomTabClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showBuiltIn = false;
            UpdateTabs();
        }
        /// <summary>
        /// Only the active tab gets the card brush, and only its scroller is visible, so one list
        /// shows at a time.
        /// </summary>
        private void UpdateTabs()
        {
            var brand = (System.Windows.Media.Brush)FindResource("brCard");

            builtInTab.Background = showBuiltIn ? brand : System.Windows.Media.Brushes.Transparent;
            customTab.Background = !showBuiltIn ? brand : System.Windows.Media.Brushes.Transparent;

            builtInScroller.Visibility = showBuiltIn ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            customScroller.Visibility = !showBuiltIn ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void OnBuiltInCardClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Without an auth token, card clicks do not change the selection.
            if (string.IsNullOrEmpty(AppSettings.GetInstance().AuthToken)) return;
            if (sender is System.Windows.FrameworkElement fe && fe.Tag is string key)
            {
                AppSettings.GetInstance().WritingStyleKey = key;
                UpdateSelection();
            }
        }

        private void OnCustomCardClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(AppSettings.GetInstance().AuthToken)) return;
            // Walks up from the element actually pressed; finding any Button on the way means the
            // press was meant for Edit or Delete, so the card selection is skipped.
            var fe = e.OriginalSource as System.Windows.FrameworkElement;
            while (fe is not null)
            {
                if (fe is System.Windows.Controls.Button) return;
                fe = System.Windows.Media.VisualTreeHelper.GetParent(fe) as System.Windows.FrameworkElement;
            }

            if (sender is System.Windows.FrameworkElement el && el.Tag is string key)
            {
                AppSettings.GetInstance().WritingStyleKey = key;
                UpdateSelection();
            }
        }

        private void UpdateSelection()
        {
            string saved = AppSettings.GetInstance().WritingStyleKey;
            // The highlight colour comes from a StringCache string parsed by ColorConverter; one
            // brush is shared by every outlined card in this pass.
            var active = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(StringCache.Get(1849997439)));
            var inactive = System.Windows.Media.Brushes.Transparent;

            foreach (var child in builtInStylesPanel.Children)
            {
                if (child is System.Windows.Controls.Border b && b.Tag is string k)
                {
                    // Every card is restyled on each pass, so the previously selected card loses
                    // its 2-unit outline when another key is saved.
                    b.BorderBrush = k == saved ? active : inactive;
                    b.BorderThickness = k == saved ? new(2) : new(0);
                }
            }
            foreach (var child in customStylesPanel.Children)
            {
                if (child is System.Windows.Controls.Border b && b.Tag is string k)
                {
                    b.BorderBrush = k == saved ? active : inactive;
                    b.BorderThickness = k == saved ? new(2) : new(0);
                }
            }
        }

        private async void OnAddClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // When cwy returns false an information box is shown and the create dialog never
            // opens.
            if (!BackendClient.GetInstance().cwy())
            {
                System.Windows.MessageBox.Show(StringCache.Get(1849997889), StringCache.Get(1849997898), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }

            var result = ShowStyleDialog(null, null);
            if (result is null) return;

            // The add button is disabled while the create call is awaited, so it cannot start a
            // second create in the meantime.
            addButton.IsEnabled = false;
            var item = await BackendClient.GetInstance().CreateStyleAsync(result.Value.Item1, result.Value.Item2);
            addButton.IsEnabled = true;

            if (item is not null)
            {
                await BackendClient.GetInstance().ReloadStylesAsync();
                RenderCustomStyles();
                // The new style becomes the saved choice after the re-render; the extra
                // UpdateSelection call is needed because RenderCustomStyles outlined the card
                // using the previous key.
                AppSettings.GetInstance().WritingStyleKey = string.Concat(StringCache.Get(1849985988), item.Id);
                UpdateSelection();
            }
            else
                System.Windows.MessageBox.Show(StringCache.Get(1849997824), StringCache.Get(1849998025), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }

        private void OnOpenOptionsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The as cast yields null for any window that is not MainWindow, and then nothing
            // happens.
            var win = System.Windows.Window.GetWindow(this) as MainWindow;
            win?.NavigateToOptions();
        }

        /// <summary>
        /// Returns the trimmed name and body when OK is pressed, or null on Cancel or when the
        /// window is closed; a non-null name gives the edit title, so edit and create share this
        /// dialog.
        /// </summary>
        private (string, string)? ShowStyleDialog(string? name, string? body)
        {
            var win = new System.Windows.Window
            {
                Title = name is not null ? StringCache.Get(1849996493) : StringCache.Get(1849996512),
                Width = 460,
                Height = 380,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                Owner = System.Windows.Window.GetWindow(this),
                ResizeMode = System.Windows.ResizeMode.NoResize,
            };

            var panel = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(20) };
            panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = StringCache.Get(1849996502),
                FontSize = 12,
                FontWeight = System.Windows.FontWeights.Medium,
                Margin = new System.Windows.Thickness(0, 0, 0, 4),
            });
            var nameBox = new System.Windows.Controls.TextBox
            {
                Text = name ?? string.Empty,
                FontSize = 13,
                Padding = new System.Windows.Thickness(8, 6, 8, 6),
            };
            panel.Children.Add(nameBox);

            panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = StringCache.Get(1849996461),
                FontSize = 12,
                FontWeight = System.Windows.FontWeights.Medium,
                Margin = new System.Windows.Thickness(0, 12, 0, 4),
            });
            var descBox = new System.Windows.Controls.TextBox
            {
                Text = body ?? string.Empty,
                FontSize = 13,
                AcceptsReturn = true,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Height = 150,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                Padding = new System.Windows.Thickness(8, 6, 8, 6),
            };
            panel.Children.Add(descBox);

            var btnPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new System.Windows.Thickness(0, 16, 0, 0),
            };
            var cancelBtn = new System.Windows.Controls.Button
            {
                Content = StringCache.Get(1849996472),
                Padding = new System.Windows.Thickness(20, 6, 20, 6),
                Margin = new System.Windows.Thickness(0, 0, 8, 0),
            };
            var okBtn = new System.Windows.Controls.Button
            {
                Content = StringCache.Get(1849996431),
                Padding = new System.Windows.Thickness(20, 6, 20, 6),
            };
            // Closing without setting DialogResult makes ShowDialog return false, which the caller
            // sees as null.
            cancelBtn.Click += (_, _) => win.Close();
            // Setting DialogResult to true closes a modal window, so the Close call that follows
            // has no further effect.
            okBtn.Click += (_, _) =>
            {
                win.DialogResult = true;
                win.Close();
            };
            btnPanel.Children.Add(cancelBtn);
            btnPanel.Children.Add(okBtn);
            panel.Children.Add(btnPanel);

            win.Content = panel;

            // Empty or whitespace-only input is not rejected: it comes back as empty strings after
            // Trim.
            if (win.ShowDialog() == true)
                return (nameBox.Text.Trim(), descBox.Text.Trim());

            return null;
        }

        /// <summary>
        /// Deserialized from the snake_case response; Key goes into each built-in card's Tag, while
        /// Name and Description fill the card text.
        /// </summary>
        private sealed record WritingStyleItem(string Key, string Name, string Description, string Icon, int SortOrder);
    }
}
