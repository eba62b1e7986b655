/*
 * Reads a UTX glossary file. The first line's second ';' part lists the languages, separated by
 * '/'. Optional attribute lines and a '#src' header naming the tab-separated columns follow, then
 * one term row per line. Initialise reads the header section, and PrepareEntries scans every row
 * to count rows overall and per concept ID; the file is then reopened so Read starts over.
 * GetFields should come before Read, since Read keeps only the languages and fields left unignored
 * by resolution. Rows sharing a concept ID are merged into one entry, which is returned with its
 * last row.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class UtxReader : ReaderBase
    {
        /// <summary>
        /// Rows still unread for each concept ID. PrepareEntries fills it and Read counts it down.
        /// </summary>
        protected Dictionary<int, int> _synonymCounts;
        /// <summary>
        /// The entry being assembled for each concept ID, shared by all of its rows.
        /// </summary>
        protected Dictionary<int, GlossaryEntry> _synonyms;
        /// <summary>
        /// Language names, then column names from index 2, so with two languages _headers[i] names
        /// token[i] of a row.
        /// </summary>
        private List<string> _headers;
        protected FieldResolver _languageHandler;
        /// <summary>
        /// Concept ID column index in the raw row, or -1 when there is no such column.
        /// </summary>
        private int _conceptIdField, _languageCount;
        protected List<FieldDefinition> _allFields;
        private StreamReader _reader;

        protected int _entryCount;

        public override void Initialise(string filePath)
        {
            // Add all languages and fields from file to _allfields.

            base.Initialise(filePath);

            _languageHandler = new FieldResolver();
            _allFields = new List<FieldDefinition>();
            _attributes = new Dictionary<string, string>();
            _synonymCounts = new Dictionary<int, int>();
            _synonyms = new Dictionary<int, GlossaryEntry>();
            _headers = new List<string>();
            _conceptIdField = -1;

            _reader = new StreamReader(filePath);
            _allFields.AddRange(ReadLanguages());
            _allFields.AddRange(ReadFields());
            // This consumes the rest of the stream, hence the reopen below. Read skips lines
            // starting with '#', which includes the '#src' header.
            PrepareEntries();

            _reader.Close();
            _reader = new StreamReader(filePath);
        }

        public override List<FieldDefinition> GetFields(Interfaces.IFilter filter)
        {
            _filter = filter;
            // Resolution may set language codes and Ignore flags on the stored list, and Read and
            // SafeAddField check these later.
            if (_allFields.Count > 0)
                _fieldResolver.ResolveFields(ref _allFields, filter);
            return _allFields.FindAll(f => !f.Ignore);
        }

        public override GlossaryEntry Read()
        {
            var line = ReadNextNonEmptyLine("#");

            if (line == null)
                return null;

            var token = line.Split('\t').ToList();
            for (int i = 0; i < token.Count; i++)
                token[i] = token[i].Trim();

            // Just make sure that you don't remove the first and second items from the list by mistake
            // when reading from a utx file with only one language in it.
            if (_languageCount == 1)
                token.RemoveAt(1);

            var entry = new GlossaryEntry();
            bool store = true;

            // The source language is _allFields[0] and the target is _allFields[1], since
            // ReadLanguages added them first. tgtIndex is the target's slot in entry.Languages,
            // which is 0 when the source is dropped.
            bool srcKept = _allFields.Any(f => f.FieldType == FieldDefinition.tFieldType.Language && f.Name == _headers[0] && !f.Ignore);
            int tgtIndex = srcKept ? 1 : 0;
            if (srcKept)
                entry.Languages.Add(new GlossaryLanguage(_allFields[0].LanguageCode, _headers[0]));

            if (_languageCount > 1 && _allFields.Any(f => f.FieldType == FieldDefinition.tFieldType.Language && f.Name == _headers[1] && !f.Ignore))
                entry.Languages.Add(new GlossaryLanguage(_allFields[1].LanguageCode, _headers[1]));

            // With one language column 1 was removed, so the concept column moves left by one: raw
            // index 5 becomes 4.
            int conceptIdField = (_languageCount == 1 && _conceptIdField != -1) ? _conceptIdField - 1 : _conceptIdField;
            if (conceptIdField != -1 && token.Count > conceptIdField && token[conceptIdField] != "-" && !string.IsNullOrEmpty(token[conceptIdField]))
            {
                // A non-numeric concept ID makes Convert.ToInt32 throw a FormatException.
                int conceptId = Convert.ToInt32(token[conceptIdField]);
                _synonymCounts[conceptId]--;
                // Example: three rows with concept 7 start at a count of 3. The first two rows
                // leave 2 and 1 and are held back; the third reaches 0 and returns the merged
                // entry.
                store = (_synonymCounts[conceptId] == 0);

                // Later rows reuse the cached entry. The languages just built for this row are
                // discarded, and terms go into the first row's languages.
                if (_synonyms.ContainsKey(conceptId))
                    entry = _synonyms[conceptId];
                else
                    _synonyms[conceptId] = entry;
            }

            // Only the languages that passed the checks above get their terms: the target is
            // first when the source was left out.
            if (srcKept)
                SafeAddTerm(entry.Languages[0].Terms, token[0]);
            // With one language this slot never exists, so token[1], which by then is a field
            // column, is not taken as a term.
            if (entry.Languages.Count > tgtIndex)
                SafeAddTerm(entry.Languages[tgtIndex].Terms, token[1]);

            // Field columns start after the term columns: at index 2 for two languages and at 1
            // for one.
            for (int i = _languageCount; i < token.Count; i++)
            {
                // Term fields attach to the last term of their language. That is this row's term
                // unless SafeAddTerm skipped it as a duplicate.
                if (_headers[i].StartsWith("src:") || _headers[i].StartsWith("tgt:") || _headers[i].ToLower() == "term status")
                {
                    // It is a term field.
                    if (_headers[i].StartsWith("src:"))
                    {
                        if (srcKept)
                            SafeAddField(entry.Languages[0].Terms.Last().Fields, _headers[i].Substring(4), token[i], FieldDefinition.tFieldType.TermField);
                    }
                    else if(entry.Languages.Count > tgtIndex)
                        SafeAddField(entry.Languages[tgtIndex].Terms.Last().Fields, _headers[i].ToLower() == "term status" ? _headers[i] : _headers[i].Substring(4), token[i], FieldDefinition.tFieldType.TermField);
                }
                else
                {
                    // It is an entry field.
                    SafeAddField(entry.Fields, _headers[i], token[i], FieldDefinition.tFieldType.EntryField);
                }
            }

            // A row that is not the last of its concept ID is not returned; Read moves straight on
            // to the next row.
            if (store)
                return entry;
            else
                return Read();
        }

        private void PrepareEntries()
        {
            _entryCount = 0;
            string line;

            // This uses the same line skipping as Read, so it sees the same rows.
            while ((line = ReadNextNonEmptyLine("#")) != null)
            {
                // This counts rows, not merged entries: three rows of one concept count as 3,
                // although Read returns one entry.
                _entryCount++;

                // Check if this is a synonym.
                if (_conceptIdField != -1)
                {
                    var token = line.Split('\t');
                    // A '-' or empty cell marks a row that has no concept ID.
                    if (token.Length > _conceptIdField && token[_conceptIdField] != "-" && !string.IsNullOrEmpty(token[_conceptIdField]))
                    {
                        int conceptId = Convert.ToInt32(token[_conceptIdField]);
                        if (!_synonymCounts.ContainsKey(conceptId))
                            _synonymCounts[conceptId] = 0;
                        _synonymCounts[conceptId]++;
                    }
                }
            }
        }

        public override void Finalise()
        {
            _reader.Close();
        }

        public override int GetEntryNumber()
        {
            return _entryCount;
        }

        private string ReadNextNonEmptyLine()
        {
            return ReadNextNonEmptyLine(null);
        }

        /// <summary>
        /// Skips blank lines and, when a prefix is given, lines starting with it; returns null at
        /// the end of the stream. The prefix test is not trimmed, so an indented '#' line comes
        /// back as data.
        /// </summary>
        private string ReadNextNonEmptyLine(string prefix)
        {
            string line = null;
            while (!_reader.EndOfStream && (string.IsNullOrWhiteSpace(line) || (prefix != null && line.StartsWith(prefix))))
                line = _reader.ReadLine();
            if (string.IsNullOrWhiteSpace(line) || (prefix != null && line.StartsWith(prefix)))
                return null;
            return line;
        }

        private List<FieldDefinition> ReadLanguages()
        {
            var fields = new List<FieldDefinition>();
            _languageCount = 0;

            var line = ReadNextNonEmptyLine();
            // Needs at least two ';' parts. For example, a second part ' en-US/de-DE' yields two
            // language fields, and any later parts become attributes.
            var token = line.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var language in token[1].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                _languageCount++;
                fields.Add(new FieldDefinition(language.Trim(), FieldDefinition.tFieldType.Language));
                _headers.Add(language.Trim());
            }
            for (int i = 2; i < token.Length; i++)
                AddAttribute(token[i]);

            return fields;
        }

        private List<FieldDefinition> ReadFields()
        {
            var fields = new List<FieldDefinition>();

            // Skip all attributes
            var line = ReadNextNonEmptyLine();
            // Lines before the '#src' header are attributes. Without such a header no fields are
            // defined and the concept column stays -1.
            while (line != null && !line.TrimStart().StartsWith("#src"))
            {
                AddAttribute(line);
                line = ReadNextNonEmptyLine(); 
            }

            if (line == null)
                return fields;

            var token = line.Split('\t');

            // Columns 0 and 1 hold the source and target terms. Every later column goes into
            // _headers, duplicates included, to keep the indexes aligned.
            for (int i = 2; i < token.Length; i++)
            {
                var fieldName = token[i].Trim();
                _headers.Add(fieldName);
                if (fieldName.Equals("Concept ID", StringComparison.CurrentCultureIgnoreCase))
                    _conceptIdField = i;
                var fieldType = FieldDefinition.tFieldType.EntryField;

                if (fieldName.StartsWith("src:") || fieldName.StartsWith("tgt:"))
                {
                    fieldName = fieldName.Substring(4);
                    fieldType = FieldDefinition.tFieldType.TermField;
                }
                else if (fieldName.ToLower() == "term status")
                    fieldType = FieldDefinition.tFieldType.TermField;

                // Don't add duplicate fields.
                if (!fields.Any(f => f.Name == fieldName))
                {
                    // The first column with a given name sets the type: src:Note and tgt:Note
                    // share one TermField, but a plain Note column before them makes Note an
                    // EntryField.
                    FieldDefinition fieldDefinition = new FieldDefinition(fieldName, fieldType);
                    fieldDefinition.FieldContent = FieldDefinition.tFieldContent.Unknown;
                    fields.Add(fieldDefinition);
                }
            }

            return fields;
        }

        private void AddAttribute(string line)
        {
            var token = line.Split(new char[] { ':' });
            if (token.Length < 2)
                return;

            _attributes[token[0].Trim().Trim(new char[] { '#' })] = token[1].Trim();
        }

        private void SafeAddField(List<GlossaryField> fields, string name, string value, FieldDefinition.tFieldType type)
        {
            // Adds only fields defined with this type and not ignored, and only once per name, so
            // merged synonym rows keep the first row's value.
            if (_allFields.Any(f => f.FieldType == type && f.Name == name && !f.Ignore) && !fields.Any(f => f.Name == name))
            {
                var field = new GlossaryField(name, value);
                PicklistEditor.StorePicklistValue(field);

                fields.Add(field);
            }
        }

        private void SafeAddTerm(List<GlossaryTerm> terms, string value)
        {
            // Term text repeated across merged rows is added only once.
            if (!terms.Any(t => t.Text == value))
                terms.Add(new GlossaryTerm(value));
        }
    }
}
