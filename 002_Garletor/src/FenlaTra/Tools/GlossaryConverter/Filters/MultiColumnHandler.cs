/*
 * Buffers glossary entries in a temporary SQLite file so the largest number of synonyms per
 * language is known before the final output is written. The expected order is InitWriter, then
 * AddEntry for every entry, then Finalise with the real writer. Finalise closes the buffer, reads
 * every entry back into that writer and deletes the temporary file. Repetitions uses the recorded
 * maxima to decide how often a language is repeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System.IO;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class MultiColumnHandler
    {
        private string _path;
        private SQLiteWriter _writer;
        private SQLiteReader _reader;
        /// <summary>
        /// Largest term count seen per language name; created by InitWriter and raised by AddEntry.
        /// </summary>
        private Dictionary<string, int> _synonymCount;
        public bool Phase1 { get; set; }
        public string BufferedOutputPath { get; set; }
        public List<FieldDefinition> BufferedFields { get; set; }
        public Dictionary<string, string> BufferedAttributes { get; set; }
        public int LanguageWidth { get; set; }

        public MultiColumnHandler(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            Phase1 = true;
            BufferedOutputPath = outputPath;
            BufferedFields = fields;
            BufferedAttributes = attributes;
        }

        /// <summary>
        /// Entries reach the given writer in the order SQLiteReader returns them; that writer
        /// itself is not finalised here.
        /// </summary>
        public void Finalise(IEntryWriter writer)
        {
            ExitWriter();
            InitReader();
            for (GlossaryEntry entry = GetEntry(); entry != null; entry = GetEntry())
            {
                writer.Write(entry);
            }
            ExitReader();
            Exit();
        }

        public int GetSynonymCount(string language)
        {
            // A language never seen by AddEntry gives zero.
            if (!_synonymCount.ContainsKey(language)) return 0;
            return _synonymCount[language];
        }

        public void InitFields(int indexFieldsCount, int termFieldsCount)
        {
            // For example, two index fields and three term fields give a width of 1 + 2 + 3 = 6.
            LanguageWidth = 1 + indexFieldsCount + termFieldsCount;
        }

        public void InitWriter()
        {
            // Fixed file name in the temporary folder; Exit deletes it once the entries have been
            // read back.
            _path = IO.GetTmpPath("tmpMultiColumn.sqlite");
            _synonymCount = new Dictionary<string, int>();
            _writer = new SQLiteWriter();
            _writer.Initialise(_path, null, null);
        }

        public void InitReader()
        {
            _reader = new SQLiteReader();
            _reader.Initialise(_path);
        }

        public void ExitWriter()
        {
            _writer.Finalise();
        }

        public void ExitReader()
        {
            _reader.Finalise();
        }
        public void Exit()
        {
            if (File.Exists(_path)) IO.SafeFileDelete(_path);
        }

        public void AddEntry(GlossaryEntry entry)
        {
            _writer.Write(entry);
            foreach (GlossaryLanguage gl in entry.Languages)
            {
                if (!_synonymCount.Keys.Contains(gl.Name)) _synonymCount.Add(gl.Name, 0);
                // Keeps the maximum: entries with 2, then 4, then 1 terms in one language leave 4
                // recorded.
                if (gl.Terms.Count > _synonymCount[gl.Name]) _synonymCount[gl.Name] = gl.Terms.Count;
            }
        }

        public GlossaryEntry GetEntry()
        {
            return _reader.SafeRead();
        }

        public int Repetitions(string languageName)
        {
            // Without multi-column synonym support every language is repeated exactly once,
            // whatever its synonym count.
            if (ApplicationSettings.Instance.ExcelSynonymSupport != tExcelSynonymSupport.MultiColumn) return 1;
            return GetSynonymCount(languageName);
        }
    }
}
