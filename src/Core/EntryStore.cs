/*
 * Keeps WordRecord entries in an observable collection, with the store built on first access by
 * Load. The data file lives in the user's application data folder. Indented JSON with enums
 * written as names is used.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

public sealed partial class EntryStore : INotifyPropertyChanged
{
    /// <summary>
    /// The instance comes from Load, not from a constructor call.
    /// </summary>
    private static readonly Lazy<EntryStore> _instance = new(Load);
    private static readonly string _dataFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        StringCache.Get(1849987609));
    /// <summary>
    /// Static initializers run in textual order, so this must stay after _dataFolder, which it
    /// combines.
    /// </summary>
    private static readonly string _dataFile = Path.Combine(_dataFolder, StringCache.Get(1849986722));
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private ObservableCollection<WordRecord> _entries = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    [JsonPropertyName("entries")]
    public ObservableCollection<WordRecord> Entries
    {
        get => _entries;
        // Assignment swaps the collection reference without raising PropertyChanged.
        set => _entries = value;
    }
}
