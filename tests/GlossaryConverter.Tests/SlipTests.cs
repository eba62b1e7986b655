using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Xunit;
using T = Garletor.FenlaTra.Tools.GlossaryConverter.Core.FieldDefinition.tFieldType;

// The slips mended in the code whose paths run without WPF. Not here: FileHandler's lookup of a
// format switched on later (GetFilters names Reports, whose WPF-typed statics Mono cannot load)
// and Converter's merge on a language code (Converter reaches MainWindow).
public class SlipTests
{
    // FileHandler converts with the input filter's Instance, which must read the same format.
    [Fact]
    public void ExcelFilterInstanceIsAFilterOfItsOwnType()
    {
        ProgramSettings.Fresh();
        foreach (IFilter filter in new IFilter[] { new Excel2003Filter(), new LibreOfficeFilter(), new ExcelCsvFilter() })
            Assert.IsType(filter.GetType(), filter.Instance);
    }

    // Converter puts the inputs' first language back on top for Passolo after sorting the fields.
    [Fact]
    public void SetTopLanguagePutsTheLanguageFirst()
    {
        var german = new FieldDefinition("German", T.Language);
        var fields = new List<FieldDefinition> { new FieldDefinition("Subject", T.EntryField), new FieldDefinition("English", T.Language), german };
        EntrySorter.SetTopLanguage(fields, german);
        Assert.Equal(new[] { "Subject", "German", "English" }, fields.Select(f => f.Name));
    }

    // MultiBilingualWriter<TradosTmxWriter> builds the writer with the language pair; in Trados
    // mode a tuid field also goes out as a prop, which plain TMX leaves out.
    [Fact]
    public void PairTradosTmxWriterIsInTradosMode()
    {
        string Write(IEntryWriter writer)
        {
            ProgramSettings.Fresh();
            string path = Path.GetTempFileName();
            var fields = new List<FieldDefinition> { new FieldDefinition("English", T.Language) { LanguageCode = "EN-GB" }, new FieldDefinition("German", T.Language) { LanguageCode = "DE-DE" }, new FieldDefinition("tuid", T.EntryField) };
            writer.Initialise(path, fields, new Dictionary<string, string>());
            var entry = new GlossaryEntry { Fields = { new GlossaryField("tuid", "t7") } };
            entry.Languages.Add(new GlossaryLanguage("EN-GB", "English") { Terms = { new GlossaryTerm("house") } });
            entry.Languages.Add(new GlossaryLanguage("DE-DE", "German") { Terms = { new GlossaryTerm("Haus") } });
            writer.Write(entry);
            writer.Finalise();
            string text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }

        Assert.Contains("<tu tuid=\"t7\">\n        <prop type=\"x-tuid:SingleString\">t7</prop>", Write(new TradosTmxWriter("English", "German")));
        Assert.DoesNotContain("<prop type=\"tuid\">t7", Write(new TmxWriter("English", "German")));
    }
}
