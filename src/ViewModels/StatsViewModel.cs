/*
 * Turns the shared UsageStatistics instance into display strings for all-time, today and this-week
 * totals, averages and the share of sessions optimized by a language model. Every text property is
 * recomputed on each read; today and week figures filter the history by timestamp through one
 * helper and then sum durations and character counts. Averages and the rate return a placeholder
 * text when there are no sessions. ClearHistory passes straight through to the statistics object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 使用统计视图模型
/// </summary>
public sealed partial class StatsViewModel : ViewModelBase
{
    private static string NumberFormat => StringCache.Get(1849983726);

    private static string EmptyText => StringCache.Get(1849983719);

    public UsageStatistics Stats => UsageStatistics.GetInstance();

    public string TotalDurationText => UsageStatistics.FormatDuration(Stats.TotalDuration);

    public string TotalCharactersText => Stats.TotalCharacters.ToString(NumberFormat);

    public string TotalSessionsText => Stats.TotalSessions.ToString(NumberFormat);

    public string TodayDurationText => UsageStatistics.FormatDuration(GetTodayDuration());

    public string TodayCharactersText => GetTodayCharacters().ToString(NumberFormat);

    public string TodaySessionsText => GetTodaySessions().Count.ToString(NumberFormat);

    public string WeekDurationText => UsageStatistics.FormatDuration(GetWeekDuration());

    public string WeekCharactersText => GetWeekCharacters().ToString(NumberFormat);

    public string WeekSessionsText => GetWeekSessions().Count.ToString(NumberFormat);

    public string AvgDurationText
    {
        get
        {
            // Returning the placeholder when there are no sessions avoids dividing the total
            // duration by zero.
            if (Stats.TotalSessions <= 0)
                return EmptyText;

            return UsageStatistics.FormatDuration(Stats.TotalDuration / Stats.TotalSessions);
        }
    }

    public string AvgCharactersText
    {
        get
        {
            if (Stats.TotalSessions <= 0)
                return EmptyText;

            return (Stats.TotalCharacters / Stats.TotalSessions).ToString(NumberFormat);
        }
    }

    /// <summary>
    /// 经过大模型优化的次数
    /// </summary>
    public string LlmOptimizedText
    {
        get
        {
            return Stats.History.Count(h => h.IsLlmOptimized).ToString(NumberFormat) + StringCache.Get(1849983740);
        }
    }

    /// <summary>
    /// 经过大模型优化的比例
    /// </summary>
    public string LlmOptimizedRateText
    {
        get
        {
            if (Stats.TotalSessions == 0)
                return EmptyText;

            // The cast to double makes the division fractional, so 3 optimized items out of 12
            // sessions give 25 rather than 0 before scaling.
            double rate = (double)Stats.History.Count(h => h.IsLlmOptimized) / Stats.TotalSessions * 100d;
            return rate.ToString(StringCache.Get(1849986760)) + StringCache.Get(1849983731);
        }
    }

    public List<HistoryItem> GetTodaySessions() => SessionsSince(DateTime.Today);

    public double GetTodayDuration() => GetTodaySessions().Sum(h => h.Duration);

    public int GetTodayCharacters() => GetTodaySessions().Sum(h => h.Characters);

    /// <summary>
    /// 本周（自周一 0 点起）的听写
    /// </summary>
    public List<HistoryItem> GetWeekSessions() =>
        SessionsSince(DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)));

    public double GetWeekDuration() => GetWeekSessions().Sum(h => h.Duration);

    public int GetWeekCharacters() => GetWeekSessions().Sum(h => h.Characters);

    public void ClearHistory() => Stats.Clear();

    /// <summary>
    /// The start is inclusive and compared against each item's timestamp; today uses midnight,
    /// while the week start steps back ((DayOfWeek + 6) % 7) days to Monday, so Wednesday (3) goes
    /// back 2 days and Sunday (0) goes back 6.
    /// </summary>
    private List<HistoryItem> SessionsSince(DateTime start) => Stats.History.Where(h => h.Timestamp >= start).ToList();
}
