using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Xml;
using System.IO;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// TBX-ReaderBase to read a TBX (TermBase eXchange) File as a stream of entries.
    /// </summary>
    internal class TbxStreamReader : ReaderBase
    {
        #region Constants

        private List<FieldDefinition> _allFields;
        private int _entryNumber;
        private XmlReader _reader;
        private string _fixedPath;
        private Tbx.Xcs _xcs;


        private Dictionary<string, FieldDefinition> _nodeLanguageMap;
        private Dictionary<string, FieldDefinition> _nodeFieldMap;

        #endregion

        #region Search paths 

        /// <summary>
        /// Ancestor element names that decide a field's level; GetDefinitionType climbs the parent
        /// chain until it hits one of these.
        /// </summary>
        private List<string> _possibleParents = new List<string>
                                                    {
                                                        "termEntry",
                                                        "langSet",
                                                        "ntig",
                                                        "tig"
                                                    };

        /// <summary>
        /// Descendant search ('.//') reaches fields at any depth. It is used during the scan and
        /// for term groups, so a tig or ntig also yields fields nested inside its own groups.
        /// </summary>
        private const string _possibleGlobalFieldNodes = ".//descrip|.//descripNote|.//admin|.//adminNote|.//termNote|.//termComp|.//note|.//ref|.//xref";
        /// <summary>
        /// Child-only search for entry and language levels, so fields of nested langSet or tig
        /// elements are not picked up twice at the wrong level.
        /// </summary>
        private const string _possibleLocalFieldNodes = "descrip|descripNote|admin|adminNote|termNote|termComp|note|ref|xref";
        
        #endregion
        /// <summary>
        /// Initialises this ReaderBase
        /// </summary>
        /// <param name="filePath"></param>
        public override void Initialise(string filePath)
        {
            // initialize to get hte containter name
            base.Initialise(filePath);
            // now read xcs definition file
            _xcs = new Tbx.Xcs(filePath);

            // try to fix the file
            _fixedPath = null;
            // When the cleaner writes a repaired copy, both passes read that copy; Finalise
            // deletes it again.
            if (XmlCleaner.Instance.FixFile(filePath, out _fixedPath))
            {
                filePath = _fixedPath;
            }

            // now read basic file values
            _filePath = filePath;
            _entryNumber = 0;

            // create new maps to find information as fast as posssible
            _nodeLanguageMap = new Dictionary<string, FieldDefinition>();
            _nodeFieldMap = new Dictionary<string, FieldDefinition>();

            // start reading
            _attributes = new Dictionary<string, string>();

            // A missing file leaves both maps empty, so GetFields returns an empty list; the
            // second reader below is still created for the path.
            if (File.Exists(filePath))
            {
                try
                {
                    _reader = IO.GetSaneReader(filePath);
                    // The first pass only collects language and field definitions and the header
                    // text; the entries themselves are returned later by Read on a fresh reader.
                    while (_reader.Read())
                    {
                        // if the current node is te start of an entry
                        if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "termEntry")
                        {
                            // Counted before analysis, so the error message names the entry that
                            // failed. After the scan this holds the number of entries reached.
                            _entryNumber++;
                            AnalyseEntry();
                        }
                        else if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "sourceDesc")
                        {
                            AnalyseHeader();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(string.Format(
                                      ResourceLibrary.GetString("ErrReadEntry"),
                                      _entryNumber),
                                  e);
                }

                // after finished parsing, must close file
                _reader.Close();
            }

            // fill lists with values from maps
            _allFields = new List<FieldDefinition>(_nodeLanguageMap.Values);
            // Language definitions come first, then fields, so GetFields lists languages before
            // fields.
            _allFields.AddRange(_nodeFieldMap.Values);

            // apply xcs
            _xcs.ApplyToFieldDefinitions(_allFields);

            // start over...
            _reader = IO.GetSaneReader(filePath);
        }

        private void AnalyseEntry()
        {
            // get next node
            XmlNode node = _reader.ReadSaneSubtree().FirstChild;
            GetDefinitionLanguages(node);
            GetDefinitionFields(node);
        }

        private void AnalyseHeader()
        {
            XmlDocument sourceDesc = _reader.ReadSaneSubtree();

            // get its text, since its the sourceDesc
            StringBuilder sb = new StringBuilder();
            string temp = sourceDesc.InnerText;
            char ch;
            // Tabs and line breaks are dropped rather than replaced by spaces, so words split
            // across lines are joined; for "a\n  b" the result is "a  b".
            for (int i = 0; i < temp.Length; i++)
            {
                ch = temp[i];
                switch (ch)
                {
                    // trim tabs and line breaks
                    case '\n':
                    case '\r':
                    case '\t':
                        continue;
                    default:
                        sb.Append(ch);
                        break;
                }
            }

            // set the attributes
            _attributes["description"] = sb.ToString();
        }

        /// <summary>
        /// Finalises this ReaderBase
        /// </summary>
        public override void Finalise()
        {
            // turn off the file stream
            if (_reader != null)
            {
                _reader.Close();
                _reader = null;
                // clear cached values
                _allFields = null;
                _filePath = null;
                _nodeFieldMap = null;
                _nodeLanguageMap = null;
            }

            // Runs even when the reader was already closed, so a repaired copy is removed whenever
            // Initialise created one.
            if (_fixedPath != null)
            {
                System.IO.File.Delete(_fixedPath);
            }
        }

        #region Read Methods

        /// <summary>
        /// Retrieves the next available entry in the file
        /// </summary>
        /// <returns>The next entry in the file.</returns>
        public override GlossaryEntry Read()
        {
            // On the first call the reader is still before the root; it is advanced once here.
            // Returns null for an empty document.
            if (_reader.NodeType == XmlNodeType.None && !_reader.Read())
            {
                return null;
            }

            // need to keep reading throughout the file
            do
            {
                // if the current node is the start of an entry
                if (
                    _reader.NodeType == XmlNodeType.Element &&
                    _reader.Name == "termEntry")
                {
                    GlossaryEntry entry = new GlossaryEntry();
                    // Reading the subtree moves the reader past this termEntry, so the next call
                    // continues with the following entry.
                    XmlNode entryElement = _reader.ReadSaneSubtree().FirstChild;
                    // set the entry id
                    XmlNodeList langSets = entryElement.SelectNodes("langSet");
                    entry.History = TbxTools.ReadHistory(entryElement);
                    GetFieldNodes(entryElement, entry.Fields, FieldDefinition.tFieldType.EntryField);
                    // The id attribute becomes a synthetic descrip field, so it passes through the
                    // same name lookup and filter as real fields.
                    if (entryElement.Attributes.GetNamedItem("id") != null)
                    {
                        // add the field, between holders <descrip></descrip> with the attribut type="entryId"
                        AddField(CreateIdNode(entryElement, FieldDefinition.tFieldType.EntryField), entry.Fields, FieldDefinition.tFieldType.EntryField);
                    }
                    foreach (XmlNode langNode in langSets)
                    {
                        GlossaryLanguage lang = GetLanguage(langNode);
                        // A langSet whose language is ignored by the filter gives a null language
                        // here.
                        TbxTools.SafeAddLanguage(entry.Languages, lang);
                    }

                    // Apply Xcs
                    _xcs.ApplyToEntry(entry);
                    return entry;
                }
            } while (_reader.Read());

            return null;
        }

        private XmlNode CreateIdNode(XmlNode node, FieldDefinition.tFieldType fieldType)
        {
            // Callers check that the id attribute exists before calling this.
            XmlNode id = node.Attributes.GetNamedItem("id");
            // The element is created in the entry's document but never attached to the tree; it
            // only carries name and content for AddField.
            XmlElement result = node.OwnerDocument.CreateElement("descrip");
            result.InnerText = id.Value;
            XmlAttribute typeAttri = node.OwnerDocument.CreateAttribute("type");
            if (fieldType == FieldDefinition.tFieldType.TermField)
            {
                typeAttri.Value = ApplicationSettings.TermIdLabel;
            }
            else
            {
                typeAttri.Value = ApplicationSettings.EntryIdLabel;
            }

            result.Attributes.Append(typeAttri);
            return result;
        }
    #endregion

        #region Field and File Definitions

        /// <summary>
        /// Retrieves a list of all the language and field definitions in the file
        /// </summary>
        /// <returns>A list of the definitions in the file</returns>
        public override List<FieldDefinition> GetFields(IFilter filter)
        {
            // set the current filter
            _filter = filter;

            // resolve field names in a temporary list
            _fieldResolver.ResolveFields(ref _allFields, filter);

            // clone the fields from the temporary list into a new list and resolve names
            List<FieldDefinition> resultFields = new List<FieldDefinition>(_allFields.Count);

            foreach (FieldDefinition definition in 
                _allFields.FindAll(delegate(FieldDefinition f)
                                                {
                                                    return !f.Ignore;
                                                }))
            {
                // clone the definition
                FieldDefinition cloneDefinition = new FieldDefinition(definition);
                if (cloneDefinition.FieldType == FieldDefinition.tFieldType.Language)
                {
                    // restore the language code to name
                    cloneDefinition.Name = cloneDefinition.LanguageName;
                }
                resultFields.Add(cloneDefinition);
            }

            return resultFields.FindAll(delegate(FieldDefinition f)
                                            {
                                                return !f.Ignore;
                                            });
        }

        /// <summary>
        /// Gets a list of attributes for the file. The supported attributes are: Name, Description, and EntryCount
        /// </summary>
        /// <returns>A dictionary containing all the attributes with the keys 'Name', 'Description', and 'EntryCount'</returns>
        public override Dictionary<string, string> GetAttributes()
        {
            return _attributes;
        }

        /// <summary>
        /// Shows the current entry number the reader is on
        /// </summary>
        /// <returns>The entry number the reader is currently on</returns>
        public override int GetEntryNumber()
        {
            return _entryNumber;
        }

        private void GetDefinitionFields(XmlNode node)
        {

            // Entry-Id-Field

            if (node.Attributes.GetNamedItem("id") != null)
            {
                FieldDefinition idField = new FieldDefinition(ApplicationSettings.EntryIdLabel,
                        FieldDefinition.tFieldType.EntryField);
                // Definitions are keyed by TbxTools.NodeId, so each field appears only once
                // however many entries use it.
                if (!_nodeFieldMap.ContainsKey(TbxTools.NodeId(idField)))
                {
                    _nodeFieldMap.Add(TbxTools.NodeId(idField), idField);
                }
            }

            // '//' searches from the document root, not only inside this entry; any term with an
            // id creates the term id definition.
            XmlNodeList termNode = node.SelectNodes("//term[@id]");

            if (termNode != null && termNode.Count > 0)
            {
                FieldDefinition idField = new FieldDefinition(ApplicationSettings.TermIdLabel,
                        FieldDefinition.tFieldType.TermField);
                if (!_nodeFieldMap.ContainsKey(TbxTools.NodeId(idField)))
                {
                    _nodeFieldMap.Add(TbxTools.NodeId(idField), idField);
                }
            }
            // Fields
            if (node.Attributes.GetNamedItem("id") != null)
            {
                FieldDefinition idField = new FieldDefinition(ApplicationSettings.EntryIdLabel,
                        FieldDefinition.tFieldType.EntryField);
                if (!_nodeFieldMap.ContainsKey(TbxTools.NodeId(idField)))
                {
                    _nodeFieldMap.Add(TbxTools.NodeId(idField), idField);
                }
            }

            foreach (XmlNode fieldNode in
                node.SelectNodes(_possibleGlobalFieldNodes))
            {
                FieldDefinition definition = GetDefinition(fieldNode);

                // add it to the definition if its not there
                if (definition != null && !_nodeFieldMap.ContainsKey(TbxTools.NodeId(definition)))
                {
                    _nodeFieldMap.Add(TbxTools.NodeId(definition), definition);
                }

                // and merge all subfields into the definition
                TbxTools.MergeSubFields(_nodeFieldMap[TbxTools.NodeId(definition)], definition);

                // if this is a subfiled, the add it as to the parent node
                if (definition.FieldType == FieldDefinition.tFieldType.SubField)
                {
                    // we need to get the parent field, so get the previous sibling and then last
                    // we know its a field because of our search terms
                    XmlNode fieldNodeChild = fieldNode.PreviousSibling;
                    while (fieldNodeChild.PreviousSibling != null)
                    {
                        fieldNodeChild = fieldNodeChild.PreviousSibling;
                    }

                    FieldDefinition group = GetDefinition(fieldNodeChild);
                    // we wont find it at this point, so search it in the group
                    group = GetDefinitionField(group);
                    // Subfields are matched by name, so the same subfield seen in many entries is
                    // added only once.
                    if (!group.SubFields.Any(sf => sf.Name == definition.Name))
                    {
                        group.SubFields.Add(definition);
                    }
                }
            }
        }

        private FieldDefinition GetDefinitionField(FieldDefinition definition)
        {
            if (definition != null && _nodeFieldMap.ContainsKey(TbxTools.NodeId(definition)))
            {
                return _nodeFieldMap[TbxTools.NodeId(definition)];
            }
            else
            {
                return null;
            }
        }

        private void GetDefinitionLanguages(XmlNode node)
        {

            foreach (XmlNode langSet in node.SelectNodes("langSet"))
            {
                // get the lang name
                string langName = langSet.Attributes.GetNamedItem("xml:lang").InnerText;

                // make a definition, as its not in the map
                if (!_nodeLanguageMap.ContainsKey(langName))
                {
                    _nodeLanguageMap.Add(
                        langName,
                        new FieldDefinition(langName, FieldDefinition.tFieldType.Language));
                }
            }
        }


        private GlossaryLanguage GetLanguage(XmlNode languageNode)
        {
            string langAttribute = languageNode.Attributes["xml:lang"].InnerText;

            // find the language filter that matches the language name
            FieldDefinition langFilter = _allFields.Find((FieldDefinition item) => !item.Ignore && item.Name == langAttribute);

            if (langFilter == null)
            {
                return null;
            }

            // make a new language
            GlossaryLanguage lang = new GlossaryLanguage(langFilter.LanguageCode,langFilter.LanguageName);
            // create index fields
            GetFieldNodes(languageNode, lang.Fields, FieldDefinition.tFieldType.IndexField);

            // now find all the terms
            XmlNodeList termGroupNodes = languageNode.SelectNodes("tig | ntig");

            foreach (XmlNode termGroupNode in termGroupNodes)
            {
                GlossaryTerm term = GetTerm(termGroupNode);
                if (term != null)
                {
                    lang.Terms.Add(term);
                }
            }

            return lang;
        }

        private GlossaryTerm GetTerm(XmlNode termGroupNode)
        {
            // could be either a 
            // <tig>
            // or <ntig>
            XmlNode termGroup;

            // get the real termGroup
            if (termGroupNode.Name == "tig")
            {
                termGroup = termGroupNode;
            }
            else
            {
                // In an ntig the term sits inside termGrp; in a tig it is a direct child.
                termGroup = termGroupNode.SelectSingleNode("termGrp");
            }

            if (termGroup == null)
            {
                return null;
            }

            // next in Tig is <term>
            XmlNode termNode = termGroup.SelectSingleNode("term");

            if (termNode == null)
            {
                return null;
            }

            string term = termNode.InnerText.Trim();

            // Runs after trimming, so whitespace produced by resolved entities is kept.
            if (ApplicationSettings.Instance.ResolveXmlEntities)
            {
                term = XmlCleaner.Instance.ResolveEntities(term);
            }

            // create a new term using the inner text
            GlossaryTerm result = new GlossaryTerm(term);
            
            result.History = TbxTools.ReadHistory(termGroup);

            // field information
            GetFieldNodes(termGroupNode, result.Fields, FieldDefinition.tFieldType.TermField);

            if (termNode.Attributes.GetNamedItem("id") != null)
            {
                // add the field, between holders <descrip></descrip> with the attribut type="termId"
                AddField(CreateIdNode(termNode, FieldDefinition.tFieldType.TermField), result.Fields, FieldDefinition.tFieldType.TermField);
            }

            return result;
        }

        private GlossaryField AddField(XmlNode fieldNode, List<GlossaryField> fields, FieldDefinition.tFieldType type)
        {
            string fieldName = TbxTools.ResolveName(fieldNode);
            if (fieldName == null)
            {
                return null;
            }

            // Fields whose definition is ignored or belongs to another level are dropped; callers
            // then get null.
            if (!_allFields.Any(f => f.FieldType == type && f.Name == fieldName && !f.Ignore))
                    return null;

            string fieldContent = TbxTools.ResolveContent(fieldNode);

            switch (fieldNode.Name) 
            {
                case "ref":
                case "xref":
                    XmlNode target = fieldNode.Attributes.GetNamedItem("target");
                    if (target != null)
                    {
                        // Cross-references keep their target in the text; for content "see" and
                        // target "t1" the value is "see -> t1".
                        fieldContent += string.Format(" -> {0}", target.Value);
                    }
                break;}

            GlossaryField gf;

            gf = new GlossaryField(fieldName, fieldContent);
            // Every value added is recorded for picklist handling.
            PicklistEditor.StorePicklistValue(gf);
            
            fields.Add(gf);

            return gf;
        }

        private FieldDefinition GetDefinition(XmlNode fieldNode)
        {
            string fieldName = TbxTools.ResolveName(fieldNode);
            if (fieldName == null)
            {
                return null;
            }

            FieldDefinition definition = new FieldDefinition(fieldName);

            definition.FieldContent = FieldDefinition.tFieldContent.Unknown;
            definition.FieldType = GetDefinitionType(fieldNode);

            return definition;
        }

        private FieldDefinition.tFieldType GetDefinitionType(XmlNode fieldNode)
        {
            // Did I get an field directly?
            if (TbxTools.PossibleGroups.Contains(fieldNode.ParentNode.Name)
                && fieldNode.PreviousSibling != null
                )
            {
                return FieldDefinition.tFieldType.SubField;
            }

            switch (fieldNode.Name)
            {
                // termNote and termComp are term-level wherever they appear.
                case "termNote":
                case "termComp":
                    return FieldDefinition.tFieldType.TermField;
            }

            while (fieldNode != null &&
                !_possibleParents.Contains(fieldNode.Name)) 
            {
                fieldNode = fieldNode.ParentNode;
            }

            // The loop stops at the nearest listed ancestor, which then sets the field level.
            switch (fieldNode.Name)
            {
                case "ntig":
                case "tig":
                    return FieldDefinition.tFieldType.TermField;

                case "langSet":
                    return FieldDefinition.tFieldType.IndexField;

                case "termEntry":
                    return FieldDefinition.tFieldType.EntryField;

                default:
                    return FieldDefinition.tFieldType.Unknown;
            }
        }

        #endregion

        private void GetFieldNodes(XmlNode parentNode, List<GlossaryField> parentFields, FieldDefinition.tFieldType type)
        {
            List<XmlNode> fieldNodes = new List<XmlNode>();

            XmlNodeList _fieldNodeList;
 
            // get the fields
            if (type == FieldDefinition.tFieldType.TermField)
            {
                // For terms the descendant search already reaches fields inside groups; only the
                // ones directly in groups are skipped below, and those are handled in the group
                // loop.
                _fieldNodeList = parentNode.SelectNodes(_possibleGlobalFieldNodes);
                fieldNodes.AddRange(new List<XmlNode>(_fieldNodeList.Cast<XmlNode>()));
            }
            else
            {
                _fieldNodeList = parentNode.SelectNodes(_possibleLocalFieldNodes);
                fieldNodes.AddRange(new List<XmlNode>(_fieldNodeList.Cast<XmlNode>()));

                foreach (XmlNode group in parentNode.SelectNodes(TbxTools.GroupsXpath))
                {
                    XmlNodeList _localFieldNodeList = group.SelectNodes(_possibleLocalFieldNodes);
                    fieldNodes.AddRange(new List<XmlNode>(_localFieldNodeList.Cast<XmlNode>()));
                }
            }

            foreach (XmlNode fieldNode in fieldNodes)
            {
                // Fields inside a group are left for the group loop so that they become a field
                // with subfields and not separate fields.
                if (!TbxTools.PossibleGroups.Contains(fieldNode.ParentNode.Name))
                {
                    AddField(
                        fieldNode,
                        parentFields,
                        type);
                }
            }

            _fieldNodeList = parentNode.SelectNodes(TbxTools.GroupsXpath);

            foreach (XmlNode parentFieldNode in _fieldNodeList)
            {
                // Within each group the first accepted child becomes the field, and later accepted
                // children become its subfields.
                bool firstField = true;

                List<GlossaryField> targetFields = parentFields;
                foreach (XmlNode fieldNode in parentFieldNode.ChildNodes)
                {
                    // Named as in the definition pass and AddField, so a child without a type
                    // attribute (note) goes by its element name.
                    string fieldName = TbxTools.ResolveName(fieldNode);
                    // The first child is checked at this call's level, later children as
                    // subfields.
                    FieldDefinition.tFieldType childType = firstField ? type : FieldDefinition.tFieldType.SubField;
                    if (_allFields.Any(f => f.FieldType == childType
                        && f.Name == fieldName
                        && !f.Ignore))
                    {
                        // its a real field after all, so lets add it and then add any subfields
                        if (firstField)
                        {
                            // The check above is the one AddField makes, so AddField does not
                            // return null here.
                            targetFields = AddField(
                                fieldNode,
                                parentFields,
                                type).Fields;
                            firstField = false;
                        }
                        else
                        {
                            // add the subfield
                            AddField(
                                fieldNode,
                                targetFields,
                                FieldDefinition.tFieldType.SubField);
                        }
                    }
                }
            }
        }
    }
}
