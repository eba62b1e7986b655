/*
 * Tests the glossary content filter. Prepare turns the filter text into tokens checked against
 * five field definitions, and Matches evaluates those tokens against one fixed entry. A malformed
 * text must throw VerifyException carrying a message id and the start position of the fault. The
 * host's ResourceLibrary returns ids unchanged, so messages are compared by id.
 */
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Xunit;
using T = Garletor.FenlaTra.Tools.GlossaryConverter.Core.FieldDefinition.tFieldType;

// One class: the tests share the settings object.
public class ContentFilterTests
{
    /// <summary>
    /// Note is defined but never set on the entry, and Gender, a term field, is set only on the
    /// German term; the *none* and *any* cases rely on both.
    /// </summary>
    static readonly List<FieldDefinition> Fields = new List<FieldDefinition>
    {
        new FieldDefinition("English", T.Language) { LanguageCode = "EN-GB" },
        new FieldDefinition("German", T.Language) { LanguageCode = "DE-DE" },
        new FieldDefinition("Subject", T.EntryField),
        new FieldDefinition("Note", T.EntryField),
        new FieldDefinition("Gender", T.TermField),
    };

    // Built the way the readers build an entry.
    static GlossaryEntry Entry()
    {
        // The entry has Subject law, English terms house and home, German term Haus with Gender n,
        // and a creation date in May 2021.
        var entry = new GlossaryEntry { History = new GlossaryHistory { CreationDate = "2021-05-04T10:00:00", CreationName = "anna" } };
        entry.Fields.Add(new GlossaryField("Subject", "law"));
        var english = new GlossaryLanguage("EN-GB", "English");
        english.Terms.Add(new GlossaryTerm("house"));
        english.Terms.Add(new GlossaryTerm("home"));
        var german = new GlossaryLanguage("DE-DE", "German");
        german.Terms.Add(new GlossaryTerm("Haus"));
        german.Terms[0].Fields.Add(new GlossaryField("Gender", "n"));
        entry.Languages.Add(english);
        entry.Languages.Add(german);
        return entry;
    }

    static List<Token> Prepare(string filter)
    {
        // PrepareFilter receives only the field list, so the filter text reaches it through these
        // shared settings; RegexContentFilter stays false.
        ApplicationSettings.Instance.UseContentFilter = true;
        ApplicationSettings.Instance.ContentFilterText = filter;
        return EntryFilter.PrepareFilter(Fields);
    }

    /// <summary>
    /// The cases show the operators' expected rules. "=" matches if any term fits and is
    /// case-insensitive ("h.*" fits Haus), while "==" does not take House for house. "!=" fails
    /// when any term equals the value. AND binds tighter than OR: (car AND law) OR Haus is true,
    /// where car AND (law OR Haus) would be false. English terms have no Gender, so "= *any*" fails
    /// for them.
    /// </summary>
    [Theory]
    [InlineData("English.Term = house", true)]
    [InlineData("English.Term = car", false)]
    [InlineData("English.Term == House", false)]
    [InlineData("\"English.Term\" != home", false)]
    [InlineData("Subject = law AND German.Term.Gender = n", true)]
    [InlineData("Subject = law AND NOT German.Term = Haus", false)]
    [InlineData("NOT (English.Term = car OR Subject = tax) AND German.Term = h.*", true)]
    [InlineData("English.Term = car AND Subject = law OR German.Term = Haus", true)]
    [InlineData("(English.Term = car OR Subject = law) AND (German.Term = car)", false)]
    [InlineData("Note = *none* AND Subject = *any*", true)]
    [InlineData("English.Term.Gender = *any* OR Note != *none*", false)]
    [InlineData("CreationDate > 2020-01-01 AND CreationDate < 2022-01-01", true)]
    public void MatchesEntry(string filter, bool expected)
    {
        // Each case builds a new entry, so no state carries over between cases.
        Assert.Equal(expected, EntryFilter.Matches(Entry(), Prepare(filter)));
    }

    /// <summary>
    /// Positions are 0-based character offsets. In "English.Term = house AND", AND starts at 21 (12
    /// + 3 + 5 + 1). In "Subject = law AND Colour = red", Colour starts at 18. With a trailing
    /// space or line break, the position is the text's full length (22 and 23).
    /// </summary>
    [Theory]
    [InlineData("(English.Term = house", "FilterErrUnbalancedParanthesis", 0)]
    [InlineData("English.Term = house AND", "FilterErrLeftHand", 21)]
    [InlineData("English.Term = house home = x", "FilterErrBinaryBoolean", 21)]
    [InlineData("Subject = law AND Colour = red", "ErrFilterFields", 18)]
    [InlineData("Subject=", "FilterErrEndsWithOperator", 7)]
    // The filter box hands its text over with a trailing line break.
    [InlineData("English.Term = car OR\r\n", "FilterErrEndsWithOperator", 23)]
    [InlineData("Subject = law AND NOT ", "FilterErrEndsWithOperator", 22)]
    public void ReportsMalformedFilter(string filter, string message, int position)
    {
        var ex = Assert.Throws<VerifyException>(() => Prepare(filter));
        Assert.Contains(message, ex.BaseMessage);
        // Only the first reported position is checked.
        Assert.Equal(position, ex.Positions[0].Start);
    }
}
