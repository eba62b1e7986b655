/*
 * Reads custom field definitions from a TMX file's header. ReadProps streams the file with DTD
 * processing ignored and loads each header element into an XmlDocument. GetProps collects its prop
 * elements and turns each into a FieldDefinition through GetProp and AnalyseName. Props whose type
 * attribute lacks a ':' suffix or names no known value type are skipped, and picklist fields take
 * their items from the prop text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Garletor.LanguagePlatform.TranslationMemory;
using Garletor.LanguagePlatform.TranslationMemoryApi;

namespace GarletorTmConverter
{
    internal class TmxReader
    {
        private XmlReader _reader;

        public List<FieldDefinition> ReadProps(string path)
        {

            List<FieldDefinition> result = new List<FieldDefinition>();
            _reader = GetSaneReader(path);
            // Disposing the reader also closes the file, because CloseInput is set in
            // GetSaneReader.
            using (_reader)
            while (_reader.Read())
            {
                // If more than one header element exists, the last one's props replace earlier
                // results.
                if (_reader.NodeType == XmlNodeType.Element && _reader.Name == "header")
                {
                    var doc = new XmlDocument();
                    XmlReader subtree = _reader.ReadSubtree();
                    doc.Load(subtree);
                    result = GetProps(doc);

                }

            }

            return result;

        }

        public List<FieldDefinition> GetProps(XmlNode start)
        {
            List<FieldDefinition> result = new List<FieldDefinition>();
            // "//prop" searches from the document root, so it matches props at any depth within
            // the loaded header, not only direct children of start.
            foreach (XmlNode node in start.SelectNodes("//prop"))
            {
                var newField = GetProp(node);
                if (newField != null)
                {
                    result.Add(newField);
                }

            }

            return result;
        }

        public FieldDefinition GetProp(XmlNode node)
        {
            // E.g. a type of "x-Client:SinglePicklist" yields the name "Client" and the type
            // "SinglePicklist".
            AnalyseName(node.Attributes.GetNamedItem("type").Value, out string name, out string type);
            if (type == null)
                return null;

            // This overload is case-sensitive, so "singlepicklist" fails to parse and the prop is
            // skipped.
            if (!Enum.TryParse<FieldValueType>(type, out FieldValueType result))
                return null;

            var definition = new FieldDefinition(name, result);
            if (result == FieldValueType.MultiplePicklist || result == FieldValueType.SinglePicklist)
            {
                // Text "A, B ,C" gives the items "A", "B" and "C" after trimming.
                string[] picks = node.InnerText.Split(',');
                foreach (string pick in picks)
                {
                    definition.PicklistItems.Add(pick.Trim());
                }
            }

            return definition;
        }

        public void AnalyseName(string text, out string name, out string type)
        {
            name = type = null;
            if (text.StartsWith("x-"))
                text = text.Substring(2);

            name = text;
            // Uses the last colon, so "a:b:Text" yields the name "a:b" and the type "Text".
            // Without a colon the type stays null and GetProp drops the prop.
            int index = text.LastIndexOf(':');
            if (index != -1)
            {
                name = text.Substring(0, index);
                type = text.Substring(index + 1);
            }
        }

        public static XmlReader GetSaneReader(string path)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.CloseInput = true;
            // DTD declarations are skipped rather than processed.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            return XmlReader.Create(path, readerSettings);
        }
    }
}
