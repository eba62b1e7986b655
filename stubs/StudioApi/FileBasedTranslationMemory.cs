// Stands in for the Studio TM API's file-based TM (Garletor.LanguagePlatform.TranslationMemoryApi).
// The stand-in .sdltm file is plain XML: the TM's cultures and settings as attributes, then its
// field definitions and translation units.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Garletor.LanguagePlatform.Core;
using Garletor.LanguagePlatform.Core.Tokenization;
using Garletor.LanguagePlatform.TranslationMemory;

namespace Garletor.LanguagePlatform.TranslationMemoryApi
{
    public class FileBasedTranslationMemory
    {
        private readonly string _path;

        /// <summary>
        /// Creates a new, empty TM; it is written to path by Save.
        /// </summary>
        public FileBasedTranslationMemory(string path, string description, CultureInfo sourceLanguage, CultureInfo targetLanguage,
            FuzzyIndexes fuzzyIndexes, BuiltinRecognizers recognizers, TokenizerFlags tokenizerFlags, WordCountFlags wordCountFlags)
        {
            _path = path;
            Description = description;
            FuzzyIndexes = fuzzyIndexes;
            Recognizers = recognizers;
            TokenizerFlags = tokenizerFlags;
            WordCountFlags = wordCountFlags;
            LanguageDirection = new LanguageDirection(this, sourceLanguage, targetLanguage);
            LanguageResourceBundles.Add(new LanguageResourceBundle(sourceLanguage));
            LanguageResourceBundles.Add(new LanguageResourceBundle(targetLanguage));
        }

        /// <summary>
        /// Opens an existing TM file.
        /// </summary>
        public FileBasedTranslationMemory(string path)
        {
            _path = path;
            var root = XDocument.Load(path).Root;
            Description = (string)root.Attribute("description");
            FuzzyIndexes = Parse<FuzzyIndexes>(root, "fuzzyIndexes");
            Recognizers = Parse<BuiltinRecognizers>(root, "recognizers");
            TokenizerFlags = Parse<TokenizerFlags>(root, "tokenizerFlags");
            WordCountFlags = Parse<WordCountFlags>(root, "wordCountFlags");
            LanguageDirection = new LanguageDirection(this, new CultureInfo((string)root.Attribute("source")), new CultureInfo((string)root.Attribute("target")));

            foreach (var field in root.Elements("field"))
            {
                var definition = new FieldDefinition((string)field.Attribute("name"), Parse<FieldValueType>(field, "type"));
                definition.PicklistItems.AddRange(field.Elements("item").Select(item => item.Value));
                FieldDefinitions.Add(definition);
            }

            foreach (var unit in root.Elements("tu"))
            {
                var segments = unit.Elements("seg").ToList();
                var tu = new TranslationUnit(LanguageDirection.NewSegment(true, segments[0].Value), LanguageDirection.NewSegment(false, segments[1].Value));
                tu.FieldValues.AddRange(unit.Elements("value").Select(v => new KeyValuePair<string, string>((string)v.Attribute("name"), v.Value)));
                LanguageDirection.Units.Add(tu);
            }
        }

        public string Description { get; }
        public FuzzyIndexes FuzzyIndexes { get; }
        public BuiltinRecognizers Recognizers { get; }
        public TokenizerFlags TokenizerFlags { get; }
        public WordCountFlags WordCountFlags { get; }
        public LanguageDirection LanguageDirection { get; }
        public List<LanguageResourceBundle> LanguageResourceBundles { get; } = new List<LanguageResourceBundle>();
        public List<FieldDefinition> FieldDefinitions { get; } = new List<FieldDefinition>();

        public void Save()
        {
            new XElement("tm",
                new XAttribute("description", Description ?? ""),
                new XAttribute("source", LanguageDirection.SourceLanguage.Name),
                new XAttribute("target", LanguageDirection.TargetLanguage.Name),
                new XAttribute("fuzzyIndexes", FuzzyIndexes),
                new XAttribute("recognizers", Recognizers),
                new XAttribute("tokenizerFlags", TokenizerFlags),
                new XAttribute("wordCountFlags", WordCountFlags),
                FieldDefinitions.Select(d => new XElement("field", new XAttribute("name", d.Name), new XAttribute("type", d.ValueType),
                    d.PicklistItems.Select(item => new XElement("item", item)))),
                LanguageDirection.Units.Select(tu => new XElement("tu",
                    new XElement("seg", tu.SourceSegment.ToString()), new XElement("seg", tu.TargetSegment.ToString()),
                    tu.FieldValues.Select(v => new XElement("value", new XAttribute("name", v.Key), v.Value)))))
                .Save(_path);
        }

        private static T Parse<T>(XElement element, string attribute)
        {
            return (T)Enum.Parse(typeof(T), (string)element.Attribute(attribute));
        }
    }

    public class LanguageResourceBundle
    {
        public LanguageResourceBundle(CultureInfo language)
        {
            Language = language;
        }

        public CultureInfo Language { get; }
    }

    /// <summary>
    /// The TM's one language direction; it holds the translation units.
    /// </summary>
    public class LanguageDirection
    {
        internal LanguageDirection(FileBasedTranslationMemory translationMemory, CultureInfo sourceLanguage, CultureInfo targetLanguage)
        {
            TranslationMemory = translationMemory;
            SourceLanguage = sourceLanguage;
            TargetLanguage = targetLanguage;
        }

        public FileBasedTranslationMemory TranslationMemory { get; }
        public CultureInfo SourceLanguage { get; }
        public CultureInfo TargetLanguage { get; }
        internal List<TranslationUnit> Units { get; } = new List<TranslationUnit>();

        /// <summary>
        /// Values of fields the TM does not define are dropped, unless settings add the field to
        /// the TM setup (as a single string field).
        /// </summary>
        public void AddTranslationUnit(TranslationUnit translationUnit, ImportSettings settings)
        {
            // This stub's AddTranslationUnit returns nothing, unlike the library's, which gives
            // back an ImportResult.
            var definitions = TranslationMemory.FieldDefinitions;
            foreach (var value in translationUnit.FieldValues.ToList())
            {
                if (definitions.Any(d => d.Name == value.Key))
                    continue;

                if (settings.NewFields == ImportSettings.NewFieldsOption.AddToSetup)
                    definitions.Add(new FieldDefinition(value.Key, FieldValueType.SingleString));
                else
                    translationUnit.FieldValues.Remove(value);
            }

            Units.Add(translationUnit);
        }

        internal Segment NewSegment(bool source, string text)
        {
            var segment = new Segment(source ? SourceLanguage : TargetLanguage);
            segment.Add(text);
            return segment;
        }
    }
}
