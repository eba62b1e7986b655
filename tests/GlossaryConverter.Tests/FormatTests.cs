/*
 * Writes a one-entry English-German BGL file to a temp path with BglWriter and reads it back
 * twice. The first read uses BglParser, checking the header and the single block. The second goes
 * through BglFilter's reader after GetFields has scanned the file.
 */
using System.Collections.Generic;
using System.IO;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Xunit;
using T = Garletor.FenlaTra.Tools.GlossaryConverter.Core.FieldDefinition.tFieldType;

// The BGL file is read back by BglParser, what BglReader reads with, then by BglReader itself on
// ProgramSettings.Fresh().
public class FormatTests
{
    [Fact]
    public void BglWrittenFileParsesBack()
    {
        string path = Path.GetTempFileName();
        var writer = new BglWriter("EN", "DE");
        writer.Initialise(path, new List<FieldDefinition> { new FieldDefinition("English", T.Language) { LanguageCode = "EN" }, new FieldDefinition("German", T.Language) { LanguageCode = "DE" } }, new Dictionary<string, string>());
        var entry = new GlossaryEntry();
        entry.Languages.Add(new GlossaryLanguage("EN", "English") { Terms = { new GlossaryTerm("house"), new GlossaryTerm("home") } });
        entry.Languages.Add(new GlossaryLanguage("DE", "German") { Terms = { new GlossaryTerm("Haus") } });
        writer.Write(entry);
        writer.Finalise();

        var parser = new BglParser();
        parser.Init(path);
        BglContent block = parser.GetBlock();
        // SourceLng and TargetLng give the language field names, not the codes EN and DE.
        Assert.Equal(("English", "German", 1), (parser.SourceLng, parser.TargetLng, parser.EntryCount));
        // The first term of each language becomes Source and Target; the second English term,
        // home, comes back as the only alternate.
        Assert.Equal(("house", "Haus", "home"), (block.Source, block.Target, string.Join("|", block.Alternate)));
        // A second GetBlock gives null, since the file holds one entry.
        Assert.Null(parser.GetBlock());
        parser.Exit();

        // GetFields scans entries for fields; Read must still start at the first entry.
        ProgramSettings.Fresh();
        var filter = new BglFilter();
        var reader = filter.Reader;
        reader.Initialise(path);
        reader.GetFields(filter);
        GlossaryEntry read = reader.Read();
        Assert.Equal(("house", "Haus"), (read?.Languages[0].Terms[0].Text, read?.Languages[1].Terms[0].Text));
        reader.Finalise();
        File.Delete(path);
    }
}
