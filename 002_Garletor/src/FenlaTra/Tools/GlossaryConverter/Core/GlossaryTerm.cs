using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// One term with its term fields and an optional history.
    /// </summary>
    public partial class GlossaryTerm
    {
        public GlossaryTerm()
        {
        }

        public GlossaryTerm(string text)
        {
            Text = text;
        }

        /// <summary>
        /// An empty term with an empty field for each given term field, ready to have terms
        /// merged into it.
        /// </summary>
        public GlossaryTerm(List<FieldDefinition> termFields)
        {
            Text = "";
            foreach (FieldDefinition def in termFields)
                Fields.Add(new GlossaryField(def.Name, ""));
        }

        [XmlAttribute]
        public string Text { get; set; }
        [XmlElement("Field")]
        public List<GlossaryField> Fields { get; set; } = new List<GlossaryField>();
        public GlossaryHistory History { get; set; }
    }
}
