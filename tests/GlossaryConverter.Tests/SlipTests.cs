using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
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

    static IFilter Tbx(string path, string langSets)
    {
        File.WriteAllText(path, "<martif><text><body><termEntry>" + langSets + "</termEntry></body></text></martif>");
        IFilter filter = new TbxFilter();
        filter.Reader.Initialise(path);
        return filter;
    }

    // FieldResolver: TBX names a language by its code, the settings by its language name; German,
    // saved ignored, is found by its code and dropped.
    [Fact]
    public void TbxLanguageTakesTheChoiceSavedForItsCode()
    {
        ProgramSettings.Fresh().FieldDefinitions.Add(new FieldDefinition("German", T.Language) { LanguageCode = "de-DE", Ignore = true });
        string path = Path.GetTempFileName();
        IFilter filter = Tbx(path, "<langSet xml:lang='en'><tig><term>house</term></tig></langSet><langSet xml:lang='de-DE'><tig><term>Haus</term></tig></langSet>");
        Assert.Equal(new[] { "English" }, filter.Reader.GetFields(filter).Select(f => f.Name));
        Assert.Equal(new[] { "English" }, filter.Reader.SafeRead().Languages.Select(l => l.Name));
        filter.Reader.Finalise();
        File.Delete(path);
    }

    // Merged inputs are all opened before any is read; two of one name that both need the cleaner
    // each read their own repaired copy.
    [Fact]
    public void MergedInputsOfOneNameReadTheirOwnRepairedCopy()
    {
        ProgramSettings.Fresh();
        string[] folders = { ProgramSettings.TempFolder(), ProgramSettings.TempFolder() };
        IFilter[] filters = folders.Select(f => Tbx(Path.Combine(f, "terms.tbx"), "<langSet xml:lang='en'><tig><term>" + f + "&#x1;</term></tig></langSet>")).ToArray();
        for (int i = 0; i < 2; i++)
        {
            filters[i].Reader.GetFields(filters[i]);
            Assert.Equal(folders[i], filters[i].Reader.SafeRead().Languages[0].Terms[0].Text);
            filters[i].Reader.Finalise();
            Directory.Delete(folders[i], true);
        }
    }

    // ExcelWriter joins a language's terms into one cell (GlossaryTerm.Merge): a term field keeps
    // its slots up to its last value, and one that no term has stays empty.
    [Fact]
    public void OneLineCellKeepsSlotsUpToTheLastValue()
    {
        ProgramSettings.Fresh();
        var cell = new GlossaryTerm(new List<FieldDefinition> { new FieldDefinition("Note", T.TermField), new FieldDefinition("Usage", T.TermField) });
        var terms = new[] { new GlossaryTerm("car"), new GlossaryTerm("auto") { Fields = { new GlossaryField("Note", "n") } }, new GlossaryTerm("wagon") };
        for (int i = 0; i < terms.Length; i++)
            cell.Merge(terms[i], i == 0);
        Assert.Equal(new[] { "car|auto|wagon", "|n", "" }, new[] { cell.Text, cell.Fields[0].Value, cell.Fields[1].Value });
    }

    // Termbase entries: an xref opener with text after its closing quote is cut back to the quote,
    // which must stay, or the entry is no XML.
    [Fact]
    public void TrailingCommaAfterALinkIsCutAfterItsQuote()
    {
        MethodInfo fix = typeof(GarletorTbReader).GetMethod("FixTrailingCommas", BindingFlags.NonPublic | BindingFlags.Instance);
        string xml = (string)fix.Invoke(new GarletorTbReader(), new object[] { "<d><xref Ulink=\"http://a.b\",>a.b</xref> <xref Ulink=\"www.c.d\" x>c.d</xref></d>" });
        Assert.Equal("<d><xref Ulink=\"http://a.b\">a.b</xref> <xref Ulink=\"www.c.d\">c.d</xref></d>", xml);
    }

    // The termbase definition nests subfields under their field by its name, which may hold a quote.
    [Fact]
    public void TermbaseDefinitionTakesAFieldNameWithAQuote()
    {
        ProgramSettings.Fresh();
        var note = new FieldDefinition("Author's note", T.EntryField) { SubFields = { new FieldDefinition("Source", T.SubField) } };
        var doc = new XmlDocument();
        new TermbaseDefinitionGenerator().CreateTermbaseDefinition(new List<FieldDefinition> { new FieldDefinition("English", T.Language) { LanguageCode = "EN-GB" }, note }, doc);
        Assert.NotNull(doc.SelectSingleNode("//TextChild[text()=\"Author's note\"]/../Node/TextChild[text()='Source']"));
    }

    // When the termbase cannot be made from a user's own .xdt, finalising the handler deletes only
    // generated files, never that template.
    [Fact]
    public void FailedTermbaseKeepsTheUsersTemplate()
    {
        ProgramSettings.Fresh();
        string folder = ProgramSettings.TempFolder(), xdt = Path.Combine(folder, "mine.xdt");
        File.WriteAllText(xdt, "<termbaseDefinition />");
        var handler = new TermbaseHandler();
        // No FenlaTra here: a proxy without its server fails as creating the termbase would.
        typeof(TermbaseHandler).GetField("_fenlaTraProxy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(handler, FormatterServices.GetUninitializedObject(typeof(TermbaseProxy)));
        Assert.ThrowsAny<Exception>(() => handler.CreateTermbase(Path.Combine(folder, "out.sdltb"), xdt));
        handler.Finalise();
        Assert.True(File.Exists(xdt));
        Directory.Delete(folder, true);
    }
}
