using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// First pass of a conversion: opens every input, gathers its fields, attributes and entry
    /// count, and merges the fields of all inputs. Each reader resolves its fields, through the
    /// field dialog where needed (FieldResolver); a cancelled dialog cancels the conversion.
    /// </summary>
    public class FieldReader
    {
        public delegate void StartAnalysisHandler(string fileName);

        public event StartAnalysisHandler StartAnalysis;

        /// <summary>
        /// Field names (any case) to the spelling of the fields being converted; for FixFieldNames.
        /// </summary>
        private static Dictionary<string, string> _names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public List<FieldDefinition> Fields { get; private set; } = new List<FieldDefinition>();

        /// <summary>
        /// Field names, and the codes of the languages, to their definitions.
        /// </summary>
        public Dictionary<string, FieldDefinition> FieldMap { get; } = new Dictionary<string, FieldDefinition>();

        public Dictionary<string, string> Attributes { get; private set; } = new Dictionary<string, string>();

        public int Entries { get; private set; }

        public int ProgressSteps { get; private set; }

        /// <summary>
        /// False when the user cancelled the field dialog.
        /// </summary>
        public bool Read(List<IFilter> filters, List<string> paths)
        {
            for (int i = 0; i < filters.Count; i++)
            {
                StartAnalysis?.Invoke(Path.GetFileName(paths[i]));
                filters[i].Reader.Initialise(paths[i]);
            }
            List<FieldDefinition> allFields;
            try
            {
                allFields = ReadFields(filters);
            }
            catch (ConversionCancelledException)
            {
                return false;
            }

            var saved = ApplicationSettings.Instance.FieldDefinitions;
            var newFields = allFields.FindAll(f => f.IsDefined && !saved.Any(s => s.Name == f.Name && s.FieldType == f.FieldType));
            if (newFields.Count > 0 && MainWindow.Instance != null)
            {
                MainWindow.Instance.ProcessUiItem(new UiHandlerItem("AddFields", newFields.ConvertAll(f => new FieldDefinition(f)), true));
            }

            Fields = allFields.FindAll(f => !f.Ignore);
            foreach (FieldDefinition field in Fields)
            {
                if (!FieldMap.ContainsKey(field.Name))
                {
                    FieldMap[field.Name] = field;
                }
            }
            foreach (FieldDefinition language in Fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language && !string.IsNullOrEmpty(f.LanguageCode)))
            {
                if (!FieldMap.ContainsKey(language.LanguageCode))
                {
                    FieldMap[language.LanguageCode] = language;
                }
            }
            if (ApplicationSettings.Instance.MergeFiles && ApplicationSettings.Instance.MergeLanguages)
            {
                // The languages merged into the first one of their code are not written.
                var keys = new HashSet<string>();
                Fields.RemoveAll(f => f.FieldType == FieldDefinition.tFieldType.Language && Merger.LanguageKey(f.LanguageCode) is string key && !keys.Add(key));
            }
            _names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (FieldDefinition field in Fields)
            {
                if (!_names.ContainsKey(field.Name))
                {
                    _names[field.Name] = field.Name;
                }
            }
            PicklistEditor.InitPicklists(Fields);
            return true;
        }

        /// <summary>
        /// The fields of all inputs, each once (same name in any case and same level); sub-fields
        /// and picklist values of repeats are added to the first. Also counts entries and collects
        /// the attributes (the first input's value wins).
        /// </summary>
        private List<FieldDefinition> ReadFields(List<IFilter> filters)
        {
            var result = new List<FieldDefinition>();
            Entries = 0;
            ProgressSteps = 0;
            Attributes = new Dictionary<string, string>();
            foreach (IFilter filter in filters)
            {
                IEntryReader reader = filter.Reader;
                foreach (FieldDefinition field in reader.GetFields(filter))
                {
                    FieldDefinition found = result.Find(f => string.Equals(f.Name, field.Name, StringComparison.OrdinalIgnoreCase) && f.FieldType == field.FieldType);
                    if (found == null)
                    {
                        result.Add(field);
                        continue;
                    }
                    found.SubFields.AddRange(field.SubFields.Where(s => !found.SubFields.Exists(e => e.Name == s.Name)));
                    found.PicklistValues.AddRange(field.PicklistValues.Except(found.PicklistValues).ToList());
                }
                Entries += reader.GetEntryNumber();
                ProgressSteps += reader.GetProgressSteps();
                foreach (var attribute in reader.GetAttributes())
                {
                    if (!Attributes.ContainsKey(attribute.Key))
                    {
                        Attributes[attribute.Key] = attribute.Value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gives the fields and languages of an entry the spelling of the fields being converted.
        /// </summary>
        public static void FixFieldNames(GlossaryEntry entry)
        {
            FixNames(entry.Fields);
            foreach (GlossaryLanguage language in entry.Languages)
            {
                if (language.Name != null && _names.TryGetValue(language.Name, out string name))
                {
                    language.Name = name;
                }
                FixNames(language.Fields);
                foreach (GlossaryTerm term in language.Terms)
                {
                    FixNames(term.Fields);
                }
            }
        }

        private static void FixNames(List<GlossaryField> fields)
        {
            foreach (GlossaryField field in fields)
            {
                if (field.Name != null && _names.TryGetValue(field.Name, out string name))
                {
                    field.Name = name;
                }
                FixNames(field.Fields);
            }
        }

        /// <summary>
        /// The saved definitions with those of the field dialog in place of the saved ones of the
        /// same names (copies, in the saved order; new names at the end).
        /// </summary>
        public static List<FieldDefinition> MergeFields(List<FieldDefinition> saved, IEnumerable<FieldDefinition> dialog)
        {
            var result = new List<FieldDefinition>();
            var pending = dialog.ToList();
            foreach (FieldDefinition field in saved)
            {
                var replacing = pending.FindAll(d => string.Equals(d.Name, field.Name, StringComparison.OrdinalIgnoreCase));
                if (replacing.Count > 0)
                {
                    result.AddRange(replacing.ConvertAll(d => new FieldDefinition(d)));
                    pending.RemoveAll(replacing.Contains);
                }
                else if (!dialog.Any(d => string.Equals(d.Name, field.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    result.Add(field);
                }
            }
            result.AddRange(pending.ConvertAll(d => new FieldDefinition(d)));
            return result;
        }
    }
}
