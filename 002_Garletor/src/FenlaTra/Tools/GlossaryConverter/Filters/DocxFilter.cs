/*
 * Reads glossary entries from the tables of a WordprocessingML document, given either as a bare
 * document XML file or as a .docx zip whose document.xml is first copied to a temporary file.
 * DocxFilter pairs that reader with a text writer. DocxReader loads the whole XML into memory and
 * uses the cells of the first table's first row as column headers. It returns one entry for each
 * row after the first row of every table, treating each cell as a language and each paragraph as a
 * term or a bracketed note. Callers call Initialise, then GetFields, then Read until it returns
 * null, and finally Finalise to delete any temporary copy; DocxWriter emits entries as
 * translation-unit XML with one segment per language.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Log = Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.Reports;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// This is a reader only filter. It reads Word XML documents
    /// </summary>
    public class DocxFilter : FilterBase
    {
        public DocxFilter()
        {
            // Output goes through ExcelTextWriter, which matches the txt WriteType declared below.
            _Reader = new Lazy<IEntryReader>(() => new DocxReader());
            _Writer = new Lazy<IEntryWriter>(() => new ExcelTextWriter());
            Name = "Word XML Document (Read Only)";
            WriteType = new FileType("txt", "Word document (Read only, output is txt)");
            _ReadTypes.Add(new FileType("xml", "XML (Word XML document)"));
            _ReadTypes.Add(new FileType("docx", "XML (Word XML document)"));
        }

        /// <summary>
        /// Each access builds a new filter, so every caller gets its own reader and writer.
        /// </summary>
        public override IFilter Instance { get { return new DocxFilter(); } }
        public override bool KnowsLanguages { get { return false; } }
        public override bool KnowsFields { get { return false; } }
        public override tLanguageEncoding LanguageEncoding { get { return tLanguageEncoding.PlainText;} }
    }

    internal class DocxReader : ReaderBase
    {
        /// <summary>
        /// Set only when a .docx was unpacked; for .xml input it stays null, so Finalise leaves the
        /// caller's file alone.
        /// </summary>
        private string _tempFilePath;
        private XmlDocument _doc;
        private XmlNamespaceManager _xnm;
        private XmlNodeList _Tables;
        private XmlNodeList _Rows;
        /// <summary>
        /// _currentTable indexes _Tables; _currentRow is the index of the row last returned from
        /// _Rows, starting at 0, the header row.
        /// </summary>
        private int _currentTable;
        private int _currentRow;

        public override void Initialise(string filePath)
        {
            // ResolveFormat returns the same path for .xml input, so comparing paths tells whether
            // a temporary copy was made.
            var outputPath = ResolveFormat(filePath);
            if (filePath == outputPath)
            {
                _tempFilePath = null;
            }
            else
            {
                _tempFilePath = outputPath;
            }
            base.Initialise(outputPath);

            // When we process a docx file, we are assuming the entire thing will in memory. Which kind of makes sense.

            _doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // document.
            _doc.XmlResolver = null;
            _doc.Load(outputPath);
            _xnm = new XmlNamespaceManager(_doc.NameTable);
            _xnm.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            // we have tables and rows, but they are looked upon in different ways. 
            _Tables = _doc.SelectNodes("//w:tbl", _xnm);
            // Starting at -1 lets NextTable's increment land on table 0; "//w:tbl" also matches
            // tables nested in cells, each counted as its own table.
            _currentTable = -1;
            NextTable();
        }

        /// <summary>
        /// Takes a file path and extracts the word document to a temporary location (if it is zipped)
        /// </summary>
        /// <param name="path">The path of the XML or docX file</param>
        /// <returns>Either the original path, if the path was an xml file, or the path of the word/document.xml within the zip</returns>
        private string ResolveFormat(string path)
        {
            if (path.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return path;
            }
            using (var zipArchive = ZipFile.OpenRead(path))
            {
                foreach (var entry in zipArchive.Entries)
                {
                    // Entry.Name is the file name without folders, so the first entry named
                    // document.xml in any folder matches, ignoring case.
                    if (entry.Name.ToLower() == "document.xml")
                    {
                        // A GUID file name in the system temp folder gives each conversion its own
                        // copy.
                        var outputPath = Path.GetTempPath() + Guid.NewGuid() + ".xml";
                        using (var reader = new StreamReader(entry.Open()))
                        {
                            using (var writer = new StreamWriter(outputPath))
                            {
                                writer.Write(reader.ReadToEnd());
                            }
                        }
                        return outputPath;
                    }
                }
            }
            // Reached when the archive holds no document.xml entry.
            return null;
        }

        public override void Finalise()
        {
            if (_tempFilePath == null)
            {
                return;
            }
            File.Delete(_tempFilePath);
        }

        /// <summary>
        /// Past the last table _Rows becomes null, which Read takes as the end of input.
        /// </summary>
        private void NextTable()
        {
            _currentTable++;
            if (_currentTable >= _Tables.Count)
            {
                _Rows = null;
                return;
            }
            _Rows = _Tables[_currentTable].SelectNodes("w:tr", _xnm);
            _currentRow = 0;
        }

        public override GlossaryEntry Read()
        {
            var entry = new GlossaryEntry();

            // The test runs before the increment, so a row is left only while _currentRow is below
            // the last index. Example: a 3-row table starts at 0, yields rows 1 and 2, and at 2 (2
            // >= 3 - 1) moves on; tables with only a header row or no rows are skipped by the same
            // test.
            while (_Rows != null && _currentRow >= _Rows.Count - 1)
            {
                NextTable();
            }

            if (_Rows == null)
            {
                return null;
            }
            // Incrementing first means row 0 of each table, the header row, is never returned as
            // an entry.
            _currentRow++;
            ReadEntry(entry);
            return entry;
        }

        private void ReadEntry(GlossaryEntry entry)
        {
            // We use the set of available fields

            int i = 0;
            // Cells are matched to _allFields by position, so the nth cell uses the nth header
            // definition, ignored columns included.
            foreach (XmlNode field in _Rows[_currentRow].SelectNodes("w:tc", _xnm))
            {
                ReadLanguage(entry, field, _allFields[i++]);
            }
        }

        private void ReadLanguage(GlossaryEntry entry, XmlNode node, FieldDefinition header)
        {
            var language = new GlossaryLanguage(header.LanguageCode, FieldResolver.MakeNameSafe(header.Name));
            entry.Languages.Add(language);

            var term = ColumnContent(node);

            GlossaryTerm glossaryTerm = null;
            foreach (var line in term)
            {
                // Example: paragraphs "cat", "[informal]", "feline" give the term cat with a Notes
                // field "[informal]", then the term feline. A bracketed first line has no term to
                // attach to and becomes a term itself; an empty paragraph becomes a term with
                // empty text.
                if (line.StartsWith("[") && glossaryTerm != null) // Notes are always in [ ]
                {
                    glossaryTerm.Fields.Add(new GlossaryField("Notes", line));
                }
                else
                {
                    glossaryTerm = AddTerm(language, line);
                }
            }
        }

        private GlossaryTerm AddTerm(GlossaryLanguage language, string term)
        {
            var glossaryTerm = new GlossaryTerm(term);
            language.Terms.Add(glossaryTerm);
            return glossaryTerm;
        }


        /// <summary>
        /// Returns one string per paragraph directly under the cell, in document order.
        /// </summary>
        private System.Collections.Generic.List<string> ColumnContent(XmlNode column)
        {
            var outputLines = new System.Collections.Generic.List<string>();
            var paragraphs = column.SelectNodes("w:p", _xnm);
            // Each paragraph is a line
            var line = new System.Text.StringBuilder();
            foreach (XmlNode lineNode in paragraphs)
            {
                line.Clear();
                // Only runs that are direct children of the paragraph and lack the vanish (hidden
                // text) property contribute, and their w:t texts are joined with nothing between
                // them.
                var parts = lineNode.SelectNodes(@"w:r[not(w:rPr/w:vanish)]/w:t", _xnm);
                foreach (XmlNode part in parts)
                {
                    line.Append(part.InnerText);
                }
                outputLines.Add(line.ToString());
            }
            return outputLines;
        }

        /// <summary>
        /// Keeps every header definition plus Notes, unfiltered, so ReadEntry's positional lookup
        /// stays aligned with the table columns.
        /// </summary>
        System.Collections.Generic.List<FieldDefinition> _allFields;
        /// <summary>
        /// Needs Initialise to have loaded the first table, and must run before Read because
        /// ReadEntry indexes _allFields.
        /// </summary>
        public override System.Collections.Generic.List<FieldDefinition> GetFields(IFilter filter)
        {
            _allFields = new System.Collections.Generic.List<FieldDefinition>();
            // The first row is the list of languages
            foreach (XmlNode cell in _Rows[0].SelectNodes("w:tc", _xnm))
            {
                // Only the first paragraph of each header cell names the column.
                var definition = new FieldDefinition(ColumnContent(cell)[0], FieldDefinition.tFieldType.Language);
                _allFields.Add(definition);
            }

            if (_allFields.Count > 0)
            {
                _fieldResolver.ResolveFields(ref _allFields, filter);
            }
            // Notes goes after the header columns so the bracketed lines collected by ReadLanguage
            // have a matching field.
            var notesDefinition = new FieldDefinition("Notes", FieldDefinition.tFieldType.TermField);
            _allFields.Add(notesDefinition);
            // Ignored columns are dropped from the returned list but remain in _allFields.
            return _allFields.FindAll(delegate(FieldDefinition f) { return f.Ignore == false; });
        }

        /// <summary>
        /// Counts every row in the document minus one header row per table; tables of 5 and 3 rows
        /// give 8 - 2 = 6 entries.
        /// </summary>
        public override int GetEntryNumber()
        {
            return _doc.SelectNodes("//w:tr", _xnm).Count - _Tables.Count;
        }
    }

    /// <summary>
    /// Writes entries as tu elements under a Docx root, each language as a tuv holding prop fields
    /// and one seg.
    /// </summary>
    internal class DocxWriter : WriterBase
    {
        private System.IO.StreamWriter _outputStreamWriter;
        private int _counter;

        public bool AddFields { get; set; }
        /// <summary>
        /// Root, header and body are opened here; Finalise must run to close them and flush the
        /// stream.
        /// </summary>
        public override void Initialise(string outputPath, System.Collections.Generic.List<FieldDefinition> fields, System.Collections.Generic.Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);
            AddFields = true;
            _counter = 1;
            // get the first language, which is the source language
            _outputStreamWriter = new System.IO.StreamWriter(outputPath);
            // srclang comes from the first field marked as an available language and is omitted
            // when there is none.
            var sl = fields.Find(delegate(FieldDefinition f) { return f.IsAvailableLanguage; });
            _outputStreamWriter.WriteLine("<Docx version=\"1.4\">");
            _outputStreamWriter.Write("<header adminlang=\"en\" creationtool=\"GlossaryConverter\" creationtoolversion=\"3.1\" datatype=\"Docx\" segtype=\"sentence\" o-tmf=\"GlossaryFile\" ");
            if (sl != null)
            {
                _outputStreamWriter.Write("srclang=\"" + sl.LanguageCode.ToLower() + "\"");
            }
            _outputStreamWriter.WriteLine(@"/>");
            _outputStreamWriter.WriteLine(@"<body>");
        }

        public override void Write(GlossaryEntry entry)
        {
            var sb = new System.Text.StringBuilder();
            // First the entry fields
            sb.Append(string.Format("      <tu tuid=\"{0}\">\n", _counter)); // Creating a term here
            foreach (var fld in entry.Fields)
            {
                sb.Append(CreateField(fld, "        "));
            }

            // And then the language groups
            foreach (var language in entry.Languages)
            {
                sb.Append(CreateLanguageGroup(language));
            }
            sb.Append(@"      </tu>");
            _outputStreamWriter.WriteLine(sb.ToString());
            _counter++;
        }

        private string CreateLanguageGroup(GlossaryLanguage language)
        {
            var sb = new System.Text.StringBuilder();
            // Language codes pass through LanguageMapper and are lowercased for xml:lang.
            sb.Append("        <tuv xml:lang=\"" + Helpers.LanguageMapper.TradosCodeToIso(language.Code).ToLower() + "\">\n");
            foreach (var field in language.Fields)
            {
                sb.Append(CreateField(field, "          "));
            }

            // Only the first term of each language is written; any further terms are not output.
            sb.Append(CreateTermGroup(language.Terms[0]));

            sb.Append("        </tuv>\n");
            return sb.ToString();
        }

        private string CreateTermGroup(GlossaryTerm term)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var field in term.Fields)
            {
                sb.Append(CreateField(field, "          "));
            }

            sb.Append("            <seg>");
            sb.Append(ImportFileCreator.EscapeXml(term.Text));
            sb.Append("</seg>\n");

            return sb.ToString();
        }

        /// <summary>
        /// With AddFields false this returns an empty string, so entry, language and term fields
        /// are all left out.
        /// </summary>
        private string CreateField(GlossaryField field, string padding)
        {
            var sb = new System.Text.StringBuilder();
            if (AddFields)
            {
                sb.Append(padding);
                sb.Append("<prop type=\"");
                sb.Append(field.Name);
                sb.Append("\">");
                sb.Append(ImportFileCreator.EscapeXml(field.Value));
                sb.Append("</prop>\n");
            }
                
            return sb.ToString();
        }

        /// <summary>
        /// Body and root are closed and the stream is closed before PicklistEditor updates its
        /// field settings.
        /// </summary>
        public override void Finalise()
        {
            _outputStreamWriter.WriteLine(@"</body>");
            _outputStreamWriter.WriteLine(@"</Docx>");
            _outputStreamWriter.Close();
            var picklist = new PicklistEditor(null, null);
            picklist.UpdateFieldSettings();
        }
    }
}
