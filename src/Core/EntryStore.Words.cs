/*
 * Loads the user's word dictionary from its JSON file and keeps the file current by rewriting all
 * of it after each successful add or remove. Added words are trimmed and rejected when empty or
 * already present ignoring case. Removal matches the exact stored word.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

public sealed partial class EntryStore
{
    public static EntryStore Instance => _instance.Value;

    /// <summary>
    /// 从词典文件读取；文件不存在或损坏时为空词典
    /// </summary>
    public static EntryStore Load()
    {
        try
        {
            if (File.Exists(_dataFile))
                return JsonSerializer.Deserialize<EntryStore>(File.ReadAllText(_dataFile), _jsonOptions) ?? new EntryStore();
        }
        catch (JsonException)
        {
        }
        return new EntryStore();
    }

    /// <summary>
    /// 添加词条；空词或已有的词不添加
    /// </summary>
    public bool AddWord(string word, PageCategory category)
    {
        word = word.Trim();
        // The duplicate check ignores case: adding "API" when "api" exists returns false.
        if (word.Length == 0 || Entries.Any(e => string.Equals(e.Word, word, StringComparison.OrdinalIgnoreCase)))
            return false;

        Entries.Add(new WordRecord { Word = word, Category = category, AddedAt = DateTime.Now });
        Save();
        return true;
    }

    public void RemoveWord(string word)
    {
        // This match is exact and case-sensitive, unlike the check in AddWord, and only the first
        // match is removed.
        var entry = Entries.FirstOrDefault(e => e.Word == word);
        if (entry is null)
            return;

        Entries.Remove(entry);
        Save();
    }

    private void Save()
    {
        Directory.CreateDirectory(_dataFolder);
        File.WriteAllText(_dataFile, JsonSerializer.Serialize(this, _jsonOptions));
    }
}
