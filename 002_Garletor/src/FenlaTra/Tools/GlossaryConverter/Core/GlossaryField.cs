using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// A name/value pair at entry, language or term level; it may carry sub-fields and a history.
    /// </summary>
    public class GlossaryField
    {
        public GlossaryField()
        {
        }

        public GlossaryField(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
        [XmlElement("Field")]
        public List<GlossaryField> Fields { get; set; } = new List<GlossaryField>();
        public GlossaryHistory History { get; set; }

        /// <summary>
        /// True when list already holds a field with the same name and value.
        /// </summary>
        public bool IsInList(List<GlossaryField> list)
        {
            return list.Exists(f => f.Name == Name && f.Value == Value);
        }
    }
}
