/*
 * Builds a new file-based translation memory from a TMX file. The language codes are first made
 * specific, and the TM is created with source and target fuzzy indexes of both character and word
 * type and a fixed set of recognizers. Its language resource bundles are then cleared, and any
 * custom fields declared as props in the TMX header are added. After that the TMX units are
 * imported and the TM is saved. The field definitions are added before ImportTmx runs, and Save is
 * the last step.
 */
using System.Collections.Generic;
using System.Globalization;
using Garletor.LanguagePlatform.Core;
using Garletor.LanguagePlatform.Core.Tokenization;
using Garletor.LanguagePlatform.TranslationMemory;
using Garletor.LanguagePlatform.TranslationMemoryApi;

namespace GarletorTmConverter
{
    internal class GarletorTmConvertWriter
    {
        public void CreateFileBasedTm(string tmxPath, string tmPath, string source, string target)
        {
            // Neutral codes such as "de" become a specific culture such as "de-DE". Because the
            // parameters are ref, the overwritten values replace the caller's source and target
            // for the constructor call below.
            FixLanguages(ref source, ref target);
            var tm = new FileBasedTranslationMemory(tmPath,
                "Created by Glossary Converter",
                CultureInfo.GetCultureInfo(source), CultureInfo.GetCultureInfo(target),
                GetFuzzyIndexes(),
                GetRecognizers(),
                TokenizerFlags.DefaultFlags,
                WordCountFlags.BreakOnApostrophe);

            // Empties the TM's language resource bundle collection before any fields or units are
            // added.
            tm.LanguageResourceBundles.Clear();

            var tmxReader = new TmxReader();
            // Header props become field definitions. An empty list leaves the TM's field setup
            // unchanged.
            List<FieldDefinition> props = tmxReader.ReadProps(tmxPath);
            {
                if (props.Count > 0)
                {
                    tm.FieldDefinitions.AddRange(props);
                }
            }

            ImportTmx(tmxPath, tm);

            tm.Save();
        }

        private void FixLanguages(ref string src, ref string trg)
        {
            CultureInfo cult = new CultureInfo(src);
            if (cult.IsNeutralCulture)
                src = CultureInfo.CreateSpecificCulture(cult.Name).Name;

            cult = new CultureInfo(trg);
            if (cult.IsNeutralCulture)
                trg = CultureInfo.CreateSpecificCulture(cult.Name).Name;
        }

        private void ImportTmx(string path, FileBasedTranslationMemory tm)
        {
            var langDir = tm.LanguageDirection;
            TranslationMemoryImporter importer = new TranslationMemoryImporter(langDir);

            // Fields met in the TMX that the TM setup lacks are added to the setup during import.
            importer.ImportSettings.NewFields = ImportSettings.NewFieldsOption.AddToSetup;

            importer.Import(path);
        }
        private FuzzyIndexes GetFuzzyIndexes()
        {
            return FuzzyIndexes.SourceCharacterBased | FuzzyIndexes.TargetCharacterBased |
                   FuzzyIndexes.TargetWordBased | FuzzyIndexes.SourceWordBased;
        }

        private BuiltinRecognizers GetRecognizers()
        {
            return BuiltinRecognizers.RecognizeAcronyms | BuiltinRecognizers.RecognizeAcronyms |
                   BuiltinRecognizers.RecognizeTimes | BuiltinRecognizers.RecognizeDates |
                   BuiltinRecognizers.RecognizeMeasurements | BuiltinRecognizers.RecognizeNumbers |
                   BuiltinRecognizers.RecognizeVariables;
        }

        /// <summary>
        /// Adds one fixed en-US to de-DE unit ("groovy." / "Fein.") with default import settings to
        /// the given TM's language direction.
        /// </summary>
        public void AddTu(FileBasedTranslationMemory tm)
        {
            var source = new Segment(new CultureInfo("en-US"));
            source.Add("groovy.");
            var target = new Segment(new CultureInfo("de-DE"));
            target.Add("Fein.");
            var translationUnit = new TranslationUnit(source, target);
            var importSettings = new ImportSettings();
            tm.LanguageDirection.AddTranslationUnit(translationUnit, importSettings);
        }
    }
}
