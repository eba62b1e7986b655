/*
 * Reads a termbase stored in a Jet OLE DB database and turns it into GlossaryEntry objects, one
 * concept at a time. Initialise opens the connection and loads every concept row and every blob
 * row into memory. GetFields must run before Read, because it parses the stored definition XML
 * into the _allFields list that all the per-entry lookups search. Each Read repairs known
 * malformed link markup in one concept's XML, then walks it with a forward-only XmlReader, and
 * writes any multimedia blobs to a folder beside the source file. Finalise closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Relies on ReaderBase for _filePath, _filter and _fieldResolver, which are used here but set
    /// or held by the base class.
    /// </summary>
    class GarletorTbReader : ReaderBase
    {
        OleDbConnection _oleConnector;

        /// <summary>
        /// One row per concept; column 0 holds that concept's XML as a string, or as a byte array
        /// when the termbase is encrypted.
        /// </summary>
        DataTable _entryTable;
        /// <summary>
        /// All blobs are loaded up front, so GetMediaBlob can look one up by objectid without
        /// another query.
        /// </summary>
        DataTable _blobTable;
        /// <summary>
        /// Zero-based index of the row that the next Read returns.
        /// </summary>
        int _position;

        /// <summary>
        /// Matches a closing xref tag with any whitespace around its parts, such as "&lt;/ xref
        /// &gt;".
        /// </summary>
        Regex _closeXrefRegex = new Regex("<\\s*\\/\\s*xref\\s*>");
        /// <summary>
        /// Matches an xref Ulink attribute whose quoted value itself starts with another "&lt;xref
        /// Ulink=\"", which is the doubled opening that FixNestedLink collapses.
        /// </summary>
        Regex _nestedUlinkRegex = new Regex("<\\s*xref\\s+Ulink\\s*=\\s*\\\"\\s*<\\s*xref\\s+Ulink\\s*=\\s*\\\"");
        /// <summary>
        /// Matches an xref start tag whose quoted Ulink value is followed by at least one more
        /// character before '&gt;'; FixTrailingCommas trims those characters.
        /// </summary>
        Regex _trailingCommaRegex = new Regex("<\\s*xref\\s+Ulink\\s*=\\s*\\\"[^\\\"]+\\\"[^>]+>");
        
        public override void Initialise(string path)
        {
            base.Initialise(path);

            _position = 0;
            // The connection must be open before the two GetTable calls below, because both run on
            // it.
            OpenDbConnection(path);
            _entryTable = GetTable("SELECT text FROM mtConcepts");
            _blobTable = GetTable("SELECT objectid, blob FROM mtBlobs");
        }

        public override int GetEntryNumber()
        {
            return _entryTable.Rows.Count;
        }

        /// <summary>
        /// Stays null until GetFields runs; ReadEntryID, ReadLanguages and ReadFields all call Find
        /// on it, so calling Read first throws.
        /// </summary>
        List<FieldDefinition> _allFields;

        public override List<FieldDefinition> GetFields(IFilter filter)
        {
            _filter = filter;
            _allFields = GetFieldsFromDefinitionXml(GetDefinition());
            // The resolver receives the list by ref, so it may replace the list and not only edit
            // its items.
            _fieldResolver.ResolveFields(ref _allFields, filter);

            // After this filter, a lookup in the read methods finds no ignored definition and
            // returns null, so such data is skipped.
            _allFields = _allFields.FindAll(f => !f.Ignore);
            return _allFields;
        }

        public override Dictionary<string, string> GetAttributes()
        {
            var attributes = new Dictionary<string, string>();

            var str = GetCopyright();
            if (!string.IsNullOrWhiteSpace(str))
            {
                attributes["copyright"] = str;
            }

            str = GetDescription();
            if (!string.IsNullOrWhiteSpace(str))
            {
                attributes["description"] = str;
            }

            // Callers get null rather than an empty dictionary when neither text is present or
            // both are blank.
            if (attributes.Count == 0)
            {
                return null;
            }
            return attributes;
        }

        public override GlossaryEntry Read()
        {
            // Once every row has been read, each later call returns null.
            if (_position == GetEntryNumber())
            {
                return null;
            }
            string entry = GetEntryXml(_position);
            // The position advances before parsing, so an entry that fails to parse is not retried
            // on the next call.
            ++_position;

            try
            {
                return GlossaryEntryFromXml(entry);
            }
            catch (Exception ex)
            {
                // Here entry is the raw row text, before FixLinks and FixTrailingCommas ran, so
                // the message shows the XML as stored.
                throw new Exception(ex.Message + "=> " + entry, ex);
            }
        }

        public override void Finalise()
        {
            _oleConnector.Close();
            _oleConnector.Dispose();
        }

        void OpenDbConnection(string path)
        {
            // The path is appended straight into the connection string.
            _oleConnector = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
            _oleConnector.Open();
        }

        /// <summary>
        /// Fills a new DataSet with the whole result and returns its first table, so the full
        /// result set is held in memory.
        /// </summary>
        DataTable GetTable(string selectCommand)
        {
            DataSet dataSet = new DataSet();
            OleDbCommand selectSystemConfig = new OleDbCommand(selectCommand, _oleConnector);
            OleDbDataAdapter oleAdapt = new OleDbDataAdapter(selectSystemConfig);
            oleAdapt.Fill(dataSet);
            return dataSet.Tables[0];
        }

        string GetEntryXml(int index)
        {
            var value = _entryTable.Rows[index][0];

            // A byte array in the text column is taken to mean an encrypted termbase, and reading
            // stops with a localised error.
            if (value is byte[])
            {
                throw new Exception(ResourceLibrary.GetString("ErrTermbaseEncrypted"));
            }
            return (string)value;
        }

        /// <summary>
        /// The match covers the doubled prefix. The remainder after it must contain at least three
        /// closing xref tags, or the XML is returned unchanged. The text from the start of the
        /// first of those tags to the end of the third is replaced by a single "&lt;/xref&gt;", so
        /// three closings become one. The doubled prefix becomes one "&lt;xref Ulink = \"". Replace
        /// acts on every copy of that span found in the remainder.
        /// </summary>
        string FixNestedLink(Match match, string xml)
        {
            string substring = xml.Substring(match.Index + match.Length);

            var closeTags = _closeXrefRegex.Matches(substring);
            if (closeTags.Count < 3)
            {
                return xml;
            }

            int index = closeTags[0].Index;
            int endIndex = closeTags[2].Index + closeTags[2].Length;
            var closingSpan = substring.Substring(index, endIndex - index);

            substring = substring.Replace(closingSpan, "</xref>");
            return xml.Substring(0, match.Index) + "<xref Ulink = \"" + substring;
        }

        string FixLinks(string xml)
        {
            var linkTags = _nestedUlinkRegex.Matches(xml);
            if (linkTags.Count == 0)
            {
                return xml;
            }

            // The loop runs from the last match to the first, because FixNestedLink only rewrites
            // text at or after its match index, so the indices of earlier matches stay valid.
            for (int i = linkTags.Count - 1; i >= 0; i--)
            {
                xml = FixNestedLink(linkTags[i], xml);
            }
            return xml;
        }

        /// <summary>
        /// For example, with "&lt;xref Ulink=\"abc\",&gt;" the index lands on the comma. The quote
        /// sits one character to the left, so j is 1 and Remove(index, 1) leaves "&lt;xref
        /// Ulink=\"abc\"&gt;".
        /// </summary>
        string FixTrailingCommas(string xml)
        {
            var commaTags = _trailingCommaRegex.Matches(xml);
            if (commaTags.Count == 0)
            {
                return xml;
            }

            for (int i = commaTags.Count - 1; i >= 0; i--)
            {
                // Index of the second-to-last character of the match, the one just before '>'. The
                // loop walks left from there to the nearest quote, then removes everything after
                // that quote up to and including this character. Matches are processed last
                // to first, so removing text never shifts the start of a match that has not been
                // handled yet.
                int xmlIndex = commaTags[i].Index + commaTags[i].Length - 2;
                int j = 1;
                while (xml[xmlIndex - j] != '"')
                {
                    j++;
                }
                // The removal starts just after the quote that was found and has length j, so it
                // ends at xmlIndex and keeps the closing '>'.
                xml = xml.Remove(xmlIndex - j + 1, j);
            }
            return xml;
        }

        GlossaryEntry GlossaryEntryFromXml(string xml)
        {
            // Both repairs must happen on the string, because XmlReader stops at malformed markup.
            // The trailing-comma pattern allows spaces around '=', so it still matches the "<xref
            // Ulink = \"" text that FixLinks writes.
            xml = FixLinks(xml);
            xml = FixTrailingCommas(xml);

            var entry = new GlossaryEntry();

            var xr = XmlReader.Create(new StringReader(xml));
            // Puts the reader on the root element, skipping any declaration or leading whitespace.
            xr.MoveToContent();

            // Reads and consumes the first "c" element, so the loop below starts on the node that
            // follows it.
            ReadEntryID(xr, entry);

            bool keepGoing = true;
            // Each handler consumes its run of sibling groups and leaves the reader on the next
            // node. Any other name, including the root's end tag, ends the entry.
            while (keepGoing)
            {
                switch (xr.Name)
                {
                    case "dG":
                        ReadFields(xr, entry.Fields, FieldDefinition.tFieldType.EntryField);
                        break;

                    case "lG":
                        ReadLanguages(xr, entry);
                        break;

                    case "trG":
                        entry.History = ReadHistory(xr);
                        break;

                    default:
                        keepGoing = false;
                        break;
                }
            }

            return entry;
        }

        /// <summary>
        /// Each trG is read as a fixed sequence: a first child whose type attribute and text give
        /// the name, then a second child whose text gives the date, then a Read past the trG end. A
        /// later group of the same type overwrites an earlier one, and types other than origination
        /// and modification are dropped.
        /// </summary>
        GlossaryHistory ReadHistory(XmlReader xr)
        {
            var history = new GlossaryHistory();

            while (xr.Name == "trG")
            {
                xr.Read();
                var attrib = xr.GetAttribute("type");
                var name = xr.ReadElementContentAsString();
                var date = xr.ReadElementContentAsString();
                xr.Read();

                switch (attrib)
                {
                    case "origination":
                        history.CreationName = name;
                        history.CreationDate = date;
                        break;

                    case "modification":
                        history.ModificationName = name;
                        history.ModificationDate = date;
                        break;
                }
            }
            return history;
        }

        void ReadEntryID(XmlReader xr, GlossaryEntry entry)
        {
            xr.ReadToFollowing("c");
            var value = xr.ReadElementContentAsString();

            // The value is consumed in every case, but it is stored only when an entry-id
            // definition survived GetFields.
            var entryIdDef = _allFields.Find(f => f.Name == ApplicationSettings.EntryIdLabel);
            if (entryIdDef != null && !entryIdDef.Ignore)
            {
                var field = new GlossaryField(ApplicationSettings.EntryIdLabel, value);
                entry.Fields.Add(field);
            }
        }

        void ReadLanguages(XmlReader xr, GlossaryEntry entry)
        {
            // Each language group's first child carries the lang code and the type name. The type
            // name picks the matching Language definition, compared case-insensitively with the
            // current culture.
            while (xr.Name == "lG" && xr.NodeType == XmlNodeType.Element)
            {
                xr.Read();

                var language = new GlossaryLanguage()
                {
                    Code = xr.GetAttribute("lang"),
                    Name = xr.GetAttribute("type"),
                };

                xr.Read();
                // If the reader now sits on a node named "l", one more Read steps past it, so the
                // switch below starts on the group's content.
                if (xr.Name == "l")
                {
                    xr.Read();
                }

                var langDef = _allFields.Find(f => f.Name.Equals(language.Name, StringComparison.CurrentCultureIgnoreCase)
                    && (f.FieldType == FieldDefinition.tFieldType.Language));

                if (langDef != null && !langDef.Ignore)
                {
                    bool keepGoing = true;
                    while (keepGoing)
                    {
                        switch (xr.Name)
                        {
                            case "dG":
                                ReadFields(xr, language.Fields, FieldDefinition.tFieldType.IndexField);
                                break;

                            case "tG":
                                ReadTerms(xr, language);
                                break;

                            default:
                                // A language is added only when its loop meets a node it does not
                                // handle, after all of its dG and tG groups have been read.
                                entry.Languages.Add(language);
                                keepGoing = false;
                                break;
                        }
                    }
                }
                else
                {
                    // Languages with no surviving definition are skipped as a whole, up to their
                    // lG end tag, so none of their fields or terms are read.
                    while ((xr.Name == "lG" && xr.NodeType == XmlNodeType.EndElement) == false)
                    {
                        xr.Read();
                    }
                }

                // Steps past the lG end tag onto the next sibling, which may be another lG.
                xr.Read();
            }
        }

        void ReadTerms(XmlReader xr, GlossaryLanguage language)
        {
            while (xr.Name == "tG" && xr.NodeType == XmlNodeType.Element)
            {
                xr.Read();
                var term = new GlossaryTerm() 
                { 
                    Text = ApplicationSettings.Instance.UseRawMode ? xr.ReadInnerXml() : ReadInnerText(xr)
                };

                bool keepGoing = true;
                while (keepGoing)
                {
                    switch (xr.Name)
                    {
                        case "dG":
                            ReadFields(xr, term.Fields, FieldDefinition.tFieldType.TermField);
                            break;

                        case "trG":
                            term.History = ReadHistory(xr);
                            break;

                        default:
                            language.Terms.Add(term);
                            keepGoing = false;
                            break;
                    }
                }
                // Steps past the tG end tag so the loop condition checks the next sibling.
                xr.Read();
            }
        }

        /// <summary>
        /// Joins only Text nodes, including text inside nested elements, and stops at the first end
        /// tag that has the starting element's name. The extra Read leaves the reader past that end
        /// tag, as ReadInnerXml does.
        /// </summary>
        string ReadInnerText(XmlReader xr)
        {
            StringBuilder sb = new StringBuilder();
            var startTag = xr.Name;
            while (xr.Read())
            {
                if (xr.NodeType == XmlNodeType.Text)
                {
                    sb.Append(xr.Value);
                }
                else if (xr.NodeType == XmlNodeType.EndElement && xr.Name == startTag)
                {
                    xr.Read();
                    break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads a run of sibling dG groups. Each group is consumed whether or not its definition
        /// survived, so the reader stays in step. A field that is not kept still collects its
        /// history and subfields, but it is never added to any list.
        /// </summary>
        void ReadFields(XmlReader xr, List<GlossaryField> fields, FieldDefinition.tFieldType type)
        {
            while (xr.Name == "dG" && xr.NodeType == XmlNodeType.Element)
            {
                var multimedia = xr.GetAttribute("multimedia");

                xr.Read();
                var fieldName = xr.GetAttribute("type");
                var fieldValue = ApplicationSettings.Instance.UseRawMode ? xr.ReadInnerXml() : ReadInnerText(xr);
                var field = new GlossaryField(fieldName, fieldValue);

                FieldDefinition fieldDef;
                
                if (type == FieldDefinition.tFieldType.SubField)
                {
                    // Subfields are matched by name alone, because GetFieldNodes also adds each
                    // nested definition to the flat list as a SubField.
                    fieldDef = _allFields.Find(
                        f => (f.Name == field.Name));
                }
                else
                {
                    fieldDef = _allFields.Find(
                        f => (f.Name == field.Name)
                        && (f.FieldType == type));
                }

                if (fieldDef != null && !fieldDef.Ignore)
                {
                    if(multimedia != null)
                    {
                        SaveMedia(field, multimedia);
                    }

                    if (fieldDef.FieldContent == FieldDefinition.tFieldContent.Picklist)
                    {
                        // Picklist values are stored '|'-separated in the source and are re-joined
                        // with the configured separator.
                        field.Value = field.Value.Replace("|", ApplicationSettings.Instance.PicklistSeparator);
                    }

                    PicklistEditor.StorePicklistValue(field);
                    fields.Add(field);
                }

                if (xr.Name == "trG")
                {
                    field.History = ReadHistory(xr);
                }

                // An element here, after the value and any history, is a nested dG group, which is
                // read recursively as subfields of this field.
                if (xr.NodeType == XmlNodeType.Element)
                {
                    ReadFields(xr, field.Fields, FieldDefinition.tFieldType.SubField);
                }
                xr.Read();
            }
        }

        /// <summary>
        /// The field's value holds the original media file name on entry, and WriteMedia replaces
        /// it with the saved file name or a not-found marker.
        /// </summary>
        void SaveMedia(GlossaryField field, string mm)
        {
            var blobData = GetMediaBlob(mm);
            field.Value = WriteMedia(blobData, field.Value);
        }

        byte[] GetMediaBlob(string mmIdText)
        {
            string blobString = null;
            // The multimedia attribute must be an integer; int.Parse throws otherwise.
            int mmId = int.Parse(mmIdText);

            if (_blobTable.Select("objectid=" + mmId.ToString()).Count() > 0)
            {
                int blobIndex = _blobTable.Rows.IndexOf(_blobTable.Select("objectid=" + mmId.ToString())[0]);
                blobString = Convert.ToString(_blobTable.Rows[blobIndex]["blob"]);
                // 12 is the length of the marker text bin.base64"> itself, so the base64 payload
                // starts right after the marker and runs to "</file1>".
                blobString = blobString.Substring(blobString.IndexOf("bin.base64\">") + 12);
                blobString = blobString.Substring(0, blobString.IndexOf("</file1>"));
            }

            // Null is returned when no blob row has that objectid.
            if (blobString != null)
            {
                return Convert.FromBase64String(blobString);
            }
            return null;
        }

        /// <summary>
        /// Files go into a "media_" folder beside the source file; for example, a source tb.ext in
        /// C:\x saves into C:\x\media_tb. Only the file-name part of the stored value is used. If
        /// pic.png already exists, the names pic2.png, pic3.png and so on are tried until one is
        /// free.
        /// </summary>
        string WriteMedia(byte[] blob, string fileName)
        {
            if (blob == null)
            {
                return "image_not_found";
            }

            string baseFile = Path.GetFileNameWithoutExtension(_filePath);
            string extraPath = Path.Combine(Path.GetDirectoryName(_filePath), "media_" + baseFile);
            if (!Directory.Exists(extraPath))
            {
                Directory.CreateDirectory(extraPath);
            }

            fileName = Path.GetFileName(fileName);
            var justFilename = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);

            var count = 2;
            var savePath = Path.Combine(extraPath, fileName);
            while (File.Exists(savePath))
            {
                fileName = string.Format("{0}{1}{2}", justFilename, count++, extension);
                savePath = Path.Combine(extraPath, fileName);
            }

            using (BinaryWriter sw = new BinaryWriter(new FileStream(savePath, FileMode.Create)))
            {
                sw.Write(blob);
            }
            return fileName;
        }

        string GetDefinition()
        {
            DataTable table = GetTable("SELECT value FROM mtSystem WHERE name='definition'");
            // Rows[0] throws when there is no definition row, so a termbase without one cannot
            // produce fields.
            return (string)table.Rows[0][0];
        }

        string GetDescription()
        {
            DataTable table = GetTable("SELECT blob FROM mtBlobs WHERE name='Description'");
            if (table != null && table.Rows.Count > 0)
            {
                return (string)table.Rows[0][0];
            }
            return null;
        }

        string GetCopyright()
        {
            DataTable table = GetTable("SELECT blob FROM mtBlobs WHERE name='txt'");
            if (table != null && table.Rows.Count > 0)
            {
                return (string)table.Rows[0][0];
            }
            return null;
        }

        /// <summary>
        /// The type and lang attributes list names and codes as '|'-separated strings, paired by
        /// index, and the longer list sets the count. For example, names "English|German" with
        /// codes "EN" give (EN, English) and (EN, German), because a missing code falls back to
        /// "EN". A missing name is looked up as the English name of its code.
        /// </summary>
        void GetLanguages(List<FieldDefinition> fields, XmlNode parentNode)
        {
            XmlNode typeAttribute = parentNode.SelectSingleNode("ElementType/AttributeType[@name='type']");
            XmlNode langAttribute = parentNode.SelectSingleNode("ElementType/AttributeType[@name='lang']");
            string[] names = new string[0];
            XmlNode valuesAttribute = typeAttribute.Attributes["values"];
            
            if (valuesAttribute != null)
            {
                names = valuesAttribute.Value.Split('|');
            }
            string[] codes = new string[0];

            valuesAttribute = langAttribute.Attributes["values"];
            if (valuesAttribute != null)
            {
                codes = valuesAttribute.Value.Split('|');
            }

            for (int index = 0; index < Math.Max(names.Length, codes.Length); ++index)
            {
                string code = "EN";
                if (index < codes.Length)
                {
                    code = codes[index];
                }
                
                string name = code;
                if (index < names.Length)
                {
                    name = names[index];
                }
                else if (index < codes.Length)
                {
                    name = LanguageFinder.GetInfo(code).EnglishName;
                }

                var languageField = new FieldDefinition(name, FieldDefinition.tFieldType.Language)
                    {
                        LanguageName = name,
                        LanguageCode = code,
                        FieldContent = FieldDefinition.tFieldContent.Language
                    };
                fields.Add(languageField);
            }
        }

        /// <summary>
        /// Each descripGrp becomes one definition. Its name comes from the nested type values. The
        /// entry-id name is skipped unless entry numbers are exported. The descrip type selects the
        /// content kind, and anything unrecognised becomes Text.
        /// </summary>
        void GetFieldNodes(List<FieldDefinition> fields, XmlNode parentNode, FieldDefinition.tFieldType type)
        {
            foreach (XmlNode fieldNode in parentNode.SelectNodes("ElementType[@name='descripGrp']"))
            {
                var fieldTypeNode = fieldNode.SelectSingleNode("ElementType/AttributeType[@name='type']");
                if (fieldTypeNode.Attributes["values"].Value != ApplicationSettings.EntryIdLabel || ApplicationSettings.Instance.ExportEntryNumber)
                {
                    var fieldDef = new FieldDefinition(fieldTypeNode.Attributes["values"].Value, type);

                    fieldTypeNode = fieldNode.SelectSingleNode("ElementType[@name='descrip']");
                    switch (fieldTypeNode.Attributes["type"].Value)
                    {
                        case "boolean":
                            fieldDef.FieldContent = FieldDefinition.tFieldContent.Bool;
                            break;
                        case "date":
                            fieldDef.FieldContent = FieldDefinition.tFieldContent.Date;
                            break;
                        case "file":
                            fieldDef.FieldContent = FieldDefinition.tFieldContent.Media;
                            break;
                        case "ui4":
                            fieldDef.FieldContent = FieldDefinition.tFieldContent.Number;
                            break;
                        case "enumeration":
                            fieldDef.FieldContent = FieldDefinition.tFieldContent.Picklist;
                            XmlAttribute attribute = fieldTypeNode.Attributes["values"];
                            if (attribute != null)
                            {
                                fieldDef.PicklistValues.AddRange(attribute.Value.Split('|'));
                            }
                            break;
                        default:
                            fieldDef.FieldContent = FieldDefinition.tFieldContent.Text;
                            break;
                    }

                    // A name and type pair already in the list is not added again, but the
                    // recursion below still runs for it.
                    if (!fields.Any(f => f.Name == fieldDef.Name && f.FieldType == fieldDef.FieldType))
                    {
                        fields.Add(fieldDef);
                    }

                    // Nested groups are added twice: flat into the shared list as SubField, which
                    // is what ReadFields searches, and into this definition's SubFields.
                    GetFieldNodes(fields, fieldNode, FieldDefinition.tFieldType.SubField);
                    GetFieldNodes(fieldDef.SubFields, fieldNode, FieldDefinition.tFieldType.SubField);
                }
            }
        }

        public List<FieldDefinition> GetFieldsFromDefinitionXml(string definitionXml)
        {
            var fields = new List<FieldDefinition>();

            XmlDocument defDoc = new XmlDocument();
            defDoc.LoadXml(definitionXml);
            XmlNode parentNode = defDoc.SelectSingleNode("//ElementType[@name='conceptGrp']");
            // Concept, language and term groups are read in that order. The language group also
            // supplies the language list.
            GetFieldNodes(fields, parentNode, FieldDefinition.tFieldType.EntryField);

            parentNode = defDoc.SelectSingleNode("//ElementType[@name='languageGrp']");
            GetFieldNodes(fields, parentNode, FieldDefinition.tFieldType.IndexField);
            GetLanguages(fields, parentNode);

            parentNode = defDoc.SelectSingleNode("//ElementType[@name='termGrp']");
            GetFieldNodes(fields, parentNode, FieldDefinition.tFieldType.TermField);

            foreach (var field in fields)
            {
                // Names are made safe only after collection, so the duplicate check above compared
                // the raw names.
                field.Name = FieldResolver.MakeNameSafe(field.Name);
            }

            if (ApplicationSettings.Instance.ExportEntryNumber)
            {
                // When entry numbers are exported and the definition has no such field, a
                // Number-type entry field is added so ReadEntryID can find it.
                if(!fields.Any(f => f.Name == ApplicationSettings.EntryIdLabel && f.FieldType == FieldDefinition.tFieldType.EntryField))
                {
                    var entryIdField = new FieldDefinition(ApplicationSettings.EntryIdLabel, FieldDefinition.tFieldType.EntryField) { FieldContent = FieldDefinition.tFieldContent.Number };
                    fields.Add(entryIdField);
                }
            }
            return fields;
        }

        public List<FieldDefinition> GetFieldsFromDefinitionFile(string definitionFile)
        {
            string definitionXml;
            using (StreamReader sr = new StreamReader(definitionFile))
            {
                definitionXml = sr.ReadToEnd();
            }
            return GetFieldsFromDefinitionXml(definitionXml);
        }

        /// <summary>
        /// A null or empty path yields null. An .xdt template, matched case-insensitively, is first
        /// built into a temporary termbase, using a cleaned copy when XmlCleaner.FixFile succeeds;
        /// other paths are opened directly. A separate reader instance is used, so this object's
        /// own connection and state are untouched.
        /// </summary>
        public List<FieldDefinition> GetFieldsFromTemplate(string templatePath)
        {
            if (string.IsNullOrEmpty(templatePath))
            {
                return null;
            }

            string sdltbPath = templatePath;
            if (templatePath.EndsWith(".xdt", StringComparison.CurrentCultureIgnoreCase))
            {
                sdltbPath = ConversionSettings.TempPath("templateTermbase.sdltb");

                var tbh = new TermbaseHandler();
                tbh.Initialise();

                var xc = new XmlCleaner();
                string cleanFile;
                if (xc.FixFile(templatePath, out cleanFile))
                {
                    tbh.CreateTermbase(sdltbPath, cleanFile);                
                    File.Delete(cleanFile);
                }
                else
                {
                    tbh.CreateTermbase(sdltbPath, templatePath);
                }
                tbh.Finalise();
            }

            var sdltbReader = new GarletorTbReader();
            sdltbReader.Initialise(sdltbPath);

            var fields = sdltbReader.GetFields(new TermbaseFilter());

            sdltbReader.Finalise();

            if (templatePath.EndsWith(".xdt", StringComparison.CurrentCultureIgnoreCase))
            {
                // Deletes every file in the temp folder whose name starts with the temporary
                // termbase's base name, not only the termbase file. Each delete is repeated until
                // the file no longer exists.
                var tempFiles = Directory.GetFiles(Path.GetDirectoryName(sdltbPath), Path.GetFileNameWithoutExtension(sdltbPath) + "*.*");
                foreach (var file in tempFiles)
                {
                    while (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
            return fields;
        }
    }
}
