/*
 * Presents the shared UsageStatistics history with a case-insensitive text filter. A
 * property-change notification is raised whenever the search text is set or the history collection
 * changes, so bindings re-read the data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

public sealed partial class HistoryViewModel : ViewModelBase
{
    private string _searchText = string.Empty;

    public HistoryViewModel()
    {
        // Additions and removals in the shared history raise the same notification as a search
        // edit.
        History.CollectionChanged += OnHistoryChanged;
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            SetProperty(ref _searchText, value, StringCache.Get(1849982984));
            // This runs regardless of SetProperty's result, so it fires even when the text did not
            // change.
            OnPropertyChanged(StringCache.Get(1849983841));
        }
    }

    public ObservableCollection<HistoryItem> History => UsageStatistics.GetInstance().History;

    public IEnumerable<HistoryItem> FilteredHistory
    {
        get
        {
            // An empty or whitespace-only search, such as "  ", yields the whole collection
            // itself.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                return History;
            }

            // Where is deferred, so the filter uses SearchText and History as they are at
            // enumeration time.
            return History.Where(MatchesSearch);
        }
    }

    /// <summary>
    /// A search for "cat" matches a SourceText of "Concatenate" because the comparison ignores
    /// case.
    /// </summary>
    private bool MatchesSearch(HistoryItem item) =>
        item.SourceText.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
        || item.FinalText.Contains(SearchText, StringComparison.OrdinalIgnoreCase);

    private void OnHistoryChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(StringCache.Get(1849983841));
    }
}
