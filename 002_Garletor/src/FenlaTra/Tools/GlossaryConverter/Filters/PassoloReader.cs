/*
 * Reads a tab-separated glossary. Its first non-blank line names the columns and each later
 * non-blank line is one entry. Initialise opens a reader that stays open, consumes the header into
 * field definitions, and counts lines with a second reader. A CATEGORY column becomes an entry
 * field. Any other column header is treated as a Passolo language code and mapped to a language
 * definition. Read fills columns by position against those definitions, so column order in each
 * row must follow the header.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class PassoloReader : ReaderBase
    {
        private StreamReader _reader;
        List<FieldDefinition> _allFields;
        private int _entryNumber;

        public override void Initialise(string filePath)
        {
            base.Initialise(filePath);

            _allFields = new List<FieldDefinition>();
            // This reader stays open across Read calls; GetDefinitionFields reads the header from
            // it, leaving it positioned at the first data row.
            _reader = new StreamReader(filePath);

            _allFields.AddRange(GetDefinitionFields());

            // Starts at -1 so the header line is not counted. Blank lines are still counted, so a
            // header, three rows and one blank line give 4.
            _entryNumber = -1;
            using (StreamReader reader = new StreamReader(filePath))
                while (reader.ReadLine() != null)
                    _entryNumber++;
        }

        public override GlossaryEntry Read()
        {
            GlossaryEntry entry = new GlossaryEntry();
            List<string> line = GetLine();
            if (line == null)
                return null;

            int i = 0;
            // Every definition takes one column, ignored or not, so positions stay lined up with
            // the header.
            foreach (FieldDefinition def in _allFields)
            {
                if (def.Name == "CATEGORY")
                    entry.Fields.Add(new GlossaryField("CATEGORY", line[i++]));
                else
                {
                    GlossaryLanguage language = new GlossaryLanguage(def.LanguageCode, def.Name);
                    language.Terms.Add(new GlossaryTerm(line[i++]));
                    entry.Languages.Add(language);
                }
            }

            return entry;
        }

        public List<FieldDefinition> GetDefinitionFields()
        {
            List<FieldDefinition> alldefs = new List<FieldDefinition>();
            List<string> line = GetLine();
            if (line == null)
                return alldefs;

            foreach (string name in line)
            {
                FieldDefinition fd;
                if (name == "CATEGORY")
                {
                    fd = new FieldDefinition(name, FieldDefinition.tFieldType.EntryField);
                    fd.FieldContent = FieldDefinition.tFieldContent.Text;
                }
                else
                {
                    fd = new FieldDefinition(name, FieldDefinition.tFieldType.Language);
                    fd.LanguageCode = PassoloLanguageMapper.PassoloToTrados(name);
                    // The language's English name replaces the column header as Name, so entries
                    // are keyed by language name rather than by the Passolo code.
                    fd.Name = fd.LanguageName = LanguageFinder.GetInfo(fd.LanguageCode).EnglishName;
                }
                alldefs.Add(fd);
            }
            return alldefs;
        }

        public List<FieldDefinition> GetDefinitionLanguages()
        {
            return _allFields.Where(f => f.FieldType == FieldDefinition.tFieldType.Language).ToList();
        }

        public override List<FieldDefinition> GetFields(IFilter filter)
        {
            _filter = filter;
            _fieldResolver.ResolveFields(ref _allFields, filter);
            // The returned definitions are new objects, so renaming them leaves the _allFields
            // instances that Read uses unchanged.
            List<FieldDefinition> filtered = new List<FieldDefinition>(_allFields.Count);
            foreach (FieldDefinition def in _allFields.FindAll(f => !f.Ignore))
            {
                FieldDefinition clone = new FieldDefinition(def);
                if (clone.FieldType == FieldDefinition.tFieldType.Language)
                    clone.Name = clone.LanguageName;
                filtered.Add(clone);
            }
            return filtered;
        }

        public override void Finalise()
        {
        }

        public override int GetEntryNumber()
        {
            return _entryNumber;
        }

        /// <summary>
        /// Splitting on tabs keeps empty cells, so "a\t\tb" gives three items, the middle one
        /// empty.
        /// </summary>
        List<string> GetLine()
        {
            string line = ReadNextNonEmptyLine();
            if (line == null)
                return null;
            return line.Split('\t').ToList();
        }

        string ReadNextNonEmptyLine()
        {
            string line = null;
            // Returns null only at end of stream. A trailing run of whitespace-only lines is
            // treated as the end of stream.
            while (!_reader.EndOfStream && string.IsNullOrWhiteSpace(line))
                line = _reader.ReadLine();
            return string.IsNullOrWhiteSpace(line) ? null : line;
        }
    }
}
