/*
 * Writes small glossaries with each format's writer and reads them back through the filter's
 * reader, or reads files built inline, then compares one flattened string per file. Read turns
 * every entry into text, so a single string comparison checks entry fields, subfields, languages,
 * terms and term fields together. Every test first calls ProgramSettings.Fresh, which puts new
 * settings where the static Instance finds them. Writers and readers therefore see the test's
 * settings, and no test inherits another's field definitions or flags. Each test works in its own
 * temporary folder and deletes it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Xunit;
using T = Garletor.FenlaTra.Tools.GlossaryConverter.Core.FieldDefinition.tFieldType;

// The formats' writers and readers, driven as Converter and FieldReader drive them (those two
// reach MainWindow). Left out, as their own paths reach WPF types under Mono: the writers of TBX
// V2/V3 (ResourceLibrary, whose type initializer names MainWindow), ExcelWriter/ExcelReader
// (ExcelFactory logs through Reports, whose static fields are WPF types), Passolo (its writer
// names Reports) and MultiBilingualWriter (MainWindow), so bilingual-only formats are written with
// the pair writer it would build.
public class RoundTripTests
{
    /// <summary>
    /// Builds one entry shaped like the field list in WrittenGlossaryReadsBack: Subject as an
    /// entry-level field, an English term, and a German term that carries a Note term field.
    /// </summary>
    static GlossaryEntry Entry(string en, string de, string subject, string note)
    {
        var entry = new GlossaryEntry { Fields = { new GlossaryField("Subject", subject) } };
        entry.Languages.Add(new GlossaryLanguage("EN-GB", "English") { Terms = { new GlossaryTerm(en) } });
        entry.Languages.Add(new GlossaryLanguage("DE-DE", "German") { Terms = { new GlossaryTerm(de) { Fields = { new GlossaryField("Note", note) } } } });
        return entry;
    }

    // FieldReader.Read (Initialise, GetFields, InitPicklists), then ConvertOneFile (SafeRead until
    // null, Finalise), with the filter's Instance as FileHandler hands it on.
    static string Read(IFilter filter, string path)
    {
        // Reader, field list and reads all come from this one instance, so GetFields and SafeRead
        // see the same reader state.
        IFilter input = filter.Instance;
        IEntryReader reader = input.Reader;
        reader.Initialise(path);
        // Picklists are set up from the fields the reader reports, before the first entry is read.
        PicklistEditor.InitPicklists(reader.GetFields(input));
        var entries = new List<string>();
        // Each entry becomes its entry fields as name=value joined by ";", with subfields in
        // braces. Then, per language, a space, the code, a colon and the terms joined by ",", each
        // term followed by its fields in brackets. An entry with no fields therefore starts with a
        // space, e.g. " en-GB:house de-DE:Haus[Term status=approved]".
        for (GlossaryEntry e; (e = reader.SafeRead()) != null;)
            entries.Add(string.Join(";", e.Fields.Select(f => f.Name + "=" + f.Value + string.Concat(f.Fields.Select(s => "{" + s.Name + "=" + s.Value + "}")))) + string.Concat(e.Languages.Select(l =>
                " " + l.Code + ":" + string.Join(",", l.Terms.Select(t => t.Text + string.Concat(t.Fields.Select(f => "[" + f.Name + "=" + f.Value + "]")))))));
        // Finalise runs once, after SafeRead has returned null.
        reader.Finalise();
        return string.Join(" | ", entries);
    }

    [Theory]
    [InlineData(typeof(TmxFilter), null, "tuid=1;Subject=law EN-GB:house DE-DE:Haus[Note=n] | tuid=2;Subject=tax EN-GB:car DE-DE:Auto[Note=m]")]
    [InlineData(typeof(TmxFilter), typeof(TradosTmxWriter), "tuid=1;Subject=law;Note=n EN-GB:house DE-DE:Haus | tuid=2;Subject=tax;Note=m EN-GB:car DE-DE:Auto")]
    [InlineData(typeof(UtxFilter), typeof(UtxWriter), "Subject=law EN-GB:house[pos=] DE-DE:Haus[Note=n] | Subject=tax EN-GB:car[pos=] DE-DE:Auto[Note=m]")]
    [InlineData(typeof(EtsFilter), typeof(EtsWriter), "user-comments=Subject:law, Note:n eng:house ger:Haus | user-comments=Subject:tax, Note:m eng:car ger:Auto")]
    [InlineData(typeof(GCTermbaseFilter), null, "Subject=law EN-GB:house DE-DE:Haus[Note=n] | Subject=tax EN-GB:car DE-DE:Auto[Note=m]")]
    [InlineData(typeof(XdtFilter), null, "Subject=law EN-GB:house DE-DE:Haus[Note=n] | Subject=tax EN-GB:car DE-DE:Auto[Note=m]")]
    public void WrittenGlossaryReadsBack(Type filterType, Type pairWriter, string expected)
    {
        // Two language fields, one entry field and one term field; the expected strings in the
        // InlineData rows follow from these four.
        var fields = new List<FieldDefinition>
        {
            new FieldDefinition("English", T.Language) { LanguageCode = "EN-GB", LanguageName = "English (United Kingdom)" },
            new FieldDefinition("German", T.Language) { LanguageCode = "DE-DE", LanguageName = "German (Germany)" },
            new FieldDefinition("Subject", T.EntryField),
            new FieldDefinition("Note", T.TermField),
        };
        // The definitions go into the fresh settings before the filter and writer are created.
        fields.ForEach(ProgramSettings.Fresh().FieldDefinitions.Add);
        var filter = (IFilter)Activator.CreateInstance(filterType);
        // The file takes the extension the filter's WriteType declares, so the reader receives a
        // name it accepts.
        string folder = ProgramSettings.TempFolder(), path = Path.Combine(folder, "glossary." + filter.WriteType.Extension);
        // With a pair writer type, the writer is built from the two language field names. In the
        // TMX rows this moves Note from the German term to entry level in the expected text.
        IEntryWriter writer = pairWriter == null ? filter.Writer : (IEntryWriter)Activator.CreateInstance(pairWriter, "English", "German");
        // The writer receives new FieldDefinition objects built from each definition, not the
        // objects added to the settings.
        writer.Initialise(path, fields.ConvertAll(f => new FieldDefinition(f)), new Dictionary<string, string>());
        writer.Write(Entry("house", "Haus", "law", "n"));
        writer.Write(Entry("car", "Auto", "tax", "m"));
        writer.Finalise();

        // The expected strings also carry what each format adds or renames: TMX adds tuid numbers,
        // and ETS folds both fields into user-comments under eng and ger codes.
        Assert.Equal(expected, Read(filter, path));
        Directory.Delete(folder, true);
    }

    [Theory]
    [InlineData(typeof(TbxFilter), "tbx", "Subject=law en-GB:house de-DE:Haus[Note=n]",
        "<martif type='TBX'><text><body><termEntry><descrip type='Subject'>law</descrip><langSet xml:lang='en-GB'><tig><term>house</term></tig></langSet>"
        + "<langSet xml:lang='de-DE'><tig><term>Haus</term><termNote type='Note'>n</termNote></tig></langSet></termEntry></body></text></martif>")]
    [InlineData(typeof(TbxV3Filter), "tbx", "subjectField=law;entry number=c1 en-GB:house de-DE:Haus[note=n] | entry number=c2 en-GB:car de-DE:Auto",
        "<tbx type='TBX-Core' xmlns='urn:iso:std:iso:30042:ed-2'><text><body><conceptEntry id='c1'><descrip type='subjectField'>law</descrip>"
        + "<langSec xml:lang='en-GB'><termSec><term>house</term></termSec></langSec><langSec xml:lang='de-DE'><termSec><term>Haus</term><note>n</note></termSec></langSec></conceptEntry>"
        + "<conceptEntry id='c2'><langSec xml:lang='en-GB'><termSec><term>car</term></termSec></langSec><langSec xml:lang='de-DE'><termSec><term>Auto</term></termSec></langSec></conceptEntry></body></text></tbx>")]
    // A group's later children (a note too) are the first child's subfields.
    [InlineData(typeof(TbxFilter), "tbx", "definition=a home{source=dict}{note=n} en-GB:house",
        "<martif type='TBX'><text><body><termEntry><descripGrp><descrip type='definition'>a home</descrip><admin type='source'>dict</admin><note>n</note></descripGrp>"
        + "<langSet xml:lang='en-GB'><tig><term>house</term></tig></langSet></termEntry></body></text></martif>")]
    // UtxWriter's "Term status" column; a one-language file, whose empty tgt column Read drops, with rows merged by Concept ID.
    [InlineData(typeof(UtxFilter), "utx", " en-GB:house de-DE:Haus[Term status=approved]", "#UTX 1.11; en-GB/de-DE\n#src\ttgt\tTerm status\nhouse\tHaus\tapproved\n")]
    [InlineData(typeof(UtxFilter), "utx", "Concept ID=1;comment=x en-GB:house,home", "#UTX 1.11; en-GB\n#src\ttgt\tConcept ID\tcomment\nhouse\t\t1\tx\nhome\t\t1\ty\n")]
    // The Word file's second table has a header row only.
    [InlineData(typeof(DocxFilter), "xml", " en:house de:Haus[Notes=[n]]",
        "<w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main'><w:body><w:tbl><w:tr><w:tc><w:p><w:r><w:t>English</w:t></w:r></w:p></w:tc><w:tc><w:p><w:r><w:t>German</w:t></w:r></w:p></w:tc></w:tr>"
        + "<w:tr><w:tc><w:p><w:r><w:t>house</w:t></w:r></w:p></w:tc><w:tc><w:p><w:r><w:t>Haus</w:t></w:r></w:p><w:p><w:r><w:t>[n]</w:t></w:r></w:p></w:tc></w:tr></w:tbl><w:tbl><w:tr/></w:tbl></w:body></w:document>")]
    public void ReaderReadsAFileMadeForTheTest(Type filterType, string extension, string expected, string content)
    {
        // No field definitions are added, so the reader works only from the file and the program's
        // defaults.
        ProgramSettings.Fresh();
        string folder = ProgramSettings.TempFolder(), path = Path.Combine(folder, "glossary." + extension);
        File.WriteAllText(path, content);
        Assert.Equal(expected, Read((IFilter)Activator.CreateInstance(filterType), path));
        Directory.Delete(folder, true);
    }

    // The spreadsheet cores ExcelFactory picks for each extension, driven in ExcelWriter's and
    // ExcelReader's order; xls and xlsx (written into a copy of template\) read with ExcelDataReader.
    [Theory]
    [InlineData("xlsx")]
    [InlineData("xls")]
    [InlineData("csv")]
    [InlineData("txt")]
    public void SpreadsheetCoreReadsBackWhatItsWriterWrote(string extension)
    {
        ProgramSettings.Fresh();
        string folder = ProgramSettings.TempFolder(), path = Path.Combine(folder, "glossary." + extension);
        // xlsx and xls use the two spreadsheet cores; csv and txt share the text core, with a
        // comma or a tab as separator.
        IExcelWriteCore writer = extension == "xlsx" ? new ExcelWriteCoreGc() : extension == "xls" ? new ExcelWriteCoreGcXls() : (IExcelWriteCore)new ExcelWriteCoreText(extension == "csv" ? ',' : '\t');
        // The Subject value holds a comma and quotes, so the CSV and TXT writers must quote it for
        // the text reader to give it back unchanged.
        var rows = new[] { new[] { "English", "German", "Subject" }, new[] { "house", "Haus", "law, \"order\"" } };
        // Column numbers are one-based: the English and German columns, 1 and 2, are the term
        // columns out of 3.
        writer.TermColumns = new List<int> { 1, 2 };
        writer.TotalColumns = 3;
        writer.Open(path);
        writer.CreateSpreadSheet();
        // Row 1 is the header; FormatHeader runs only after that row has been committed.
        for (int row = 1; row <= rows.Length; row++)
        {
            writer.StartRow(3);
            for (int column = 1; column <= 3; column++)
            {
                writer.AddCell(row, column, rows[row - 1][column - 1]);
                writer.FormatCell(row, column);
            }
            writer.CommitRow();
            if (row == 1) writer.FormatHeader();
        }
        writer.AutoAdjustColumnWidth();
        writer.Close();

        // Both xls and xlsx start with "xls", so both go to the ExcelDataReader core; csv and txt
        // go to the text reader.
        IExcelReadCore reader = extension.StartsWith("xls") ? new ExcelReadCoreDataReader() : (IExcelReadCore)new ExcelReadCoreText();
        reader.Open(path);
        Assert.Equal(1, reader.GetSheetCount());
        Assert.Equal(rows[0], reader.GetSheetHeaders(1));
        // After GetSheetHeaders, GetRow still begins with the header row, so two calls return the
        // header and then the data row.
        Assert.Equal(rows, new[] { reader.GetRow().ToArray(), reader.GetRow().ToArray() });
        reader.Close();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// An entry with no fields and one term in each language.
    /// </summary>
    static GlossaryEntry Pair(string en, string de)
    {
        var entry = new GlossaryEntry();
        entry.Languages.Add(new GlossaryLanguage("EN-GB", "English") { Terms = { new GlossaryTerm(en) } });
        entry.Languages.Add(new GlossaryLanguage("DE-DE", "German") { Terms = { new GlossaryTerm(de) } });
        return entry;
    }

    // ExcelWriter with the core ExcelFactory gives .xls, built here without ExcelFactory's log (Reports).
    class XlsWriter : ExcelWriter
    {
        /// <summary>
        /// Same order as ExcelFactory's path: the .xls core is given the writer's language and
        /// total column counts, then opened on the output path, and only then is the sheet created.
        /// </summary>
        protected override void InitHandler()
        {
            _core = new ExcelWriteCoreGcXls { TermColumns = _languageColumns, TotalColumns = _totalColumns };
            _core.Open(_outputPath);
            _core.CreateSpreadSheet();
        }
    }

    // The header is the first row and data follows it; without a header data starts on the first row.
    // The second entry has no German term, so its German cell stays empty.
    [Theory]
    [InlineData(false, "English|German", "house|Haus")]
    [InlineData(true, "house|Haus", "car|")]
    public void ExcelWriterFillsRowsFromTheTop(bool bilingualWithoutHeader, string row1, string row2)
    {
        var settings = ProgramSettings.Fresh();
        // True drops the header row, so house|Haus lands in row 0 and car| in row 1; false puts
        // English|German first.
        settings.ForceBilingual = bilingualWithoutHeader;
        settings.ExcelTags = false;
        string folder = ProgramSettings.TempFolder(), path = Path.Combine(folder, "glossary.xls");
        var writer = new XlsWriter();
        writer.Initialise(path, new List<FieldDefinition> { new FieldDefinition("English", T.Language), new FieldDefinition("German", T.Language) }, new Dictionary<string, string>());
        writer.Write(Pair("house", "Haus"));
        GlossaryEntry car = Pair("car", "Auto");
        // Removes the German language, leaving the car entry with English only, so its German cell
        // stays empty.
        car.Languages.RemoveAt(1);
        writer.Write(car);
        writer.Finalise();
        using (var stream = File.OpenRead(path))
        {
            // NPOI counts rows from 0; each row's cell texts are joined with "|" for the
            // comparison.
            var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(stream).GetSheetAt(0);
            Assert.Equal(new[] { row1, row2 }, new[] { 0, 1 }.Select(r => string.Join("|", sheet.GetRow(r).Cells.Select(c => c.StringCellValue))));
        }
        Directory.Delete(folder, true);
    }

    // Quoted cells in the program's TXT/CSV: the TXT writer quotes a cell with a tab or a quote, and
    // both CSV readers read an empty quoted cell as empty and a quoted last cell before CRLF as one cell.
    [Fact]
    public void QuotedTextCellsReadBackAsWritten()
    {
        ProgramSettings.Fresh().ExcelTags = false;
        string folder = ProgramSettings.TempFolder(), path = Path.Combine(folder, "glossary.txt");
        // DocxFilter's Writer writes to a .txt path here, and that file is read back with the text
        // core.
        IEntryWriter writer = new DocxFilter().Writer;
        writer.Initialise(path, new List<FieldDefinition> { new FieldDefinition("English", T.Language), new FieldDefinition("German", T.Language) }, new Dictionary<string, string>());
        // The English term contains quotes and the German one contains a tab, the two cases the
        // TXT writer quotes.
        writer.Write(Pair("\"Open\" now", "a\tb"));
        writer.Finalise();
        var text = new ExcelReadCoreText();
        text.Open(path);
        Assert.Equal(new[] { new[] { "English", "German" }, new[] { "\"Open\" now", "a\tb" } }, new[] { text.GetRow().ToArray(), text.GetRow().ToArray() });
        text.Close();

        // Row 2 starts with an empty quoted cell; row 3 ends with a quoted cell right before CRLF.
        File.WriteAllText(path = Path.Combine(folder, "glossary.csv"), "English,German\r\n\"\",Haus\r\n\"house\",\"Haus\"\r\n");
        var expected = new[] { new[] { "English", "German" }, new[] { "", "Haus" }, new[] { "house", "Haus" } };
        text.Open(path);
        Assert.Equal(expected, new[] { text.GetRow().ToArray(), text.GetRow().ToArray(), text.GetRow().ToArray() });
        text.Close();
        // The second CSV reader reads the same file; ReadRow takes one-based row numbers, with the
        // header as row 1.
        var handler = new ExcelReadHandlerTxt();
        handler.OpenFile(path, true);
        handler.SetSheet(1, true);
        Assert.Equal(expected, new[] { handler.ReadRow(1).ToArray(), handler.ReadRow(2).ToArray(), handler.ReadRow(3).ToArray() });
        handler.CloseFile();
        Directory.Delete(folder, true);
    }
}
