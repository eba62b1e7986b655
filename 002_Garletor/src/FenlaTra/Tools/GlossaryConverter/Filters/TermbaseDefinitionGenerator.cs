/*
 * Builds a termbase definition XML by loading an embedded template into a caller-supplied
 * XmlDocument and rewriting it in place. CreateTermbaseDefinition stores that document in _doc and
 * then runs a fixed sequence of passes over it: metadata text, the language lists, three sample
 * entries, and then field declarations in the object, terminology-field, schema and entry
 * sections. Each field pass imports a fresh deep copy of a small embedded snippet per field, fills
 * in the field's name and content type, and inserts it next to an anchor node found by XPath.
 * Schema element IDs are renumbered last so they stay sequential after all insertions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public class TermbaseDefinitionGenerator
    {
        /// <summary>
        /// Names of embedded resources loaded through TermbaseHandler.LoadDocFromTemplate. Only
        /// each snippet file's FirstChild is imported, so the first node of a snippet file must be
        /// the element to copy.
        /// </summary>
        private string _definitionTemplateName = "TermbaseDefinitionTemplate.xdt";
        private string _snippetObjectName = "fieldSnippetObject.xml";
        private string _snippetSchemaName = "fieldSnippetSchema.xml";
        private string _snippetEntryName = "fieldSnippetEntry.xml";
        private string _snippetTerminologyFieldsName = "fieldSnippetTerminologyFields.xml";

        /// <summary>
        /// The document being built. It is set at the start of CreateTermbaseDefinition and every
        /// private pass writes into it, so none of them can run before that call.
        /// </summary>
        private XmlDocument _doc;

        public Dictionary<string, string> Attributes
        {
            get; set;
        }

        public void CreateTermbaseDefinition(List<FieldDefinition> fields, XmlDocument doc)
        {
            _doc = doc;

            // Load replaces whatever the document already held, so the caller's document ends up
            // holding the template, not a merge.
            TermbaseHandler.LoadDocFromTemplate(_definitionTemplateName, doc);
            var entryIdField = fields.Find(f => f.Name == ApplicationSettings.EntryIdLabel);
            // remove the entry id field if present
            if (entryIdField != null)
            {
                // Works on a copy so the caller's list keeps its entry id field. Remove drops only
                // the first field with that name.
                fields = new List<FieldDefinition>(fields);

                entryIdField = fields.Find(f => f.Name == ApplicationSettings.EntryIdLabel);
                fields.Remove(entryIdField);
            }

            // Order matters here: the three sample entries must exist before
            // InjectFieldsIntoEntries adds field nodes under FullEntry, and the schema can be
            // renumbered only after InjectFieldsIntoSchema has inserted its ElementType nodes.
            InjectAttributes();
            InjectLanguagesNode(fields);
            InjectSchemaLanguages(fields);

            //Add entries with an empty entry so it is easy to add new fields after the glossary was created
            InjectEntry(fields, "EmptyEntry", false);

            //And with a filled dummy entry so it is easy to add new languages after the glossary was created
            InjectEntry(fields, "DummyEntry", true);

            //The conversion
            InjectEntry(fields, "FullEntry", true);

            InjectFieldsIntoObject(fields);
            InjectFieldsIntoTerminologyFields(fields);
            InjectFieldsIntoSchema(fields);
            InjectFieldsIntoEntries(fields);

            // Runs last so the IDs cover every ElementType, including those just inserted.
            ReNumberSchema();
        }

        private void InjectAttributes()
        {
            if (ApplicationSettings.Instance.TbCopyright != "")
            {
                _doc.SelectSingleNode("//CopyrightText").InnerText = ApplicationSettings.Instance.TbCopyright;
            }
            else if (Attributes != null)
            {
                if (Attributes.ContainsKey("copyright"))
                {
                    var copyright = Attributes["copyright"];
                    _doc.SelectSingleNode("//CopyrightText").InnerText = copyright;
                }
            }

            // Same precedence for the description: setting first, then the "description" key, else
            // the template text.
            if (ApplicationSettings.Instance.TbDescription != "")
            {
                _doc.SelectSingleNode("//TermbaseDescription").InnerText = ApplicationSettings.Instance.TbDescription;
            }
            else if (Attributes != null)
            {
                if (Attributes.ContainsKey("description"))
                {
                    var description = Attributes["description"];
                    _doc.SelectSingleNode("//TermbaseDescription").InnerText = description;
                }
            }
        }

        private void InjectLanguagesNode(List<FieldDefinition> fields)
        {
            // RemoveAll clears both the children and the attributes of Languages. Then one
            // ItemLocale/ItemText pair is appended per non-ignored language field, in field order.
            XmlNode languagesNode = _doc.SelectSingleNode("//Languages");
            languagesNode.RemoveAll();

            foreach (FieldDefinition field in fields)
            {
                if (field.FieldType == FieldDefinition.tFieldType.Language && !field.Ignore)
                {
                    XmlNode node = _doc.CreateElement("ItemLocale");
                    node.InnerText = LanguageFinder.Transcode(field.LanguageCode, Interfaces.tLanguageEncoding.FenlaTra);
                    languagesNode.AppendChild(node);

                    node = _doc.CreateElement("ItemText");
                    node.InnerText = FieldResolver.MakeNameSafe(field.Name);
                    languagesNode.AppendChild(node);
                }
            }
        }

        /// <summary>
        /// Writes the same non-ignored language fields as two pipe-separated lists whose positions
        /// match. For example, language fields named A and B give "A|B" on the languages attribute
        /// type, and their two transcoded codes, also joined by a pipe, on the locales one. With no
        /// language fields both become empty strings.
        /// </summary>
        private void InjectSchemaLanguages(List<FieldDefinition> fields)
        {
            string fieldValues = "";
            string localeValues = "";

            foreach (FieldDefinition field in fields)
            {
                if (field.FieldType == FieldDefinition.tFieldType.Language && !field.Ignore)
                {
                    if (fieldValues != "")
                    {
                        fieldValues += "|";
                    }

                    fieldValues += FieldResolver.MakeNameSafe(field.Name);

                    if (localeValues != "")
                    {
                        localeValues += "|";
                    }

                    localeValues += LanguageFinder.Transcode(field.LanguageCode, Interfaces.tLanguageEncoding.FenlaTra);
                }
            }

            ((XmlElement) _doc.SelectSingleNode("//AttributeType[@type='languages']")).SetAttribute("values", fieldValues);
            ((XmlElement) _doc.SelectSingleNode("//AttributeType[@type='locales']")).SetAttribute("values", localeValues);
        }

        /// <summary>
        /// Rebuilds the conceptGrp of the named sample entry. Existing languageGrp children are
        /// removed, then one languageGrp per non-ignored language field is appended, holding a
        /// language element and an empty term. With synonyms set, the term gets placeholder text
        /// and a second termGrp holds the synonym placeholder. InjectFieldIntoEntries later
        /// recognises that placeholder by the word "synonym" and skips it.
        /// </summary>
        private void InjectEntry(List<FieldDefinition> fields, string groupName, bool synonyms)
        {
            XmlNode conceptGroup = _doc.SelectSingleNode("//" + groupName + "/conceptGrp");
            XmlNodeList nodes = conceptGroup.SelectNodes("languageGrp");

            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                conceptGroup.RemoveChild(nodes[i]);
            }

            foreach (FieldDefinition field in fields)
            {
                if (field.FieldType == FieldDefinition.tFieldType.Language && !field.Ignore)
                {
                    XmlNode languageGrp = conceptGroup.AppendChild(_doc.CreateElement("languageGrp"));

                    XmlNode language = languageGrp.AppendChild(_doc.CreateElement("language"));

                    ((XmlElement) language).SetAttribute("type", FieldResolver.MakeNameSafe(field.Name));
                    ((XmlElement) language).SetAttribute("lang", LanguageFinder.Transcode(field.LanguageCode, Interfaces.tLanguageEncoding.FenlaTra));

                    language = languageGrp.AppendChild(_doc.CreateElement("termGrp"));
                    language = language.AppendChild(_doc.CreateElement("term"));

                    if (synonyms)
                    {
                        language.InnerText = "This is a term";

                        language = languageGrp.AppendChild(_doc.CreateElement("termGrp"));
                        language = language.AppendChild(_doc.CreateElement("term"));
                        language.InnerText = "This is a synonym";
                    }
                }
            }
        }

        /// <summary>
        /// Adds a name snippet for each entry, index and term field under the object-section node
        /// whose TextChild text is the matching level name. Fields of other types are not placed in
        /// this section.
        /// </summary>
        private void InjectFieldsIntoObject(List<FieldDefinition> fields)
        {
            XmlDocument snippetDoc = new XmlDocument();
            TermbaseHandler.LoadDocFromTemplate(_snippetObjectName, snippetDoc);

            foreach (FieldDefinition field in fields)
            {
                switch (field.FieldType)
                {
                    case FieldDefinition.tFieldType.EntryField:
                        InjectFieldIntoObject(snippetDoc, field, "Entry level", _doc);
                        break;
                    case FieldDefinition.tFieldType.IndexField:
                        InjectFieldIntoObject(snippetDoc, field, "Index level", _doc);
                        break;
                    case FieldDefinition.tFieldType.TermField:
                        InjectFieldIntoObject(snippetDoc, field, "Term level", _doc);
                        break;
                }
            }
        }

        /// <summary>
        /// Inserts the snippet just before the description sibling of the matched TextChild; if
        /// that parent has no description, InsertBefore with a null reference appends the snippet
        /// at the end. A TextChild with that text must exist under parentNode. Sub-fields recurse
        /// with the parent field's name as the level and the level's parent as the search root, so
        /// they land beside the TextChild that the parent field's snippet carries.
        /// </summary>
        private void InjectFieldIntoObject(XmlDocument snippetDoc, FieldDefinition field, string levelName, XmlNode parentNode)
        {
            XmlNode snippetNode = GetSnippetNode(snippetDoc, field);

            // Field names are quoted as an XPath literal, so a name that contains a quote still
            // matches.
            XmlNode sourceNode = parentNode.SelectSingleNode(".//TextChild[text()=" + XPathLiteral(levelName) + "]");
            XmlNode descriptionNode = sourceNode.ParentNode.SelectSingleNode("description");

            sourceNode.ParentNode.InsertBefore(snippetNode, descriptionNode);

            foreach (FieldDefinition subField in field.SubFields)
            {
                InjectFieldIntoObject(snippetDoc, subField, field.Name, sourceNode.ParentNode);
            }
        }

        /// <summary>
        /// Builds an XPath 1.0 string literal for any text. Text without single quotes is wrapped
        /// in single quotes. Otherwise, text without double quotes is wrapped in double quotes.
        /// Text with both is split at each single quote and the parts are joined with a
        /// double-quoted quote inside concat; for example a'b"c becomes concat('a',"'",'b"c').
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Imports a deep copy of the snippet's first node into _doc, so each call yields a new
        /// node owned by _doc and the snippet document itself is never altered. The copy's
        /// TextChild text becomes the field name.
        /// </summary>
        private XmlNode GetSnippetNode(XmlDocument snippetDoc, FieldDefinition field)
        {
            string nodeName = field.Name;

            XmlNode snippetNode = _doc.ImportNode(snippetDoc.FirstChild, true);

            //Copy the field name into the node
            snippetNode.SelectSingleNode("/TextChild").InnerText = nodeName;

            //Return the node
            return snippetNode;
        }

        /// <summary>
        /// Appends one snippet per distinct field name to TerminologyFields, skipping ignored
        /// fields. A name is recorded before its type is checked, so the first non-ignored field
        /// with that name decides. With an entry field Note followed by a term field Note, only the
        /// entry field's snippet is added, and a language field's name blocks later fields of the
        /// same name. Image fields are included here, while the other field passes switch only on
        /// entry, index and term fields. Name comparison is exact and case-sensitive.
        /// </summary>
        private void InjectFieldsIntoTerminologyFields(List<FieldDefinition> fields)
        {
            XmlDocument snippetDoc = new XmlDocument();
            TermbaseHandler.LoadDocFromTemplate(_snippetTerminologyFieldsName, snippetDoc);

            XmlNode termFieldsNode = _doc.SelectSingleNode("//TerminologyFields");

            List<string> fieldNames = new List<string>();
            foreach (FieldDefinition field in fields)
            {
                XmlNode snippetNode;

                if (field.Ignore || fieldNames.Contains(field.Name))
                {
                    continue;
                }
                fieldNames.Add(field.Name);

                switch (field.FieldType)
                {
                    case FieldDefinition.tFieldType.EntryField:
                    case FieldDefinition.tFieldType.IndexField:
                    case FieldDefinition.tFieldType.TermField:
                    case FieldDefinition.tFieldType.ImageIF:
                        snippetNode = GetSnippetNode(snippetDoc, field);
                        InjectFieldContentType(snippetDoc, snippetNode, field);
                        termFieldsNode.AppendChild(snippetNode);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the Type text from the field content; any content kind not listed becomes Text. For
        /// a picklist, one PicklistValue element per value is appended to Structure in list order,
        /// so values Yes and No add two elements.
        /// </summary>
        private void InjectFieldContentType(XmlDocument snippetDoc, XmlNode node, FieldDefinition field)
        {
            XmlNode typeNode = node.SelectSingleNode("/Structure/Type");
            switch (field.FieldContent)
            {
                case FieldDefinition.tFieldContent.Bool:
                    typeNode.InnerText = "Boolean";
                    break;
                case FieldDefinition.tFieldContent.Date:
                    typeNode.InnerText = "Date";
                    break;
                case FieldDefinition.tFieldContent.Media:
                    typeNode.InnerText = "Multimedia File";
                    break;
                case FieldDefinition.tFieldContent.Number:
                    typeNode.InnerText = "Number";
                    break;
                case FieldDefinition.tFieldContent.Picklist:
                    typeNode.InnerText = "Picklist";
                    typeNode = node.SelectSingleNode("/Structure");
                    foreach (string value in field.PicklistValues)
                    {
                        XmlNode valueNode = _doc.CreateElement("PicklistValue");
                        valueNode.InnerText = value;
                        typeNode.AppendChild(valueNode);
                    }
                    break;
                default:
                    typeNode.InnerText = "Text";
                    break;
            }
        }

        /// <summary>
        /// Declares each non-ignored entry, index or term field in the schema, under the
        /// ElementType of its level: conceptGrp, languageGrp or termGrp.
        /// </summary>
        private void InjectFieldsIntoSchema(List<FieldDefinition> fields)
        {
            XmlDocument snippetDoc = new XmlDocument();
            TermbaseHandler.LoadDocFromTemplate(_snippetSchemaName, snippetDoc);

            foreach (FieldDefinition field in fields)
            {
                if (field.Ignore)
                {
                    continue;
                }
                else
                {
                    switch (field.FieldType)
                    {
                        case FieldDefinition.tFieldType.EntryField:
                            InjectFieldIntoSchema(snippetDoc, field, "conceptGrp");
                            break;
                        case FieldDefinition.tFieldType.IndexField:
                            InjectFieldIntoSchema(snippetDoc, field, "languageGrp");
                            break;
                        case FieldDefinition.tFieldType.TermField:
                            InjectFieldIntoSchema(snippetDoc, field, "termGrp");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the whole sub-field tree into the snippet first and then inserts it once. Index
        /// fields go right after their level's language ElementType; entry and term fields go after
        /// its transacGrp ElementType. If no anchor is found, InsertAfter with a null reference
        /// puts the snippet first.
        /// </summary>
        private void InjectFieldIntoSchema(XmlDocument snippetDoc, FieldDefinition field, string levelName)
        {
            XmlNode snippetNode = GetSchemaSnippetNode(snippetDoc, field);

            foreach (FieldDefinition subField in field.SubFields)
            {
                InjectSubFieldIntoSchema(snippetDoc, subField, snippetNode);
            }

            XmlNode parentNode = _doc.SelectSingleNode("//ElementType[@name='" + levelName + "']");

            string parentLevelName = (levelName == "languageGrp") ? "language" : "transacGrp";
            XmlNode insertAfterNode = parentNode.SelectSingleNode("ElementType[@name='" + parentLevelName + "']");

            parentNode.InsertAfter(snippetNode, insertAfterNode);
        }

        /// <summary>
        /// Places each sub-field snippet after the first descrip ElementType anywhere inside its
        /// parent snippet. Deeper sub-fields recurse the same way.
        /// </summary>
        private void InjectSubFieldIntoSchema(XmlDocument snippetDoc, FieldDefinition field, XmlNode parentNode)
        {
            XmlNode snippetNode = GetSchemaSnippetNode(snippetDoc, field);

            foreach (FieldDefinition subField in field.SubFields)
            {
                InjectSubFieldIntoSchema(snippetDoc, subField, snippetNode);
            }

            XmlNode sourceNode = parentNode.SelectSingleNode(".//ElementType[@name='descrip']");
            parentNode.InsertAfter(snippetNode, sourceNode);
        }

        /// <summary>
        /// Fills the snippet's ElementType. The nested AttributeType's values attribute takes the
        /// field name, and the type attribute maps the content kind, with unlisted kinds becoming
        /// string. Both attributes must already exist in the snippet. For a picklist, a values
        /// attribute holding the items joined by pipes is appended, so Yes and No give "Yes|No".
        /// </summary>
        private XmlNode GetSchemaSnippetNode(XmlDocument snippetDoc, FieldDefinition field)
        {
            XmlNode snippetNode = _doc.ImportNode(snippetDoc.FirstChild, true);

            XmlNode node = snippetNode.SelectSingleNode("ElementType/AttributeType");
            node.Attributes["values"].Value = field.Name;

            node = snippetNode.SelectSingleNode("ElementType");

            switch (field.FieldContent)
            {
                case FieldDefinition.tFieldContent.Bool:
                    node.Attributes["type"].Value = "boolean";
                    break;
                case FieldDefinition.tFieldContent.Date:
                    node.Attributes["type"].Value = "date";
                    break;
                case FieldDefinition.tFieldContent.Media:
                    node.Attributes["type"].Value = "file";
                    break;
                case FieldDefinition.tFieldContent.Number:
                    node.Attributes["type"].Value = "ui4";
                    break;
                case FieldDefinition.tFieldContent.Picklist:
                    node.Attributes["type"].Value = "enumeration";
                    XmlAttribute valueAttribute = _doc.CreateAttribute("values");
                    valueAttribute.Value = string.Join("|", field.PicklistValues);
                    node.Attributes.Append(valueAttribute);
                    break;
                default:
                    node.Attributes["type"].Value = "string";
                    break;
            }

            return snippetNode;
        }

        /// <summary>
        /// Adds each non-ignored entry, index or term field to the FullEntry sample only. Each
        /// level keeps its own 1-based counter that advances only for fields of that level. With
        /// entry fields A and B and term field C, the calls get 1, 2 and 1.
        /// </summary>
        private void InjectFieldsIntoEntries(List<FieldDefinition> fields)
        {
            XmlDocument snippetDoc = new XmlDocument();
            TermbaseHandler.LoadDocFromTemplate(_snippetEntryName, snippetDoc);

            int entryLevelCount = 0;
            int indexLevelCount = 0;
            int termLevelCount = 0;

            foreach (FieldDefinition field in fields)
            {
                if (field.Ignore)
                {
                    continue;
                }
                else
                {
                    switch (field.FieldType)
                    {
                        case FieldDefinition.tFieldType.EntryField:
                            InjectFieldIntoEntries(snippetDoc, field.Name, "conceptGrp", ++entryLevelCount);
                            break;
                        case FieldDefinition.tFieldType.IndexField:
                            InjectFieldIntoEntries(snippetDoc, field.Name, "languageGrp", ++indexLevelCount);
                            break;
                        case FieldDefinition.tFieldType.TermField:
                            InjectFieldIntoEntries(snippetDoc, field.Name, "termGrp", ++termLevelCount);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks, per level, the FullEntry parents and the child to anchor on (transacGrp, language
        /// or term), then inserts the snippet after the last such child in every parent. The path
        /// starts from the document, so the root element must be Output, and each parent needs at
        /// least one anchor child. Parents whose anchor text contains "synonym" get nothing, so
        /// fields go to the placeholder term but not to its synonym.
        /// </summary>
        private void InjectFieldIntoEntries(XmlDocument snippetDoc, string fieldName, string levelName, int levelCount)
        {
            string nodeName = null;
            string parentValue = null;

            switch (levelName)
            {
                case "conceptGrp":
                    nodeName = "transacGrp";
                    parentValue = "Output/FullEntry/conceptGrp";
                    break;
                case "languageGrp":
                    nodeName = "language";
                    parentValue = "Output/FullEntry/conceptGrp/languageGrp";
                    break;
                case "termGrp":
                    nodeName = "term";
                    parentValue = "Output/FullEntry/conceptGrp/languageGrp/termGrp";
                    break;
            }

            XmlNodeList parentNodes = _doc.SelectNodes(parentValue);

            foreach (XmlNode parentNode in parentNodes)
            {
                var nodes = parentNode.SelectNodes(nodeName);
                XmlNode sourceNode = nodes[nodes.Count - 1];
                var isSynonym = sourceNode.InnerText.Contains("synonym");
                if (!isSynonym)
                {
                    XmlNode snippetNode = GetEntriesSnippetNode(snippetDoc, fieldName, levelCount);

                    parentNode.InsertAfter(snippetNode, sourceNode);
                }
            }
        }

        /// <summary>
        /// The descrip child's type attribute and its first child's text both take the field name.
        /// When levelCount is above 1, descrip must contain an xref child for the removal step.
        /// </summary>
        private XmlNode GetEntriesSnippetNode(XmlDocument snippetDoc, string fieldName, int levelCount)
        {
            XmlNode snippetNode = _doc.ImportNode(snippetDoc.FirstChild, true);

            //Copy the field name into the node
            XmlNode node = snippetNode.SelectSingleNode("descrip");
            node.Attributes["type"].Value = fieldName;
            node.FirstChild.InnerText = fieldName;

            //If not the first level then delete the same thing from the lower levels (so it is only added once)
            if (levelCount > 1)
            {
                XmlNode parent = snippetNode.SelectSingleNode("descrip");
                parent.RemoveChild(parent.SelectSingleNode("xref"));
            }

            //Return the node
            return snippetNode;
        }

        /// <summary>
        /// Assigns ID values 1, 2, 3 and so on in document order to every ElementType, replacing
        /// the template's values. Each ElementType must already carry an ID attribute.
        /// </summary>
        private void ReNumberSchema()
        {
            int nodeCount = 0;

            var schemaNodes = _doc.SelectNodes("//ElementType");
            foreach (XmlNode schemaNode in schemaNodes)
            {
                schemaNode.Attributes["ID"].Value = (++nodeCount).ToString();
            }
        }
    }
}
