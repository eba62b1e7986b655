/*
 * Checks converted entries against the field definitions a termbase has and collects readable
 * warnings for each input. A caller names the input with SetGroup, passes each of its entries to
 * VerifyEntry, and at the end reads Warnings and may append them to a log with WriteWarnings. The
 * current group's list and the entry counter are the state all checks share, so SetGroup must come
 * before the entries of each input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// Collects, per input file (group), what a termbase will not take as it is: fields at a level
    /// or under a name the termbase does not define, languages it does not define, empty terms,
    /// and values that do not fit a field's content (picklist, number, date, yes/no).
    /// </summary>
    public class FieldVerifier
    {
        private readonly List<FieldDefinition> _fields;
        /// <summary>
        /// Maps each group name to its warnings; the group "" exists from construction, so entries
        /// verified before any SetGroup land there.
        /// </summary>
        private readonly Dictionary<string, List<string>> _warnings = new Dictionary<string, List<string>>();
        private List<string> _group;
        private int _entry;

        public FieldVerifier(List<FieldDefinition> fields)
        {
            // Ignored fields are left out, so a value in an ignored field is reported as not
            // defined.
            _fields = fields.FindAll(f => !f.Ignore);
            SetGroup("");
        }

        public void SetGroup(string name)
        {
            // Calling SetGroup again with a known name keeps adding to its list, but the entry
            // count restarts, so the next entry is numbered 1.
            if (!_warnings.TryGetValue(name, out _group))
            {
                _group = new List<string>();
                _warnings[name] = _group;
            }
            _entry = 0;
        }

        public void VerifyEntry(GlossaryEntry entry)
        {
            _entry++;
            VerifyFields(entry.Fields, FieldDefinition.tFieldType.EntryField, "");
            foreach (GlossaryLanguage language in entry.Languages)
            {
                // Languages are matched by field name, exactly and with case; an undefined
                // language is reported once and its index fields and terms are not checked.
                if (!_fields.Exists(f => f.FieldType == FieldDefinition.tFieldType.Language && f.Name == language.Name))
                {
                    Add("", "language '" + language.Name + "' is not defined");
                    continue;
                }
                VerifyFields(language.Fields, FieldDefinition.tFieldType.IndexField, language.Name + ": ");
                foreach (GlossaryTerm term in language.Terms)
                {
                    // An empty term is reported, and its fields are still checked.
                    if (string.IsNullOrWhiteSpace(term.Text))
                    {
                        Add(language.Name + ": ", "empty term");
                    }
                    VerifyFields(term.Fields, FieldDefinition.tFieldType.TermField, language.Name + " '" + term.Text + "': ");
                }
            }
        }

        private void VerifyFields(List<GlossaryField> fields, FieldDefinition.tFieldType level, string where)
        {
            foreach (GlossaryField field in fields)
            {
                // Names match exactly and with case, at the given level only; for example, a term
                // field "Note" missing at term level in the second entry gives "Entry 2: English
                // 'cat': field 'Note' is not defined at TermField level".
                FieldDefinition definition = _fields.Find(f => f.Name == field.Name && f.FieldType == level);
                if (definition == null)
                {
                    Add(where, "field '" + field.Name + "' is not defined at " + level + " level");
                }
                else if (!Fits(definition, field.Value ?? ""))
                {
                    Add(where, "value '" + field.Value + "' does not fit field '" + field.Name + "' (" + definition.FieldContent + ")");
                }
            }
        }

        private static bool Fits(FieldDefinition definition, string value)
        {
            switch (definition.FieldContent)
            {
                case FieldDefinition.tFieldContent.Picklist:
                    // A picklist with no values accepts any value.
                    return definition.PicklistValues.Count == 0 || definition.PicklistValues.Contains(value);
                case FieldDefinition.tFieldContent.Number:
                    // Tried with the invariant culture first, then with the current one.
                    return double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out _) || double.TryParse(value, out _);
                case FieldDefinition.tFieldContent.Date:
                    return DateTime.TryParse(value, out _);
                case FieldDefinition.tFieldContent.Bool:
                    // Case and surrounding spaces are ignored, so " Yes " fits.
                    return new[] { "true", "false", "yes", "no", "1", "0" }.Contains(value.Trim().ToLowerInvariant());
                default:
                    return true;
            }
        }

        private void Add(string where, string text)
        {
            _group.Add("Entry " + _entry + ": " + where + text);
        }

        /// <summary>
        /// The irregularities by group; groups without any are left out.
        /// </summary>
        public Dictionary<string, List<string>> Warnings()
        {
            // Empty groups, such as "" when SetGroup was called before any entry, are dropped.
            return _warnings.Where(w => w.Value.Count > 0).ToDictionary(w => w.Key, w => w.Value);
        }

        /// <summary>
        /// Appends the irregularities to the log file at path, group by group.
        /// </summary>
        public void WriteWarnings(string path, Dictionary<string, List<string>> warnings)
        {
            var text = new StringBuilder();
            foreach (var group in warnings)
            {
                // Each group gets a blank line and a "name:" heading, with its warnings indented
                // by a tab.
                text.AppendLine().AppendLine(group.Key + ":");
                foreach (string warning in group.Value)
                {
                    text.AppendLine("\t" + warning);
                }
            }
            File.AppendAllText(path, text.ToString(), Encoding.UTF8);
        }
    }
}
