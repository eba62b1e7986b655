/*
 * Tests LanguageFinder's conversion of a language code into each target encoding, and its search
 * for the language field that best matches a code or name. The Transcode helper pairs the result
 * with the out flag, so each case is a single tuple assert.
 */
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;
using Xunit;
using E = Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces.tLanguageEncoding;

public class LanguageFinderTests
{
    static (string, bool) Transcode(string code, E encoding)
    {
        string result = LanguageFinder.Transcode(code, encoding, out bool temporary);
        return (result, temporary);
    }

    // Converter.Convert transcodes every language into the output filter's encoding: a
    // substitute sets temporary (warning), null blocks the language.
    [Fact]
    public void TranscodeWritesEachEncoding()
    {
        // In these cases a country variant that has no code of its own in the target gives its
        // neutral language's code with the flag set, as de-AT gives ger. A language the target
        // lacks gives null with the flag clear.
        Assert.Equal(("SH-HR", false), Transcode("SH-HR", E.PlainText));
        Assert.Equal(("hr-HR", false), Transcode("SH-HR", E.Iso));
        Assert.Equal(("SH-HR", false), Transcode("hr-HR", E.Trados));
        Assert.Equal(("NO-NO", false), Transcode("nb", E.Trados));
        Assert.Equal(("DE-AT", false), Transcode("de-AT", E.FenlaTra));
        Assert.Equal(("ger", false), Transcode("DE", E.LanguageWeaver));
        Assert.Equal(("ger", true), Transcode("de-AT", E.LanguageWeaver));
        Assert.Equal(("ind", false), Transcode("in", E.LanguageWeaver));
        Assert.Equal((null, false), Transcode("af-ZA", E.LanguageWeaver));
        Assert.Equal((null, false), Transcode("bem-ZM", E.FenlaTra));
        // GetNeutralLanguage drops the country, so DE-AT resolves to German, and GetInfo knows the
        // older code SH-HR as Croatian (Croatia).
        Assert.Equal("German", LanguageFinder.GetInfo(LanguageFinder.GetNeutralLanguage("DE-AT")).EnglishName);
        Assert.Equal("Croatian (Croatia)", LanguageFinder.GetInfo("SH-HR").EnglishName);
    }

    // ChooseLanguagesWindow preselects the stored bilingual language among the file's languages.
    [Fact]
    public void FindBestMatchFallsBackToTheSameLanguage()
    {
        var english = new FieldDefinition("EN", FieldDefinition.tFieldType.Language) { LanguageCode = "EN-GB" };
        var german = new FieldDefinition("Deutsch", FieldDefinition.tFieldType.Language) { LanguageCode = "DE-DE" };
        var fields = new List<FieldDefinition> { english, german };

        // A field is matched by its code in any letter case or by its English display name. For
        // de-AT, which no field holds, the search falls back to the field of the same neutral
        // language. A language that no field shares gives null.
        Assert.Same(english, LanguageFinder.FindBestMatch("en", fields));
        Assert.Same(german, LanguageFinder.FindBestMatch("German (Germany)", fields));
        Assert.Same(german, LanguageFinder.FindBestMatch("de-AT", fields));
        Assert.Null(LanguageFinder.FindBestMatch("French", fields));
    }
}
