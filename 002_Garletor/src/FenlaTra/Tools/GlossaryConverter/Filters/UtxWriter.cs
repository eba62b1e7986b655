namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
    using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
    using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// UTX for CAT tools output writer
    /// </summary>
    internal class UtxWriter : BilingualWriterBase
    {
        /// <summary>
        /// Output data stream
        /// </summary>
        private StreamWriter _outputStreamWriter;

        /// <summary>
        /// Map of field name to UTX column index
        /// </summary>
        private Dictionary<string, int> _fieldIndexMap;

        /// <summary>
        /// Map of field name to count of entries with that field
        /// </summary>
        private Dictionary<string, int> _fieldUseCount;

        private string _tempOutputPath;
        private int _conceptId;


        public UtxWriter()
        {
        }

        public UtxWriter(string source, string target)
            : base(source, target)
        {
        }

        #region IWriter Members

        /// <summary>
        /// Initialise the output file for writing
        /// </summary>
        /// <param name="outputPath">Output path</param>
        /// <param name="fields">Field definitions</param>
        /// <param name="attributes">glossary attributes</param>
        public override void Initialise(string outputPath, List<FieldDefinition> fields,
            Dictionary<string, string> attributes)
        {
            // This first call only sets up the base state for the real output path. The second
            // call below redirects writing to the temp file, and _outputPath is then restored so
            // that CreateFinalFile writes the redacted copy to the real destination.
            base.Initialise(outputPath, fields, attributes);

            // we need to remember the original output path
            _tempOutputPath = Path.GetTempFileName();

            base.Initialise(_tempOutputPath, fields, attributes);

            _outputPath = outputPath;

            // The gets assigned to every entry whose source & target do not resolve
            // to more than one term.
            _conceptId = 1;

            // Fixed fieldname/number mapping comprised of
            // src
            // tgt
            // src:pos
            // tgt:pos
            // mandatory fields
            // entry mandatory fields (concept)
            // src: optional fields
            // tgt: optional fields
            // entry optional fields 
            // Concept ID (additional fields)

            // When we are finished we write out a redacted version of the file
            // if we find that a particular field is never in source nor target.

            var fieldPos = 0;

            // Insertion order of this map defines the column order: the first two keys are the
            // source and target language names, and Write and WriteOneLine read them back
            // positionally as keys [0] and [1].
            _fieldIndexMap = new Dictionary<string, int>();
            // Holds every column except the two language columns, in the same relative order as
            // _fieldIndexMap. CreateFinalFile turns this into a position-indexed count, so a key
            // may be added here only where it is also added to _fieldIndexMap.
            _fieldUseCount = new Dictionary<string, int>();

            List<FieldDefinition> otherFields = null;
            List<FieldDefinition> languages = null;

            // source & target
            AddLanguages(ref languages, ref fieldPos);

            // mandatory fields
            AddMandatoryFields(ref otherFields, ref fieldPos);

            // other fields
            AddOptionalFields(otherFields, ref fieldPos);

            // Open the first, temporary file
            _outputStreamWriter = new StreamWriter(_tempOutputPath);

            WriteHeader(languages);
        }

        /// <summary>
        /// Write glossary entry to output
        /// </summary>
        /// <param name="entry"></param>
        public override void Write(GlossaryEntry entry)
        {
            // Assume these index the _two_ languages

            var si = _fieldIndexMap.Keys.ToList()[0];
            // Both lookups rebuild the key list for every entry. They rely on AddLanguages having
            // inserted the two language names first.
            var ti = _fieldIndexMap.Keys.ToList()[1];

            // Primary language

            var srcLang = entry.Languages.Find(l => l.Name == si);

            // Target language

            var tgtLang = entry.Languages.Find(l => l.Name == ti);

            // Entries with no source-language block produce no output line at all, even if they
            // have a target.
            if (srcLang == null)
            {
                return;
            }

            // If we can uniquely identify the term pair assign it
            // a concept ID.

            var cid = _conceptId;

            // A concept ID is assigned only when the source or the target has two or more terms,
            // so the cross product below yields several lines that need a shared key. With one
            // source term and one target term, cid is -1 and the Concept ID cell stays empty.
            if (srcLang.Terms.Count < 2 && (tgtLang == null || tgtLang.Terms.Count < 2))
            {
                // No unique conversion possible

                cid = -1;
            }
            else
            {
                // The counter advances only for entries that actually receive an ID. For example,
                // entries with 1x1, 2x1 and 3x2 terms get -1, 1 and 2.
                _conceptId++;
            }

            // Make a new line for each set of terms.

            foreach (var srcTerm in srcLang.Terms)
            {
                // With no target language, each source term is still written once, with the target
                // column left empty.
                if (tgtLang == null)
                {
                    WriteOneLine(entry, srcTerm, null, cid);
                    continue;
                }

                // Every source term is paired with every target term. For example, 2 source terms
                // and 3 target terms give 6 lines that share one concept ID.
                foreach (var tgtTerm in tgtLang.Terms)
                {
                    WriteOneLine(entry, srcTerm, tgtTerm, cid);
                }
            }
        }

        /// <summary>
        /// Close the output file
        /// </summary>
        public override void Finalise()
        {
            if (_outputStreamWriter != null)
            {
                // The temp file must be closed before CreateFinalFile reopens it for reading.
                _outputStreamWriter.Close();

                CreateFinalFile();
            }
            // Might have added new mappings.
            new PicklistEditor(null, null).UpdateFieldSettings();
        }

        #endregion

        private void AddLanguages(ref List<FieldDefinition> languages, ref int fieldPos)
        {
            // Languages

            languages = new List<FieldDefinition>();

            // Both definitions are always added, so Count is at least 2 and the "tgt" fallback
            // branch below is not taken.
            languages.Add(_sourceDefinition);
            languages.Add(_targetDefinition);

            // if all goes to plan then the first two languages.

            _fieldIndexMap.Add(languages[0].Name, fieldPos++);

            // If both definitions carry the same Name, Add throws ArgumentException.
            if (languages.Count > 1)
            {
                // It is quite possible that a glossary will have only one language defined
                // which in a bilingual file would mean there is no target.

                _fieldIndexMap.Add(languages[1].Name, fieldPos++);
            }
            else
            {
                // Make one up. This should never ever happen, and indeed if it does
                // then the utx file will almost certainly be wrong.

                _fieldIndexMap.Add("tgt", fieldPos++);
            }
        }

        /// <summary>
        /// Mandatory fields are those which we always need
        /// in order to construct a proper UTX entry
        /// </summary>
        private void AddMandatoryFields(ref List<FieldDefinition> otherFields, ref int fieldPos)
        {
            // pos of src is fixed, assumes that a src term always exists

            _fieldIndexMap.Add("src:pos", fieldPos++);
            // src:pos is counted but never written to by AddFields unless an incoming field is
            // literally named "pos". When it stays at 0, that column is dropped from the final
            // file.
            _fieldUseCount.Add("src:pos", 0);

            // Assume tgt:pos and get rid of from mandatory fields

            otherFields = _fields.FindAll(f => f.FieldType != FieldDefinition.tFieldType.Language);

            // Term status is not in UTX files (afaik). Move from mandatory
            // fields.

            var ts = _fields.Find(f => f.FieldType == FieldDefinition.tFieldType.TermField && f.Name == "Term status");

            // "Term status" keeps an unprefixed column because AddFields leaves this name
            // unprefixed. Removing it from otherFields prevents a second src:/tgt: pair being
            // created for it.
            if (ts != null)
            {
                _fieldIndexMap.Add("Term status", fieldPos++);
                otherFields.Remove(ts);
                _fieldUseCount.Add("Term status", 0);
            }

            // Concept ID could come from FenlaTra2. If so, skip it now and
            // reinsert it to get proper ordering.

            var cid = _fields.Find(f => f.FieldType == FieldDefinition.tFieldType.EntryField && f.Name == "Concept ID");

            if (cid != null)
            {
                otherFields.Remove(cid);
            }

            // Concept ID always gets a column after the mandatory fields, whether or not the
            // glossary defined one. The counter is incremented per line by AddFields.
            _fieldIndexMap.Add("Concept ID", fieldPos++);
            _fieldUseCount.Add("Concept ID", 0);

            // In the case of TBX import pos is special. Remove pos if present.

            var pos = _fields.Find(f => f.FieldType == FieldDefinition.tFieldType.TermField && f.Name == "pos");

            // "pos" is removed only from the optional list; no "src:pos" or "tgt:pos" key is
            // created from it here.
            if (pos != null)
            {
                otherFields.Remove(pos);
            }
        }

        /// <summary>
        /// Optional fields are everything other than the fundamentals.
        /// </summary>
        /// <param name="otherFields">The other fields</param>
        /// <param name="fieldPos"></param>
        private void AddOptionalFields(List<FieldDefinition> otherFields, ref int fieldPos)
        {
            // Assume that tgt_pos will be used
            // src_pos & tgt_pos

            _fieldIndexMap.Add("tgt:pos", fieldPos++);
            // tgt:pos sits after Concept ID rather than next to src:pos, so the header order is
            // src, tgt, src:pos, [Term status], Concept ID, tgt:pos, then the optional fields.
            _fieldUseCount.Add("tgt:pos", 0);

            for (var i = 0; i < otherFields.Count; i++)
            {
                var field = otherFields[i].Name;

                if (otherFields[i].FieldType == FieldDefinition.tFieldType.EntryField)
                {
                    // Entry-level fields get a single unprefixed column. Term and index fields get
                    // a src: and a tgt: column, matching the prefixes AddFields applies.
                    _fieldIndexMap.Add(field, fieldPos++);
                    _fieldUseCount.Add(field, 0);
                }
                else
                {
                    _fieldIndexMap.Add("src:" + field, fieldPos++);
                    _fieldIndexMap.Add("tgt:" + field, fieldPos++);
                    _fieldUseCount.Add("src:" + field, 0);
                    _fieldUseCount.Add("tgt:" + field, 0);
                }
            }
        }


        /// <summary>
        /// Write one line of UTX
        /// </summary>
        /// <param name="entry">Glossary entry</param>
        /// <param name="srcTerm">Source term</param>
        /// <param name="tgtTerm">Target term</param>
        /// <param name="conceptId">Concept ID</param>
        private void WriteOneLine(GlossaryEntry entry, GlossaryTerm srcTerm, GlossaryTerm tgtTerm, int conceptId)
        {
            var sb = new StringBuilder();
            // Cells that are never set remain null, and StringBuilder.Append(null) writes nothing,
            // so every line has exactly one tab-terminated cell per key.
            var sortedEntries = new string[_fieldIndexMap.Keys.Count];

            // Fields and language fields which are present are always either
            // entry level fields or index (language) level fields by definition
            // because we have 2 languages, by definition more than index level.

            AddFields(sortedEntries, entry.Fields, "", conceptId);

            var si = _fieldIndexMap.Keys.ToList()[0];
            var ti = _fieldIndexMap.Keys.ToList()[1];

            // Primary language

            var srcLang = entry.Languages.Find(l => l.Name == si);

            // Target language

            GlossaryLanguage tgtLang = null;

            // The target language is looked up only when a target term exists. Otherwise tgtLang
            // stays null and the target fields are skipped.
            if (tgtTerm != null)
            {
                tgtLang = entry.Languages.Find(l => l.Name == ti);
            }

            // term and pos are mandatory
            // assume pos is not itself a language level field

            sortedEntries[_fieldIndexMap[srcLang.Name]] = srcTerm.Text;

            if (tgtTerm != null)
            {
                sortedEntries[_fieldIndexMap[tgtLang.Name]] = tgtTerm.Text;
            }

            // Language fields (all types)

            AddFields(sortedEntries, srcLang.Fields, "src:", -1);

            // Term fields (all types)

            AddFields(sortedEntries, srcTerm.Fields, "src:", -1);

            if (tgtTerm != null)
            {
                AddFields(sortedEntries, tgtLang.Fields, "tgt:", -1);

                // Term fields (all types)

                AddFields(sortedEntries, tgtTerm.Fields, "tgt:", -1);
            }

            // Each cell, including the last, is followed by a tab, so every data line ends with a
            // trailing tab.
            foreach (var e in sortedEntries)
            {
                sb.Append(e);
                sb.Append("\t");
            }

            _outputStreamWriter.WriteLine(sb.ToString());
        }


        /// <summary>
        /// Write the UTX-style header. 
        /// </summary>
        /// <param name="languages">List of Language definitions</param>
        private void WriteHeader(List<FieldDefinition> languages)
        {
            // The header is written as "#UTX 1.11; <src>/<tgt>; <timestamp>". The timestamp uses
            // the sortable "s" pattern with the invariant culture, so it does not depend on the
            // user's locale.
            var line = string.Format("#UTX 1.11; {0}/{1}; {2}",
                LanguageFinder.Transcode(languages[0].LanguageCode, Interfaces.tLanguageEncoding.Iso),
                languages.Count > 1 ? LanguageFinder.Transcode(languages[1].LanguageCode, Interfaces.tLanguageEncoding.Iso) : "-",
                System.DateTime.Now.ToString("s", CultureInfo.InvariantCulture));

            _outputStreamWriter.WriteLine(line);

            // description and copyright only.

            if (_attributes != null && _attributes.ContainsKey("description"))
            {
                _outputStreamWriter.WriteLine("#Description: " + _attributes["description"]);
            }

            if (_attributes != null && _attributes.ContainsKey("copyright"))
            {
                _outputStreamWriter.WriteLine("#Copyright: " + _attributes["copyright"]);
            }

            // field header 

            _outputStreamWriter.Write("#src\ttgt");

            // The first two map keys are the language names, which are replaced by the literal
            // "#src\ttgt". The header therefore has the same column count as the data lines, but
            // has no trailing tab.
            var fieldIndex = 0;

            foreach (var field in _fieldIndexMap.Keys)
            {
                if (fieldIndex++ < 2)
                {
                    // Skip src & tgt - already done
                    continue;
                }
                _outputStreamWriter.Write("\t" + field);
            }

            _outputStreamWriter.WriteLine("");
        }

        /// <summary>
        /// Update UTX with fields
        /// </summary>
        /// <param name="sortedEntries"></param>
        /// <param name="fields"></param>
        /// <param name="prefix"></param>
        /// <param name="conceptId">Where -1, entry has terms in the same language so no unique key!!</param>
        private void AddFields(string[] sortedEntries, List<GlossaryField> fields, string prefix, int conceptId)
        {
            // The entry-level call receives the concept ID; language and term calls pass -1, so
            // the ID is set once per line.
            if (conceptId != -1)
            {
                sortedEntries[_fieldIndexMap["Concept ID"]] = conceptId.ToString();
                _fieldUseCount["Concept ID"]++;
            }


            foreach (var srcField in fields)
            {
                // If it is empty we still need to output a field because of the relative
                // positions of fields.

                if (srcField.Value == null)
                {
                    // This writes the empty string back into the entry itself, not only into the
                    // output cell.
                    srcField.Value = "";
                }

                var srcName = srcField.Name;

                switch (srcField.Name)
                {
                    // Term status handled specially now, i'm trying to keep UTX as simple as possible

                    case "Term status":
                    case "Concept ID":
                        break;
                    default:
                        srcName = prefix + srcField.Name;
                        break;
                }

                // A Concept ID field that came from the source glossary is discarded; only the
                // generated ID is written.
                if (srcField.Name == "Concept ID")
                {
                    continue;
                }

                var sb = new StringBuilder(srcField.Value.Length);

                foreach (var c in srcField.Value)
                {
                    // Things that look like white space are removed or replaced because UTX is delimited with tabs.

                    switch (c)
                    {
                        case '\n':
                        case '\r':
                        case '\t':
                            // A CR is dropped while LF and tab become spaces, so a CRLF pair turns
                            // into one space rather than two.
                            if (c != '\r')
                            {
                                sb.Append(' ');
                            }
                            break;

                        default:
                            sb.Append(c);
                            break;
                    }
                }

                // A field whose prefixed name was not registered in Initialise makes this indexer
                // throw KeyNotFoundException.
                sortedEntries[this._fieldIndexMap[srcName]] = sb.ToString();

                _fieldUseCount[srcName]++;
            }
        }

        private void CreateFinalFile()
        {
            // Check and handle the optionalfields against each other
            // This means that we possibly have to "clean" the file 
            // from columns that were defined at first entry line, 
            // but have become unused because of the 2nd-n lines
            // This is the columns that have a total translation - 
            // causeing to have this requirement of the extra check for
            // unused colummns

            var utxReader = new StreamReader(_tempOutputPath);

            var usedIndexCounter = 0;
            var fieldIndexUseCount = new Dictionary<int, int>();

            // This relies on the dictionary enumerating keys in insertion order, which holds here
            // because entries are only ever added. Position k in the dictionary corresponds to
            // output column k + 2.
            foreach (var fieldName in _fieldUseCount.Keys)
            {
                fieldIndexUseCount[usedIndexCounter++] = _fieldUseCount[fieldName];
            }

            // we need to activate the StreamWriter

            _outputStreamWriter = new StreamWriter(_outputPath);

            // Lines after the header must not start with '#' or be blank; such a line would end
            // the header scan early, and any later such line is treated as data.
            string line = SkipHeader(utxReader, fieldIndexUseCount, usedIndexCounter);

            // Read the lines and check against the most left header defs
            // Only for the empty header defs

            while (line != null)
            {
                WriteCleanedLine(line, fieldIndexUseCount, usedIndexCounter);
                line = utxReader.ReadLine();
            }
            _outputStreamWriter.Close();
            utxReader.Close();
            File.Delete(_tempOutputPath);
        }

        private void WriteCleanedLine(string line, Dictionary<int, int> fieldIndexUseCount, int fieldCount)
        {
            // at least two are needed -> src & tgt

            var parts = line.Split('\t');
            // The first three columns (src, tgt, src:pos) are always kept. For this reason the
            // loop starts at use-count index 1, since index 0 is src:pos.
            line = parts[0] + "\t" + parts[1] + "\t" + parts[2];

            // continue from the first non-mandatory column

            for (var i = 1; i < fieldCount; i++)
            {
                if (fieldIndexUseCount[i] > 0)
                {
                    // Use-count index i maps to split part i + 2 because the two language columns
                    // precede it. For example, index 1 maps to part 3.
                    line = line + "\t" + parts[i + 2];
                }
            }
            _outputStreamWriter.WriteLine(line);
        }

        /// <summary>
        /// Transfers comment and header definition lines from the temp output 
        /// into the final output.
        /// /// </summary>
        /// <param name="streamReader"></param>
        /// <param name="fieldIndexUseCount"></param>
        /// <param name="fieldCount"></param>
        /// <returns></returns>
        private string SkipHeader(StreamReader streamReader, Dictionary<int, int> fieldIndexUseCount, int fieldCount)
        {
            string line;
            // Comment and blank lines are copied as they are. Only the "#src" column header is
            // filtered, so that its columns match the cleaned data lines.
            while ((line = streamReader.ReadLine()) != null && (line.StartsWith("#") || string.IsNullOrWhiteSpace(line)))
            {
                if (line.StartsWith("#src"))
                {
                    WriteCleanedLine(line, fieldIndexUseCount, fieldCount);
                    continue;
                }
                _outputStreamWriter.WriteLine(line);
            }
            return line;
        }
    }
}
