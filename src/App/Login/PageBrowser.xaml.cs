/*
 * Shows a searchable, category-filtered list of entries held by an EntryFilter, which is also the
 * data context. Each handler writes search text, a category or a new word into that filter, calls
 * its add or delete method where needed, then calls RefreshList. RefreshList rebuilds the items
 * from FilteredEntries and swaps between the list and an empty-state panel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Button = Wpf.Ui.Controls.Button;

namespace App.Login;

public sealed partial class PageBrowser : Page
{
    private readonly EntryFilter _vm = new();

    public PageBrowser()
    {
        InitializeComponent();
        DataContext = _vm;
        RefreshList();
        // Dispatcher.Invoke runs the refresh on the UI thread, so a change to the collection
        // raised from another thread can still touch the controls.
        _vm.Entries.CollectionChanged += (_, _) => Dispatcher.Invoke(RefreshList);
        Loaded += (_, _) => AdjustWindowHeight();
    }

    private void AdjustWindowHeight()
    {
        var window = Window.GetWindow(this);
        if (window == null) return;
        var chrome = 32;
        ContentGrid.MaxHeight = Math.Max(200, window.ActualHeight - chrome);
        // The cap is the window height minus 32, but never below 200: a 600-pixel window gives
        // 568, and a 150-pixel one gives 200.
        SizeChangedEventHandler onWindowSizeChanged = (_, args) => ContentGrid.MaxHeight = Math.Max(200, args.NewSize.Height - chrome);
        window.SizeChanged += onWindowSizeChanged;
        // Detaching on Unloaded keeps the window from holding this page after it is gone.
        Unloaded += (_, _) => window.SizeChanged -= onWindowSizeChanged;
    }

    private void RefreshList()
    {
        var filtered = _vm.FilteredEntries.Select(e => PageItem.FromRecord(e)).ToList();
        EntryList.ItemsSource = filtered;
        EmptyStatePanel.Visibility = filtered.Count == 0
            ? Visibility.Visible : Visibility.Collapsed;
        EntryList.Visibility = filtered.Count > 0
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        _vm.SearchText = SearchBox.Text;
        RefreshList();
    }

    private void AllChip_Click(object sender, RoutedEventArgs e)
    {
        _vm.SelectedCategory = null;
        RefreshList();
    }

    private void FilterChip_Click(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        if (btn?.Tag is string tag && Enum.TryParse<PageCategory>(tag, out var cat))
        {
            _vm.SelectedCategory = cat;
            RefreshList();
        }
    }

    private void AddCategoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The selected index maps into ChipCats, so the order of the combo box items must match
        // that array.
        if (CategoryBox != null && CategoryBox.SelectedIndex >= 0 && CategoryBox.SelectedIndex < ChipCats.Length)
            _vm.NewCategory = ChipCats[CategoryBox.SelectedIndex];
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        _vm.NewWord = NewWordBox.Text;
        _vm.AddWord();
        NewWordBox.Text = string.Empty;
        RefreshList();
    }

    private void NewWordInput_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter reuses the button path, including clearing the box.
        if (e.Key == Key.Enter) AddButton_Click(sender, e);
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        // The button's Tag carries the word to delete.
        if (btn?.Tag is string word)
        {
            _vm.DeleteWord(word);
            RefreshList();
        }
    }

    private static readonly PageCategory[] ChipCats =
    {
        PageCategory.Jargon, PageCategory.UI, PageCategory.ProperNoun
    };
}
