/*
 * Reads a TBX v3 style glossary in two passes over the XML. Initialise builds a TbxV3Mapper from
 * the application settings and may switch to a copy repaired by XmlCleaner. It then scans every
 * conceptEntry and sourceDesc to collect language and field definitions and a description
 * attribute, and reopens a fresh reader at the start of the file. GetFields resolves those
 * definitions against a filter. Each Read call then returns one GlossaryEntry per conceptEntry,
 * keeping only fields and languages whose definitions in _allFields are not ignored. Names go
 * through ReverseMapName in both passes so that definitions and read fields match, and Finalise
 * closes the reader and deletes the repaired copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
  class TbxV3StreamReader : ReaderBase
  {
    /// <summary>
    /// Built in Initialise from the dialect and mapping-file settings; supplies the id field names
    /// and name reverse-mapping used in both passes.
    /// </summary>
    TbxV3Mapper _fieldMapper;

    /// <summary>
    /// Languages first, then fields; GetFields resolves it in place, and Read matches against its
    /// Name, FieldType and Ignore values.
    /// </summary>
    List<FieldDefinition> _allFields;
    /// <summary>
    /// Counts conceptEntry elements during the Initialise scan only; Read does not change it.
    /// </summary>
    int _entryNumber;
    XmlReader _reader;
    /// <summary>
    /// The ancestors GetDefinitionType climbs to when deciding a field's level.
    /// </summary>
    List<string> _possibleParents = new List<string> { "conceptEntry", "langSec", "termSec" };
    /// <summary>
    /// Path of the repaired copy, which Finalise deletes when it is set.
    /// </summary>
    string _fixedPath;

    /// <summary>
    /// Keyed by xml:lang value, one Language definition per distinct code.
    /// </summary>
    Dictionary<string, FieldDefinition> _nodeLanguageMap;
    /// <summary>
    /// Keyed by TbxTools.NodeId; the first definition stored under a key is kept and later ones
    /// only merge their sub-fields into it.
    /// </summary>
    Dictionary<string, FieldDefinition> _nodeFieldMap;

    /// <summary>
    /// Descendant paths, used for the entry scan and for term-level reading, so nested field
    /// elements are found at any depth.
    /// </summary>
    const string _possibleGlobalFieldNodes = ".//descrip|.//admin|.//termNote|.//note|.//ref|.//xref";

    /// <summary>
    /// Child-only paths, used for entry- and language-level fields and for the children of groups.
    /// </summary>
    const string _possibleLocalFieldNodes = "descrip|admin|termNote|note|ref|xref";

    /// <summary>
    /// Elements whose id attribute registers the term-id field.
    /// </summary>
    const string _possibleIdNodes = ".//termSec|.//term";

    #region IReader Members

    public override void Initialise(string filePath)
    {
      base.Initialise(filePath);

      string mappingFile = "";
      if (ApplicationSettings.Instance.TbxUseMappingFile)
      {
        mappingFile = ApplicationSettings.Instance.TbxMappingFile;
      }

      // Enum.Parse throws if the setting is not a tDialect member name.
      tDialect dialect = (tDialect)Enum.Parse(tDialect.Unknown.GetType(), ApplicationSettings.Instance.TbxDialect);

      _fieldMapper = new TbxV3Mapper(dialect);
      _fieldMapper.Init(mappingFile);

      _fixedPath = null;
      // When the cleaner reports a change, both the scan and the later reads use the repaired
      // copy.
      if (XmlCleaner.Instance.FixFile(filePath, out _fixedPath))
      {
        // If the cleaner modified the file 
        filePath = _fixedPath;
      }

      _filePath = filePath;
      _entryNumber = 0;
      _nodeLanguageMap = new Dictionary<string, FieldDefinition>();
      _nodeFieldMap = new Dictionary<string, FieldDefinition>();
      _attributes = new Dictionary<string, string>();

      if (File.Exists(filePath))
      {
        // An exception is logged with the number of entries reached and ends the scan; definitions
        // gathered up to that point are kept.
        try
        {
          _reader = IO.GetSaneReader(filePath);

          while (_reader.Read())
          {
            if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "conceptEntry")
            {
              _entryNumber++;
              // The entry is loaded as its own XmlDocument, and its languages are registered
              // before its fields.
              AnalyseEntry();
            }
            else if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "sourceDesc")
            {
              AnalyseHeader();
            }
          }
        }
        catch (Exception ex)
        {
          Log.Exception(string.Format(ResourceLibrary.GetString("ErrReadEntry"), _entryNumber), ex);
        }
        _reader.Close();
      }

      // The list of fields  for all languages
      _allFields = new List<FieldDefinition>(_nodeLanguageMap.Values);
      _allFields.AddRange(_nodeFieldMap.Values);

      // A second reader starts again at the top of the file so that Read can walk the entries.
      _reader = IO.GetSaneReader(filePath);
    }
    private void AnalyseEntry()
    {
      XmlDocument node = TbxTools.ReadSaneSubtree(_reader);
      XmlNode conceptEntry = node.FirstChild;

      GetDefinitionLanguages(conceptEntry);
      GetDefinitionFields(conceptEntry);
    }
    private void AnalyseHeader()
    {
      XmlDocument node = TbxTools.ReadSaneSubtree(_reader);
      StringBuilder description = new StringBuilder();
      // InnerText joins all text under sourceDesc; newlines, carriage returns and tabs are dropped
      // but spaces stay, so "A\n\tB C" becomes "AB C".
      string s = node.InnerText;
      // do it this way to remove the tabs and returns
      foreach (char c in s)
      {
        switch (c)
        {
          case '\n':
            continue;
          case '\r':
            continue;
          case '\t':
            continue;
          default:
            description.Append(c);
            break;
        }
      }
      // A later sourceDesc overwrites the description from an earlier one.
      _attributes["description"] = description.ToString();

    }
    public override void Finalise()
    {
      // The cached maps are cleared only when a reader is open; the repaired copy is deleted
      // either way.
      if (_reader != null)
      {
        _reader.Close();
        _reader = null;
        _allFields = null;
        _filePath = null;
        _nodeFieldMap = null;
        _nodeLanguageMap = null;
      }
      if (_fixedPath != null)
      {
        File.Delete(_fixedPath);
      }
    }
    public override GlossaryEntry Read()
    {
      // Returns null at end of file. Otherwise the loop skips nodes until the next conceptEntry
      // element, and the next call carries on after that entry.
      if (!_reader.Read())
        return null;

      GlossaryEntry entry = null;

      do
      {
        if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "conceptEntry")
        {
          entry = new GlossaryEntry();

          XmlDocument node = TbxTools.ReadSaneSubtree(_reader);
          XmlNode conceptEntry = node.FirstChild;

          XmlNodeList languageNodes = conceptEntry.SelectNodes("langSec");

          entry.History = TbxTools.ReadHistory(conceptEntry);

          // Get any entry-level fields
          GetFieldNodes(conceptEntry, entry.Fields, FieldDefinition.tFieldType.EntryField);

          // Get the entry's id node
          if (conceptEntry.Attributes.GetNamedItem("id") != null)
          {
            AddField(CreateIdNode(conceptEntry, FieldDefinition.tFieldType.EntryField), entry.Fields, FieldDefinition.tFieldType.EntryField);
          }

          foreach (XmlNode languageNode in languageNodes)
          {
            GlossaryLanguage language = GetLanguage(languageNode);
            // GetLanguage yields null for a language that is missing from _allFields or ignored
            // there.
            TbxTools.SafeAddLanguage(entry.Languages, language);
          }
          return entry;
        }
      } while (_reader.Read());
      return null;
    }
    public override List<FieldDefinition> GetFields(IFilter filter)
    {
      _filter = filter;

      // The resolver receives _allFields by ref and may change or replace the list.
      _fieldResolver.ResolveFields(ref _allFields, filter);

      List<FieldDefinition> FinalList = new List<FieldDefinition>(_allFields.Count);
      List<FieldDefinition> nodesList = _allFields.FindAll(f => f.Ignore == false);
      foreach (FieldDefinition fd in nodesList)
      {
        // Callers get copies, and language copies carry LanguageName as their Name, while the
        // entries in _allFields keep their own names for GetLanguage to match.
        FieldDefinition copy = new FieldDefinition(fd);
        if (copy.FieldType == FieldDefinition.tFieldType.Language)
          copy.Name = copy.LanguageName;
        FinalList.Add(copy);
      }
      return FinalList.FindAll(f => f.Ignore == false);
    }
    public override Dictionary<string, string> GetAttributes()
    {
      return _attributes;
    }
    public override int GetEntryNumber()
    {
      return _entryNumber;
    }
    #endregion
    private void GetDefinitionFields(XmlNode node)
    {
      // An id attribute on conceptEntry registers the entry-id field under its reverse-mapped
      // name.
      if (node.Attributes.GetNamedItem("id") != null)
      {
        AddDefinitionField(GetDefinition(_fieldMapper.EntryIdField, FieldDefinition.tFieldType.EntryField));
      }

      XmlNodeList globalNodes = node.SelectNodes(_possibleGlobalFieldNodes);

      foreach (XmlNode globalNode in globalNodes)
      {
        FieldDefinition fd = GetDefinition(globalNode);

        AddDefinitionField(fd);

        // Look for siblings
        if (fd.FieldType == FieldDefinition.tFieldType.SubField)
        {
          XmlNode parent = globalNode.PreviousSibling;
          // PreviousSibling is not null here because GetDefinitionType only returns SubField when
          // the node has one.
          while (parent.PreviousSibling != null)
            parent = parent.PreviousSibling;

          FieldDefinition field = GetDefinition(parent);
          field = GetDefinitionField(field);
          if (!field.SubFields.Any(sf => sf.Name == fd.Name))
          {
            field.SubFields.Add(fd);
          }
        }
      }

      // Each termSec or term element with an id adds the same term-id definition;
      // AddDefinitionField keeps just one.
      XmlNodeList idNodes = node.SelectNodes(_possibleIdNodes);
      foreach (XmlNode idNode in idNodes)
      {
        if (idNode.Attributes.GetNamedItem("id") != null)
        {
          AddDefinitionField(GetDefinition(_fieldMapper.TermIdField, FieldDefinition.tFieldType.TermField));
        }
      }
    }
    private FieldDefinition GetDefinitionField(FieldDefinition definition)
    {
      // Returns the stored definition with the same NodeId, or null when the input is null or has
      // no stored match.
      if (definition != null && _nodeFieldMap.ContainsKey(TbxTools.NodeId(definition)))
        return _nodeFieldMap[TbxTools.NodeId(definition)];
      return null;
    }
    private void AddDefinitionField(FieldDefinition definition)
    {
      if (definition == null)
        return;

      if (!_nodeFieldMap.ContainsKey(TbxTools.NodeId(definition)))
      {
        _nodeFieldMap[TbxTools.NodeId(definition)] = definition;
      }
      // On first insert this merges the definition with itself; on later inserts it adds the new
      // sub-fields to the stored entry.
      TbxTools.MergeSubFields(_nodeFieldMap[TbxTools.NodeId(definition)], definition);
    }

    private void GetDefinitionLanguages(XmlNode node)
    {
      XmlNodeList languageNodes = node.SelectNodes("langSec");

      foreach (XmlNode languageNode in languageNodes)
      {
        string lang = languageNode.Attributes.GetNamedItem("xml:lang").InnerText;
        // For example, entries using en and de, with en repeated, still give two Language
        // definitions.
        if (!_nodeLanguageMap.ContainsKey(lang))
          _nodeLanguageMap.Add(lang, new FieldDefinition(lang, FieldDefinition.tFieldType.Language));
      }
    }

    private GlossaryLanguage GetLanguage(XmlNode languageNode)
    {
      string langAttribute = languageNode.Attributes["xml:lang"].InnerText;
      // The langSec's xml:lang value is matched against the Name of non-ignored definitions.
      FieldDefinition source = _allFields.Find(item => !item.Ignore && item.Name == langAttribute);

      if (source == null)
      {
        return null;
      }

      GlossaryLanguage language = new GlossaryLanguage(source.LanguageCode, source.LanguageName);

      // Get any language-level fields eg admin/note
      // Resolve the language from the languages node

      GetFieldNodes(languageNode, language.Fields, FieldDefinition.tFieldType.IndexField);

      XmlNodeList termGroupNodes = languageNode.SelectNodes("termSec");

      foreach (XmlNode node in termGroupNodes)
      {
        language.Terms.Add(GetTerm(node));
      }
      return language;
    }
    private GlossaryTerm GetTerm(XmlNode termGroupNode)
    {
      try
      {
        // If there is no term child, the exception is caught below and the term is replaced by a
        // placeholder term.
        XmlNode term = termGroupNode.SelectSingleNode("term");

        GlossaryTerm newTerm = new GlossaryTerm(term.InnerText.Trim());
        newTerm.History = TbxTools.ReadHistory(termGroupNode);

        // Get any term-level attributes eg forbidden
        GetFieldNodes(termGroupNode, newTerm.Fields, FieldDefinition.tFieldType.TermField);

        // An id on the term element is preferred; if it has none, the enclosing termSec's id is
        // used.
        XmlNode idSource = term;
        XmlNode idNode = term.Attributes.GetNamedItem("id");
        
        if (idNode == null && termGroupNode.Attributes != null)
        {
          idNode = termGroupNode.Attributes.GetNamedItem("id");
          idSource = termGroupNode;
        }

        if (idNode != null)
        {
          AddField(CreateIdNode(idSource, FieldDefinition.tFieldType.TermField), newTerm.Fields, FieldDefinition.tFieldType.TermField);
        }

        return newTerm;
      }
      catch (Exception ex)
      {
        Log.Exception("Error reading Term ", ex);
        return new GlossaryTerm("!!term error in tbx!!");
      }
    }

    private void GetFieldNodes(XmlNode parentNode, List<GlossaryField> parentFields, FieldDefinition.tFieldType type)
    {
      List<XmlNode> allNodes = new List<XmlNode>();

      // Get any admin or note nodes
      XmlNodeList nodes;
      // Term level searches descendants, so fields at any depth below termSec are found. Other
      // levels take only direct children plus the children of groups.
      if (type == FieldDefinition.tFieldType.TermField)
      {
        nodes = parentNode.SelectNodes(_possibleGlobalFieldNodes);
        allNodes.AddRange(new List<XmlNode>(nodes.Cast<XmlNode>()));
      }
      else
      {
        nodes = parentNode.SelectNodes(_possibleLocalFieldNodes);
        allNodes.AddRange(new List<XmlNode>(nodes.Cast<XmlNode>()));
        XmlNodeList groupNodes = parentNode.SelectNodes(TbxTools.GroupsXpath);
        foreach (XmlNode node in groupNodes)
        {
          XmlNodeList childNodes = node.SelectNodes(_possibleLocalFieldNodes);
          allNodes.AddRange(new List<XmlNode>(childNodes.Cast<XmlNode>()));
        }
      }

      foreach (XmlNode node in allNodes)
      {
        // Nodes whose parent is a group are skipped here because the group loop below adds them
        // with parent/sub-field structure.
        if (!TbxTools.PossibleGroups.Contains(node.ParentNode.Name))
        {
          AddField(node, parentFields, type);
        }
      }

      nodes = parentNode.SelectNodes(TbxTools.GroupsXpath);

      foreach (XmlNode node in nodes)
      {
        bool first = true;
        List<GlossaryField> lastParentFields = parentFields;
        foreach (XmlNode xmlNode in node.ChildNodes)
        {
          if (first)
          {
            // The first group child becomes the parent field. Later siblings are added as its
            // sub-fields. If the first child is not a selected field, AddField returns null and the
            // later siblings are dropped.
            GlossaryField groupParent = AddField(xmlNode, parentFields, type);
            lastParentFields = groupParent != null ? groupParent.Fields : new List<GlossaryField>();
            first = false;
          }
          else
          {
            // Sub-fields are checked against SubField definitions, not definitions of the level
            // being read.
            AddField(xmlNode, lastParentFields, FieldDefinition.tFieldType.SubField);
          }
        }
      }
    }
    private GlossaryField AddField(XmlNode fieldNode, List<GlossaryField> fields, FieldDefinition.tFieldType type)
    {
      // The unmapped name is kept for content translation, while the reverse-mapped name is what
      // gets matched against definitions and stored on the field.
      string mappedName = TbxTools.ResolveName(fieldNode);
      string orgName = mappedName;
      _fieldMapper.ReverseMapName(ref mappedName);
      // A field is kept only when a non-ignored definition has the same type and mapped name;
      // returning null lets GetFieldNodes drop a group's later siblings.
      if (_allFields.Any(f => f.FieldType == type && f.Name == mappedName && f.Ignore == false))
      {
        string content = TbxTools.ResolveContent(fieldNode);
        _fieldMapper.TranslateContentFromTbx(orgName, ref content);

        // If it's a cross reference, add the target
        if (fieldNode.Name == "ref" || fieldNode.Name == "xref")
        {
          XmlNode target = fieldNode.Attributes.GetNamedItem("target");
          XmlNode refType = fieldNode.Attributes.GetNamedItem("type");

          // For a reference type, the target is appended to the content unless the two are equal,
          // for example content "car" with target "c12" becomes "car -> c12".
          if (target != null && refType != null && TbxV3Mapper.IsReference(refType.Value))
          {
            if (fieldNode.Name == "xref" && target.Value.StartsWith(TypeMapper.RefPrefix))
            {
              // Removes the prefix from the target attribute in the loaded entry document, not
              // only from the text that is built.
              target.Value = target.Value.Substring(TypeMapper.RefPrefix.Length);
            }
            if (target.Value != content)
              content += string.Format(" -> {0}", target.Value);
          }
        }

        GlossaryField field = new GlossaryField(mappedName, content);
        PicklistEditor.StorePicklistValue(field);
        fields.Add(field);
        return field;
      }
      else
      {
        return null;
      }
    }
    private FieldDefinition GetDefinition(XmlNode fieldNode)
    {
      return GetDefinition(TbxTools.ResolveName(fieldNode), GetDefinitionType(fieldNode));
    }
    private FieldDefinition GetDefinition(string name, FieldDefinition.tFieldType type)
    {
      _fieldMapper.ReverseMapName(ref name);
      // Definitions found during the scan have content type Unknown.
      return new FieldDefinition(name) { FieldContent = FieldDefinition.tFieldContent.Unknown, FieldType = type };
    }
    private FieldDefinition.tFieldType GetDefinitionType(XmlNode fieldNode)
    {
      // Rules are applied in order: any group child after the first is SubField, termNote is
      // always TermField, and otherwise the nearest self-or-ancestor among _possibleParents
      // decides the level.
      if (TbxTools.PossibleGroups.Contains(fieldNode.ParentNode.Name) && fieldNode.PreviousSibling != null)
        return FieldDefinition.tFieldType.SubField;

      if (fieldNode.Name == "termNote")
        return FieldDefinition.tFieldType.TermField;

      while (fieldNode != null && !_possibleParents.Contains(fieldNode.Name))
        fieldNode = fieldNode.ParentNode;

      switch (fieldNode.Name)
      {
        case "conceptEntry":
          return FieldDefinition.tFieldType.EntryField;
        case "langSec":
          return FieldDefinition.tFieldType.IndexField;
        case "termSec":
          return FieldDefinition.tFieldType.TermField;
        default:
          return FieldDefinition.tFieldType.Unknown;
      }
    }
    #region Id mapping
    /// <summary>
    ///   Create a new node with the id / uid
    /// </summary>
    /// <param name="node">Source node</param>
    /// <param name="fieldType">Output ID type</param>
    /// <returns>new XmlNode</returns>
    private XmlNode CreateIdNode(XmlNode node, FieldDefinition.tFieldType fieldType)
    {
      XmlNode idNode = node.Attributes.GetNamedItem("id");
      // The descrip is created in the node's own document but never added to the tree; it carries
      // the mapper's id field name as its type attribute.
      XmlElement newDescrip = node.OwnerDocument.CreateElement("descrip");
      newDescrip.InnerText = VerifyId(idNode.Value);
      XmlAttribute typeAttribute = node.OwnerDocument.CreateAttribute("type");

      if (fieldType == FieldDefinition.tFieldType.TermField)
      {
        typeAttribute.Value = _fieldMapper.TermIdField;
      }
      else
      {
        typeAttribute.Value = _fieldMapper.EntryIdField;
      }
      newDescrip.Attributes.Append(typeAttribute);

      return newDescrip;
    }
    private string VerifyId(string id)
    {
      // Only strict mode removes a leading NumberMarker, and it does so once; any other mode
      // returns the id unchanged.
      if (ApplicationSettings.Instance.Tbx3Mode == tTbx3Mode.Strict)
      {
        if (id.StartsWith(TbxV3Constants.NumberMarker))
        {
          id = id.Substring(TbxV3Constants.NumberMarker.Length);
        }
      }

      return id;
    }
    #endregion
  }
}
