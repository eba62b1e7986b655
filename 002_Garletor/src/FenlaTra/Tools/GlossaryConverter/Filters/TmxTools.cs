using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Field handling shared by the TMX reader and writers. A field is a prop (its name in the
    /// type attribute) or a note (named "note"). Translation memory TMX names a field
    /// "x-Name:Type", where Type is the memory's field type (SingleString, MultiplePicklist,
    /// Integer, DateTime...); the field is then Name, and its content follows from Type.
    /// </summary>
    public class TmxTools
    {
        /// <summary>
        /// The memory field type written after the colon. Picklist values are written one prop
        /// per value, so picklists are multiple picklists.
        /// </summary>
        public string TmType(FieldDefinition.tFieldContent c)
        {
            switch (c)
            {
                case FieldDefinition.tFieldContent.Picklist:
                    return "MultiplePicklist";
                case FieldDefinition.tFieldContent.Number:
                    return "Integer";
                case FieldDefinition.tFieldContent.Date:
                    return "DateTime";
                default:
                    return "SingleString";
            }
        }

        /// <summary>
        /// Name and text of a prop or note; false for a prop without a type.
        /// </summary>
        public bool GetFieldContent(XmlNode n, out string name, out string value)
        {
            value = null;
            if (!GetName(n, out name, out _))
            {
                return false;
            }
            value = n.InnerText;
            return true;
        }

        /// <summary>
        /// Name and memory field type (null for a note or a plain prop) of a prop or note; false
        /// for a prop without a type.
        /// </summary>
        private static bool GetName(XmlNode n, out string name, out string tmType)
        {
            name = null;
            tmType = null;
            if (n.Name == "note")
            {
                name = "note";
                return true;
            }
            XmlNode type = n.Attributes?.GetNamedItem("type");
            if (type == null || string.IsNullOrWhiteSpace(type.Value))
            {
                return false;
            }
            name = SplitType(type.Value, out tmType);
            return true;
        }

        /// <summary>
        /// The definition of a prop or note, level not set. Its content is Unknown unless the prop
        /// names a memory field type; null for a prop without a type.
        /// </summary>
        public FieldDefinition FieldFromNode(XmlNode n)
        {
            if (!GetName(n, out string name, out string tmType))
            {
                return null;
            }

            FieldDefinition.tFieldContent content;
            switch (tmType)
            {
                case "SingleString":
                case "MultipleString":
                    content = FieldDefinition.tFieldContent.Text;
                    break;
                case "SinglePicklist":
                case "MultiplePicklist":
                    content = FieldDefinition.tFieldContent.Picklist;
                    break;
                case "Integer":
                    content = FieldDefinition.tFieldContent.Number;
                    break;
                case "DateTime":
                    content = FieldDefinition.tFieldContent.Date;
                    break;
                default:
                    content = FieldDefinition.tFieldContent.Unknown;
                    break;
            }
            return new FieldDefinition(name) { FieldContent = content };
        }

        /// <summary>
        /// "x-Client:SinglePicklist" gives "Client" and the type; any other name stays whole.
        /// </summary>
        private static string SplitType(string type, out string tmType)
        {
            tmType = null;
            int colon = type.LastIndexOf(':');
            if (!type.StartsWith("x-") || colon <= 2)
            {
                return type;
            }
            tmType = type.Substring(colon + 1);
            return type.Substring(2, colon - 2);
        }
    }
}
