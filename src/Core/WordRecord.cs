/*
 * Defines a dictionary entry: a word with its category and the time it was added.
 */
using System;

/// <summary>
/// 词条分类
/// </summary>
public enum PageCategory
{
    Jargon,
    UI,
    ProperNoun,
    Abbreviation,
    Other,
}

/// <summary>
/// 词典中的一个词条
/// </summary>
public sealed class WordRecord
{
    public string Word { get; set; } = string.Empty;
    public PageCategory Category { get; set; }
    public DateTime AddedAt { get; set; }
}
