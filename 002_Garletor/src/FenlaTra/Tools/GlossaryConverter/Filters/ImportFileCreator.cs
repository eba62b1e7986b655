using System.Collections.Generic;
using System.IO;
using System.Text;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Writes the termbase XML import file that XdtMtfReader reads back (mtf: conceptGrp with its
    /// concept number, transacGrp, descripGrp, languageGrp and termGrp), and the import definition
    /// that points the termbase server at it. Only languages and fields of the given definitions
    /// are written, so a template's field list limits the import.
    /// </summary>
    public class ImportFileCreator
    {
        private StreamWriter _writer;
        private List<FieldDefinition> _fields;
        private IdVerifier _idVerifier;
        private long _counter;

        /// <summary>
        /// Text for XML content and attribute values; null gives "".
        /// </summary>
        public static string EscapeXml(string s)
        {
            if (s == null)
            {
                return "";
            }
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// The inverse of EscapeXml, one level only: "&amp;lt;" gives "&lt;".
        /// </summary>
        public static string UnEscapeXml(string s)
        {
            if (s == null)
            {
                return null;
            }
            return s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }

        /// <summary>
        /// Writes the import definition (defPath) for the import file (importPath) and opens the
        /// import file, UTF-16 as the termbase server writes its own exports.
        /// </summary>
        public void Initialise(string defPath, string importPath, List<FieldDefinition> fields)
        {
            _fields = fields;
            _idVerifier = new IdVerifier();
            _counter = 1;

            new TermbaseHandler().CreateImportDefinitionFile(defPath, importPath);

            _writer = new StreamWriter(importPath, false, Encoding.Unicode);
            _writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-16\"?>");
            _writer.WriteLine("<mtf>");
        }

        public void ProcessEntry(GlossaryEntry entry)
        {
            // An entry id field becomes the concept number (and is not written as a field);
            // otherwise the entries are numbered on.
            _counter = _idVerifier.UniqueIdFromField(entry.Fields, _counter);

            StringBuilder sb = new StringBuilder();
            sb.Append("<conceptGrp><concept>" + _counter + "</concept>");
            AppendHistory(sb, entry.History);
            AppendFields(sb, entry.Fields, FieldDefinition.tFieldType.EntryField);

            foreach (GlossaryLanguage language in entry.Languages)
            {
                if (!_fields.Exists(f => f.FieldType == FieldDefinition.tFieldType.Language && f.Name == language.Name && !f.Ignore))
                {
                    continue;
                }

                sb.Append(string.Format("<languageGrp><language type=\"{0}\" lang=\"{1}\"/>",
                    EscapeXml(language.Name), LanguageFinder.Transcode(language.Code, tLanguageEncoding.FenlaTra)));
                AppendFields(sb, language.Fields, FieldDefinition.tFieldType.IndexField);

                foreach (GlossaryTerm term in language.Terms)
                {
                    if (string.IsNullOrEmpty(term.Text))
                    {
                        continue;
                    }
                    sb.Append("<termGrp><term>" + Text(term.Text) + "</term>");
                    AppendHistory(sb, term.History);
                    AppendFields(sb, term.Fields, FieldDefinition.tFieldType.TermField);
                    sb.Append("</termGrp>");
                }

                sb.Append("</languageGrp>");
            }

            sb.Append("</conceptGrp>");
            _writer.WriteLine(sb.ToString());
            _counter++;
        }

        public void Finalise()
        {
            _writer.WriteLine("</mtf>");
            _writer.Close();
        }

        /// <summary>
        /// In raw mode values carry their own markup and are written unescaped.
        /// </summary>
        private static string Text(string s)
        {
            return ApplicationSettings.Instance.UseRawMode ? s ?? "" : EscapeXml(s);
        }

        private void AppendFields(StringBuilder sb, List<GlossaryField> fields, FieldDefinition.tFieldType type)
        {
            foreach (GlossaryField field in fields)
            {
                if (_fields.Exists(f => f.FieldType == type && f.Name == field.Name && !f.Ignore))
                {
                    AppendField(sb, field);
                }
            }
        }

        /// <summary>
        /// One descripGrp; sub-fields are nested descripGrps. Picklist values are kept separated
        /// by "|" in the termbase.
        /// </summary>
        private void AppendField(StringBuilder sb, GlossaryField field)
        {
            if (string.IsNullOrEmpty(field.Value) && !ApplicationSettings.Instance.CreateEmptyFields)
            {
                return;
            }

            string value = Text(field.Value);
            if (_fields.Exists(f => f.Name == field.Name && f.FieldContent == FieldDefinition.tFieldContent.Picklist))
            {
                value = value.Replace(ApplicationSettings.Instance.PicklistSeparator, "|");
            }

            sb.Append("<descripGrp><descrip type=\"" + EscapeXml(field.Name) + "\">" + value + "</descrip>");
            foreach (GlossaryField subField in field.Fields)
            {
                AppendField(sb, subField);
            }
            sb.Append("</descripGrp>");
        }

        private static void AppendHistory(StringBuilder sb, GlossaryHistory history)
        {
            if (history == null)
            {
                return;
            }
            AppendTransaction(sb, "origination", history.CreationName, history.CreationDate);
            AppendTransaction(sb, "modification", history.ModificationName, history.ModificationDate);
        }

        private static void AppendTransaction(StringBuilder sb, string type, string name, string date)
        {
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(date))
            {
                return;
            }
            sb.Append("<transacGrp><transac type=\"" + type + "\">" + EscapeXml(name) + "</transac><date>" + EscapeXml(date) + "</date></transacGrp>");
        }
    }
}
