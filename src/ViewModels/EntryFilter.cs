/*
 * Binds the dictionary page to EntryStore's shared entries, filters them by category and search
 * text, and adds or deletes words through the store.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// 词典页视图模型：搜索、分类筛选、添加与删除
/// </summary>
public sealed class EntryFilter
{
    public ObservableCollection<WordRecord> Entries => EntryStore.Instance.Entries;

    public string SearchText { get; set; } = string.Empty;

    public PageCategory? SelectedCategory { get; set; }

    public string NewWord { get; set; } = string.Empty;

    public PageCategory NewCategory { get; set; }

    /// <summary>
    /// Recomputed on each read; a blank search trims to empty, which every word contains, so only
    /// the category filter applies.
    /// </summary>
    public IEnumerable<WordRecord> FilteredEntries => Entries.Where(e =>
        (SelectedCategory is null || e.Category == SelectedCategory)
        && e.Word.Contains(SearchText.Trim(), StringComparison.OrdinalIgnoreCase));

    public void AddWord()
    {
        // NewWord is cleared only when the store accepts the word, so a rejected word stays in
        // place for editing.
        if (EntryStore.Instance.AddWord(NewWord, NewCategory))
            NewWord = string.Empty;
    }

    public void DeleteWord(string word) => EntryStore.Instance.RemoveWord(word);
}

/// <summary>
/// 词典列表中显示的一行
/// </summary>
public sealed record PageItem(string Word, string CategoryName)
{
    public static PageItem FromRecord(WordRecord record) => new(record.Word, record.Category switch
    {
        PageCategory.Jargon => "术语",
        PageCategory.UI => "界面",
        PageCategory.ProperNoun => "专有名词",
        PageCategory.Abbreviation => "缩写",
        _ => "其他",
    });
}
