using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// Repairs glossary XML before it is read: characters that XML 1.0 forbids, written raw or as
    /// character references, are dropped.
    /// </summary>
    public class XmlCleaner
    {
        private static XmlCleaner _instance;

        public static XmlCleaner Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new XmlCleaner();
                }
                return _instance;
            }
        }

        private static readonly Regex _reCharRef = new Regex(@"&#(x[0-9a-fA-F]+|[0-9]+);");
        private static readonly Regex _reEntity  = new Regex(@"&(lt|gt|amp|quot|apos|#x[0-9a-fA-F]+|#[0-9]+);");
        private static readonly Regex _reEncoding = new Regex(@"^<\?xml[^>]*encoding\s*=\s*[""']([^""']+)[""']");

        /// <summary>
        /// Writes a repaired copy to fixedPath and returns true when the file needed one; otherwise
        /// fixedPath is null and the file is read as it is.
        /// </summary>
        public bool FixFile(string path, out string fixedPath)
        {
            fixedPath = null;
            if (!File.Exists(path))
            {
                return false;
            }
            using (StreamReader reader = new StreamReader(path, SniffEncoding(path), true))
            {
                string line;
                while ((line = reader.ReadLine()) != null && Clean(line) == line)
                {
                }
                if (line == null)
                {
                    return false;
                }
            }
            // Unique, as inputs merged in one run (e.g. a\terms.tbx, b\terms.tbx) are all open at once.
            string target = IO.GetTmpPath(Path.GetFileNameWithoutExtension(path) + "." + Guid.NewGuid().ToString("N") + ".fixed" + Path.GetExtension(path));
            using (StreamReader reader = new StreamReader(path, SniffEncoding(path), true))
            {
                reader.Peek();
                using (StreamWriter writer = new StreamWriter(target, false, reader.CurrentEncoding))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        writer.Write(Clean(line));
                        writer.Write('\n');
                    }
                }
            }
            fixedPath = target;
            return true;
        }

        /// <summary>
        /// Resolves entity references still in a text after parsing (a file that escaped them
        /// twice): the text "&amp;lt;b&amp;gt;" becomes "&lt;b&gt;".
        /// </summary>
        public string ResolveEntities(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            return _reEntity.Replace(s, m =>
            {
                switch (m.Groups[1].Value)
                {
                    case "lt":   return "<";
                    case "gt":   return ">";
                    case "amp":  return "&";
                    case "quot": return "\"";
                    case "apos": return "'";
                }
                int code = CharRefValue(m.Groups[1].Value.Substring(1));
                return IsXmlChar(code) ? char.ConvertFromUtf32(code) : m.Value;
            });
        }

        private static string Clean(string line)
        {
            StringBuilder sb = null;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                bool pair = char.IsHighSurrogate(c) && i + 1 < line.Length && char.IsLowSurrogate(line[i + 1]);
                if (pair || XmlConvert.IsXmlChar(c))
                {
                    sb?.Append(c);
                    if (pair)
                    {
                        sb?.Append(line[++i]);
                    }
                    continue;
                }
                if (sb == null)
                {
                    sb = new StringBuilder(line, 0, i, line.Length);
                }
            }
            string text = sb == null ? line : sb.ToString();
            return _reCharRef.Replace(text, m => IsXmlChar(CharRefValue(m.Groups[1].Value)) ? m.Value : "");
        }

        /// <summary>
        /// "x1F" or "31" to its number; -1 when it does not fit.
        /// </summary>
        private static int CharRefValue(string text)
        {
            int code;
            bool ok = text.StartsWith("x")
                ? int.TryParse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
                : int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out code);
            return ok ? code : -1;
        }

        private static bool IsXmlChar(int code)
        {
            return code == 0x9 || code == 0xA || code == 0xD
                || (code >= 0x20 && code <= 0xD7FF)
                || (code >= 0xE000 && code <= 0xFFFD)
                || (code >= 0x10000 && code <= 0x10FFFF);
        }

        /// <summary>
        /// The encoding the XML declaration names, for files without a byte order mark; UTF-8
        /// when it names none or one unknown here.
        /// </summary>
        private static Encoding SniffEncoding(string path)
        {
            byte[] head = new byte[200];
            int read;
            using (FileStream stream = File.OpenRead(path))
            {
                read = stream.Read(head, 0, head.Length);
            }
            Match m = _reEncoding.Match(Encoding.ASCII.GetString(head, 0, read));
            if (m.Success)
            {
                try
                {
                    return Encoding.GetEncoding(m.Groups[1].Value);
                }
                catch (ArgumentException)
                {
                }
            }
            return new UTF8Encoding(false);
        }
    }
}
