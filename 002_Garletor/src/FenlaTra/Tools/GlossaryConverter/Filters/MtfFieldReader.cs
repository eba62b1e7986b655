/*
 * Scans an MTF termbase XML file once to discover which languages and descriptive fields it uses,
 * then reopens the file so entries can be read afterwards. Initialise streams the file and loads
 * each conceptGrp element into its own XmlDocument. From that document it records one language
 * field per language code and one field per level-and-name pair in two shared maps. GetFields then
 * passes the combined list through a FieldResolver, drops ignored fields and may add an
 * entry-number field. Call Initialise first and Finalise last, because the second reader stays
 * open between them.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    internal class MtfFieldReader
    {
        /// <summary>
        /// Built in Initialise from both maps, languages first; GetFields hands it to the resolver
        /// by ref, so the resolver may replace it.
        /// </summary>
        private List<FieldDefinition> _allFields;
        /// <summary>
        /// Ancestor element names that decide a field's level in GetDefinitionType.
        /// </summary>
        private List<string> _possibleParents = new List<string>() { "conceptGrp", "languageGrp", "termGrp" };
        private XmlReader _reader;
        /// <summary>
        /// Keyed by language code, so the first type attribute seen for a code becomes that
        /// language's name.
        /// </summary>
        private Dictionary<string, FieldDefinition> _nodeLanguageMap;
        /// <summary>
        /// Keyed by NodeId (level name plus field name), so one field name used at two levels gives
        /// two entries.
        /// </summary>
        private Dictionary<string, FieldDefinition> _nodeFieldMap;

        /// <summary>
        /// If the file does not exist, both maps stay empty, _allFields ends up empty and _reader
        /// is left unchanged.
        /// </summary>
        public void Initialise(string filePath)
        {
            // get fields from file
            _nodeLanguageMap = new Dictionary<string, FieldDefinition>();
            _nodeFieldMap = new Dictionary<string, FieldDefinition>();
            if (System.IO.File.Exists(filePath))
            {
                _reader = filePath.GetSaneReader();
                // AnalyseEntry consumes the whole conceptGrp subtree, so conceptGrp elements
                // nested inside another are never reached by this loop.
                while (_reader.Read())
                {
                    if (_reader.NodeType == XmlNodeType.Element)
                    {
                        if (_reader.Name == "conceptGrp")
                            AnalyseEntry();
                    }
                }
                _reader.Close();
            }
            // The field list is taken only after the scan, so every conceptGrp has already
            // contributed its languages and fields.
            _allFields = new List<FieldDefinition>(_nodeLanguageMap.Values);
            _allFields.AddRange(_nodeFieldMap.Values);

            // open the reader again
            if (System.IO.File.Exists(filePath))
                _reader = filePath.GetSaneReader();
        }

        /// <summary>
        /// Safe to call more than once, because the reader is set to null after it is closed.
        /// </summary>
        public void Finalise()
        {
            if (_reader != null)
            {
                _reader.Close();
                _reader = null;
            }
        }

        /// <summary>
        /// Each call runs the resolver again on the shared _allFields list, and the caller gets
        /// copies of the kept definitions rather than the originals.
        /// </summary>
        public List<FieldDefinition> GetFields()
        {
            // analyse the _allFields
            FieldResolver resolver = new FieldResolver();
            // Resolution rules come from a TermbaseFilter, and fields it marks with Ignore are
            // left out below.
            resolver.ResolveFields(ref _allFields, new TermbaseFilter());

            // identify actual fields and return
            List<FieldDefinition> retVal = new List<FieldDefinition>(_allFields.Count);
            foreach (var field in _allFields.FindAll(f => !f.Ignore))
            {
                var actual = new FieldDefinition(field);
                retVal.Add(actual);
            }

            // add Entry Id field
            if (ApplicationSettings.Instance.ExportEntryNumber && !retVal.Any(f => f.Name == ApplicationSettings.EntryIdLabel && f.FieldType == FieldDefinition.tFieldType.EntryField))
            {
                // The entry-number field is added only when the setting is on and no entry-level
                // field with that label exists yet, so repeated calls add it at most once.
                var fd = new FieldDefinition(ApplicationSettings.EntryIdLabel, FieldDefinition.tFieldType.EntryField);
                fd.FieldContent = FieldDefinition.tFieldContent.Number;

                retVal.Add(fd);
            }

            // return the fields
            return retVal;
        }

        /// <summary>
        /// Must run while _reader is on a conceptGrp start tag; ReadSubtree reads through the
        /// matching end tag, leaving the outer reader there for the next Read.
        /// </summary>
        private void AnalyseEntry()
        {
            // load this as a full document
            XmlDocument doc = new XmlDocument();
            doc.Load(_reader.ReadSubtree());
            // FirstChild of the loaded subtree is the conceptGrp element, which the language query
            // below is relative to.
            XmlNode root = doc.FirstChild;

            // get the languages
            GetDefinitionLanguages(root);

            // collect all the fields on all levels.
            GetDefinitionFields(doc);
        }

        /// <summary>
        /// Searches all descendants, so descrip elements at concept, language and term level are
        /// all collected.
        /// </summary>
        private void GetDefinitionFields(XmlNode node)
        {
            var descrips = node.SelectNodes(".//descrip");
            foreach (XmlNode fieldNode in descrips)
            {
                var field = GetDefinition(fieldNode);
                if (field != null && !_nodeFieldMap.ContainsKey(NodeId(field)))
                {
                    _nodeFieldMap.Add(NodeId(field), field);
                }
            }
        }

        /// <summary>
        /// Only language elements that are direct children of a languageGrp directly under the
        /// entry are found.
        /// </summary>
        private void GetDefinitionLanguages(XmlNode node)
        {
            // find the langSetGrp
            var languages = node.SelectNodes("languageGrp/language");
            foreach (XmlNode lang in languages)
            {
                // add it to the texts
                var code = lang.Attributes.GetNamedItem("lang").InnerText;
                var langName = lang.Attributes.GetNamedItem("type").InnerText;
                if (!_nodeLanguageMap.ContainsKey(code))
                {
                    // The language name is used both as the field name and as LanguageName.
                    var field = new FieldDefinition(langName)
                    {
                        LanguageName = langName,
                        LanguageCode = code,
                        FieldType = FieldDefinition.tFieldType.Language
                    };
                    _nodeLanguageMap.Add(code, field);
                }
            }
        }

        /// <summary>
        /// Every field found this way is treated as plain text; its level comes from the nearest
        /// grouping ancestor.
        /// </summary>
        private FieldDefinition GetDefinition(XmlNode fieldNode)
        {
            return new FieldDefinition(GetFieldName(fieldNode))
            {
                FieldContent = FieldDefinition.tFieldContent.Text,
                FieldType = GetDefinitionType(fieldNode)
            };
        }

        /// <summary>
        /// For termComp the name comes from the parent's type attribute; for descrip and other
        /// unlisted elements it comes from the element's own type attribute.
        /// </summary>
        private string GetFieldName(XmlNode fieldNode)
        {
            switch (fieldNode.Name)
            {
                case "termComp":
                    return fieldNode.ParentNode.Attributes.GetNamedItem("type").Value;

                case "note":
                    return "note";

                case "ref":
                    return "reference";

                case "xref":
                    return "link";

                default:
                    return fieldNode.Attributes.GetNamedItem("type").Value;
            }
        }

        private FieldDefinition.tFieldType GetDefinitionType(XmlNode fieldNode)
        {
            // The nearest matching ancestor wins: a descrip inside a termGrp inside a languageGrp
            // gives TermField.
            while (fieldNode != null && !_possibleParents.Contains(fieldNode.Name))
                fieldNode = fieldNode.ParentNode;

            switch (fieldNode.Name)
            {
                case "conceptGrp":
                    return FieldDefinition.tFieldType.EntryField;

                case "languageGrp":
                    return FieldDefinition.tFieldType.IndexField;

                case "termGrp":
                    return FieldDefinition.tFieldType.TermField;

                default:
                    return FieldDefinition.tFieldType.Unknown;
            }
        }

        /// <summary>
        /// Example: a field named definition at two levels gives two different keys, so both are
        /// kept.
        /// </summary>
        private string NodeId(FieldDefinition field)
        {
            return field.FieldTypeName + field.Name;
        }

        /// <summary>
        /// Returns the descrip descendants of node whose nearest grouping ancestor gives the
        /// requested level.
        /// </summary>
        private List<XmlNode> GetFieldNodes(XmlNode node, FieldDefinition.tFieldType type)
        {
            List<XmlNode> retVal = new List<XmlNode>();
            var descrips = node.SelectNodes(".//descrip");
            foreach (XmlNode fieldNode in descrips)
            {
                if (GetDefinitionType(fieldNode) == type)
                    retVal.Add(fieldNode);
            }
            return retVal;
        }
    }
}
