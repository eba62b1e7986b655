/*
 * Checks that GlossaryEntry.Serialize and DeSerialize round-trip a nested entry: entry fields with
 * subfields, empty and null field values, language fields, and terms with and without history. The
 * copy is rebuilt from the text, so it shares no lists with the original. Serializing a fresh copy
 * must give back the same text.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Xunit;

public class GlossaryEntryTests
{
    // DuplicateHandler keeps entries as Serialize() text and reads them back with DeSerialize;
    // MultiBilingualWriter uses the same pair for deep copies.
    [Fact]
    public void SerializeRoundTripGivesAnIndependentFullCopy()
    {
        // Only two history values are set, so the unset CreationName must come back null, not
        // empty.
        var entry = new GlossaryEntry { History = new GlossaryHistory { CreationDate = "2021-05-04T10:00:00", ModificationName = "bob" } };
        var subject = new GlossaryField("Subject", "law & <order>");
        // Markup characters, edge spaces and a CRLF check that values are escaped and kept
        // exactly, neither trimmed nor normalised.
        subject.Fields.Add(new GlossaryField("Source", " line 1\r\nline 2 "));
        entry.Fields.Add(subject);
        entry.Fields.Add(new GlossaryField("Empty", ""));
        var language = new GlossaryLanguage("EN-GB", "English");
        language.Fields.Add(new GlossaryField("Usage", "\"formal\""));
        language.Terms.Add(new GlossaryTerm("house") { History = new GlossaryHistory { CreationName = "anna" } });
        language.Terms.Add(new GlossaryTerm("home"));
        // A null value must stay null after the round trip, distinct from the empty value of the
        // Empty field.
        language.Terms[1].Fields.Add(new GlossaryField("Gender", null));
        entry.Languages.Add(language);

        string xml = entry.Serialize();
        var copy = GlossaryEntry.DeSerialize(xml);
        copy.Languages[0].Terms.Clear();

        Assert.Equal(2, entry.Languages[0].Terms.Count);
        Assert.Equal(xml, GlossaryEntry.DeSerialize(xml).Serialize());
        Assert.Equal("law & <order>", copy.Fields[0].Value);
        Assert.Equal(" line 1\r\nline 2 ", copy.Fields[0].Fields[0].Value);
        Assert.Equal("", copy.Fields[1].Value);
        Assert.Equal("bob", copy.History.ModificationName);
        Assert.Null(copy.History.CreationName);
        Assert.Equal("\"formal\"", copy.Languages[0].Fields[0].Value);
        var again = GlossaryEntry.DeSerialize(xml).Languages[0];
        Assert.Equal(("EN-GB", "English", "anna"), (again.Code, again.Name, again.Terms[0].History.CreationName));
        Assert.Null(again.Terms[1].History);
        Assert.Equal(("Gender", null), (again.Terms[1].Fields[0].Name, again.Terms[1].Fields[0].Value));
    }
}
