using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// One language of an entry: its code, the language field name, index fields and terms.
    /// </summary>
    public class GlossaryLanguage
    {
        public GlossaryLanguage()
        {
        }

        public GlossaryLanguage(string code, string name)
        {
            Code = code;
            Name = name;
        }

        /// <summary>
        /// Copies code and name only; fields and terms start empty.
        /// </summary>
        public GlossaryLanguage(GlossaryLanguage other) : this(other.Code, other.Name)
        {
        }

        [XmlAttribute]
        public string Code { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlElement("Field")]
        public List<GlossaryField> Fields { get; set; } = new List<GlossaryField>();
        [XmlElement("Term")]
        public List<GlossaryTerm> Terms { get; set; } = new List<GlossaryTerm>();
    }
}
