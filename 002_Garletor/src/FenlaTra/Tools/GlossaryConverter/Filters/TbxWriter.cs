using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Writes TBX version 2 (ISO 30042:2008): martif, termEntry, langSet and tig, as
    /// TbxStreamReader reads them. A field named after a data category of the TBX default set is
    /// written in that category's element (a termNote only at term level, a ref or xref only for a
    /// "content -> target" value); any other field is a descrip with its name as type, or, in
    /// TBX-Basic (TbxV2Basic), a steamrolled note. A field with sub-fields is written as a group.
    /// The entry id field becomes the termEntry id, the term id field the term id; history is
    /// written with TbxHistorySupport.
    /// </summary>
    internal class TbxWriter : BilingualWriterBase
    {
        private StreamWriter _outputStreamWriter;
        private TypeMapper _typeMapper;
        private bool _basic;
        private bool _history;

        public TbxWriter() : base() { }

        public TbxWriter(string source, string target) : base(source, target) { }

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);

            _typeMapper = new TypeMapper();
            _typeMapper.Load("TBXXCSV02");
            _basic = ApplicationSettings.Instance.TbxV2Basic;
            _history = ApplicationSettings.Instance.TbxHistorySupport;

            // As in the V3 writer, a description or copyright set in the settings wins over the
            // glossary's own.
            string description = ResourceLibrary.GetString("TermbaseDescription");
            if (ApplicationSettings.Instance.TbDescription != "")
                description = ApplicationSettings.Instance.TbDescription;
            else if (_attributes != null && _attributes.ContainsKey("description"))
                description = _attributes["description"];

            string copyright = "";
            if (ApplicationSettings.Instance.TbCopyright != "")
                copyright = ApplicationSettings.Instance.TbCopyright;
            else if (_attributes != null && _attributes.ContainsKey("copyright"))
                copyright = _attributes["copyright"];

            _outputStreamWriter = new StreamWriter(outputPath);
            _outputStreamWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            if (ApplicationSettings.Instance.WriteDocType)
                _outputStreamWriter.WriteLine("<!DOCTYPE martif SYSTEM \"" + (_basic ? "TBXBasiccoreStructV02.dtd" : "TBXcoreStructV02.dtd") + "\">");
            _outputStreamWriter.WriteLine("<martif type=\"" + (_basic ? "TBX-Basic" : "TBX") + "\" xml:lang=\"en\">");
            _outputStreamWriter.WriteLine("  <martifHeader>");
            _outputStreamWriter.WriteLine("    <fileDesc>");
            if (!string.IsNullOrEmpty(copyright))
                _outputStreamWriter.WriteLine("      <publicationStmt><p>" + ImportFileCreator.EscapeXml(copyright) + "</p></publicationStmt>");
            _outputStreamWriter.WriteLine("      <sourceDesc><p>" + ImportFileCreator.EscapeXml(description) + "</p></sourceDesc>");
            _outputStreamWriter.WriteLine("    </fileDesc>");
            _outputStreamWriter.WriteLine("    <encodingDesc><p type=\"XCSURI\">" + (_basic ? "TBXBasicXCSV02.xcs" : "TBXXCSV02.xcs") + "</p></encodingDesc>");
            _outputStreamWriter.WriteLine("  </martifHeader>");
            _outputStreamWriter.WriteLine("  <text>");
            _outputStreamWriter.WriteLine("    <body>");
        }

        public override void Write(GlossaryEntry entry)
        {
            StringBuilder sb = new StringBuilder();

            GlossaryField entryId = entry.Fields.FindLast(f => f.Name == ApplicationSettings.EntryIdLabel);
            sb.Append("      <termEntry" + Id(entryId) + ">\n");
            AddFields(sb, entry.Fields.FindAll(f => f != entryId), "        ", FieldDefinition.tFieldType.EntryField);
            if (_history)
                TbxTools.AddHistory(entry.History, sb, "        ");

            foreach (GlossaryLanguage language in entry.Languages)
            {
                sb.Append("        <langSet xml:lang=\"" + ImportFileCreator.EscapeXml(LanguageFinder.Transcode(language.Code, tLanguageEncoding.Iso)) + "\">\n");
                AddFields(sb, language.Fields, "          ", FieldDefinition.tFieldType.IndexField);

                foreach (GlossaryTerm term in language.Terms)
                {
                    GlossaryField termId = term.Fields.FindLast(f => f.Name == ApplicationSettings.TermIdLabel);
                    sb.Append("          <tig>\n");
                    sb.Append("            <term" + Id(termId) + ">" + ImportFileCreator.EscapeXml(term.Text) + "</term>\n");
                    AddFields(sb, term.Fields.FindAll(f => f != termId), "            ", FieldDefinition.tFieldType.TermField);
                    if (_history)
                        TbxTools.AddHistory(term.History, sb, "            ");
                    sb.Append("          </tig>\n");
                }

                sb.Append("        </langSet>\n");
            }

            sb.Append("      </termEntry>");
            _outputStreamWriter.WriteLine(sb.ToString());
        }

        public override void Finalise()
        {
            _outputStreamWriter.WriteLine("    </body>");
            _outputStreamWriter.WriteLine("  </text>");
            _outputStreamWriter.WriteLine("</martif>");
            _outputStreamWriter.Close();

            // Update the mapping file
            PicklistEditor pe = new PicklistEditor(null, null);
            pe.UpdateFieldSettings();
        }

        private static string Id(GlossaryField idField)
        {
            return idField == null || string.IsNullOrWhiteSpace(idField.Value) ? "" : " id=\"" + ImportFileCreator.EscapeXml(idField.Value) + "\"";
        }

        /// <summary>
        /// Fields with a value; term notes first, as a tig wants them straight after the term.
        /// </summary>
        private void AddFields(StringBuilder sb, List<GlossaryField> fields, string indent, FieldDefinition.tFieldType level)
        {
            // OrderBy is stable: the fields keep their order within each group.
            foreach (var written in fields.FindAll(f => !string.IsNullOrWhiteSpace(f.Value)).Select(f => (Field: f, Element: Element(f, level))).OrderBy(w => w.Element != "termNote"))
            {
                GlossaryField field = written.Field;
                string element = written.Element;
                if (field.Fields.Count == 0)
                {
                    AddElement(sb, indent, element, field);
                    continue;
                }

                // A group starts with the field and carries its sub-fields, each with a type.
                if (element != "termNote" && element != "admin")
                    element = "descrip";
                string subElement = element == "descrip" ? "descripNote" : element == "admin" ? "adminNote" : "admin";
                string group = _typeMapper.GetGrp(element);
                sb.Append(indent + "<" + group + ">\n");
                AddElement(sb, indent + "  ", element, field);
                AddSubFields(sb, indent + "  ", subElement, field.Fields);
                sb.Append(indent + "</" + group + ">\n");
            }
        }

        private void AddSubFields(StringBuilder sb, string indent, string element, List<GlossaryField> fields)
        {
            foreach (GlossaryField field in fields)
            {
                if (!string.IsNullOrWhiteSpace(field.Value))
                    AddElement(sb, indent, element, field);
                AddSubFields(sb, indent, element, field.Fields);
            }
        }

        /// <summary>
        /// The element of a field: its data category's, but the reader takes any termNote for a
        /// term field and adds " -> target" to any ref or xref, so those only where they fit.
        /// </summary>
        private string Element(GlossaryField field, FieldDefinition.tFieldType level)
        {
            string element = _typeMapper.GetType(field.Name);
            if (element == "note")
                return _basic ? "note" : "descrip";
            if (element == "termNote" && level != FieldDefinition.tFieldType.TermField)
                return "descrip";
            if ((element == "ref" || element == "xref") && _typeMapper.GetRefTarget(field.Value) == field.Value)
                return "descrip";
            return element;
        }

        private void AddElement(StringBuilder sb, string indent, string element, GlossaryField field)
        {
            string value = field.Value;
            string attributes = " type=\"" + ImportFileCreator.EscapeXml(field.Name) + "\"";
            if (element == "note")
            {
                value = TbxTools.SteamrollField(field.Name, value);
                attributes = "";
            }
            else if (element == "ref" || element == "xref")
            {
                attributes += " target=\"" + ImportFileCreator.EscapeXml(_typeMapper.GetRefTarget(value)) + "\"";
                value = _typeMapper.GetRefContent(value);
            }
            sb.Append(indent + "<" + element + attributes + ">" + ImportFileCreator.EscapeXml(value) + "</" + element + ">\n");
        }
    }
}
