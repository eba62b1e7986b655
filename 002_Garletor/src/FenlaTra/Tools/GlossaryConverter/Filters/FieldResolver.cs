using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Reconciles the fields a reader found in its file with the saved field definitions: a
    /// field saved under the same name (any case), a language else one saved with its code, takes
    /// the saved Ignore choice and, where the file does not tell them, its level, content and
    /// language. Names stay as in the file, since readers find their fields by them. Fields the
    /// settings do not know stay undefined unless the file defines them (IgnoreUnknownFields drops
    /// those). A language without code takes the code of the language its name names, and a
    /// language without language name the English name of its code (its own name when unknown).
    /// When a field is still undefined, a language lacks its code, none is a language, or
    /// AlwaysShowFieldsDialog is set, the field dialog is raised for the input.
    /// </summary>
    public class FieldResolver
    {
        private static readonly Regex _blanks = new Regex(@"[\s\p{Cc}]+");

        /// <summary>
        /// A field or language name as used in every file: control characters and line breaks
        /// become spaces, runs of blanks one space, no blanks around.
        /// </summary>
        public static string MakeNameSafe(string name)
        {
            return name == null ? "" : _blanks.Replace(name, " ").Trim();
        }

        /// <summary>
        /// MakeNameSafe for a spreadsheet header that may begin with a tag such as ">>L<<"; the
        /// tag is kept. Gives "" when no name is left.
        /// </summary>
        public static string MakeTaggedNameSafe(string header)
        {
            int pos = header != null && header.StartsWith(">>") ? header.IndexOf("<<", 2) : -1;
            if (pos < 0)
            {
                return MakeNameSafe(header);
            }
            string name = MakeNameSafe(header.Substring(pos + 2));
            return name == "" ? "" : header.Substring(0, pos + 2) + name;
        }

        public void ResolveFields(ref List<FieldDefinition> fields, IFilter filter)
        {
            var saved = ApplicationSettings.Instance.FieldDefinitions;
            foreach (FieldDefinition field in fields)
            {
                FieldDefinition known = saved.FirstOrDefault(s => string.Equals(s.Name, field.Name, StringComparison.OrdinalIgnoreCase)
                    && (s.FieldType == field.FieldType || !field.IsDefined))
                    // A language the file names by its code (TBX, TMX) is saved under its language name.
                    ?? (field.FieldType != FieldDefinition.tFieldType.Language ? null : saved.FirstOrDefault(s => s.FieldType == field.FieldType
                    && string.Equals(s.LanguageCode, string.IsNullOrEmpty(field.LanguageCode) ? field.Name : field.LanguageCode, StringComparison.OrdinalIgnoreCase)));
                bool fileTells = field.IsDefined && (field.FieldType == FieldDefinition.tFieldType.Language ? filter.KnowsLanguages : filter.KnowsFields);
                if (known != null)
                {
                    field.Ignore |= known.Ignore;
                    if (!fileTells)
                    {
                        field.FieldType = known.FieldType;
                        field.FieldContent = known.FieldContent;
                        if (field.PicklistValues.Count == 0)
                        {
                            field.PicklistValues.AddRange(known.PicklistValues);
                        }
                    }
                    if (field.FieldType == FieldDefinition.tFieldType.Language && string.IsNullOrEmpty(field.LanguageCode))
                    {
                        field.LanguageCode = known.LanguageCode;
                    }
                    if (field.FieldType == FieldDefinition.tFieldType.Language && string.IsNullOrEmpty(field.LanguageName))
                    {
                        field.LanguageName = known.LanguageName;
                    }
                }
                else if (ApplicationSettings.Instance.IgnoreUnknownFields && !field.IsDefined)
                {
                    field.Ignore = true;
                }

                if (field.FieldType == FieldDefinition.tFieldType.Language)
                {
                    // The code is taken from a name that names a language, e.g. "German".
                    var info = LanguageFinder.GetInfo(string.IsNullOrEmpty(field.LanguageCode) ? field.Name : field.LanguageCode);
                    if (string.IsNullOrEmpty(field.LanguageCode) && info != null)
                    {
                        field.LanguageCode = info.LanguageCode;
                    }
                    if (string.IsNullOrEmpty(field.LanguageName))
                    {
                        field.LanguageName = info?.EnglishName ?? field.Name;
                    }
                }
            }

            if (ApplicationSettings.Instance.AlwaysShowFieldsDialog || !fields.Exists(f => f.IsAvailableLanguage)
                || fields.Exists(f => !f.Ignore && (!f.IsDefined || f.IsIncompleteLanguage)))
            {
                fields = AskFields(fields, filter);
            }
        }

        /// <summary>
        /// Raises the field dialog for this input where the main window exists, and gives back the
        /// definitions it returns. A cancelled dialog stops the conversion.
        /// </summary>
        private static List<FieldDefinition> AskFields(List<FieldDefinition> fields, IFilter filter)
        {
            if (MainWindow.Instance == null)
            {
                return fields;
            }
            var settings = new FieldDialogSettings(filter, fields, fields);
            var item = new UiHandlerItem("FieldDialog", settings, true);
            MainWindow.Instance.ProcessUiItem(item);
            if (!(item.Result is bool ok && ok) || settings.Definitions == null)
            {
                throw new ConversionCancelledException();
            }
            // The field list sorts its rows when it closes; readers that step through their fields
            // by position keep the input's order, with the fields added in the dialog last.
            var definitions = settings.Definitions.ToList();
            return fields.FindAll(definitions.Contains).Concat(definitions.Except(fields)).ToList();
        }
    }
}
