/// <summary>
/// Tests UsageStatistics and the view models built on it. It covers daily and weekly sums around a
/// record just before this week's Monday, duration formatting, and history search that ignores case
/// in both source and final text. Each test calls Clear first because the statistics singleton is
/// shared.
/// </summary>
public class StatisticsTests
{
    [Fact]
    public void DictationsAreSummedForTodayAndTheWeekAndKept()
    {
        var stats = UsageStatistics.GetInstance();
        stats.Clear();
        // DayOfWeek counts Sunday as 0, so (n + 6) % 7 is the number of days since Monday: Sunday
        // gives 6 and Monday gives 0.
        var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
        stats.Record(monday.AddSeconds(-1), 100, "旧", "上周的", false, false);
        stats.Record(monday, 30, "a", "本周一", true, false);
        stats.Record(DateTime.Now, 12, "b", "今天", true, true);

        UsageStatistics.Load();
        var vm = new StatsViewModel();

        Assert.Equal(3, stats.TotalSessions);
        Assert.Equal("今天", stats.History[0].FinalText);
        Assert.Single(vm.GetTodaySessions());
        Assert.Equal(DateTime.Today == monday ? 42 : 12, vm.GetTodayDuration());
        Assert.Equal(2, vm.GetWeekSessions().Count);
        // Only this week's final texts count: 本周一 has 3 characters and 今天 has 2, which makes 5.
        Assert.Equal(5, vm.GetWeekCharacters());
        Assert.Equal("2 次", vm.LlmOptimizedText);

        vm.ClearHistory();
        Assert.Equal("-", vm.AvgDurationText);
    }

    [Theory]
    [InlineData(3720, "1小时2分")]
    [InlineData(185, "3分5秒")]
    [InlineData(12.4, "12秒")]
    public void DurationFormat(double seconds, string expected)
    {
        // 3720 s shows hours and minutes only, 185 s shows minutes and seconds, and 12.4 s drops
        // the fraction.
        Assert.Equal(expected, UsageStatistics.FormatDuration(seconds));
    }

    [Fact]
    public void HistorySearchIgnoresCaseInSourceAndFinalText()
    {
        var stats = UsageStatistics.GetInstance();
        stats.Clear();
        var vm = new HistoryViewModel();
        var changed = new List<string?>();
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        stats.Record(DateTime.Now, 1, "Hello world", "你好世界", false, false);
        stats.Record(DateTime.Now, 1, "源文本", "Final TEXT", true, false);

        vm.SearchText = "WORLD";
        Assert.Equal("你好世界", Assert.Single(vm.FilteredHistory).FinalText);
        vm.SearchText = "final text";
        Assert.Equal("源文本", Assert.Single(vm.FilteredHistory).SourceText);
        // A search of only whitespace matches both records.
        vm.SearchText = " ";
        Assert.Equal(2, vm.FilteredHistory.Count());
        Assert.Contains("FilteredHistory", changed);
    }
}
