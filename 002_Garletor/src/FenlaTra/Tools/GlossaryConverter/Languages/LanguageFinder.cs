using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages.Model;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Languages
{
    /// <summary>
    /// Finds a language from a code in any encoding or from its English name, and writes its code
    /// in the encoding a format needs. The language data files beside the program come first,
    /// then the Trados table of LanguageMapper2015, then the framework's cultures.
    /// </summary>
    public static class LanguageFinder
    {
        public const string FenlaTraProduct = "fenlatra";
        public const string LwProduct       = "GARLETOR MT";

        private static LanguageMaps    _maps;
        private static HashSet<string> _cultures;

        private static LanguageMaps Maps
        {
            get
            {
                if (_maps == null)
                {
                    string folder = Path.Combine(ConversionSettings.ExeDirectory(), "Languages");
                    _maps = new LegacyReader().Read(Path.Combine(folder, "languages.json"), Path.Combine(folder, "legacyLanguages.xml"));
                }
                return _maps;
            }
        }

        public static string Transcode(string code, tLanguageEncoding encoding)
        {
            bool temporary;
            return Transcode(code, encoding, out temporary);
        }

        /// <summary>
        /// The code of the language in that encoding. When the encoding lacks the language, the
        /// nearest parent language that it has stands in and temporary is set; null when there is
        /// none. Plain text keeps the code as it is; ISO writes any code.
        /// </summary>
        public static string Transcode(string code, tLanguageEncoding encoding, out bool temporary)
        {
            temporary = false;
            if (encoding == tLanguageEncoding.PlainText || string.IsNullOrWhiteSpace(code))
            {
                return code;
            }
            LanguageInfo info = GetInfo(code);
            if (encoding == tLanguageEncoding.Iso)
            {
                return info != null ? info.LanguageCode : LanguageMapper.NormaliseCodeCase(code);
            }
            if (encoding == tLanguageEncoding.Trados && LanguageMapper2015.IsValidTradosCode(code))
            {
                return code;
            }
            for (int depth = 0; info != null && depth < 4; depth++)
            {
                string result;
                switch (encoding)
                {
                    case tLanguageEncoding.Trados:
                        result = TradosCode(info);
                        break;
                    case tLanguageEncoding.FenlaTra:
                        result = ProductCode(info, FenlaTraProduct) ?? TradosCode(info)?.ToUpperInvariant();
                        break;
                    default:
                        result = ProductCode(info, LwProduct);
                        break;
                }
                if (result != null)
                {
                    return result;
                }
                temporary = true;
                info = GetInfo(info.ParentLanguageCode);
            }
            temporary = false;
            return null;
        }

        /// <summary>
        /// The language of a code in any encoding, or of an English name; null when unknown.
        /// </summary>
        public static LanguageInfo GetInfo(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }
            code = code.Trim();
            LanguageMaps maps = Maps;
            LanguageInfo info;
            string key;
            if (maps.LanguageInfos.TryGetValue(code, out info))
            {
                return info;
            }
            if (maps.FenlaTraCodeMap.TryGetValue(code, out key) || maps.LwCodeMap.TryGetValue(code, out key) ||
                maps.LegacyCodeMap.TryGetValue(code, out key) || maps.NameCodeMap.TryGetValue(code, out key))
            {
                return string.Equals(key, code, StringComparison.OrdinalIgnoreCase) ? null : GetInfo(key);
            }
            string iso = LanguageMapper2015.TradosCodeToIso(code);
            if (maps.LanguageInfos.TryGetValue(iso, out info))
            {
                return info;
            }
            info = FromCulture(iso) ?? FromTrados(code, iso);
            if (info == null)
            {
                // an English name of the Trados table
                key = LanguageMapper2015.NameToTradosCode(code);
                return key == null || string.Equals(key, code, StringComparison.OrdinalIgnoreCase) ? null : GetInfo(key);
            }
            maps.LanguageInfos[info.LanguageCode] = info;
            return info;
        }

        /// <summary>
        /// The ISO code of the neutral language, e.g. "de" for "de-AT" or "SH-HR" gives "hr".
        /// </summary>
        public static string GetNeutralLanguage(string code)
        {
            LanguageInfo info = GetInfo(code);
            for (int depth = 0; info != null && !info.IsNeutral && depth < 4; depth++)
            {
                LanguageInfo parent = GetInfo(info.ParentLanguageCode);
                if (parent == null)
                {
                    break;
                }
                info = parent;
            }
            return info?.LanguageCode;
        }

        /// <summary>
        /// The language among the fields that best fits a field name, language name or code: the
        /// same name first, then the same language, then the same neutral language.
        /// </summary>
        public static FieldDefinition FindBestMatch(string value, List<FieldDefinition> fields)
        {
            if (string.IsNullOrWhiteSpace(value) || fields == null)
            {
                return null;
            }
            FieldDefinition found = fields.Find(f => Same(f.Name, value)) ?? fields.Find(f => Same(f.LanguageName, value));
            LanguageInfo info = GetInfo(value);
            if (found != null || info == null)
            {
                return found;
            }
            found = fields.Find(f => Same(GetInfo(f.LanguageCode)?.LanguageCode, info.LanguageCode));
            string neutral = GetNeutralLanguage(info.LanguageCode);
            return found ?? fields.Find(f => Same(GetNeutralLanguage(f.LanguageCode), neutral));
        }

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string ProductCode(LanguageInfo info, string product)
        {
            return info.SupportedProducts.Find(p => p.Name == product)?.Code;
        }

        /// <summary>
        /// The Trados code of the language: its ISO code where the Trados table uses that, else
        /// the table's own code for it, found by code or by English name.
        /// </summary>
        private static string TradosCode(LanguageInfo info)
        {
            string[] candidates = { info.LanguageCode, LanguageMapper2015.IsoToTradosCode(info.LanguageCode), LanguageMapper2015.NameToTradosCode(info.EnglishName) };
            return candidates.FirstOrDefault(LanguageMapper2015.IsValidTradosCode);
        }

        private static LanguageInfo FromCulture(string iso)
        {
            if (_cultures == null)
            {
                _cultures = new HashSet<string>(CultureInfo.GetCultures(CultureTypes.AllCultures).Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
            }
            if (iso.Length == 0 || !_cultures.Contains(iso))
            {
                return null;
            }
            CultureInfo culture = CultureInfo.GetCultureInfo(iso);
            return new LanguageInfo
            {
                LanguageCode       = culture.Name,
                EnglishName        = LanguageMapper2015.TradosCodeToEnglishName(culture.Name) ?? culture.EnglishName,
                IsNeutral          = culture.IsNeutralCulture,
                ParentLanguageCode = culture.Parent.Name.Length > 0 ? culture.Parent.Name : null,
                Direction          = culture.TextInfo.IsRightToLeft ? "RightToLeft" : "LeftToRight"
            };
        }

        /// <summary>
        /// A language that only the Trados table knows.
        /// </summary>
        private static LanguageInfo FromTrados(string code, string iso)
        {
            if (!LanguageMapper2015.IsValidTradosCode(code))
            {
                return null;
            }
            int dash = iso.IndexOf('-');
            return new LanguageInfo
            {
                LanguageCode       = iso,
                EnglishName        = LanguageMapper2015.TradosCodeToEnglishName(code),
                IsNeutral          = dash < 0,
                ParentLanguageCode = dash < 0 ? null : iso.Substring(0, dash)
            };
        }
    }
}
