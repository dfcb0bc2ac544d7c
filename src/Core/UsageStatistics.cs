/*
 * Keeps the dictation history as an observable list, newest first, saved as JSON in the user's
 * roaming application data folder. Load replaces the list with the file's contents, and Record and
 * Clear change it and rewrite the whole file. Each of these raises PropertyChanged, so the totals,
 * which are recomputed from History on every read, refresh in bound views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;

/// <summary>
/// 一次完成的听写
/// </summary>
public sealed class HistoryItem
{
    public DateTime Timestamp { get; set; }
    public double Duration { get; set; }
    public int Characters { get; set; }
    public string SourceText { get; set; } = string.Empty;
    public string FinalText { get; set; } = string.Empty;
    public bool IsLlmOptimized { get; set; }
    public bool IsTranslation { get; set; }
}

/// <summary>
/// 使用统计与历史记录，保存在 %AppData%\Lingji\statistics.json
/// </summary>
public sealed class UsageStatistics : INotifyPropertyChanged
{
    private static readonly string _dataFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lingji", "statistics.json");
    private static readonly UsageStatistics _instance = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    public static UsageStatistics GetInstance() => _instance;

    /// <summary>
    /// 启动时从文件载入历史记录
    /// </summary>
    public static void Load()
    {
        List<HistoryItem>? items = null;
        // A missing file, or one that is not valid JSON, leaves items null and the history empty;
        // other I/O errors are not caught.
        try
        {
            if (File.Exists(_dataFile))
                items = JsonSerializer.Deserialize<List<HistoryItem>>(File.ReadAllText(_dataFile));
        }
        catch (JsonException)
        {
        }
        // The collection is cleared and refilled rather than replaced, so bindings to History stay
        // attached.
        _instance.History.Clear();
        foreach (var item in items ?? new List<HistoryItem>())
            _instance.History.Add(item);
        _instance.OnChanged();
    }

    /// <summary>
    /// 历史记录，最新的在前
    /// </summary>
    public ObservableCollection<HistoryItem> History { get; } = new();

    public double TotalDuration => History.Sum(h => h.Duration);

    public int TotalCharacters => History.Sum(h => h.Characters);

    public int TotalSessions => History.Count;

    public static string FormatDuration(double seconds)
    {
        // Seconds are rounded first: 3725.4 prints 1小时2分, 65 prints 1分5秒, and 59.6 rounds to 60
        // and prints 1分0秒. Hours come from TotalHours, so 25 hours prints 25小时.
        var time = TimeSpan.FromSeconds(Math.Round(seconds));
        if (time.TotalHours >= 1)
            return $"{(int)time.TotalHours}小时{time.Minutes}分";
        if (time.TotalMinutes >= 1)
            return $"{time.Minutes}分{time.Seconds}秒";
        return $"{time.Seconds}秒";
    }

    /// <summary>
    /// 记录一次完成的听写
    /// </summary>
    public void Record(DateTime time, double durationSeconds, string sourceText, string finalText, bool isLlmOptimized, bool isTranslation)
    {
        // Characters counts the UTF-16 code units of the final text.
        History.Insert(0, new HistoryItem
        {
            Timestamp = time,
            Duration = durationSeconds,
            Characters = finalText.Length,
            SourceText = sourceText,
            FinalText = finalText,
            IsLlmOptimized = isLlmOptimized,
            IsTranslation = isTranslation,
        });
        Save();
    }

    public void Clear()
    {
        History.Clear();
        Save();
    }

    private void Save()
    {
        // The folder is created on every save so the first Record works before the folder exists.
        Directory.CreateDirectory(Path.GetDirectoryName(_dataFile)!);
        File.WriteAllText(_dataFile, JsonSerializer.Serialize(History));
        OnChanged();
    }

    private void OnChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
}
