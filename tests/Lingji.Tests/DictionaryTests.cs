/// <summary>
/// Tests the word list through EntryFilter and the EntryStore singleton. Entries are trimmed, kept
/// in insertion order and saved so that EntryStore.Load sees them. Filtering works by category and
/// by case-insensitive search, and blank words or words that differ only in case are rejected.
/// </summary>
public class DictionaryTests
{
    [Fact]
    public void WordsAreAddedFilteredAndDeletedAndKept()
    {
        var vm = new EntryFilter { NewWord = "  Kubernetes ", NewCategory = PageCategory.ProperNoun };
        vm.AddWord();
        vm.NewWord = "API";
        vm.NewCategory = PageCategory.Abbreviation;
        vm.AddWord();

        Assert.Equal(new[] { "Kubernetes", "API" }, EntryStore.Load().Entries.Select(e => e.Word));

        vm.SelectedCategory = PageCategory.Abbreviation;
        Assert.Equal("缩写", PageItem.FromRecord(Assert.Single(vm.FilteredEntries)).CategoryName);
        vm.SelectedCategory = null;
        vm.SearchText = "kube";
        Assert.Equal("Kubernetes", Assert.Single(vm.FilteredEntries).Word);

        vm.DeleteWord("API");
        vm.DeleteWord("Kubernetes");
        Assert.Empty(EntryStore.Load().Entries);
    }

    [Fact]
    public void EmptyOrRepeatedWordsAreNotAdded()
    {
        var store = EntryStore.Instance;
        Assert.True(store.AddWord("Lingji", PageCategory.Other));
        // Rejected as a duplicate even though the case and the category differ.
        Assert.False(store.AddWord("lingji", PageCategory.Jargon));
        Assert.False(store.AddWord("   ", PageCategory.Jargon));
        Assert.Single(store.Entries, e => e.Word == "Lingji");
        // Removed again because later tests share the store.
        store.RemoveWord("Lingji");
    }
}
