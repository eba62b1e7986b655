using System.Collections.Generic;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// Merges duplicate entries (same merge key, or rows of one spreadsheet entry) and the
    /// languages of an entry that stand for the same language.
    /// Languages match by name, terms by text, fields by name; what matches is merged one level
    /// down, the rest is added. A field that meets another value under its name keeps it as a
    /// variant, one level below the first value (so later merges still compare with the first
    /// value); in single mode a field keeps its first value only. FlattenEntryFields puts the
    /// variants back beside their field before the entry is written.
    /// </summary>
    public class Merger
    {
        private readonly bool _singleMode;
        private Dictionary<string, FieldDefinition> _fieldMap;
        private Dictionary<string, FieldDefinition> _languageByKey;

        public Merger(bool singleMode)
        {
            _singleMode = singleMode;
        }

        /// <summary>
        /// Merges other into entry and gives entry back. The histories keep the earliest creation
        /// and the latest modification.
        /// </summary>
        public GlossaryEntry MergeEntries(GlossaryEntry entry, GlossaryEntry other)
        {
            entry.History = MergeHistory(entry.History, other.History);
            MergeFields(entry.Fields, other.Fields);
            foreach (GlossaryLanguage language in other.Languages)
            {
                GlossaryLanguage existing = entry.Languages.Find(l => l.Name == language.Name);
                if (existing == null)
                {
                    entry.Languages.Add(language);
                }
                else
                {
                    MergeLanguage(existing, language);
                }
            }
            return entry;
        }

        /// <summary>
        /// With MergeLanguages: each language of the entry takes the name and code of the first
        /// language field with the same code (with MergeSubLanguages: the same neutral language,
        /// so en-US and en-GB become one), and languages then named alike are merged.
        /// </summary>
        public void TranslateLanguage(GlossaryEntry entry, Dictionary<string, FieldDefinition> fieldMap)
        {
            if (fieldMap != _fieldMap)
            {
                // Worked out once for the conversion's field map, not for every entry.
                _fieldMap = fieldMap;
                _languageByKey = new Dictionary<string, FieldDefinition>();
                foreach (FieldDefinition f in fieldMap.Values.Where(f => f.FieldType == FieldDefinition.tFieldType.Language))
                {
                    string languageKey = LanguageKey(f.LanguageCode);
                    if (languageKey != null && !_languageByKey.ContainsKey(languageKey))
                    {
                        _languageByKey[languageKey] = f;
                    }
                }
            }
            var merged = new List<GlossaryLanguage>();
            foreach (GlossaryLanguage language in entry.Languages)
            {
                string key = LanguageKey(language.Code);
                if (key != null && _languageByKey.TryGetValue(key, out FieldDefinition definition))
                {
                    language.Name = definition.Name;
                    language.Code = definition.LanguageCode;
                }
                GlossaryLanguage first = merged.Find(l => l.Name == language.Name);
                if (first == null)
                {
                    merged.Add(language);
                }
                else
                {
                    MergeLanguage(first, language);
                }
            }
            entry.Languages.Clear();
            entry.Languages.AddRange(merged);
        }

        /// <summary>
        /// The code languages are told apart by when merging them: upper case, and the neutral
        /// language's with MergeSubLanguages; null for no code.
        /// </summary>
        internal static string LanguageKey(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }
            if (ApplicationSettings.Instance.MergeSubLanguages)
            {
                code = LanguageFinder.GetNeutralLanguage(code) ?? code;
            }
            return code.ToUpperInvariant();
        }

        /// <summary>
        /// Lifts the variants a merge left below a field of the same name up beside it, on every
        /// level of the entry; unless AllowRedundantFields is set, a field that repeats name and
        /// value of one before it is dropped.
        /// </summary>
        public static void FlattenEntryFields(GlossaryEntry entry)
        {
            bool keepRedundant = ApplicationSettings.Instance.AllowRedundantFields;
            Flatten(entry.Fields, keepRedundant);
            foreach (GlossaryLanguage language in entry.Languages)
            {
                Flatten(language.Fields, keepRedundant);
                foreach (GlossaryTerm term in language.Terms)
                {
                    Flatten(term.Fields, keepRedundant);
                }
            }
        }

        private static void Flatten(List<GlossaryField> fields, bool keepRedundant)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                GlossaryField field = fields[i];
                List<GlossaryField> variants = field.Fields.FindAll(f => f.Name == field.Name);
                field.Fields.RemoveAll(f => f.Name == field.Name);
                fields.InsertRange(i + 1, variants);
                Flatten(field.Fields, keepRedundant);
                if (!keepRedundant && fields.Take(i).Any(f => f.Name == field.Name && f.Value == field.Value))
                {
                    fields.RemoveAt(i--);
                }
            }
        }

        private void MergeLanguage(GlossaryLanguage language, GlossaryLanguage other)
        {
            MergeFields(language.Fields, other.Fields);
            foreach (GlossaryTerm term in other.Terms)
            {
                GlossaryTerm existing = language.Terms.Find(t => t.Text == term.Text);
                if (existing == null)
                {
                    language.Terms.Add(term);
                }
                else
                {
                    existing.History = MergeHistory(existing.History, term.History);
                    MergeFields(existing.Fields, term.Fields);
                }
            }
        }

        private void MergeFields(List<GlossaryField> fields, List<GlossaryField> others)
        {
            foreach (GlossaryField other in others)
            {
                GlossaryField field = fields.Find(f => f.Name == other.Name && f.Value == other.Value) ?? fields.Find(f => f.Name == other.Name);
                if (field == null)
                {
                    fields.Add(other);
                    continue;
                }
                if (field.Value != other.Value)
                {
                    if (_singleMode)
                    {
                        continue;
                    }
                    GlossaryField variant = field.Fields.Find(f => f.Name == other.Name && f.Value == other.Value);
                    if (variant == null)
                    {
                        field.Fields.Add(other);
                        continue;
                    }
                    field = variant;
                }
                MergeFields(field.Fields, other.Fields);
            }
        }

        private static GlossaryHistory MergeHistory(GlossaryHistory history, GlossaryHistory other)
        {
            if (history == null || other == null || history == other)
            {
                return history ?? other;
            }
            HistoryTools.MergeHistory(ref history, ref other);
            return history;
        }
    }
}
