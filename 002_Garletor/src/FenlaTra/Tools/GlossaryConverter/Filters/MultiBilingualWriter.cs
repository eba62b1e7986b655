/*
 * Fans one stream of glossary entries out to several bilingual writers of type T, one writer per
 * source/target language pair. Initialise picks the pair through GetLanguages. GetLanguages reads
 * it from command-line settings, asks the user, or takes the first two languages. A wildcard on
 * either side expands into every matching language field. Each pair gets its own T, built with the
 * (source, target) constructor, and its own output file when wildcards or forced bilingual output
 * apply. Write hands every entry to each writer, and Finalise finalises them in the order they
 * were created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Properties;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;
using System.IO;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    internal class MultiBilingualWriter<T> : BilingualWriterBase where T : new()
    {
        /// <summary>
        /// InitWriter fills this list during Initialise, and Write and Finalise walk it in that
        /// same order.
        /// </summary>
        private List<IEntryWriter> _writers;
        /// <summary>
        /// Maps each usable language field name to its language code. InitWriter reads it to build
        /// file name suffixes, and the Initialise loops use it to skip language fields that
        /// GetLanguages left out.
        /// </summary>
        private Dictionary<string, string> _languageMap;

        private string _all = ApplicationSettings.WildcardAll;

        public bool AddFields { get; set; }

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);
            
            _languageMap = new Dictionary<string, string>();            
            // This call must run before the writer loops, because it fills _languageMap and sets
            // the _source and _target values that they test.
            GetLanguages(ref _source, ref _target);
            
            _writers = new List<IEntryWriter>();
            if (_source == _all)
            {
                // With a wildcard source, every usable language becomes a source except the chosen
                // target. If the target is also the wildcard, no language is excluded here, and
                // InitWritersForSource instead drops the pair whose target equals its source.
                foreach (FieldDefinition f in _fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language && _languageMap.ContainsKey(f.Name) && (f.Name != _target || _target == _all)))
                {
                    InitWritersForSource(f.Name, outputPath, fields, attributes);
                }
            }
            else
            {
                InitWritersForSource(_source, outputPath, fields, attributes);
            }
        }

        private void InitWritersForSource(string source, string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            if (_target == _all)
            {
                // Pairs the source with every other usable language, so a source never targets
                // itself.
                foreach (FieldDefinition f in _fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language && _languageMap.ContainsKey(f.Name) && f.Name != source))
                {
                    InitWriter(source, f.Name, outputPath, fields, attributes);
                }
            }
            else
            {
                InitWriter(source, _target, outputPath, fields, attributes);
            }
        }

        private void InitWriter(string source, string target, string outputPath,  List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            IEntryWriter bilingualWriter = GetObject<T>(source, target) as IEntryWriter;
            
            // One output path may produce several files here, so the language codes go into the
            // name. For "out.xlsx" with codes "en" and "de", the path becomes "out_en_de.xlsx" in
            // the same folder.
            if (_source == _all || _target == _all || ApplicationSettings.Instance.ForceBilingual)
            {
                outputPath = Path.Combine(Path.GetDirectoryName(outputPath), Path.GetFileNameWithoutExtension(outputPath) + "_" + _languageMap[source] + "_" + _languageMap[target] + Path.GetExtension(outputPath));
                Log.Info(ResourceLibrary.GetString("main_out") + ": " + outputPath, true);
            }
            bilingualWriter.Initialise(outputPath, fields, attributes);
            _writers.Add(bilingualWriter);

        }

        public override void Write(GlossaryEntry entry)
        {
            // The entry is serialized once so that, under forced bilingual output, each writer
            // trims its own fresh copy. The shared entry stays untouched for the next writer.
            string xml = entry.Serialize();
            foreach (IEntryWriter ew in _writers)
            {
                GlossaryEntry e = entry;
                if (ApplicationSettings.Instance.ForceBilingual)
                {
                    e = GlossaryEntry.DeSerialize(xml);
                    List<GlossaryLanguage> languages = e.Languages.FindAll(l => l.Name == ew.Source || l.Name == ew.Target);
                    // An entry that lacks either language of this writer's pair, or holds one of
                    // them twice, is not written to that writer.
                    if (languages.Count != 2) continue;
                    
                    e.Languages.Clear();
                    e.Languages.AddRange(languages);
                }
                ew.Write(e);
            }
        }

        public override void Finalise()
        {
            // _writers is null when Initialise never ran or threw before creating the list.
            if (_writers?.Count > 0)
            {
                foreach (IEntryWriter ew in _writers)
                {
                    MainWindow.ProgressReporter.SetProgressMessage(string.Format(ResourceLibrary.GetString("FinalisingFile"), Path.GetFileName(ew.OutputPath)));
                    ew.Finalise();
                }
            }
        }

        private void GetLanguages(ref string source, ref string target)
        {
            List<FieldDefinition> languages = _fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language).FindAll(f => !f.Blocked);
            // Keeps only languages that are also defined, and not blocked, in the application's
            // field definitions.
            languages = languages.FindAll(f => ApplicationSettings.Instance.FieldDefinitions.Any(fd => fd.FieldType == FieldDefinition.tFieldType.Language && fd.Name == f.Name && !fd.Blocked));
            UiHandlerItem item = new UiHandlerItem("ChooseLanguageWindow", languages, true);

            foreach (FieldDefinition lang in languages)
            {
                // Add throws if two language fields share a name.
                _languageMap.Add(lang.Name, lang.LanguageCode);
            }

            if (MainWindow.Instance != null)
            {
                // In command-line mode with both languages configured, the dialog is skipped. The
                // configured values may be names, language codes or the wildcard.
                if (ApplicationSettings.Instance.CommandLineMode &&
                    !string.IsNullOrWhiteSpace(ApplicationSettings.Instance.BilingualSourceLanguage) &&
                    !string.IsNullOrWhiteSpace(ApplicationSettings.Instance.BilingualTargetLanguage))
                {
                    source = GetNameFromString(languages, ApplicationSettings.Instance.BilingualSourceLanguage);
                    target = GetNameFromString(languages, ApplicationSettings.Instance.BilingualTargetLanguage);
                    return;
                }
                else
                {
                    MainWindow.Instance.ProcessUiItem(item);
                    
                    if (item.Result == null)
                    {
                        // A null dialog result means the user cancelled, which stops the whole
                        // conversion.
                        throw new ConversionCancelledException();
                    }
                    // The dialog returns source and target as one tab-separated string, with the
                    // source first.
                    source = GetNameFromString(languages, ((string)item.Result).Split('\t')[0]);
                    target = GetNameFromString(languages, ((string)item.Result).Split('\t')[1]);
                    return;
                }
            }
            
            // Without a main window there is no way to ask, so the first two usable languages are
            // taken. At least two must be present.
            source = languages[0].Name;
            target = languages[1].Name;
        }

        private string GetNameFromString(List<FieldDefinition> languages, string label)
        {
            // Starts from the wildcard, so an unmatched label also resolves to the wildcard, and
            // the caller then treats that side as all languages.
            string result = _all;
            if (label != _all)
            {
                // The field name is tried before the language code, so a label that matches both
                // picks the field found by name.
                FieldDefinition f = languages.Find(f => f.Name == label);
                if (f == null)
                {
                    f = languages.Find(f => f.LanguageCode == label);
                }
                if (f != null)
                {
                    result = f.Name;
                }
            }
            return result;
        }

        private T GetObject<TT>(string source, string target) where TT : new()
        {
            // Uses the two-argument constructor, so TT needs a public constructor that takes the
            // source and target strings.
            return (T) System.Activator.CreateInstance(typeof(TT), new object[] { source, target });
        }
    }
}
