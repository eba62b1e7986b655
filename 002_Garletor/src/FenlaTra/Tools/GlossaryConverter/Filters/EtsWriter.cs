/*
 * Writes one bilingual pair as an ETS XML dictionary, streaming lines of text instead of building
 * a DOM. Initialise captures the language names and writes the header with a num-entries
 * placeholder of 0. Write then appends one dict-entry per call and counts it. Finalise writes the
 * closing elements and the language names, closes the file, and rewrites it so the placeholder
 * holds the real count. Every comment value is flattened into a single escaped user-comments
 * string taken from entry, language and first-term fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class EtsWriter : BilingualWriterBase
    {
        StreamWriter _outputStreamWriter = null;
        /// <summary>
        /// Counts the entries passed to Write; FixNumEntries puts this number into the header.
        /// </summary>
        int _counter;
        public bool AddFields { get; set; }
        protected string _sourceName;
        protected string _targetName;
        protected string _sourceLanguageName;
        protected string _targetLanguageName;

        public EtsWriter()
            : base()
        {
        }

        public EtsWriter(string source, string target)
            : base(source, target)
        {
        }

        public override void Initialise(string outputPath, List<FieldDefinition> fields,
            Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);
            // AddLanguages must run before WriteHeader, because the header's name element uses
            // _sourceName and _targetName.
            AddLanguages();
            WriteHeader(outputPath);
        }

        protected virtual void WriteHeader(string outputPath)
        {
            _counter = 0;
            _outputStreamWriter = new StreamWriter(outputPath);
            _outputStreamWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            _outputStreamWriter.WriteLine("<dictionary vend=\"lw\">");
            _outputStreamWriter.WriteLine("  <header>");
            // The pattern gives an abbreviated month name, day, year and a 12-hour time with AM/PM
            // designator, formatted with the current culture.
            string date = String.Format("{0:MMM dd yyyy, h:mm:ss tt}", DateTime.Now);
            _outputStreamWriter.WriteLine("    <creation-time>" + date + "</creation-time>");
            _outputStreamWriter.WriteLine("    <name>" + _sourceName + "-" + _targetName + "-dictionary</name>");
            _outputStreamWriter.WriteLine("    <version>1</version>");
            _outputStreamWriter.WriteLine("    <src-lang>" + LanguageFinder.Transcode(_sourceDefinition.LanguageCode, tLanguageEncoding.LanguageWeaver) + "</src-lang>");
            _outputStreamWriter.WriteLine("    <tgt-lang>" + LanguageFinder.Transcode(_targetDefinition.LanguageCode, tLanguageEncoding.LanguageWeaver) + "</tgt-lang>");
            // This placeholder is written literally because the entry count is only known after
            // the last Write; FixNumEntries searches for this exact text.
            _outputStreamWriter.WriteLine("    <num-entries>0</num-entries>");
            _outputStreamWriter.WriteLine("  </header>");
            _outputStreamWriter.WriteLine("  <dict-entries>");
        }

        protected void AddLanguages()
        {
            _sourceName = _sourceDefinition.Name;
            _targetName = _targetDefinition.Name;
            _sourceLanguageName = GetLngName(_sourceDefinition.LanguageCode);
            _targetLanguageName = GetLngName(_targetDefinition.LanguageCode);
        }

        /// <summary>
        /// Reduces a code to its neutral language before the lookup, so a regional code yields the
        /// English name of the base language.
        /// </summary>
        protected string GetLngName(string code)
        {
            string neutralCode = LanguageFinder.GetNeutralLanguage(code);
            var neutralInfo = LanguageFinder.GetInfo(neutralCode);
            return neutralInfo.EnglishName;
        }

        public override void Write(GlossaryEntry entry)
        {
            _outputStreamWriter.WriteLine("      <dict-entry>");
            // If the language or its terms are missing, GetLanguageTerm returns null, and string
            // concatenation then writes an empty element.
            _outputStreamWriter.WriteLine("         <src-segment>" + GetLanguageTerm(entry, _sourceName) + "</src-segment>");
            _outputStreamWriter.WriteLine("         <tgt-segment>" + GetLanguageTerm(entry, _targetName) + "</tgt-segment>");
            _outputStreamWriter.WriteLine("         <user-comments>" + GetFields(entry) + "</user-comments>");
            _outputStreamWriter.WriteLine("      </dict-entry>");
            _counter++;
        }

        /// <summary>
        /// Produces one entry per source term. For example, an entry with three source terms gives
        /// three entries, each with one of those terms, the original entry fields and the same
        /// target language object.
        /// </summary>
        protected List<GlossaryEntry> GetSynonymEntries(GlossaryEntry entry)
        {
            List<GlossaryEntry> res = new List<GlossaryEntry>();

            GlossaryLanguage source = entry.Languages.Find(l => l.Name == _sourceName);
            if (source != null)
            {
                GlossaryLanguage target = entry.Languages.Find(l => l.Name == _targetName);
                foreach (GlossaryTerm term in source.Terms)
                {
                    GlossaryEntry newEntry = new GlossaryEntry();
                    newEntry.Fields.AddRange(entry.Fields);
                    GlossaryLanguage newSource = new GlossaryLanguage(source);
                    newSource.Fields.AddRange(source.Fields);
                    newSource.Terms.Clear();
                    newSource.Terms.Add(term);
                    newEntry.Languages.Add(newSource);
                    if (target != null)
                        newEntry.Languages.Add(target);
                    res.Add(newEntry);
                }
            }
            return res;
        }

        protected string GetLanguageTerm(GlossaryEntry entry, string languageName)
        {
            GlossaryLanguage lng = entry.Languages.Find(l => l.Name == languageName);
            // Only the first term is written; any other synonyms of that language are not output
            // by Write.
            if (lng == null || lng.Terms == null || lng.Terms.Count == 0)
                return null;
            return MakeStringSafe(lng.Terms [0].Text);
        }

        protected string GetFields(GlossaryEntry entry)
        {
            return GetFields(entry, ", ");
        }

        /// <summary>
        /// Collects non-blank fields from the entry, then from the source language and its first
        /// term, then from the target language and its first term. A single field gives its value
        /// alone. Otherwise the fields are joined as Name:Value, so Note="a" and Status="b" give
        /// "Note:a, Status:b". No fields gives an empty string. Escaping is applied to the joined
        /// result.
        /// </summary>
        protected string GetFields(GlossaryEntry entry, string separator)
        {
            StringBuilder res = new StringBuilder();
            List<GlossaryField> fields = new List<GlossaryField>();

            foreach (GlossaryField field in entry.Fields)
                if (!string.IsNullOrWhiteSpace(field.Value))
                    fields.Add(field);
            GetLanguageFields(entry, _sourceName, fields);
            GetLanguageFields(entry, _targetName, fields);

            if (fields.Count == 1)
                return MakeStringSafe(fields [0].Value);
            else
            {
                foreach (GlossaryField field in fields)
                {
                    if (res.Length > 0)
                        res.Append(separator);
                    res.Append(field.Name + ":" + field.Value);
                }
                return MakeStringSafe(res.ToString());
            }
        }

        protected void GetLanguageFields(GlossaryEntry entry, string languageName, List<GlossaryField> fields)
        {
            GlossaryLanguage lng = entry.Languages.Find(l => l.Name == languageName);
            if (lng != null)
            {
                foreach (GlossaryField field in lng.Fields)
                    if (!string.IsNullOrWhiteSpace(field.Value))
                        fields.Add(field);
                GetTermFields(lng.Terms, fields);
            }
        }

        /// <summary>
        /// Only the first term's fields are read, matching GetLanguageTerm, which outputs only that
        /// term.
        /// </summary>
        protected void GetTermFields(List<GlossaryTerm> terms, List<GlossaryField> fields)
        {
            if (terms == null || terms.Count == 0)
                return;
            GlossaryTerm term = terms [0];
            if (term.Fields == null || term.Fields.Count == 0)
                return;
            foreach (GlossaryField field in term.Fields)
                if (!string.IsNullOrWhiteSpace(field.Value))
                    fields.Add(field);
        }

        protected virtual string MakeStringSafe(string text)
        {
            return ImportFileCreator.EscapeXml(text);
        }

        /// <summary>
        /// A null writer means Finalise has already run or Initialise never opened the file, so the
        /// second call returns without writing.
        /// </summary>
        public override void Finalise()
        {
            if (_outputStreamWriter == null)
                return;
            
            // The language names go after dict-entries because ETSReader reads them from
            // SourceLanguage and TargetLanguage directly under the root.
            _outputStreamWriter.WriteLine("  </dict-entries>");
            _outputStreamWriter.WriteLine("  <SourceLanguage>" + _sourceLanguageName + "</SourceLanguage>");
            _outputStreamWriter.WriteLine("  <TargetLanguage>" + _targetLanguageName + "</TargetLanguage>");
            _outputStreamWriter.WriteLine("</dictionary>");
            _outputStreamWriter.Close();
            // The stream must be closed first, because FixNumEntries moves the file and reopens
            // it.
            FixNumEntries();
            PicklistEditor pce = new PicklistEditor(null, null);
            pce.UpdateFieldSettings();
            _outputStreamWriter = null;
        }

        /// <summary>
        /// Moves the finished file to a temporary path, then copies it back line by line. The line
        /// holding the zero placeholder is replaced with the final count, so 42 writes produce
        /// "&lt;num-entries&gt;42&lt;/num-entries&gt;". The temporary file is deleted afterwards.
        /// </summary>
        protected void FixNumEntries()
        {
            string tmpPath = GlossaryConverter.Helpers.IO.GetTmpPath();
            File.Move(_outputPath, tmpPath);
            using (StreamReader reader = new StreamReader(tmpPath))
            {
                using (StreamWriter writer = new StreamWriter(_outputPath))
                {
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Contains("<num-entries>0</num-entries>"))
                            line = string.Format("    <num-entries>{0}</num-entries>", _counter);
                        writer.WriteLine(line);
                    }
                }
            }
            File.Delete(tmpPath);
        }
    }
}
