/*
 * Streams glossary entries to a file as a TMX 1.4 document. Initialise opens the output path and
 * writes the XML declaration, the optional DOCTYPE and the header with its source language and
 * prop definitions, then opens the body. Each Write appends one tu built from the entry's fields
 * and one tuv per language holding that language's first term as a seg. Finalise closes body and
 * tmx, closes the stream and then updates field settings through a picklist editor. Write and
 * Finalise rely on the stream, tools and type map that Initialise creates, so Initialise must run
 * first.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class TmxWriter : BilingualWriterBase
    {
        #region Properties

        /// <summary>
        /// When false, CreateField returns an empty string and no per-entry props are written;
        /// Initialise resets it to true, so a change only counts if made after Initialise.
        /// </summary>
        public bool AddFields { get; set; }
        protected StreamWriter _outputStreamWriter;
        /// <summary>
        /// Default tuid for the next entry; starts at 1 and rises by one on every Write.
        /// </summary>
        protected int _counter;
        protected TmxTools _tools;
        /// <summary>
        /// When set, the tuid field is also written as a prop even if it already supplied the tuid
        /// attribute.
        /// </summary>
        protected bool _tradosMode;
        /// <summary>
        /// Filled while header props are built; a later definition with the same name overwrites
        /// the earlier content type.
        /// </summary>
        protected Dictionary<string, FieldDefinition.tFieldContent> _typeMap;

        #endregion Properties

        #region Life Cycle

        public TmxWriter()
            : base()
        {
        }

        public TmxWriter(string source, string target)
            : base(source, target)
        {
        }
        #endregion Life Cycle
        #region Initialise/Finalise

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);

            _tools = new TmxTools();
            _typeMap = new Dictionary<string, FieldDefinition.tFieldContent>();
            AddFields = true;
            _counter = 1;
            _outputStreamWriter = new StreamWriter(outputPath);

            // The first definition flagged as an available language supplies srclang; if none
            // exists the header gets no srclang attribute.
            FieldDefinition sourceDef = fields.Find(f => f.IsAvailableLanguage);
            _outputStreamWriter.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

            if (ApplicationSettings.Instance.WriteDocType)
            {
                _outputStreamWriter.WriteLine("<!DOCTYPE tmx SYSTEM \"tmx14.dtd\">");
            }

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string vStr = string.Format("{0}.{1}", version.Major, version.Minor);

            _outputStreamWriter.WriteLine("<tmx version=\"1.4\">");
            // The attribute string ends with a space so srclang can follow it directly.
            _outputStreamWriter.Write("<header " + GetHeaderAttributes());
            if (sourceDef != null)
            {
                _outputStreamWriter.Write("srclang=\"" + sourceDef.LanguageCode.ToLower() + "\"");
            }

            string props = CreatePropDefinitions();
            // Without prop definitions the header self-closes; otherwise the props sit inside an
            // open and close header pair.
            if (string.IsNullOrEmpty(props))
            {
                _outputStreamWriter.WriteLine("/>");
            }
            else
            {
                _outputStreamWriter.WriteLine(">" + props + "</header>");
            }

            _outputStreamWriter.WriteLine("<body>");
        }

        public override void Write(GlossaryEntry entry)
        {
            PrepareEntry(entry);
            StringBuilder builder = new StringBuilder();
            string tuid = _counter.ToString();

            // The entry's own tuid is used only when a non-ignored entry-field definition named
            // tuid exists and the entry carries such a field; otherwise the third entry written
            // gets tuid "3".
            FieldDefinition tuidFieldDef = _fields.Find(f => f.FieldType == FieldDefinition.tFieldType.EntryField && f.Name == "tuid" && !f.Ignore);
            GlossaryField tuidField = null;
            if (tuidFieldDef != null)
            {
                tuidField = entry.Fields.Find(f => f.Name == "tuid");
                if (tuidField != null)
                {
                    tuid = ImportFileCreator.EscapeXml(tuidField.Value);
                }
            }

            builder.Append("      <tu tuid=\"" + tuid + "\">\n");

            foreach (GlossaryField field in entry.Fields)
            {
                // Keeps the tuid field out of the props when it already became the attribute,
                // unless Trados mode is on.
                if (_tradosMode || tuidField == null || field.Name != "tuid")
                {
                    builder.Append(CreateField(field, "        "));
                }
            }

            foreach (GlossaryLanguage language in entry.Languages)
            {
                builder.Append(CreateLanguageGroup(language));
            }

            builder.Append("      </tu>");

            _outputStreamWriter.WriteLine(builder.ToString());
            // Incremented even when a custom tuid was used, so the counter always equals the
            // number of entries written plus one.
            _counter++;
        }

        public override void Finalise()
        {
            _outputStreamWriter.WriteLine("</body>");
            _outputStreamWriter.WriteLine("</tmx>");
            // The stream is closed before the picklist settings update runs.
            _outputStreamWriter.Close();

            PicklistEditor pwin = new PicklistEditor(null, null);
            pwin.UpdateFieldSettings();
        }

        #endregion Initialise/Finalise

        #region Private Methods

        protected string CreateLanguageGroup(GlossaryLanguage language)
        {
            StringBuilder builder = new StringBuilder();

            // The language code is transcoded to its ISO form and lowercased for xml:lang.
            builder.Append("        <tuv xml:lang=\"" + LanguageFinder.Transcode(language.Code, tLanguageEncoding.Iso).ToLower() + "\">\n");

            foreach (GlossaryField field in language.Fields)
            {
                builder.Append(CreateField(field, "          "));
            }

            // Only the first term of each language is written.
            builder.Append(CreateTermGroup(language.Terms[0]));

            builder.Append("        </tuv>\n");

            return builder.ToString();
        }

        protected string CreateTermGroup(GlossaryTerm term)
        {
            StringBuilder builder = new StringBuilder();

            foreach (GlossaryField field in term.Fields)
            {
                builder.Append(CreateField(field, "          "));
            }

            builder.Append("            <seg>");
            builder.Append(ImportFileCreator.EscapeXml(term.Text));
            builder.Append("</seg>\n");

            return builder.ToString();
        }

        protected string CreateField(GlossaryField field, string padding)
        {
            StringBuilder builder = new StringBuilder();

            if (true == AddFields)
            {
                builder.Append(padding);

                // The first definition whose name matches is used for the prop type.
                FieldDefinition def = this._fields.Find(f => f.Name == field.Name);
                string value = ImportFileCreator.EscapeXml(field.Value);

                // The value is escaped just above, and CreateProp escapes only the name.
                builder.Append(CreateProp(def, value) + "\n");

            }

            return builder.ToString();
        }

        protected virtual string GetHeaderAttributes()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string vStr = string.Format("{0}.{1}", version.Major, version.Minor);

            return "creationtool=\"GlossaryConverter\" creationtoolversion=\"" + vStr + "\" datatype=\"tmx\" segtype=\"sentence\" o-tmf=\"GlossaryFile\" ";
        }

        protected virtual string CreatePropDefinitions()
        {
            List<String> names = new List<string>();
            StringBuilder builder = new StringBuilder();

            // Language definitions are excluded; every other field type yields a header prop.
            foreach (FieldDefinition def in _fields.FindAll(f => (f.FieldType != FieldDefinition.tFieldType.Language)))
            {
                _typeMap[def.Name] = def.FieldContent;

                // Duplicate names produce a single prop, taken from the first definition with that
                // name.
                if (!names.Contains(def.Name))
                {
                    names.Add(def.Name);
                    string picklist = "";
                    if (def.FieldContent == FieldDefinition.tFieldContent.Picklist)
                    {
                        // Picklist values are joined with commas and escaped, so values a and b
                        // give the prop text a,b; non-picklist fields get an empty prop.
                        picklist = ImportFileCreator.EscapeXml(string.Join(",", def.PicklistValues));
                    }

                    builder.Append("\n    " + CreateProp(def, picklist));
                }
            }

            return builder.ToString();
        }

        protected virtual string CreateProp(FieldDefinition def, string val)
        {
            // The name is escaped here; callers pass values already escaped where needed.
            return "<prop type=\"" + ImportFileCreator.EscapeXml(def.Name) + "\">" + val + "</prop>";
        }

        /// <summary>
        /// Hook called at the start of every Write before anything is built; it does nothing here.
        /// </summary>
        protected virtual void PrepareEntry(GlossaryEntry entry)
        {

        }

        #endregion Private Methods
    }
}
