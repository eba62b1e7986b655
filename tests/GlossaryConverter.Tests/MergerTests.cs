/*
 * Tests entry merging in two ways: through DuplicateHandler, which groups entries by a term in the
 * language field passed to Open, and through Merger directly in single mode. The Entry helper
 * gives one author for both creation and modification, an optional Subject field and one language
 * per distinct name. Each term carries a Note field with the same value, so the duplicate-field
 * rule is exercised.
 */
using System.Collections.Generic;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Xunit;

public class MergerTests
{
    static GlossaryEntry Entry(string subject, string created, string modified, string by, params (string lang, string term)[] terms)
    {
        var entry = new GlossaryEntry { History = new GlossaryHistory { CreationDate = created, CreationName = by, ModificationDate = modified, ModificationName = by } };
        if (subject != null) entry.Fields.Add(new GlossaryField("Subject", subject));
        foreach (var (lang, text) in terms)
        {
            // Terms of one language name collect under a single GlossaryLanguage, so the second
            // entry gets two English terms.
            var language = entry.Languages.Find(l => l.Name == lang);
            if (language == null) entry.Languages.Add(language = new GlossaryLanguage(null, lang));
            var term = new GlossaryTerm(text);
            term.Fields.Add(new GlossaryField("Note", "n"));
            language.Terms.Add(term);
        }
        return entry;
    }

    // Merging files on the English term: DuplicateHandler keeps the entries in SQLite and
    // merges an entry that shares a term into the one stored.
    [Fact]
    public void EntriesSharingAMergeTermBecomeOne()
    {
        var handler = new DuplicateHandler();
        // English is the merge key: the first two entries share car and merge, while the third
        // shares no English term and stays apart.
        handler.Open(new FieldDefinition("English", FieldDefinition.tFieldType.Language));
        handler.AddEntry(Entry("Cars", "2020-01-01T00:00:00", "2020-02-01T00:00:00", "anna", ("English", "car"), ("German", "Auto")));
        handler.AddEntry(Entry("Trucks", "2019-01-01T00:00:00", "2021-01-01T00:00:00", "bob", ("English", "car"), ("English", "automobile"), ("French", "voiture")));
        handler.AddEntry(Entry(null, "2020-01-01T00:00:00", "2020-01-01T00:00:00", "anna", ("English", "house")));
        // Entries are read back only after StartEntryRetrieval, one at a time until GetNextEntry
        // returns null; Close ends the session.
        handler.StartEntryRetrieval();
        var entries = new List<GlossaryEntry>();
        for (GlossaryEntry e; (e = handler.GetNextEntry()) != null;) entries.Add(e);
        handler.Close();

        Assert.Equal(2, entries.Count);
        var merged = entries[0];
        // The merged entry keeps the first entry's language order and appends French; car is kept
        // once and automobile follows it.
        Assert.Equal(new[] { "English", "German", "French" }, merged.Languages.Select(l => l.Name));
        Assert.Equal(new[] { "car", "automobile" }, merged.Languages[0].Terms.Select(t => t.Text));
        // the same term field value is kept once; another value of a field is kept below it
        Assert.Single(merged.Languages[0].Terms[0].Fields);
        Assert.Empty(merged.Languages[0].Terms[0].Fields[0].Fields);
        Assert.Equal(("Cars", "Trucks"), (merged.Fields.Single().Value, merged.Fields[0].Fields.Single().Value));
        // earliest creation, latest modification
        Assert.Equal(("2019-01-01T00:00:00", "bob", "2021-01-01T00:00:00", "bob"),
            (merged.History.CreationDate, merged.History.CreationName, merged.History.ModificationDate, merged.History.ModificationName));
        Assert.Equal("house", entries[1].Languages[0].Terms.Single().Text);
    }

    // Single mode: a field keeps its first value.
    [Fact]
    public void SingleModeKeepsTheFirstValue()
    {
        var entry = Entry("Cars", null, null, null, ("English", "car"));
        // Merger(true) merges into the first entry and returns it; the second Subject value is
        // dropped rather than nested below the first, while the second entry's terms are still
        // added.
        var result = new Merger(true).MergeEntries(entry, Entry("Trucks", null, null, null, ("English", "auto")));
        Assert.Same(entry, result);
        Assert.Empty(entry.Fields.Single().Fields);
        Assert.Equal(new[] { "car", "auto" }, entry.Languages.Single().Terms.Select(t => t.Text));
    }
}
