using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Knows which TBX element carries each data category of an XCS file (embedded as
    /// Resources/datatemplates/name.xcs: a descripSpec named "definition" makes "definition" a
    /// descrip), the group element of each, and the "content -> target" form in which the readers
    /// keep a cross reference.
    /// </summary>
    public class TypeMapper
    {
        /// <summary>
        /// Put before an xref target that is not a web address, so the target is a URI; the V3
        /// reader takes it off again.
        /// </summary>
        public static string RefPrefix = "file:///";

        private const string RefSeparator = " -> ";

        private Dictionary<string, string> _types = new Dictionary<string, string>();

        /// <summary>
        /// Loads the data categories of the embedded XCS file of that name, e.g. "TBXXCSV02".
        /// </summary>
        public void Load(string name)
        {
            _types.Clear();
            XmlDocument doc = new XmlDocument();
            using (Stream stream = typeof(TypeMapper).Assembly.GetManifestResourceStream("Garletor.FenlaTra.Tools.GlossaryConverter.Resources.datatemplates." + name + ".xcs"))
            {
                doc.Load(stream);
            }
            foreach (XmlNode spec in doc.SelectNodes("/TBXXCS/datCatSet/*"))
            {
                XmlNode category = spec.Attributes.GetNamedItem("name");
                if (category != null && spec.Name.EndsWith("Spec"))
                {
                    _types[category.Value] = spec.Name.Substring(0, spec.Name.Length - 4);
                }
            }
        }

        /// <summary>
        /// The element of a data category (descrip, admin, termNote, ref or xref); "note" for a
        /// name that is none.
        /// </summary>
        public string GetType(string name)
        {
            return name != null && _types.TryGetValue(name, out string type) ? type : "note";
        }

        /// <summary>
        /// The group element of an element or data category; a note is grouped as a descrip.
        /// </summary>
        public string GetGrp(string name)
        {
            string element = name == "termNote" || name == "admin" || name == "descrip" ? name : GetType(name);
            switch (element)
            {
                case "termNote":
                    return "termNoteGrp";
                case "admin":
                    return "adminGrp";
                default:
                    return "descripGrp";
            }
        }

        /// <summary>
        /// "see -> t1" gives "t1"; without a target the content is the target.
        /// </summary>
        public string GetRefTarget(string c)
        {
            if (c == null)
            {
                return "";
            }
            int pos = c.LastIndexOf(RefSeparator);
            return pos < 0 ? c : c.Substring(pos + RefSeparator.Length);
        }

        /// <summary>
        /// "see -> t1" gives "see".
        /// </summary>
        public string GetRefContent(string c)
        {
            if (c == null)
            {
                return "";
            }
            int pos = c.LastIndexOf(RefSeparator);
            return pos < 0 ? c : c.Substring(0, pos);
        }
    }
}
