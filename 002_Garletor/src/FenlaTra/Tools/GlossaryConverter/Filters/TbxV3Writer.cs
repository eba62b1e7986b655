using System.Collections.Generic;
using System.IO;
using System.Text;

using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System.Diagnostics;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;
using System.Windows.Forms;


namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	/// <summary>
	/// Encapsulates a glossary exchange format 3.0 (ISO 30042) writer
	/// </summary>
	internal class TbxV3Writer : BilingualWriterBase
	{
		private StreamReader _templateStreamReader;
		private StreamWriter _outputStreamWriter;

		private int _counter;
		private bool _hasConceptId;
		private bool _hasTermId;
		private bool _historyTextDone;


		private TbxV3Mapper _fieldMapper;

		/// <summary>
		/// TbxV3Writer Constructor
		/// </summary>
		public TbxV3Writer() : base() { }

		/// <summary>
		/// TbxV3Writer Constructor
		/// </summary>
		/// <param name="source">Source language code</param>
		/// <param name="target">Target language code</param>
		public TbxV3Writer(string source, string target) : base(source, target) { }

		/// <summary>
		/// Called to inititalise the writer
		/// </summary>
		/// <param name="outputPath">Path to the output file</param>
		/// <param name="fields">List of available fields</param>
		/// <param name="attributes">Dictionary containing key/value pairs for each (possible) SDLTB file attribute</param>
		public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
		{
			base.Initialise(outputPath, fields, attributes);

			string mappedFile = "";

			if (ApplicationSettings.Instance.TbxUseMappingFile)
				mappedFile = ApplicationSettings.Instance.TbxMappingFile;

			// TbxDialect must parse as a tDialect name, or Enum.Parse throws before any output
			// file is created.
			tDialect oDialect = (tDialect)Enum.Parse(tDialect.Unknown.GetType(), ApplicationSettings.Instance.TbxDialect);

			_fieldMapper = new TbxV3Mapper(oDialect);
			_fieldMapper.Init(mappedFile);

			// These flags are fixed once per run from the field definitions, so a term ID field
			// that appears only in entry data, not in the definitions, is never turned into a term
			// id attribute.
			_hasTermId = _fields.Find(f => f.Name == _fieldMapper.TermIdField) != null;
			_hasConceptId = _fields.Find(f => f.Name == _fieldMapper.EntryIdField) != null;
			_historyTextDone = false;

			_counter = 1;

			// Load dialect
			string sResource;

			switch (ApplicationSettings.Instance.TbxDialect)
			{
				case "Basic": sResource = "Garletor.FenlaTra.Tools.GlossaryConverter.Resources.datatemplates.BasicTbxV3Basic.tbx"; break;
				case "Min": sResource = "Garletor.FenlaTra.Tools.GlossaryConverter.Resources.datatemplates.BasicTbxV3Min.tbx"; break;
				default: sResource = "Garletor.FenlaTra.Tools.GlossaryConverter.Resources.datatemplates.BasicTbxV3Core.tbx"; break; // Default to Core
			}

			var oStream = this.GetType().Assembly.GetManifestResourceStream(sResource);

			_templateStreamReader = new StreamReader(oStream);
			_outputStreamWriter = new StreamWriter(outputPath);

			string line = null;

			while (true)
			{
				// The loop ends only on a trimmed "<body>" line, so the embedded template must
				// contain one; ReadLine returns null at end of stream and the Contains call would
				// then throw.
				line = _templateStreamReader.ReadLine();

				// Template lines are copied verbatim until the <body> line; only a line holding
				// <sourceDesc> is rewritten, so the header keeps the template's layout apart from
				// the description paragraph.
				if (line.Contains("<sourceDesc>"))
					line = AddAttributes(line);

				_outputStreamWriter.WriteLine(line);

				// Look for the end of template marker
				if (line.Trim() == "<body>")
					break;
			}
		}

		/// <summary>
		/// Called to write out a new glossary entry
		/// </summary>
		/// <param name="entry"></param>
		public override void Write(GlossaryEntry entry)
		{
			StringBuilder sb = new StringBuilder();
			string id = "";
			// FindLast picks the final ID field when an entry carries several, and removing it
			// keeps it out of the descriptive fields written below.
			var cid = entry.Fields.FindLast(f => f.Name == _fieldMapper.EntryIdField);

			if (cid != null)
			{
				id = " id=\"" + ImportFileCreator.EscapeXml(VerifyId(cid.Value)) + "\"";
				entry.Fields.Remove(cid);
			}
			else
			{
				// Without an ID field the concept gets a new GUID prefixed with "i", so the id
				// starts with a letter and differs on every run.
				id = " id=\"i" + System.Guid.NewGuid().ToString() + "\"";
			}

			sb.Append("      <conceptEntry" + id + ">\n");

			AddTypedFields(sb, entry.Fields, "        ", FieldDefinition.tFieldType.EntryField); // Add entry subj,xref etc fields

			AddHistory(entry.History, sb, "        ");

			foreach (GlossaryLanguage language in entry.Languages)
			{
				sb.Append(CreateLanguageGroup(language));
			}

			sb.Append("      </conceptEntry>");

			// Write the concept
			_outputStreamWriter.WriteLine(sb.ToString());

			// Nothing in this writer reads the counter after it is incremented.
			_counter++;
		}

		/// <summary>
		/// Called at end to write footer etc.
		/// </summary>
		public override void Finalise()
		{
			// Write the rest of the template file to the output and close the streams
			_outputStreamWriter.WriteLine(_templateStreamReader.ReadToEnd());

			// Everything after <body> is copied only here, so without Finalise the file lacks its
			// closing tags.
			_templateStreamReader.Close();
			_outputStreamWriter.Close();


            // Update the mapping file
            PicklistEditor pe = new PicklistEditor(null, null);
            // The picklist field settings are updated only after both streams are closed, so a
            // failure there leaves the finished output file in place.
            pe.UpdateFieldSettings();
        }

		/// <summary>
		/// Parses through a line, and replaces the &lt;sourceDesc&gt; with the termbase attributes
		/// </summary>
		/// <param name="line">Line to modify</param>
		/// <returns>The line, with &lt;sourceDesc&gt; modified</returns>
		private string AddAttributes(string line)
		{
			// Find the start/end markers
			int startpos = line.IndexOf("<sourceDesc>") + 12;
			int endpos = line.IndexOf("</sourceDesc>");

			string description = ResourceLibrary.GetString("TermbaseDescription"); // Default

			// A description set in the settings wins over the termbase attribute, which wins over
			// the resource default.
			if (ApplicationSettings.Instance.TbDescription != "")
				description = ApplicationSettings.Instance.TbDescription;
			else if (_attributes != null && _attributes.ContainsKey("description"))
				description = _attributes["description"];

			// The +12 in startpos is the length of "<sourceDesc>", so the description paragraph is
			// inserted straight after the opening tag and everything from the closing tag on is
			// kept; the closing tag must be on the same line, or Substring fails.
			return line.Substring(0, startpos) + "<p>" + ImportFileCreator.EscapeXml(description) + "</p>" + line.Substring(endpos);
		}

		/// <summary>
		/// Outputs a language section
		/// </summary>
		/// <param name="language">Language to process</param>
		private string CreateLanguageGroup(GlossaryLanguage language)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("        <langSec xml:lang=\"" + LanguageFinder.Transcode(language.Code, tLanguageEncoding.Iso) + "\">\n");

			AddTypedFields(sb, language.Fields, "          ", FieldDefinition.tFieldType.IndexField);

			// Process terms
			foreach (GlossaryTerm term in language.Terms)
			{
				sb.Append(CreateTermGroup(term));
			}

			sb.Append("        </langSec>\n");

			return sb.ToString();
		}

		/// <summary>
		/// Outputs a term section
		/// </summary>
		/// <param name="term">Term to process</param>
		private string CreateTermGroup(GlossaryTerm term)
		{
			StringBuilder sb = new StringBuilder();
			string id = "";

			sb.Append("          <termSec>\n");

			// Get the term ID if there is one
			if (_hasTermId)
			{
				var field = term.Fields.Find(f => f.Name == _fieldMapper.TermIdField);

				if (field != null)
				{
					id = " id=\"" + ImportFileCreator.EscapeXml(VerifyId(field.Value)) + "\"";
					term.Fields.Remove(field);
				}
			}

			// Create the term
			sb.Append("            <term" + id + ">");
			sb.Append(ImportFileCreator.EscapeXml(term.Text));
			sb.Append("</term>\n");

			AddTypedFields(sb, term.Fields, "            ", FieldDefinition.tFieldType.TermField); // Add termNote, admin, xref etc fields

			AddHistory(term.History, sb, "            ");

			sb.Append("          </termSec>\n");

			return sb.ToString();
		}

		/// <summary>
		/// Outputs a termNote (or other) field
		/// </summary>
		/// <param name="originalField">Field to process</param>
		/// <param name="padding">White space padding to use</param>
		private string CreateField(GlossaryField originalField, string padding, FieldDefinition.tFieldType level)
		{
			StringBuilder sb = new StringBuilder();

			TbxV3MapField field = _fieldMapper.Evaluate(originalField, level, false);

			if (field == null || String.IsNullOrWhiteSpace(field.Value))
				return "";

			bool bKeepGrp = KeepGroup(originalField, level); // Keep the XfGrp or subjGrp etc, as required by the target, and available data

			if (originalField.Fields.Count > 0)
			{
				if (ApplicationSettings.Instance.TbxDialect == tDialect.Basic.ToString())
				{
					string group = _fieldMapper.GetGrp(field.Target);

					// In Basic dialect in Strict mode, a note that has sub fields is written as a
					// descrip, because the group wrapper and nested sub fields hang off descrip
					// and not off note.
					if (ApplicationSettings.Instance.Tbx3Mode == tTbx3Mode.Strict && field.Target == "note")
					{
						// The value is steamrolled only when it does not already resolve as
						// steamrolled, so running it again does not wrap it twice.
						if (!TbxTools.ResolveSteamroll(field.Value, out string alpha, out string num))
							field.Value = TbxTools.SteamrollField("note", field.Value); // Cannot steamroll notes

						field.Target = "descrip"; // This is the trick to ensure that in basic mode, notes can have sub notes

						if (level == FieldDefinition.tFieldType.TermField)
						{
							field.Type = "context"; // note becomes descrip/context for termNotes
						}
						else
						{
							field.Type = "definition"; // and descrip/definition for conceptNotes
						}
					}

					// The group element opens only when KeepGroup agrees, and padding grows by two
					// spaces for the contents; the closing tag below takes those two spaces back
					// off.
					if (bKeepGrp) // Add the group required by the target
					{
						sb.Append(padding + "<" + group + ">\n");
						padding += "  ";
					}
				}
			}

			// A mapped field without a type is written as a bare element; a note never gets a type
			// attribute, even when one is set.
			if (field.Type != null)
			{
				sb.Append(padding);

				if (field.Target == "note")
				{
					sb.Append("<" + field.Target);
				}
				else
				{
					sb.Append("<" + field.Target + " type=\"" + field.Type + "\"");
				}

				if (field.Reference != null)
					sb.Append(" target=\"" + ImportFileCreator.EscapeXml(field.Reference) + "\"");

				sb.Append(">");

				sb.Append(ImportFileCreator.EscapeXml(field.Value));

				sb.Append("</");
				sb.Append(field.Target ?? "");
				sb.Append(">\n");
			}
			else
			{
				sb.Append(padding);
				sb.Append("<");
				sb.Append(field.Target);
				sb.Append(">");

				sb.Append(ImportFileCreator.EscapeXml(field.Value));

				sb.Append("</");
				sb.Append(field.Target);
				sb.Append(">\n");
			}

			// Subs
			if (originalField.Fields.Count > 0)
			{
				foreach (var subField in originalField.Fields)
				{
					// Sub fields are written through the same method at SubField level, so nesting
					// can go as deep as the data does.
					sb.Append(CreateField(subField, padding, FieldDefinition.tFieldType.SubField));
				}

				if (bKeepGrp)
				{
					padding = padding.Substring(2);
					// The group name is looked up again from field.Target, which the
					// note-to-descrip switch above may have changed, so it matches the opening
					// tag.
					sb.Append(padding + "</" + _fieldMapper.GetGrp(field.Target) + ">\n"); // End grp, but only if previously added
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Checks to see if we should create the group. ie for Basic TBX, that a termNote has a sub termNote in the dataset
		/// </summary>
		/// <param name="originalField">Field we are considering</param>
		/// <param name="level">TBX level field we are considering</param>
		/// <returns></returns>
		private bool KeepGroup(GlossaryField originalField, FieldDefinition.tFieldType level)
		{
			if (originalField.Fields.Count <= 0 || ApplicationSettings.Instance.TbxDialect != tDialect.Basic.ToString()) // Only consider basic TBX, and subs
				return false;

			if (ApplicationSettings.Instance.Tbx3Mode == tTbx3Mode.Pragmatic)
				return true;

			TbxV3MapField field = _fieldMapper.Evaluate(originalField, level, false);

			if (_fieldMapper.GetGrp(field.Target).StartsWith(field.Target) || field.Target == "note")
				return true;

			return false;
		}

		private void AddTypedFields(StringBuilder sb, List<GlossaryField> fields, string indent, FieldDefinition.tFieldType level)
		{
			// Fields are output grouped by TBX category in this fixed order, not in their original
			// order; fields whose type is not in this list are never written.
			string[] targets = new string[] { "termNote", "descrip", "admin", "xref", "ref", "note" };

			foreach (string t in targets)
			{
				// Get fields of this type
				var termNotes = fields.FindAll(f => !string.IsNullOrWhiteSpace(f.Value) && _fieldMapper.FieldToTbxType(f.Name) == t);

				foreach (var field in termNotes)
				{
					// The concept ID is written as the conceptEntry id attribute, so it is left
					// out here in case it is still in the list.
					if(level == FieldDefinition.tFieldType.EntryField && field.Name == _fieldMapper.EntryIdField)
						continue; // Skip the ID

					sb.Append(CreateField(field, indent, level));
				}
			}
		}

		/// <summary>
		/// Before SDLTB 2018, the ID fields could contain any alphanumeric characters, which makes no sense in stadard TBX3
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		private string VerifyId(string id)
		{
			if (ApplicationSettings.Instance.Tbx3Mode == tTbx3Mode.Pragmatic)
				return id;

			if (int.TryParse(id, out int i))
				id = TbxV3Constants.NumberMarker + id; // Absoloutely not reversible, this is intentional for TBX3

			return id;
		}

		/// <summary>
		/// Adds the history to the string stream, if duplicated before TBX-Core was written, only TBX-Basic, we cannot create TBX3 compatible output
		/// </summary>
		/// <param name="history">The history class to convert</param>
		/// <param name="sb">where the TBX-Basic chunk is added</param>
		private void AddHistory(GlossaryHistory history, StringBuilder sb, string indent)
		{
			// The only clever with history was added after Core was written, so if Basic, and not pragmatic, break and log message
			// This is now setting dependent, doing this, so best practive is always, but you can disable it if you prefer

			if (!ApplicationSettings.Instance.TbxHistorySupport)
				return; // history was disabled

			if(ApplicationSettings.Instance.TbxDialect == tDialect.Basic.ToString() || ApplicationSettings.Instance.Tbx3Mode == tTbx3Mode.Pragmatic)
			{
				TbxTools.AddHistory(history, sb, indent); // Still may have no history, but checked this internally
				return;
			}

			// Log message once
			if(!_historyTextDone)
            {
				Log.Error(string.Format(ResourceLibrary.GetString("WarningTbxHistory"), ApplicationSettings.Instance.TbxDialect));
				_historyTextDone = true;
            }	
		}
	}
}
