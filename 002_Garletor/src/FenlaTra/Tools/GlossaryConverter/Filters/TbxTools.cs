using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Helpers shared by the TBX V2 and V3 readers and writers: subtrees without namespaces,
    /// field names and values, groups, history and "steamrolled" notes. A field that TBX cannot
    /// hold is written as a note "[name]: value"; with TbxResolveNote such a note is read back as
    /// the field.
    /// </summary>
    public static class TbxTools
    {
        /// <summary>
        /// Elements that group a field with its sub-fields: the first child is the field, every
        /// later child a sub-field. History groups (transacGrp) are read by ReadHistory instead.
        /// </summary>
        public static readonly List<string> PossibleGroups = new List<string> { "descripGrp", "adminGrp", "termNoteGrp" };

        /// <summary>
        /// The group children of a node.
        /// </summary>
        public static readonly string GroupsXpath = string.Join("|", PossibleGroups);

        private static readonly Regex _steamroll = new Regex(@"^\[([^\[\]\r\n]+)\]: (.*)$", RegexOptions.Singleline);

        private const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";
        private const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";

        /// <summary>
        /// Reads the element the reader stands on into a document of its own (its FirstChild) and
        /// leaves the reader on the element's end, so the next Read moves past it. Namespaces are
        /// dropped (TBX V3 puts every element into urn:iso:std:iso:30042:ed-2), so plain XPath such
        /// as "langSec" finds the elements; xml:lang keeps its name. White space between elements,
        /// comments and processing instructions are left out, so a group's ChildNodes are fields.
        /// </summary>
        public static XmlDocument ReadSaneSubtree(this XmlReader reader)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode parent = doc;
            using (XmlReader sub = reader.ReadSubtree())
            {
                while (sub.Read())
                {
                    switch (sub.NodeType)
                    {
                        case XmlNodeType.Element:
                            XmlElement element = doc.CreateElement(sub.LocalName);
                            bool empty = sub.IsEmptyElement;
                            if (sub.MoveToFirstAttribute())
                            {
                                do
                                {
                                    if (sub.NamespaceURI == XmlnsNamespace)
                                    {
                                        continue;
                                    }
                                    XmlAttribute attribute = sub.Prefix == "xml" ? doc.CreateAttribute(sub.Name, XmlNamespace) : doc.CreateAttribute(sub.LocalName);
                                    attribute.Value = sub.Value;
                                    element.Attributes.Append(attribute);
                                } while (sub.MoveToNextAttribute());
                                sub.MoveToElement();
                            }
                            parent.AppendChild(element);
                            if (!empty)
                            {
                                parent = element;
                            }
                            break;

                        case XmlNodeType.EndElement:
                            parent = parent.ParentNode;
                            break;

                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                        case XmlNodeType.SignificantWhitespace:
                            parent.AppendChild(doc.CreateTextNode(sub.Value));
                            break;
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Key of a definition: level and name, e.g. "EntrySubject".
        /// </summary>
        public static string NodeId(FieldDefinition d)
        {
            return d.FieldTypeName + d.Name;
        }

        /// <summary>
        /// The field name of a field element: its type attribute, or the element name when it has
        /// none ("note"); a steamrolled note gives the name it holds.
        /// </summary>
        public static string ResolveName(XmlNode n)
        {
            if (n.Name == "note" && ResolveSteamrolledNote(n.InnerText, out string name, out string value))
            {
                return name;
            }
            XmlNode type = n.Attributes?.GetNamedItem("type");
            return type != null ? type.Value : n.Name;
        }

        /// <summary>
        /// The text of a field element; a steamrolled note gives the value it holds.
        /// </summary>
        public static string ResolveContent(XmlNode n)
        {
            string content = n.InnerText;
            if (n.Name == "note" && ResolveSteamrolledNote(content, out string name, out string value))
            {
                return value;
            }
            return content;
        }

        /// <summary>
        /// A field flattened into note text: "[Usage]: formal".
        /// </summary>
        public static string SteamrollField(string name, string value)
        {
            return "[" + name + "]: " + (value ?? "");
        }

        /// <summary>
        /// True when v is a steamrolled field; alpha is its name, num its value.
        /// </summary>
        public static bool ResolveSteamroll(string v, out string alpha, out string num)
        {
            Match match = v == null ? Match.Empty : _steamroll.Match(v);
            alpha = match.Success ? match.Groups[1].Value : null;
            num = match.Success ? match.Groups[2].Value : null;
            return match.Success;
        }

        private static bool ResolveSteamrolledNote(string v, out string name, out string value)
        {
            name = value = null;
            return ResolveSteamroll(v, out name, out value) && ApplicationSettings.Instance.TbxResolveNote;
        }

        /// <summary>
        /// Adds the sub-fields of source that target lacks (by name), merging those it has.
        /// </summary>
        public static void MergeSubFields(FieldDefinition target, FieldDefinition source)
        {
            if (target == null || source == null || target == source)
            {
                return;
            }
            foreach (FieldDefinition subField in source.SubFields)
            {
                FieldDefinition known = target.SubFields.Find(f => f.Name == subField.Name);
                if (known == null)
                {
                    target.SubFields.Add(subField);
                }
                else
                {
                    MergeSubFields(known, subField);
                }
            }
        }

        /// <summary>
        /// Adds a language read from a langSet/langSec; a second one of the same language (by name)
        /// adds its fields and terms to the first. Null (an ignored language) is passed over.
        /// </summary>
        public static void SafeAddLanguage(List<GlossaryLanguage> l, GlossaryLanguage lang)
        {
            if (lang == null)
            {
                return;
            }
            GlossaryLanguage known = l.Find(g => g.Name == lang.Name);
            if (known == null)
            {
                l.Add(lang);
                return;
            }
            known.Fields.AddRange(lang.Fields.Where(f => !f.IsInList(known.Fields)).ToList());
            known.Terms.AddRange(lang.Terms);
        }

        /// <summary>
        /// Creation and modification from the transacGrp children of an entry or term: transac
        /// (origination or modification), date and transacNote (responsibility). Null when there
        /// is none, or when history is not read (TbxHistorySupport).
        /// </summary>
        public static GlossaryHistory ReadHistory(XmlNode n)
        {
            if (!ApplicationSettings.Instance.TbxHistorySupport)
            {
                return null;
            }

            GlossaryHistory history = null;
            foreach (XmlNode group in n.SelectNodes("transacGrp"))
            {
                string type = group.SelectSingleNode("transac")?.InnerText.Trim();
                string date = group.SelectSingleNode("date")?.InnerText.Trim();
                string name = group.SelectSingleNode("transacNote")?.InnerText.Trim();
                if (type == "origination")
                {
                    history = history ?? new GlossaryHistory();
                    history.CreationDate = date;
                    history.CreationName = name;
                }
                else if (type == "modification")
                {
                    history = history ?? new GlossaryHistory();
                    history.ModificationDate = date;
                    history.ModificationName = name;
                }
            }
            return history;
        }

        /// <summary>
        /// Writes the history as the transacGrps ReadHistory reads, each line indented; nothing
        /// for no history.
        /// </summary>
        public static void AddHistory(GlossaryHistory h, StringBuilder sb, string indent)
        {
            if (h == null)
            {
                return;
            }
            AddTransaction(sb, indent, "origination", h.CreationName, h.CreationDate);
            AddTransaction(sb, indent, "modification", h.ModificationName, h.ModificationDate);
        }

        private static void AddTransaction(StringBuilder sb, string indent, string type, string name, string date)
        {
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(date))
            {
                return;
            }
            sb.Append(indent + "<transacGrp>\n");
            sb.Append(indent + "  <transac type=\"transactionType\">" + type + "</transac>\n");
            if (!string.IsNullOrEmpty(name))
            {
                sb.Append(indent + "  <transacNote type=\"responsibility\">" + ImportFileCreator.EscapeXml(name) + "</transacNote>\n");
            }
            if (!string.IsNullOrEmpty(date))
            {
                sb.Append(indent + "  <date>" + ImportFileCreator.EscapeXml(date) + "</date>\n");
            }
            sb.Append(indent + "</transacGrp>\n");
        }
    }
}
