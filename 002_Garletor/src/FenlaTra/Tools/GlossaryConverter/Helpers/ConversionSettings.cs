/*
 * Holds every program option in one in-memory XML document under a Settings root and maps slash
 * paths onto it. Init loads a file, or calls Reset to build an empty root when the file is
 * missing. The Document property does the same lazily, so reads and writes also work before Init.
 * Getters select a node and fall back to a default the caller gives. Setters create any missing
 * steps through GetOrCreate, and SetField and GetAllFields store field definitions as nested Field
 * elements. Save writes the document to whatever path it is given, which need not be
 * SettingsFilePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// The settings file: one XML document kept in memory, one element per option under the root,
    /// addressed by the Xpath constants. Windows, format maps and field definitions are sub-trees.
    /// Nothing reaches the disk before Save.
    /// </summary>
    public static class ConversionSettings
    {
        /// <summary>
        /// Paths are absolute, so SelectSingleNode works from the document itself; GetOrCreate
        /// strips exactly Root's length, so any path given to the setters must begin with
        /// "/Settings".
        /// </summary>
        private const string Root        = "/Settings";
        private const string XpathFields = Root + "/Fields";

        /// <summary>
        /// Each option is a single element right under the root, and its text is the value, e.g.
        /// &lt;AllowRedundantFields&gt;true&lt;/AllowRedundantFields&gt;.
        /// </summary>
        public const string XpathAllowRedundantFields    = Root + "/AllowRedundantFields";
        public const string XpathAlwaysShowFieldsDialog  = Root + "/AlwaysShowFieldsDialog";
        public const string XpathBilingualSourceLanguage = Root + "/BilingualSourceLanguage";
        public const string XpathBilingualTargetLanguage = Root + "/BilingualTargetLanguage";
        public const string XpathCheckForUpdates         = Root + "/CheckForUpdates";
        public const string XpathCollapseExcelFields     = Root + "/CollapseExcelFields";
        public const string XpathContentFilterText       = Root + "/ContentFilterText";
        public const string XpathCreateEmptyFields       = Root + "/CreateEmptyFields";
        public const string XpathCreationUser            = Root + "/CreationUser";
        public const string XpathDefaultOutputFilter     = Root + "/DefaultOutputFilter";
        public const string XpathDetectWebLinks          = Root + "/DetectWebLinks";
        public const string XpathEmptyOutput             = Root + "/EmptyOutput";
        public const string XpathExcelHistory            = Root + "/ExcelHistory";
        public const string XpathExcelTags               = Root + "/ExcelTags";
        public const string XpathExportEntryNumber       = Root + "/ExportEntryNumber";
        public const string XpathExportTradosTmx         = Root + "/ExportTradosTmx";
        public const string XpathForceBilingual          = Root + "/ForceBilingual";
        public const string XpathForceBilingualHeader    = Root + "/ForceBilingualHeader";
        public const string XpathFormatMaps              = Root + "/FormatMaps";
        public const string XpathHideDialogs             = Root + "/HideDialogs";
        public const string XpathIgnoreUnknownFields     = Root + "/IgnoreUnknownFields";
        public const string XpathMasterTermbase          = Root + "/MasterTermbase";
        public const string XpathMergeEntryNumber        = Root + "/MergeEntryNumber";
        public const string XpathMergeField              = Root + "/MergeField";
        public const string XpathMergeFiles              = Root + "/MergeFiles";
        public const string XpathMergeLanguages          = Root + "/MergeLanguages";
        public const string XpathMergeSubLanguages       = Root + "/MergeSubLanguages";
        public const string XpathMultiFieldMode          = Root + "/MultiFieldMode";
        public const string XpathMultiFieldSeparator     = Root + "/MultiFieldSeparator";
        public const string XpathOpenOutput              = Root + "/OpenOutput";
        public const string XpathOutputChangeFolder      = Root + "/OutputChangeFolder";
        public const string XpathOutputFolder            = Root + "/OutputFolder";
        public const string XpathPerformanceMode         = Root + "/PerformanceMode";
        public const string XpathPicklistSeparator       = Root + "/PicklistSeparator";
        public const string XpathPlainExcelMode          = Root + "/PlainExcelMode";
        public const string XpathPlaySound               = Root + "/PlaySound";
        public const string XpathRawMode                 = Root + "/RawMode";
        public const string XpathRegexContentFilter      = Root + "/RegexContentFilter";
        public const string XpathRemoveEmptyColumns      = Root + "/RemoveEmptyColumns";
        public const string XpathResolveXmlEntities      = Root + "/ResolveXmlEntities";
        public const string XpathSdltmWaitMinutes        = Root + "/SdltmWaitMinutes";
        public const string XpathSettingsPage            = Root + "/SettingsPage";
        public const string XpathSilentOverwrite         = Root + "/SilentOverwrite";
        public const string XpathSkipReorgTermbase       = Root + "/SkipReorgTermbase";
        public const string XpathSkipVerify              = Root + "/SkipVerify";
        public const string XpathSortMode                = Root + "/SortMode";
        public const string XpathSynonymsColumn          = Root + "/SynonymsColumn";
        public const string XpathSynonymsRepeat          = Root + "/SynonymsRepeat";
        public const string XpathSynonymsSeparator       = Root + "/SynonymsSeparator";
        public const string XpathSynonymsSupport         = Root + "/SynonymsSupport";
        public const string XpathTbCopyright             = Root + "/TbCopyright";
        public const string XpathTbDescription           = Root + "/TbDescription";
        public const string XpathTbx3Mode                = Root + "/Tbx3Mode";
        public const string XpathTbxDialect              = Root + "/TbxDialect";
        public const string XpathTbxHistory              = Root + "/TbxHistory";
        public const string XpathTbxMappingFile          = Root + "/TbxMappingFile";
        public const string XpathTbxResolveNote          = Root + "/TbxResolveNote";
        public const string XpathTbxUseMappingFile       = Root + "/TbxUseMappingFile";
        public const string XpathTbxV2Basic              = Root + "/TbxV2Basic";
        public const string XpathTbxXcsAsk               = Root + "/TbxXcsAsk";
        public const string XpathTbxXcsSupport           = Root + "/TbxXcsSupport";
        public const string XpathTermbaseTemplate        = Root + "/TermbaseTemplate";
        public const string XpathUiLocale                = Root + "/UiLocale";
        public const string XpathUiTheme                 = Root + "/UiTheme";
        public const string XpathUseContentFilter        = Root + "/UseContentFilter";
        public const string XpathUseFenlatra             = Root + "/UseFenlatra";
        public const string XpathUseLibreOffice          = Root + "/UseLibreOffice";
        public const string XpathUseMasterTermbase       = Root + "/UseMasterTermbase";
        public const string XpathUseStudio               = Root + "/UseStudio";
        public const string XpathUseTermbaseTemplate     = Root + "/UseTermbaseTemplate";
        public const string XpathVerifyXml               = Root + "/VerifyXml";
        /// <summary>
        /// WindowRestorer puts one child per window name below this node, each holding Left, Top,
        /// Width, Height and State.
        /// </summary>
        public const string XpathWindows                 = Root + "/Windows";
        public const string XpathWriteDocType            = Root + "/WriteDocType";

        /// <summary>
        /// Null until Init or Reset assigns it; every other member goes through Document, which
        /// first builds an empty one.
        /// </summary>
        private static XmlDocument _document;
        /// <summary>
        /// Null unless a path was set; while it is null, the getter recomputes the default path on
        /// each read.
        /// </summary>
        private static string      _settingsFilePath;

        /// <summary>
        /// The file loaded by Init(); the -s: switch sets it, otherwise it is the default path.
        /// </summary>
        public static string SettingsFilePath
        {
            get { return _settingsFilePath ?? GetDefaultPath(); }
            set { _settingsFilePath = value; }
        }

        /// <summary>
        /// True when the last Init found no file, so every option has its default.
        /// </summary>
        public static bool CreateNew { get; private set; }

        public static string GetDefaultPath()
        {
            // Gives settings.xml in the GlossaryConverter folder under local application data; the
            // call also creates that folder.
            return TempPath("settings.xml");
        }

        /// <summary>
        /// A file of that name in the program's folder under the local application data (the
        /// folder ApplicationSettings.AppSettingsFolder names); the folder is created when missing.
        /// </summary>
        public static string TempPath(string name)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GARLETOR OpenExchange", "GlossaryConverter");
            // CreateDirectory does nothing when the folder exists, so every call may run it
            // without checking first.
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// The program's folder, where the files it ships lie (also when assemblies are shadow
        /// copied).
        /// </summary>
        public static string ExeDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static void Init()
        {
            // Reads through the property, so without a set path this loads settings.xml from the
            // default folder.
            Init(SettingsFilePath);
        }

        /// <summary>
        /// Loads the file at path without making it the settings file; a missing file starts an
        /// empty document, so every read returns its default.
        /// </summary>
        public static void Init(string path)
        {
            // CreateNew records the missing file for the caller; the document is then just a fresh
            // root, and nothing is written to disk here.
            CreateNew = !File.Exists(path);
            if (CreateNew)
            {
                Reset();
                return;
            }
            _document = new XmlDocument();
            // An exception from Load, e.g. for a file that is not well-formed XML, reaches the
            // caller.
            _document.Load(path);
        }

        /// <summary>
        /// Drops everything held in memory; callers then add what they want kept.
        /// </summary>
        public static void Reset()
        {
            // Replaces the document rather than clearing it, so nodes taken earlier from the old
            // document no longer belong to the settings.
            _document = new XmlDocument();
            _document.AppendChild(_document.CreateXmlDeclaration("1.0", "utf-8", null));
            // Root.Substring(1) drops the leading slash, so the element is named Settings and
            // "/Settings/..." paths select below it.
            _document.AppendChild(_document.CreateElement(Root.Substring(1)));
        }

        public static void Save(string path)
        {
            // GetFullPath makes a bare name such as "s.xml" resolve to the current folder, so
            // GetDirectoryName gives that folder rather than an empty string.
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            Document.Save(path);
        }

        public static string GetSettings()
        {
            StringBuilder sb = new StringBuilder();
            // Indent makes the text readable; disposing the writer before sb is read flushes
            // everything it buffered.
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true }))
            {
                Document.Save(writer);
            }
            return sb.ToString();
        }

        private static XmlDocument Document
        {
            get
            {
                // Builds the empty root on first use, so options can be read or set before any
                // Init, and reads then return their defaults.
                if (_document == null)
                {
                    Reset();
                }
                return _document;
            }
        }

        #region Values

        /// <summary>
        /// The text of the node, or def when the node is missing.
        /// </summary>
        public static string GetSetting(string xpath, string def)
        {
            // SelectSingleNode takes the first match; an element that exists but is empty returns
            // "" rather than def.
            XmlNode node = Document.SelectSingleNode(xpath);
            return node == null ? def : node.InnerText;
        }

        /// <summary>
        /// The default is given as text ("true"/"false"); a value that is not a bool gives the
        /// default too.
        /// </summary>
        public static bool GetBoolSetting(string xpath, string def)
        {
            bool value;
            // The stored text is tried first; for a missing node, def itself goes to TryParse.
            if (bool.TryParse(GetSetting(xpath, def), out value))
            {
                return value;
            }
            // def must be "true" or "false" in any case, since bool.Parse throws on other text
            // such as "yes".
            return bool.Parse(def);
        }

        public static int GetInt32Setting(string xpath, int def)
        {
            int value;
            // A missing node passes null, which TryParse rejects, so both a missing node and text
            // like "12px" give def.
            return int.TryParse(GetSetting(xpath, null), out value) ? value : def;
        }

        /// <summary>
        /// Creates the node and any missing parents; null removes the node, so the default applies
        /// again on reading.
        /// </summary>
        public static void AddSetting(string xpath, string value)
        {
            // Null removes the node instead of writing text, so GetSetting afterwards returns the
            // caller's default rather than an empty string.
            if (value == null)
            {
                XmlNode old = Document.SelectSingleNode(xpath);
                // Only the first matching node is removed; its parent elements stay, even when
                // left empty.
                old?.ParentNode.RemoveChild(old);
                return;
            }
            // InnerText replaces all children of the element, e.g. AddSetting(XpathWindows, "x")
            // would drop every stored window.
            GetOrCreate(xpath).InnerText = value;
        }

        public static void AddBoolSetting(string xpath, bool value)
        {
            // Writes lowercase text, which GetBoolSetting reads back in either case.
            AddSetting(xpath, value ? "true" : "false");
        }

        public static void AddInt32Setting(string xpath, int value)
        {
            AddSetting(xpath, value.ToString());
        }

        /// <summary>
        /// Names of the child elements of the node, in document order; empty when it is missing.
        /// </summary>
        public static List<string> GetSubitems(string xpath)
        {
            List<string> names = new List<string>();
            XmlNode node = Document.SelectSingleNode(xpath);
            if (node != null)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Text, comment and whitespace nodes are skipped; a name repeated by several
                    // elements appears once for each of them.
                    if (child.NodeType == XmlNodeType.Element)
                    {
                        names.Add(child.Name);
                    }
                }
            }
            return names;
        }

        private static XmlElement GetOrCreate(string xpath)
        {
            // Walks down from the root element one step at a time, e.g.
            // "/Settings/Windows/Main/Left" gives the steps Windows, Main and Left.
            XmlElement node = Document.DocumentElement;
            // RemoveEmptyEntries drops the empty entry left by the leading slash and any doubled
            // slash, so "/Settings" alone gives no steps and returns the root.
            string[] steps = xpath.Substring(Root.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string step in steps)
            {
                // The indexer returns the first child element with that name, so a duplicate name
                // is followed only at its first occurrence; steps are plain names, not XPath
                // expressions.
                XmlElement child = node[step];
                if (child == null)
                {
                    // Missing steps are appended at the end of their parent, so new options follow
                    // the existing ones in the saved file.
                    child = Document.CreateElement(step);
                    node.AppendChild(child);
                }
                node = child;
            }
            return node;
        }

        #endregion

        #region Field definitions

        /// <summary>
        /// Stores the field, replacing a stored one with the same name and type.
        /// </summary>
        public static void SetField(FieldDefinition field)
        {
            // Creates the Fields element on first use, so later reads find it.
            XmlElement fields = GetOrCreate(XpathFields);
            // The new element is built before the search so it can go straight into the old one's
            // place.
            XmlElement element = WriteField(field);
            foreach (XmlElement old in fields.SelectNodes("Field"))
            {
                // Name and type together identify a field: two fields with the same name but
                // different types are stored side by side.
                if (old.GetAttribute("Name") == field.Name && old.GetAttribute("Type") == field.FieldType.ToString())
                {
                    // Replacing in place keeps the field's position among the stored fields;
                    // returning at once stops at the first match and leaves the loop before the
                    // list changes further.
                    fields.ReplaceChild(element, old);
                    return;
                }
            }
            // A new name and type pair goes at the end.
            fields.AppendChild(element);
        }

        public static List<FieldDefinition> GetAllFields()
        {
            // A missing Fields node gives an empty list; nested Field elements become SubFields,
            // not extra top-level fields.
            return ReadFields(Document.SelectSingleNode(XpathFields));
        }

        private static XmlElement WriteField(FieldDefinition field)
        {
            // The element is created by the settings document so that SetField can insert it
            // there.
            XmlElement element = Document.CreateElement("Field");
            element.SetAttribute("Name", field.Name);
            element.SetAttribute("Type", field.FieldType.ToString());
            element.SetAttribute("Content", field.FieldContent.ToString());
            // A null code or name writes no attribute, so ReadFields leaves that property as the
            // constructor set it.
            if (field.LanguageCode != null)
            {
                element.SetAttribute("LanguageCode", field.LanguageCode);
            }
            if (field.LanguageName != null)
            {
                element.SetAttribute("LanguageName", field.LanguageName);
            }
            // Written as lowercase text to match the exact "true" that ReadFields compares
            // against.
            element.SetAttribute("Ignore", field.Ignore ? "true" : "false");
            // Each picklist value becomes its own Value element, which keeps their order and lets
            // a value contain any separator.
            foreach (string value in field.PicklistValues)
            {
                element.AppendChild(Document.CreateElement("Value")).InnerText = value;
            }
            // Recursion nests each sub-field, with its own values and sub-fields, inside the
            // parent's element.
            foreach (FieldDefinition sub in field.SubFields)
            {
                element.AppendChild(WriteField(sub));
            }
            return element;
        }

        private static List<FieldDefinition> ReadFields(XmlNode parent)
        {
            List<FieldDefinition> fields = new List<FieldDefinition>();
            if (parent == null)
            {
                return fields;
            }
            // Only direct Field children are read here; deeper ones are handled by the recursive
            // call below.
            foreach (XmlElement element in parent.SelectNodes("Field"))
            {
                // A missing or unknown Type or Content falls back to Unknown rather than failing;
                // a missing Name gives an empty string.
                FieldDefinition field = new FieldDefinition(element.GetAttribute("Name"),
                    ParseEnum(element.GetAttribute("Type"), FieldDefinition.tFieldType.Unknown),
                    ParseEnum(element.GetAttribute("Content"), FieldDefinition.tFieldContent.Unknown));
                if (element.HasAttribute("LanguageCode"))
                {
                    field.LanguageCode = element.GetAttribute("LanguageCode");
                }
                if (element.HasAttribute("LanguageName"))
                {
                    field.LanguageName = element.GetAttribute("LanguageName");
                }
                // Only the exact text "true" sets Ignore; "True", a missing attribute or anything
                // else leaves the field active.
                field.Ignore = element.GetAttribute("Ignore") == "true";
                foreach (XmlNode value in element.SelectNodes("Value"))
                {
                    field.PicklistValues.Add(value.InnerText);
                }
                // Reads this element's own Field children as sub-fields, matching the nesting
                // WriteField produces.
                field.SubFields.AddRange(ReadFields(element));
                fields.Add(field);
            }
            return fields;
        }

        private static T ParseEnum<T>(string text, T def) where T : struct
        {
            T value;
            // This Enum.TryParse overload is case-sensitive, so "language" does not match the
            // Language member and gives def.
            return Enum.TryParse(text, out value) ? value : def;
        }

        #endregion
    }
}
