/*
 * Looks for an XCS file next to the glossary file and uses it to turn data-category codes into
 * display names. The constructor loads the XML, builds the code-to-name map from the preferred
 * language's entries, and then reads the field definitions, whose picklist values are resolved
 * through that map, so this order is required. ApplyToEntry and ApplyToFieldDefinitions then
 * rewrite field values and field definitions in place. If the feature is off or no XCS file
 * exists, _OK stays false and both public methods do nothing.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Tbx
{
    using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
    using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
    using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
    using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
    using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;
    using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml;

    /// <summary>
    /// Encapsulates an XCS file with which to decorate a TBX file
    /// </summary>
    internal class Xcs
    {
        /// <summary>
        /// Pairs a language code with the number of datCatMap nodes that carry it; Freq is also
        /// raised later to force a chosen language to the front.
        /// </summary>
        protected class FLang
        {
            public string Lang { get; set; }
            public int Freq { get; set; }

            public FLang(string lang, int freq)
            {
                Lang = lang;
                Freq = freq;
            }
        }

        protected class FlangSorter : IComparer<FLang>
        {
            /// <summary>
            /// Sorts by descending Freq, with ties broken by ascending Lang, so index 0 is always
            /// the language whose display names take priority.
            /// </summary>
            public int Compare(FLang x, FLang y)
            {
                if (x.Freq > y.Freq)
                    return -1;

                if (x.Freq < y.Freq)
                    return 1;

                return x.Lang.CompareTo(y.Lang);
            }
        }

        private XmlDocument _doc;
        private Dictionary<string, string> _codeNameMap;
        private List<FieldDefinition> _fieldDefinitions;
        private bool _OK;


        public Xcs(string path)
        {
            if (!ApplicationSettings.Instance.TbxXcsSupport)
            {
                return;
            }

            // The XCS file shares the glossary's path and name, with the extension changed to xcs.
            var xcsPath = IO.ChangeExtension(path, "xcs");

            if (File.Exists(xcsPath))
            {
                _doc = new XmlDocument();
                _doc.XmlResolver = null;
                _doc.Load(xcsPath);

                // ReadFieldDefinitions depends on _codeNameMap through ReadPickValues, so the map
                // must be read first.
                ReadCodeNameMap();
                ReadFieldDefinitions();

                _OK = true;
            }
        }

        public void ApplyToEntry(GlossaryEntry entry)
        {
            if (!_OK)
                return;

            // Values at the entry, language and term levels are all resolved, and each one is
            // replaced with its display name if its code is known.
            ApplyToFields(entry.Fields);

            foreach (var lng in entry.Languages)
            {
                ApplyToFields(lng.Fields);

                foreach (var trm in lng.Terms)
                {
                    ApplyToFields(trm.Fields);
                }
            }
        }

        public void ApplyToFieldDefinitions(List<FieldDefinition> fields)
        {
            if (!_OK)
                return;

            foreach (var field in fields)
            {
                // A definition matches only when both the name and the field type are equal;
                // fields with no match are left untouched.
                var cf = _fieldDefinitions.Find(f => f.Name == field.Name && f.FieldType == field.FieldType);

                if (cf != null)
                {
                    field.FieldContent = cf.FieldContent;

                    if (cf.FieldContent == FieldDefinition.tFieldContent.Picklist)
                    {
                        // Existing picklist values are replaced, not merged, with the XCS values;
                        // for a text definition, only FieldContent is copied.
                        field.PicklistValues.Clear();
                        field.PicklistValues.AddRange(cf.PicklistValues);
                    }
                }
            }
        }


        private void ReadCodeNameMap()
        {
            _codeNameMap = new Dictionary<string, string>();

            // We need to tell which language has the most terms so that we can
            // make that the last used language to save work for the user.

            XmlNodeList langNodes = _doc.SelectNodes("/TBXXCS/header/datCatDoc/datCatMap/langCode");

            // Holds one FLang for each distinct langCode; the order after sorting decides whose
            // datCatDisplay wins for each token.
            var langMap = new List<FLang>();

            FLang found;

            // scan and count frequency

            foreach (XmlNode lng in langNodes)
            {
                if ((found = langMap.Find(l => l.Lang == lng.InnerText)) == null)
                {
                    found = new FLang(lng.InnerText, 0);

                    langMap.Add(found);
                }

                found.Freq++;
            }

            // order by frequency

            langMap.Sort(new FlangSorter());

            // Prefer en-US and en-GB

            for (int i = 1; i < langMap.Count(); i++)
            {
                if (langMap[i].Freq < langMap[0].Freq)
                {
                    break;
                }                
                if (langMap[i].Lang.ToLower() == "en" || langMap[i].Lang.ToLower() == "eng" || langMap[i].Lang.ToLower().StartsWith("en-"))
                {
                    langMap[i].Freq = langMap[0].Freq + 1;
                    break;                    
                }
            }

            langMap.Sort(new FlangSorter());

            // The user is only asked when there is a real choice, and AskForLanguage may reorder
            // langMap before the map is built.
            if (langMap.Count > 1)
            {
                if (ApplicationSettings.Instance.TbxXcsAsk)
                {
                    AskForLanguage(langMap);
                }
            }


            // Languages are visited in priority order, so a token defined in several languages
            // keeps the display name from the highest-ranked one.
            for (var i = 0; i < langMap.Count; i++)
            {
                var lang = langMap[i].Lang;

                // In the XCS model, languages are listed in dcss

                string req = "/TBXXCS/header/datCatDoc/datCatMap[langCode='" + lang + "']";

                if (req != null)
                {
                    foreach (XmlNode node in _doc.SelectNodes(req))
                    {
                        var key = node.SelectSingleNode("datCatToken").InnerText;

                        // We are prepared to take the first definition for any code encountered

                        if (!_codeNameMap.Keys.Contains(key))
                        {
                            _codeNameMap[key] = node.SelectSingleNode("datCatDisplay").InnerText;
                        }
                    }
                }
            }
        }

        private void AskForLanguage(List<FLang> lngFrequencyMap)
        {
            // ask which language

            var lngFrequencyStrings = new List<string>();

            var map = new Dictionary<string, FLang>();

            for (int i = 0; i < lngFrequencyMap.Count(); i++)
            {
                var lng = lngFrequencyMap[i].Lang;

                // Each code is shown by its English name where LanguageFinder knows it or its
                // neutral language, and otherwise as the raw code.
                var languageInfo = LanguageFinder.GetInfo(lng);

                if (languageInfo == null)
                {
                    languageInfo = LanguageFinder.GetInfo(LanguageFinder.GetNeutralLanguage(lng));
                }

                if (languageInfo != null)
                {
                    lng = languageInfo.EnglishName;
                }

                lngFrequencyStrings.Add(lng);
                // Display names act as dictionary keys here, so two codes that resolve to the same
                // English name cannot both be added.
                map.Add(lng, lngFrequencyMap[i]);
            }

            var uiItem = new UiHandlerItem("SelectItemDialog", lngFrequencyStrings, true);

            // The first item is passed as the dialog's preselected choice; the other strings look
            // like resource keys for the title, label and introduction.
            uiItem.Stuff.Add(lngFrequencyStrings[0]);
            uiItem.Stuff.Add("TitleXcsLanguage");
            uiItem.Stuff.Add("LabelXcsDescription");
            uiItem.Stuff.Add("Introduction");

            MainWindow.Instance.ProcessUiItem(uiItem);

            // A null result means the dialog was dismissed, and the whole conversion is abandoned
            // rather than going on with a default.
            if (uiItem.Result == null)
            {
                throw new ConversionCancelledException();
            }

            if (lngFrequencyStrings.IndexOf((string)uiItem.Result) != 0)
            {
                // The chosen language is raised one above the current leader and the shared list
                // is re-sorted, so the caller's loop starts with it.
                map[(string)uiItem.Result].Freq = map[lngFrequencyStrings[0]].Freq + 1;
                lngFrequencyMap.Sort(new FlangSorter());
            }
        }

        private void ReadFieldDefinitions()
        {
            _fieldDefinitions = new List<FieldDefinition>();

            // Every descripSpec becomes a FieldDefinition, whether or not any glossary field later
            // matches it.
            foreach (XmlNode node in _doc.SelectNodes("/TBXXCS/datCatSet/descripSpec"))
            {
                var def = ReadFieldDefinition(node);
                _fieldDefinitions.Add(def);
            }
        }

        private FieldDefinition ReadFieldDefinition(XmlNode defNode)
        {
            // name e.g. "Levels of management e.g. term-centered"

            string name = defNode.Attributes.GetNamedItem("name").Value;

            // In FenlaTra8 XCS the desscription element has "foo|bar" where elements after the '|' are
            // meaningless.

            name = name.Split('|')[0];

            // Only the datatype "picklist" gives a picklist, and any other datatype is treated as
            // free text.
            FieldDefinition.tFieldContent fieldContent;

            if (defNode.SelectSingleNode("contents/@datatype").Value == "picklist")
            {
                fieldContent = FieldDefinition.tFieldContent.Picklist;
            }
            else
            {
                fieldContent = FieldDefinition.tFieldContent.Text;
            }

            FieldDefinition.tFieldType fieldType;
            string levels = defNode.SelectSingleNode("levels").InnerText;

            // termEntry maps to entry level and langSet to index (language) level; any other
            // levels text, including term-level ones, becomes a term field.
            switch (levels)
            {
                case "termEntry":
                    fieldType = FieldDefinition.tFieldType.EntryField;
                    break;

                case "langSet":
                    fieldType = FieldDefinition.tFieldType.IndexField;
                    break;

                default:
                    fieldType = FieldDefinition.tFieldType.TermField;
                    break;
            }

            var fieldDefinition = new FieldDefinition(name, fieldType)
            {
                FieldContent = fieldContent
            };

            if (fieldContent == FieldDefinition.tFieldContent.Picklist)
            {
                // Picklist values can only be resolved here because _codeNameMap has already been
                // built.
                fieldDefinition.PicklistValues.AddRange(ReadPickValues(defNode));
            }

            return fieldDefinition;
        }

        private List<string> ReadPickValues(XmlNode defNode)
        {
            var pvs = new List<string>();

            var values = defNode.SelectSingleNode("contents").InnerText;

            // Contents hold codes separated by whitespace; RemoveEmptyEntries drops the empty
            // strings that repeated separators would leave.
            var codes = values.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var code in codes)
            {
                // Codes with no display name are skipped, and a name that several codes share
                // appears once, in its first position.
                if (_codeNameMap.ContainsKey(code))
                {
                    var pv = _codeNameMap[code];

                    if (!pvs.Contains(pv))
                    {
                        pvs.Add(pv);
                    }
                }
            }

            return pvs;
        }

        private string Resolve(string code)
        {
            if (_codeNameMap.ContainsKey(code))
                return _codeNameMap[code];

            // Values that are not known codes, such as free text, pass through unchanged.
            return code;
        }

        private void ApplyToFields(List<GlossaryField> fields)
        {
            foreach (var field in fields)
            {
                // Resolve keeps unknown values unchanged, so this pass only changes fields whose
                // whole value is a known code.
                field.Value = Resolve(field.Value);
            }
        }



    }
}
