// Stands in for the Studio TM API's TMX importer and exporter (Garletor.LanguagePlatform.TranslationMemoryApi).
// Field values travel as tu props of the form "x-Name:Type"; the exported header lists each field
// definition the same way, with its picklist items joined by commas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Garletor.LanguagePlatform.Core;
using Garletor.LanguagePlatform.TranslationMemory;

namespace Garletor.LanguagePlatform.TranslationMemoryApi
{
    public class TranslationMemoryImporter
    {
        private readonly LanguageDirection _languageDirection;

        public TranslationMemoryImporter(LanguageDirection languageDirection)
        {
            _languageDirection = languageDirection;
        }

        public ImportSettings ImportSettings { get; } = new ImportSettings();

        /// <summary>
        /// Imports each tu that has a tuv of the TM's source and of its target language.
        /// </summary>
        public void Import(string tmxPath)
        {
            XDocument tmx;
            using (var reader = XmlReader.Create(tmxPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                tmx = XDocument.Load(reader);

            // Of the import settings, only NewFields takes effect here; the Studio importer also
            // applies its other options, such as how existing units are updated.
            var definitions = _languageDirection.TranslationMemory.FieldDefinitions;
            foreach (var tu in tmx.Descendants("tu"))
            {
                var source = FindSegment(tu, _languageDirection.SourceLanguage);
                var target = FindSegment(tu, _languageDirection.TargetLanguage);
                if (source == null || target == null)
                    continue;

                var unit = new TranslationUnit(_languageDirection.NewSegment(true, source), _languageDirection.NewSegment(false, target));
                foreach (var prop in tu.Elements("prop"))
                {
                    var type = (string)prop.Attribute("type") ?? "";
                    if (!type.StartsWith("x-"))
                        continue;

                    int colon = type.LastIndexOf(':');
                    var name = colon < 0 ? type.Substring(2) : type.Substring(2, colon - 2);
                    // A new field gets the type its prop names; without one AddTranslationUnit adds it.
                    if (ImportSettings.NewFields == ImportSettings.NewFieldsOption.AddToSetup && colon >= 0 && !definitions.Any(d => d.Name == name)
                        && Enum.TryParse(type.Substring(colon + 1), out FieldValueType valueType))
                        definitions.Add(new FieldDefinition(name, valueType));

                    unit.FieldValues.Add(new KeyValuePair<string, string>(name, prop.Value));
                }

                _languageDirection.AddTranslationUnit(unit, ImportSettings);
            }
        }

        /// <summary>
        /// An exact culture match wins; otherwise the language part decides ("de" fits de-DE).
        /// </summary>
        private static string FindSegment(XElement tu, CultureInfo language)
        {
            var tuvs = tu.Elements("tuv").Select(v => new { Lang = (string)(v.Attribute(XNamespace.Xml + "lang") ?? v.Attribute("lang")) ?? "", Seg = v.Element("seg") })
                .Where(v => v.Seg != null).ToList();
            var tuv = tuvs.FirstOrDefault(v => string.Equals(v.Lang, language.Name, StringComparison.OrdinalIgnoreCase))
                      ?? tuvs.FirstOrDefault(v => string.Equals(v.Lang.Split('-')[0], language.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase));
            return tuv?.Seg.Value;
        }
    }

    public class TranslationMemoryExporter
    {
        private readonly LanguageDirection _languageDirection;

        public TranslationMemoryExporter(LanguageDirection languageDirection)
        {
            _languageDirection = languageDirection;
        }

        public void Export(string tmxPath, bool overwrite)
        {
            if (!overwrite && File.Exists(tmxPath))
                throw new IOException("The file exists already: " + tmxPath);

            var definitions = _languageDirection.TranslationMemory.FieldDefinitions;
            new XDocument(new XElement("tmx", new XAttribute("version", "1.4"),
                new XElement("header",
                    new XAttribute("creationtool", "GARLETOR Language Platform"),
                    new XAttribute("creationtoolversion", "8.1"),
                    new XAttribute("o-tmf", "GARLETOR TM8 Format"),
                    new XAttribute("datatype", "xml"),
                    new XAttribute("segtype", "sentence"),
                    new XAttribute("adminlang", "en-US"),
                    new XAttribute("srclang", _languageDirection.SourceLanguage.Name),
                    definitions.Select(d => Prop(d, string.Join(",", d.PicklistItems)))),
                new XElement("body", _languageDirection.Units.Select(tu => new XElement("tu",
                    tu.FieldValues.Select(v => Prop(definitions.First(d => d.Name == v.Key), v.Value)),
                    Tuv(tu.SourceSegment), Tuv(tu.TargetSegment))))))
                .Save(tmxPath);
        }

        private static XElement Prop(FieldDefinition definition, string value)
        {
            return new XElement("prop", new XAttribute("type", "x-" + definition.Name + ":" + definition.ValueType), value);
        }

        private static XElement Tuv(Segment segment)
        {
            return new XElement("tuv", new XAttribute(XNamespace.Xml + "lang", segment.Culture.Name), new XElement("seg", segment.ToString()));
        }
    }
}
