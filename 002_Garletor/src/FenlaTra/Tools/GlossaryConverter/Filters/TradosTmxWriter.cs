/*
 * Writes glossary entries as TMX in the form Trados expects, with both constructors switching the
 * base writer into Trados mode. The overrides supply the header attributes and property elements.
 * Before an entry is written, PrepareEntry moves language and term fields onto the entry: picklist
 * values become one field each, and plain fields with the same name are joined with commas.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    using Core;
    using Helpers;
    using System;
    using System.Collections.Generic;

    class TradosTmxWriter : TmxWriter
    {
        public TradosTmxWriter() : base()
        {
            _tradosMode = true;
        }
        public TradosTmxWriter(string source, string target) : base(source, target) { _tradosMode = true; }
        protected override string CreateProp(FieldDefinition def, string val)
        {
            // The property type is "x-", the escaped field name, a colon, then the type text from
            // _tools.TmType; the value goes in as passed.
            return "<prop type=\"x-" + ImportFileCreator.EscapeXml(def.Name) + ":" + _tools.TmType(def.FieldContent) + "\">" + val + "</prop>";
        }

        protected override string GetHeaderAttributes()
        {
            return "creationtool=\"GARLETOR Language Platform\" creationtoolversion=\"8.1\" datatype=\"xml\" segtype=\"sentence\" o-tmf=\"GARLETOR TM8 Format\" adminlang=\"en-US\" ";                    
        }

        /// <summary>
        /// Merge term and language level fields to entry level for Trados.
        /// </summary>
        protected override void PrepareEntry(GlossaryEntry entry)
        {
            foreach (var lang in entry.Languages)
            {
                MergeFields(lang.Fields, entry.Fields);
                foreach (var term in lang.Terms)
                {
                    MergeFields(term.Fields, entry.Fields);
                }
            }
        }
        
        protected void MergeFields(List<GlossaryField> fields, List<GlossaryField> entryFields)
        {
            foreach (var field in fields)
            {
                if (_typeMap[field.Name] == FieldDefinition.tFieldContent.Picklist)
                {
                    ResolvePicklist(field, entryFields);
                }
                else
                {
                    var entryField = entryFields.Find(ff => ff.Name == field.Name);
                    if (null == entryField)
                    {
                        // The field object itself is added, so a later term field with this name
                        // extends it.
                        entryFields.Add(field);
                    }
                    else
                    {
                        // Values join in order of arrival: entry Note "a" plus term Note "b" gives
                        // "a,b".
                        entryField.Value = entryField.Value + "," + field.Value;
                    }
                }
            }
            // Clearing the source list leaves the moved fields only on the entry.
            fields.Clear();
        }

        protected void ResolvePicklist(GlossaryField field, List<GlossaryField> entryFields)
        {
            // Splitting with StringSplitOptions.None keeps empty pieces, so a doubled separator
            // adds an empty field. Each value is added even if the entry already has it.
            var values = field.Value.Split(new string[] {ApplicationSettings.Instance.PicklistSeparator}, StringSplitOptions.None);
            foreach (var val in values)
            {
                GlossaryField newField = new GlossaryField(field.Name, val.Trim());
                entryFields.Add(newField);
            }
        }
    }
}
