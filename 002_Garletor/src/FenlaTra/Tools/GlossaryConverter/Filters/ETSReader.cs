/*
 * Reads an XML dictionary and turns each dict-entry element into a GlossaryEntry with a source
 * term, a target term and optional user comments. GetFields must run before Read. It builds three
 * definitions in a fixed order: source language, target language, then the comments field. Read
 * looks them up by position 0, 1 and 2. Initialise loads the whole document once and selects the
 * entry nodes, and Read then walks that node list with a counter.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class EtsReader : ReaderBase
    {
        XmlDocument _doc;
        XmlNodeList _etsEntries;
        int _counter;

        List<FieldDefinition> _allFields;

        public override void Initialise(string filePath)
        {
            base.Initialise(filePath);

            _doc = new XmlDocument();
            // Clearing the resolver stops Load from fetching any external DTD or entity that the
            // file references.
            _doc.XmlResolver = null;
            _doc.Load(filePath);

            // The path starts at the document node, so the root element must be named dictionary;
            // if no nodes match, the first Read returns null.
            _etsEntries = _doc.SelectNodes("dictionary/dict-entries/dict-entry");
            _counter = 0;
        }

        public override GlossaryEntry Read()
        {
            // Returning null once every selected node has been consumed is the end-of-input signal
            // for callers.
            if (_counter == _etsEntries.Count)
                return null;

            GlossaryEntry entry = new GlossaryEntry();
            XmlNode entryNode = _etsEntries[_counter++];
            entry.Languages.Add(ReadLanguage(entryNode, "src-segment", _allFields[0]));
            entry.Languages.Add(ReadLanguage(entryNode, "tgt-segment", _allFields[1]));
            GlossaryField comments = ReadComments(entryNode);
            if (comments != null)
                entry.Fields.Add(comments);
            return entry;
        }

        GlossaryLanguage ReadLanguage(XmlNode entryNode, string lngName, FieldDefinition fieldDefinition)
        {
            return new GlossaryLanguage(fieldDefinition.LanguageCode, fieldDefinition.Name)
            {
                Terms = { new GlossaryTerm(entryNode.SelectSingleNode(lngName).InnerText) }
            };
        }

        /// <summary>
        /// If field resolution marks the comments definition Ignore, no field is produced; blank or
        /// whitespace-only comment text is also dropped.
        /// </summary>
        GlossaryField ReadComments(XmlNode entryNode)
        {
            if (_allFields[2].Ignore)
                return null;

            XmlNode node = entryNode.SelectSingleNode("user-comments");
            if (string.IsNullOrWhiteSpace(node.InnerText))
                return null;

            return new GlossaryField("user-comments", node.InnerText);
        }

        List<FieldDefinition> GetLanguages()
        {
            return new List<FieldDefinition>
            {
                GetLanguage("SourceLanguage", "src-lang"),
                GetLanguage("TargetLanguage", "tgt-lang")
            };
        }

        FieldDefinition GetLanguage(string lngNameTag, string lngCodeTag)
        {
            // The language name comes from an element directly under the root, while the code
            // comes from the header. The name is used as both Name and LanguageName.
            XmlNode node = _doc.SelectSingleNode("dictionary/" + lngNameTag);
            FieldDefinition lngDef = new FieldDefinition(node.InnerText, FieldDefinition.tFieldType.Language);
            lngDef.LanguageName = lngDef.Name;

            node = _doc.SelectSingleNode("dictionary/header/" + lngCodeTag);
            lngDef.LanguageCode = node.InnerText;
            return lngDef;
        }

        public override List<FieldDefinition> GetFields(IFilter filter)
        {
            _filter = filter;
            _allFields = GetLanguages();
            FieldDefinition commentsDef = new FieldDefinition("user-comments", FieldDefinition.tFieldType.EntryField);
            commentsDef.FieldContent = FieldDefinition.tFieldContent.Text;
            _allFields.Add(commentsDef);

            _fieldResolver.ResolveFields(ref _allFields, filter);

            // All three definitions stay in _allFields so that the positional indexes in Read
            // remain valid; only the returned list leaves out ignored ones.
            return _allFields.FindAll(f => !f.Ignore);
        }

        public override void Finalise()
        {
        }

        public override int GetEntryNumber()
        {
            return _etsEntries.Count;
        }
    }
}
