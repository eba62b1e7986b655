/*
 * Carries creation and modification names and dates between glossary entries or terms and four
 * reserved spreadsheet columns. All four Add methods return at once when the ExcelHistorySupport
 * setting is off. AddHistoryFields adds the column definitions and AddHistoryContent fills an
 * entry's field values from its history. AddEntryHistory reads those values back from a row by
 * header position, and AddTermHistory stores one term value. Values that are missing are replaced
 * by defaults, and dates are normalised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	class ExcelHistory
	{
		/// <summary>
		/// AddTermHistory ties the tags to creation name (_H_CN), creation date (_H_CD),
		/// modification name (_H_MN) and modification date (_H_MD); a tag ending in "D" is treated
		/// as a date throughout.
		/// </summary>
		public static string[] _historyTags = new string[] { "_H_CN", "_H_CD", "_H_MN", "_H_MD" };

		public static void AddHistoryFields(List<FieldDefinition> fields)
		{
			if (!ApplicationSettings.Instance.ExcelHistorySupport)
			{
				// we do not support history fields
				return;
			}


			// Each tag gets an entry-level and a term-level definition, inserted at the front, so
			// the list ends up starting MD entry, MD term, MN entry, MN term, CD entry, CD term,
			// CN entry, CN term, then the original fields.
			foreach (string tag in _historyTags)
			{
				FieldDefinition history = new FieldDefinition(tag);

				history.FieldType = FieldDefinition.tFieldType.TermField;
				history.FieldContent = FieldDefinition.tFieldContent.Text;

				fields.Insert(0, history);

				// A separate object is needed so the entry definition does not overwrite the
				// FieldType of the term definition just inserted.
				history = new FieldDefinition(tag); // copy
				history.FieldType = FieldDefinition.tFieldType.EntryField;
				history.FieldContent = FieldDefinition.tFieldContent.Text;
				fields.Insert(0, history);
			}

		}

		public static void AddHistoryContent(GlossaryHistory history, List<GlossaryField> fields)
		{
			if (!ApplicationSettings.Instance.ExcelHistorySupport || history == null)
			{
				// we do not support history fields
				return;
			}

			// Once any "_H_" field exists, each of the four names must be present, because the
			// result of Find is used without a null check.
			if (fields.Any(f => f.Name.StartsWith("_H_")))
			{
				// some history fields are defined as entry fields, we make sure the content is inserted correctly
				string existing;

				// use names as entry fields can be generic - a name could be part of a field name though - and should not be trimmed
				existing = fields.Find(f => f.Name == "_H_CN").Value;

				// New text is appended after a separator unless the value is empty or already ends
				// with one; with separator "|", "Ann" plus "Bo" gives "Ann|Bo".
				if (!string.IsNullOrEmpty(existing) && !existing.EndsWith(ApplicationSettings.Instance.SynonymSeparator))
				{
					existing += ApplicationSettings.Instance.SynonymSeparator;
				}

				fields.Find(f => f.Name == "_H_CN").Value = existing + history.CreationName;


				existing = fields.Find(f => f.Name == "_H_CD").Value;

				if (!string.IsNullOrEmpty(existing) && !existing.EndsWith(ApplicationSettings.Instance.SynonymSeparator))
				{
					existing += ApplicationSettings.Instance.SynonymSeparator;
				}

				fields.Find(f => f.Name == "_H_CD").Value = existing + history.CreationDate;


				existing = fields.Find(f => f.Name == "_H_MN").Value;

				if (!string.IsNullOrEmpty(existing) && !existing.EndsWith(ApplicationSettings.Instance.SynonymSeparator))
				{
					existing += ApplicationSettings.Instance.SynonymSeparator;
				}

				fields.Find(f => f.Name == "_H_MN").Value = existing + history.ModificationName;


				existing = fields.Find(f => f.Name == "_H_MD").Value;

				if (!string.IsNullOrEmpty(existing) && !existing.EndsWith(ApplicationSettings.Instance.SynonymSeparator))
				{
					existing += ApplicationSettings.Instance.SynonymSeparator;
				}

				fields.Find(f => f.Name == "_H_MD").Value = existing + history.ModificationDate;

			}
			else
			{

				// Front insertion reverses the order, leaving _H_MD, _H_MN, _H_CD, _H_CN ahead of
				// the other fields.
				fields.Insert(0, new GlossaryField("_H_CN", history.CreationName));
				fields.Insert(0, new GlossaryField("_H_CD", history.CreationDate));
				fields.Insert(0, new GlossaryField("_H_MN", history.ModificationName));
				fields.Insert(0, new GlossaryField("_H_MD", history.ModificationDate));
			}
		}


		public static void AddEntryHistory(GlossaryEntry entry, List<string> fieldValues, List<FieldDefinition> headers)
		{
			if (!ApplicationSettings.Instance.ExcelHistorySupport)
			{
				// we do not support history fields
				return;
			}

			// A new history is created so the four assignments below always have a target.
			if (entry.History == null)
			{
				entry.History = new GlossaryHistory();
			}

			entry.History.CreationDate = GetHistoryValue(fieldValues, "_H_CD", FieldDefinition.tFieldType.EntryField, headers);
			entry.History.CreationName = GetHistoryValue(fieldValues, "_H_CN", FieldDefinition.tFieldType.EntryField, headers);

			entry.History.ModificationDate = GetHistoryValue(fieldValues, "_H_MD", FieldDefinition.tFieldType.EntryField, headers);
			entry.History.ModificationName = GetHistoryValue(fieldValues, "_H_MN", FieldDefinition.tFieldType.EntryField, headers);
		}

		/// <summary>
		/// fieldValues must be aligned by index with headers. Only the first header matching both
		/// name and type is used. A date that parses, first in the current culture and then in
		/// en-US, is rewritten as yyyy-MM-ddTHH:mm:ss; otherwise the raw text is kept.
		/// </summary>
		private static string GetHistoryValue(List<string> fieldValues, string name, FieldDefinition.tFieldType type, List<FieldDefinition> headers)
		{
			string result = null;

			for (int n = 0; n < headers.Count; n++)
			{
				FieldDefinition field = headers[n];

				if (field.Name == name && field.FieldType == type)
				{
					result = fieldValues[n];

					if (!name.EndsWith("D"))
					{
						// not date field
						break;
					}

					// handle date fields
					if (DateTime.TryParse(fieldValues[n], out DateTime parsed))
					{
						result = parsed.ToString("yyyy-MM-ddTHH:mm:ss");
						break;
					}


					// culture code may not match in mixed-language application
					System.Globalization.CultureInfo enUS = new System.Globalization.CultureInfo("en-US");

					if (DateTime.TryParse(fieldValues[n], enUS, System.Globalization.DateTimeStyles.None, out parsed))
					{
						result = parsed.ToString("yyyy-MM-ddTHH:mm:ss");
						break;
					}

					break;
				}
			}



			// Only a missing column or a null cell falls back to the default; an empty string is
			// kept as it is.
			if (result == null)
			{
				result = GetDefaultValue(name);
			}

			return result;
		}

		public static string GetDefaultValue(string name)
		{
			if (name.EndsWith("D"))
			{
				return HistoryTools.GetDefaultDate();
			}
			else
			{
				return HistoryTools.GetDefaultName();
			}
		}

		public static bool IsHistory(string name)
		{
			// The match is exact and case-sensitive, so "_h_cn" is not a history tag.
			return _historyTags.Contains(name);
		}

		public static void AddTermHistory(GlossaryTerm term, string name, string value)
		{
			if (!ApplicationSettings.Instance.ExcelHistorySupport)
			{
				// we do not support history fields
				return;
			}

			// The history is created even when the name matches none of the cases below, which
			// then leave it empty.
			if (term.History == null)
			{
				term.History = new GlossaryHistory();
			}

			switch (name)
			{
				case "_H_CD":
					term.History.CreationDate = value;
					break;

				case "_H_CN":
					term.History.CreationName = value;
					break;

				case "_H_MD":
					term.History.ModificationDate = value;
					break;

				case "_H_MN":
					term.History.ModificationName = value;
					break;
			}

		}

		public static List<FieldDefinition> GetHistoryFields(List<FieldDefinition> allFields)
		{
			List<FieldDefinition> history = allFields.FindAll(f => IsHistory(f.Name));

			// FieldDefinition is a class, so these changes also apply to the same objects inside
			// allFields.
			foreach (FieldDefinition field in history)
			{
				field.FieldContent = FieldDefinition.tFieldContent.Text;
				field.Ignore = true;
			}

			return history;
		}

		public static List<FieldDefinition> GetNonHistoryFields(List<FieldDefinition> allFields)
		{
			return allFields.FindAll(f => !IsHistory(f.Name));
		}
	}
}
