using System.Xml.Serialization;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// Who created and last changed an entry or term, and when ("yyyy-MM-ddTHH:mm:ss").
    /// </summary>
    public class GlossaryHistory
    {
        [XmlAttribute]
        public string CreationDate { get; set; }
        [XmlAttribute]
        public string CreationName { get; set; }
        [XmlAttribute]
        public string ModificationDate { get; set; }
        [XmlAttribute]
        public string ModificationName { get; set; }
    }
}
