using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    internal class PassoloWriter : BilingualWriterBase
    {
        public PassoloWriter() { }
        public PassoloWriter(string source, string target) : base(source, target) { }
        private StreamWriter _outputStreamWriter;
        private Dictionary<string, string> _entryFields;

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            // Initialise the file creation
            base.Initialise(outputPath, fields, attributes);
            // FileMode.Create truncates an existing file. Encoding.Unicode writes UTF-16
            // little-endian with a byte order mark.
            _outputStreamWriter = new StreamWriter(new FileStream(outputPath, FileMode.Create), Encoding.Unicode);

            _entryFields = new Dictionary<string, string>();
            var outputFields = new StringBuilder();

            // see if there are any category fields at the entry level
            var entryFields = fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.EntryField);
            if (entryFields.Count > 0)
            {
                // does it contain a field called CATEGORY?
                if (entryFields.Find(f => f.Name == "CATEGORY") != null)
                {
                    // there is a entry level field called CATEGORY so output the field name 
                    outputFields.Append("CATEGORY");
                    _entryFields.Add("CATEGORY", "");
                }
            }

            // see if we have any language fields
            var codes = new HashSet<string>();
            foreach (var field in _languages)
            {
                // some languages share a language code, only the first one with that code is written
                if (codes.Contains(field.LanguageCode))
                {
                    Log.Info($"{field.LanguageCode} is merged with other languages of the same language code.", true);
                }
                else
                {
                    codes.Add(field.LanguageCode);

                    // not all FenlaTra languages are supported in Passolo, so don't write these to the header
                    if (PassoloLanguageMapper.TradosToPassolo(field.LanguageCode) == null)
                    {
                        Reports.Info(string.Format(ResourceLibrary.GetString("WarningBadLanguage"), field.LanguageName));
                    }
                    else
                    {
                        // Tab separates columns; the first column gets no leading tab, so when
                        // CATEGORY is absent the first language code starts the line.
                        if (outputFields.Length > 0) outputFields.Append("\t");
                        outputFields.Append(PassoloLanguageMapper.TradosToPassolo(field.LanguageCode));

                        _entryFields.Add(field.LanguageCode, "");
                    }
                }
            }

            // write the fields to the output stream
            _outputStreamWriter.WriteLine(outputFields.ToString());
        }

        /// <summary>
        /// Writes the passed entry to the output file
        /// </summary>
        /// <param name="entry">The entry to write</param>
        public override void Write(GlossaryEntry entry)
        {
            base.Write(entry);

            // no fields have values at this point
            foreach (var key in _entryFields.Keys.ToList())
            {
                _entryFields[key] = "";
            }

            // find the category fields
            var catField = entry.Fields.Find(f => f.Name == "CATEGORY");
            if (catField != null)
            {
                // store the value which exists at the entry level
                _entryFields["CATEGORY"] = catField.Value;
            }

            // find the value for all of the language fields
            foreach (var language in entry.Languages)
            {
                // some languages are not supported in Passolo
                if (PassoloLanguageMapper.TradosToPassolo(language.Code) == null)
                {
                    // Only codes already in the header are assigned, so the row never gets wider
                    // than the header.
                    if (_entryFields.ContainsKey(language.Code)) _entryFields[language.Code] = "";
                }
                else if (_entryFields.ContainsKey(language.Code))
                {
                    // Only the first term of each language in the header is written; an entry
                    // language with no terms writes an empty value.
                    _entryFields[language.Code] = language.Terms.FirstOrDefault()?.Text ?? "";
                }
            }

            // write the values to the file
            var sb = new StringBuilder();
            var i = 0;

            // Row columns follow the insertion order of _entryFields, which matches the header:
            // CATEGORY first when present, then each mapped language code in the order it was
            // added. Adding a key anywhere else would shift every column out of line with the
            // header.
            foreach (var key in _entryFields.Keys)
            {
                if (i++ > 0) sb.Append("\t");
                sb.Append(_entryFields[key]);
            }

            _outputStreamWriter.WriteLine(sb.ToString());
        }


        public override void Finalise()
        {
            // Closing flushes the buffered rows; the picklist update runs only after the file is
            // complete.
            _outputStreamWriter.Close();

            var pe = new PicklistEditor(null, null);
            pe.UpdateFieldSettings();
        }

    }
}
