using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.IO;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	// TMX
	class TmxReader : ReaderBase
	{
		int				_entryNumber;
		XmlReader		_reader;

		string			_fixedPath;

		/// <summary>
		/// Populated by GetFields; Read and AnalyseTu dereference it, so GetFields must run before
		/// the first Read.
		/// </summary>
		List<FieldDefinition> _allFields;

		TmxTools		_tools;
		/// <summary>
		/// Set only by AnalyseHeader during GetDefinitionFields, so it affects field discovery, not
		/// reading entries.
		/// </summary>
		bool			_SdltmMode = false;

		public override void Initialise(string filePath)
		{
			_tools = new TmxTools();

			_fixedPath = null;
			// When the cleaner writes a repaired copy, all later reads use that copy, and Finalise
			// deletes it.
			if (XmlCleaner.Instance.FixFile(filePath, out _fixedPath))
				filePath = _fixedPath;

			base.Initialise(filePath);
			_reader = null;
			_entryNumber = 0;
		}

		public override GlossaryEntry Read()
		{
			// Opened lazily on the first Read, so each later call resumes the scan after the
			// previous tu.
			if (_reader == null)
				_reader = GlossaryConverter.Helpers.IO.GetSaneReader(_filePath);

			while (_reader.Read())
			{
				if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "tu")
				{
					XmlDocument entryDocument = new XmlDocument();
					// ReadSubtree consumes the whole tu, so the outer loop continues after its end
					// element and never sees nested elements as new entries.
					entryDocument.Load(_reader.ReadSubtree());
					return AnalyseTu(entryDocument.FirstChild);
				}
			}

			// Null tells the caller the file has no more entries.
			return null;
		}

		void AnalyseHeader(XmlNode entryNode)
		{
			var SdltmAttribute = entryNode.Attributes["o-tmf"];
			// When the header names this format, GetDefinition drops fields whose content type is
			// Unknown instead of treating them as text.
			_SdltmMode = SdltmAttribute != null && SdltmAttribute.InnerText == "GARLETOR TM8 Format";
		}


		GlossaryEntry AnalyseTu(XmlNode entryNode)
		{
			GlossaryEntry entry = new GlossaryEntry();

			// tuid is an attribute, not a prop or note, so it is fetched directly, and only when
			// the user kept the synthetic tuid field.
			if (_allFields.Any(f => f.FieldType == FieldDefinition.tFieldType.EntryField && f.Name == "tuid" && f.Ignore == false)) // This means we don't need to look it up in the filter box
			{
				XmlAttribute TUAttribute = entryNode.Attributes["tuid"];
				if (TUAttribute != null)
					AddField(entry.Fields, "tuid", ImportFileCreator.UnEscapeXml(TUAttribute.InnerText));
			}

			XmlNodeList TUVnodes = entryNode.SelectNodes("tuv");
			foreach (XmlNode fieldNode in GetFieldNodes(entryNode))
			{
				string name;
				string value;

				// Bizarrely, different tools put the same field in different categories. So, we need to find out whether the field is defined in the filter
				// to be an entry or language level field... and add it as that type if that is what the user specified in the GUI
				if (_tools.GetFieldContent(fieldNode, out name, out value))
					if (_allFields.Any(f => f.FieldType == FieldDefinition.tFieldType.EntryField && f.Name == name && f.Ignore == false))
					{
						// Stores the node's inner text, not the value returned by GetFieldContent.
						AddField(entry.Fields, name, ImportFileCreator.UnEscapeXml(fieldNode.InnerText));
					}

			}

			foreach (XmlNode tuvnode in TUVnodes)
			{
				GlossaryLanguage language = ReadLanguage(tuvnode);
				if (language != null)
				{
					// A tu may hold several tuv elements with the same language; their terms are
					// merged into one language.
					SafeAddLanguage(entry.Languages, language);
				}
			}
			return entry;
		}

		void SafeAddLanguage(List<GlossaryLanguage> entryLanguages, GlossaryLanguage language)
		{
			//if same language already there, append this to that
			GlossaryLanguage matchingLanguage = entryLanguages.Find((item) =>
			{
				return (item.Name == language.Name);
			});
			if (matchingLanguage == null)
				entryLanguages.Add(language);
			else
				matchingLanguage.Terms.AddRange(language.Terms);

		}

		GlossaryLanguage ReadLanguage(XmlNode languageNode) // A languageNode is a TUVNode
		{
			string langAttribute = null;

			// xml:lang takes precedence over lang; with neither, langAttribute stays null and the
			// lookup below only matches a definition with a null name.
			if (languageNode.Attributes.GetNamedItem("xml:lang") != null)
				langAttribute = languageNode.Attributes["xml:lang"].InnerText;
			else if (languageNode.Attributes.GetNamedItem("lang") != null)
				langAttribute = languageNode.Attributes["lang"].InnerText;

			FieldDefinition definition = _allFields.Find((item) =>
			{
				return (item.Ignore == false && item.Name == langAttribute);
			});
			// Languages the user ignored or that were never discovered yield null, and the caller
			// skips them.
			if (definition == null)
				return null;

			GlossaryLanguage language = new GlossaryLanguage(definition.LanguageCode, definition.LanguageName);

			// Now load actual field data from the file for this tuv node - but only the term-level fields because Language-level fields don't make sense in TMX
			List<XmlNode> fieldNodes = GetFieldNodes(languageNode);
			List<GlossaryField> termLevelFields = new List<GlossaryField>();
			foreach (XmlNode fieldNode in fieldNodes)
			{
				string name;
				string value;

				if (_tools.GetFieldContent(fieldNode, out name, out value))
					if (_allFields.Any(f => (f.FieldType == FieldDefinition.tFieldType.IndexField || f.FieldType == FieldDefinition.tFieldType.TermField) && f.Name == name && f.Ignore == false))
					{
						AddField(termLevelFields, name, ImportFileCreator.UnEscapeXml(fieldNode.InnerText));
					}
			}

			// Each language node will have zero or more terms. However, any fields set on the language node apply to ALL of its child term nodes
			// So... for each "seg" (term) child node
			XmlNodeList TermNodes = languageNode.SelectNodes("seg");
			foreach (XmlNode termNode in TermNodes)
			{
				GlossaryTerm term = ReadTerm(termNode);
				// The same field objects are shared by every term of this tuv, not copied per
				// term.
				term.Fields.AddRange(termLevelFields);
				language.Terms.Add(term);

			}

			return language;
		}

		GlossaryTerm ReadTerm(XmlNode termNode)
		{
			return new GlossaryTerm(ImportFileCreator.UnEscapeXml(termNode.InnerText));
		}


		void AddField(List<GlossaryField> fields, string name, string value)
		{
			GlossaryField field = new GlossaryField(name, value);
			PicklistEditor.StorePicklistValue(field);
			fields.Add(field);
		}

		FieldDefinition GetDefinition(XmlNode fieldNode, string parentName)
		{
			//TMX field nodes are defined by the note and prop elements; their types
			//depend on where they are found in the file.
			FieldDefinition definition = _tools.FieldFromNode(fieldNode);
			if (definition == null)
				return definition;

			// Since there is no option in the GUI to choose old or new style SDLTM format, we have to intuit it,
			// and then ignore old style XML Terms.
			if (definition.FieldContent == FieldDefinition.tFieldContent.Unknown)
			{
				// Returning null here excludes the field from the definitions offered to the user.
				if (_SdltmMode)
					return null;

				definition.FieldContent = FieldDefinition.tFieldContent.Text;
			}

			switch (parentName)
			{
				case "tu":
					definition.FieldType = FieldDefinition.tFieldType.EntryField;
					break;
				case "tuv":
					definition.FieldType = FieldDefinition.tFieldType.TermField;
					break;
				// Fields under header or any other parent are not offered as definitions.
				default:
					definition = null;
					break;
			}

			return definition;
		}

		string NodeId(FieldDefinition field)
		{
			// Keys combine type and name, so a field seen under both tu and tuv becomes two
			// definitions.
			return (field.FieldTypeName + field.Name);
		}



		public List<FieldDefinition> GetDefinitionFields()
		{
			Dictionary<string, FieldDefinition> nodeFieldMap = new Dictionary<string, FieldDefinition>();

			bool hasTUID = false;
			XmlReader reader = GlossaryConverter.Helpers.IO.GetSaneReader(_filePath);
			string parentName = null;

			// Also counts entries for GetEntryNumber, so _entryNumber reflects this pass, and
			// calling this method again adds to the count.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "header")
				{
					XmlDocument entryDocument = new XmlDocument();
					entryDocument.Load(reader.ReadSubtree());
					AnalyseHeader(entryDocument.FirstChild);
					continue;
				}
				// Checked before the generic element branch so a note or prop never becomes the
				// parentName for later fields.
				if (reader.NodeType == XmlNodeType.Element && (reader.Name == "note" || reader.Name == "prop"))
				{
					XmlDocument entryDocument = new XmlDocument();
					entryDocument.Load(reader.ReadSubtree());
					GetDefinitionField(entryDocument.FirstChild, parentName, nodeFieldMap);
					continue;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "tu")
						_entryNumber++;

					// Each tu may have a tuid attribute
					parentName = reader.Name;
					if (reader.GetAttribute("tuid") != null)
						hasTUID = true;
				}
			}
			reader.Close();
			List<FieldDefinition> allNodes = new List<FieldDefinition>(nodeFieldMap.Values);

			if (hasTUID == true)
				allNodes.Add(new FieldDefinition("tuid", FieldDefinition
					.tFieldType.EntryField, FieldDefinition.tFieldContent.Text));

			return allNodes;
		}

		public void GetDefinitionField(XmlNode	node, string parent, Dictionary<string, FieldDefinition> nodeFieldMap)		
		{
			FieldDefinition field = null;
			// Node must be a prop or note, and the parent must be header, tu or tuv
			if ((parent == "header" || parent == "tu" || parent == "tuv"))
			{
				field = GetDefinition(node, parent);
			}

			//node is a field node; add to dictionary keyed on name to ensure uniqueness (no duplicates)
			if (field != null && !nodeFieldMap.ContainsKey(NodeId(field)))
				nodeFieldMap.Add(NodeId(field), field);
		}

		public List<FieldDefinition> GetDefinitionLanguages()
		{
			Dictionary<string, FieldDefinition> nodeFieldMap = new Dictionary<string, FieldDefinition>();

			XmlReader reader = GlossaryConverter.Helpers.IO.GetSaneReader(_filePath);

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "tuv")
				{
					XmlDocument entryDocument = new XmlDocument();

					// Languages come from every tuv in the file, so a language present in only one
					// unit is still listed.
					entryDocument.Load(reader.ReadSubtree());
					GetDefinitionLanguage(entryDocument.FirstChild, nodeFieldMap);
				}
			}
			reader.Close();

			return new List<FieldDefinition>(nodeFieldMap.Values);
		}

		void GetDefinitionLanguage(XmlNode node, Dictionary<string, FieldDefinition> nodeFieldMap)
		{
			string lang = null;
			if (node.Attributes.GetNamedItem("xml:lang") != null)
				lang = node.Attributes.GetNamedItem("xml:lang").InnerText;
			else if (node.Attributes.GetNamedItem("lang") != null)
				lang = node.Attributes.GetNamedItem("lang").InnerText;

			//Node is a field node; add to dictionary keyed on name to ensure uniqueness (no duplicates)
			if (!nodeFieldMap.ContainsKey(lang))
				nodeFieldMap.Add(lang, new FieldDefinition(lang, FieldDefinition.tFieldType.Language));
		}

		public override List<FieldDefinition> GetFields(IFilter filter)
		{
			_filter = filter;

			// Languages are listed first, then fields; both lists open the file in a separate full
			// pass.
			_allFields = GetDefinitionLanguages();
			_allFields.AddRange(GetDefinitionFields());

			//Resolve what fields have been marked to be ignored or included as to the end user
			_fieldResolver.ResolveFields(ref _allFields, filter);

			//Provide only those fields that are not ignored
			List<FieldDefinition> filterFields = new List<FieldDefinition>(_allFields.Count);
			foreach (FieldDefinition field in _allFields.FindAll((f) =>
			{
				return (f.Ignore == false);
			}))
			{
				//Untie from the source definition, modifications like name shouldn't
				//affect the list of original source definitions supplied to GUI.
				FieldDefinition clonedField = new FieldDefinition(field);

				if (clonedField.FieldType == FieldDefinition.tFieldType.Language)
				{
					// The clone shows the language name to the GUI while the stored definition
					// keeps its original name, which ReadLanguage matches against the tuv
					// attribute.
					clonedField.Name = clonedField.LanguageName;
				}

				filterFields.Add(clonedField);
			}

			return filterFields;
		}
		public override void Finalise()
		{
			// Throws if Read was never called, because the reader is only opened there.
			_reader.Close();

			if (_fixedPath != null)
				File.Delete(_fixedPath);
		}

		public override int GetEntryNumber()
		{
			return _entryNumber;
		}


		List<XmlNode> GetFieldNodes(XmlNode parent)
		{
			//get all field-type children of the node
			List<XmlNode> fieldNodes = new List<XmlNode>();

			// Only direct children are returned; fields nested deeper are not picked up.
			foreach (XmlNode fieldNode in parent.SelectNodes("prop | note"))
			{
				fieldNodes.Add(fieldNode);
			}
			return fieldNodes;
		}

	}
}
