using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// One concept entry: entry fields, languages with their terms, and an optional history.
    /// Serialize gives XML that DeSerialize turns back into an independent copy; the duplicate
    /// handler keeps entries that way in SQLite.
    /// </summary>
    public class GlossaryEntry
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(GlossaryEntry));

        [XmlElement("Field")]
        public List<GlossaryField> Fields { get; set; } = new List<GlossaryField>();
        [XmlElement("Language")]
        public List<GlossaryLanguage> Languages { get; set; } = new List<GlossaryLanguage>();
        public GlossaryHistory History { get; set; }

        public string Serialize()
        {
            // Line breaks are written as character references so "\r\n" survives the round
            // trip; control characters of odd sources are let through.
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, CheckCharacters = false, NewLineHandling = NewLineHandling.Entitize };
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw, settings))
                    _serializer.Serialize(xw, this);
                return sw.ToString();
            }
        }

        public static GlossaryEntry DeSerialize(string xml)
        {
            using (XmlReader xr = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { CheckCharacters = false }))
                return (GlossaryEntry)_serializer.Deserialize(xr);
        }
    }
}
