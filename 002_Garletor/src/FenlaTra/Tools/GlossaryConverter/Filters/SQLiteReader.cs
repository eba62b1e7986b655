/*
 * Reads glossary entries stored as serialized text, one per row, in the entry column of an SQLite
 * table named Entries. Initialise counts the rows and then calls GetFieldValues. GetFieldValues
 * runs through every entry once to collect entry, language, index and term field definitions, then
 * reopens the reader so that the caller's first Read returns the first entry again. GetFields
 * resolves those definitions against a filter and returns new definitions for the fields that are
 * not ignored. Finalise closes the reader and the connection.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    internal class SQLiteReader : ReaderBase
    {
        private SQLiteConnection _dbConnection = null;
        private SQLiteDataReader _entryReader = null;

        private List<FieldDefinition> _allFields;
        private int _entryNumber;

        public override void Initialise(string path)
        {
            base.Initialise(path);
            _dbConnection = new SQLiteConnection($"Data Source={path};Version=3;");
            _dbConnection.Open();
            using (SQLiteCommand command = new SQLiteCommand("select count(*) from Entries", _dbConnection))
            {
                // ExecuteScalar returns count(*) as a boxed long. It must be unboxed as long
                // before narrowing to int, because a direct int cast would throw
                // InvalidCastException.
                _entryNumber = (int) (long) command.ExecuteScalar();
            }
            using (SQLiteCommand command = new SQLiteCommand("select entry from Entries", _dbConnection))
            {
                _entryReader = command.ExecuteReader();
            }
            _allFields = new List<FieldDefinition>();
            // Consumes the reader opened just above and leaves a fresh one in its place.
            GetFieldValues();
        }

        private void GetFieldValues() 
        {
            // Each field category gets its own dictionary keyed by name. A name therefore appears
            // once per category but may appear in several categories.
            Dictionary<string, FieldDefinition> languages = new Dictionary<string, FieldDefinition>();
            Dictionary<string, FieldDefinition> entries = new Dictionary<string, FieldDefinition>();
            Dictionary<string, FieldDefinition> indexFields = new Dictionary<string, FieldDefinition>();
            Dictionary<string, FieldDefinition> termFields = new Dictionary<string, FieldDefinition>();
            GlossaryEntry e = Read();
            
            while (e != null)
            {
                ReadFieldDefinitions(e.Fields, entries, FieldDefinition.tFieldType.EntryField);

                foreach (GlossaryLanguage l in e.Languages)
                {
                    if (!languages.Keys.Contains(l.Name))
                    {
                        // The language's name serves as both field name and LanguageName. The code
                        // comes from the first entry that contains that language.
                        languages.Add(l.Name, new FieldDefinition(l.Name, FieldDefinition.tFieldType.Language) { LanguageName = l.Name, LanguageCode = l.Code });
                    }

                    ReadFieldDefinitions(l.Fields, indexFields, FieldDefinition.tFieldType.IndexField);

                    foreach (GlossaryTerm t in l.Terms)
                    {
                        ReadFieldDefinitions(t.Fields, termFields, FieldDefinition.tFieldType.TermField);
                    }
                }

                e = Read();
            }

            // The combined list orders the categories as entry fields, then languages, then index
            // fields, then term fields.
            foreach (string key in entries.Keys)
            {
                _allFields.Add(entries[key]);
            }
            foreach (string key in languages.Keys)
            {
                _allFields.Add(languages[key]);
            }
            foreach (string key in indexFields.Keys)
            {
                _allFields.Add(indexFields[key]);
            }
            foreach (string key in termFields.Keys)
            {
                _allFields.Add(termFields[key]);
            }
            // The scan has exhausted the reader, so it is replaced by a new query that starts at
            // the first row.
            _entryReader.Close();
            using (SQLiteCommand command = new SQLiteCommand("select entry from Entries", _dbConnection))
            {
                _entryReader = command.ExecuteReader();
            }

        }

        private void ReadFieldDefinitions(List<GlossaryField> content, Dictionary<string, FieldDefinition> definitions, FieldDefinition.tFieldType fieldType)
        {
            foreach (GlossaryField f in content)
            {
                if (!definitions.Keys.Contains(f.Name))
                {
                    definitions.Add(f.Name, new FieldDefinition(f.Name, fieldType));
                }
            }
        }

        public override GlossaryEntry Read()
        {
            if (_entryReader.Read())
            {
                // Read returns null once no rows remain, which ends the scan loop in
                // GetFieldValues.
                return GlossaryEntry.DeSerialize((string) _entryReader["entry"]);
            }
            return null;
        }

        public override void Finalise()
        {
            _entryReader.Close();
            _dbConnection.Close();
            _dbConnection.Dispose();
        }

        public List<FieldDefinition> GetDefinitionLanguages()
        {
            return _allFields.Where(f => f.FieldType == FieldDefinition.tFieldType.Language).ToList();
        }

        public override List<FieldDefinition> GetFields(IFilter filter)
        {
            _filter = filter;
            // The resolver gets _allFields by reference and may change or replace the stored
            // definitions before they are filtered.
            _fieldResolver.ResolveFields(ref _allFields, filter);
            List<FieldDefinition> result = new List<FieldDefinition>(_allFields.Count);

            foreach (FieldDefinition f in _allFields.FindAll(f => !f.Ignore))
            {
                // Returns new FieldDefinition objects built from the stored ones, not the stored
                // instances themselves.
                FieldDefinition fd = new FieldDefinition(f);
                result.Add(fd);
                
            }
            return result;
        }
        
        public override int GetEntryNumber()
        {
            return _entryNumber;
        }

        public void StartEntryRetrieval()
        {
            // Restarts reading from the first row, for callers that need another pass over the
            // entries.
            using (SQLiteCommand command = new SQLiteCommand("select entry from Entries", _dbConnection))
            {
                _entryReader = command.ExecuteReader();
            }
        }
    }
}
