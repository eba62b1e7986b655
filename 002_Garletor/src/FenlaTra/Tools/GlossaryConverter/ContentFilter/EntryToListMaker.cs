using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter
{
	/// <summary>
	/// Creates a dictionary with all fields in an entry
	/// While this could be directly used in conditions, it's not a convenient way to manipulate data among the way.
	/// This also split multi valued fields into separate objects
	/// </summary>
	public static class EntryToListMaker
	{
		/// <summary>
		/// Flattens an entry into name-to-values pairs. Language keys are "Language.Field", term
		/// keys are "Language.Term.Field", and a multi-valued field collects every value under one
		/// key.
		/// </summary>
		public static Dictionary<string, List<string>> EntryAsList(GlossaryEntry entry)
		{
			// Default to case insencitive key
			// This must be done, since some formats "gets creative" with alos terminology.
			Dictionary<string, List<string>> entryAsList = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

			AddHistory(entry.History, entryAsList);
			foreach (var field in entry.Fields)
			{
				AddField(entryAsList, field.Name, field);
			}

			foreach(var language in entry.Languages)
			{
				AddLanguage(entryAsList, language);
			}

			return entryAsList;
		}

        /// <summary>
        /// The prefix keeps term history apart from entry history. For example,
        /// "English.Term.CreationDate" versus "CreationDate".
        /// </summary>
        public static void AddHistory(GlossaryHistory history, Dictionary<string, List<string>> entryAsList, string prefix = "")
        {
            if (history == null)
            {
                return;
            }
            AddField(entryAsList, prefix + "CreationDate", new GlossaryField("CreationDate", history.CreationDate));
            AddField(entryAsList, prefix + "ModificationDate", new GlossaryField("ModificationDate", history.ModificationDate));
            AddField(entryAsList, prefix + "CreationName", new GlossaryField("CreationName", history.CreationName));
            AddField(entryAsList, prefix + "ModificationName", new GlossaryField("ModificationName", history.ModificationName));
        }
        public static Dictionary<string, List<string>> FieldsAsList(List<FieldDefinition> fields)
        {
            // Dummy entry created to be able to reuse all code for creating keys for all fields
            // This is needed to verify that the filter only contains valid fields
            GlossaryEntry dummyEntry = EntryFilter.CreateDummyEntry(fields);
            return EntryAsList(dummyEntry);
        }

        /// <summary>
        /// Empty values are skipped, so an empty field counts as absent. A filter on *none*
        /// therefore matches it.
        /// </summary>
        private static void AddField(Dictionary<string, List<string>> entryAsList, string name, GlossaryField field)
		{
			if (field.Value == "")
			{ 
				// Do not index empty fields;
				return;
			}

			if (!entryAsList.ContainsKey(name))
			{
				entryAsList.Add(name, new List<string>());
			}
			entryAsList[name].Add(field.Value);
		}

		private static void AddLanguage(Dictionary<string, List<string>> entryAsList, GlossaryLanguage language)
		{
			foreach (var field in language.Fields)
			{
				AddField(entryAsList, language.Name + "." + field.Name, field);
			}

			foreach (var term in language.Terms)
			{
				AddTerm(entryAsList, language.Name ,term);
			}
		}

		/// <summary>
		/// Term text is always added, even when it is empty, unlike other fields. Every term of the
		/// language goes under the same key.
		/// </summary>
		private static void AddTerm(Dictionary<string, List<string>> entryAsList, string languageName, GlossaryTerm term)
		{
			var name = languageName + ".Term";
			if (!entryAsList.Keys.Contains(name))
			{
				entryAsList.Add(name, new List<string>());
			}
			entryAsList[name].Add(term.Text);

            AddHistory(term.History, entryAsList, $"{languageName}.Term.");

			foreach (var field in term.Fields)
			{
				AddField(entryAsList, $"{languageName}.Term.{field.Name}", field);
			}
		}
	}
}
