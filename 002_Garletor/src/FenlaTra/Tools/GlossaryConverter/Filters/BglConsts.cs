using System;
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Tables of the BGL (Babylon glossary) format: the languages and character sets its header
    /// blocks give by number, the part-of-speech codes of its entry fields, language codes to BGL
    /// language names, and the filler the writer puts between the file signature and the
    /// compressed body.
    /// </summary>
    static class BglConsts
    {
        /// <summary>
        /// Language names by their number in the header.
        /// </summary>
        public static string[] Bgl_language =
        {
            "English", "French", "Italian", "Spanish", "Dutch", "Portuguese", "German", "Russian",
            "Japanese", "Traditional Chinese", "Simplified Chinese", "Greek", "Korean", "Turkish",
            "Hebrew", "Arabic", "Thai", "Other", "Other Simplified Chinese dialects",
            "Other Traditional Chinese dialects", "Other Eastern-European languages",
            "Other Western-European languages", "Other Russian languages", "Other Japanese languages",
            "Other Baltic languages", "Other Greek languages", "Other Korean dialects",
            "Other Turkish dialects", "Other Thai dialects", "Polish", "Hungarian", "Czech",
            "Lithuanian", "Latvian", "Catalan", "Croatian", "Serbian", "Slovak", "Albanian", "Urdu",
            "Slovenian", "Estonian", "Bulgarian", "Danish", "Finnish", "Icelandic", "Norwegian",
            "Romanian", "Swedish", "Ukrainian", "Belarusian", "Farsi", "Basque", "Macedonian",
            "Afrikaans", "Faeroese", "Latin", "Esperanto", "Tamazight", "Armenian"
        };

        /// <summary>
        /// Encodings (names Encoding.GetEncoding knows) by charset number: default, Latin,
        /// Eastern European, Cyrillic, Japanese, Traditional Chinese, Simplified Chinese, Baltic,
        /// Greek, Korean, Turkish, Hebrew, Arabic, Thai.
        /// </summary>
        public static string[] Bgl_charset =
        {
            "windows-1252", "windows-1252", "windows-1250", "windows-1251", "shift_jis", "big5",
            "gb2312", "windows-1257", "windows-1253", "ks_c_5601-1987", "windows-1254",
            "windows-1255", "windows-1256", "windows-874"
        };

        /// <summary>
        /// Part of speech by the code that follows field byte 0x02.
        /// </summary>
        public static Dictionary<byte, string> Bgl_posCodes = new Dictionary<byte, string>
        {
            { 0x30, "noun" }, { 0x31, "adjective" }, { 0x32, "verb" }, { 0x33, "adverb" },
            { 0x34, "interjection" }, { 0x35, "pronoun" }, { 0x36, "preposition" },
            { 0x37, "conjunction" }, { 0x38, "suffix" }, { 0x39, "prefix" }, { 0x3A, "article" }
        };

        /// <summary>
        /// BGL language name by language code, or by the whole code for the Chinese variants.
        /// </summary>
        public static Dictionary<string, string> Bgl_languageMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "EN", "English" }, { "FR", "French" }, { "IT", "Italian" }, { "ES", "Spanish" },
            { "NL", "Dutch" }, { "PT", "Portuguese" }, { "DE", "German" }, { "RU", "Russian" },
            { "JA", "Japanese" }, { "ZH", "Simplified Chinese" }, { "ZH-CN", "Simplified Chinese" },
            { "ZH-SG", "Simplified Chinese" }, { "ZH-TW", "Traditional Chinese" },
            { "ZH-HK", "Traditional Chinese" }, { "ZH-MO", "Traditional Chinese" }, { "EL", "Greek" },
            { "KO", "Korean" }, { "TR", "Turkish" }, { "HE", "Hebrew" }, { "AR", "Arabic" },
            { "TH", "Thai" }, { "PL", "Polish" }, { "HU", "Hungarian" }, { "CS", "Czech" },
            { "LT", "Lithuanian" }, { "LV", "Latvian" }, { "CA", "Catalan" }, { "HR", "Croatian" },
            { "SR", "Serbian" }, { "SK", "Slovak" }, { "SQ", "Albanian" }, { "UR", "Urdu" },
            { "SL", "Slovenian" }, { "ET", "Estonian" }, { "BG", "Bulgarian" }, { "DA", "Danish" },
            { "FI", "Finnish" }, { "IS", "Icelandic" }, { "NO", "Norwegian" }, { "NB", "Norwegian" },
            { "NN", "Norwegian" }, { "RO", "Romanian" }, { "SV", "Swedish" }, { "UK", "Ukrainian" },
            { "BE", "Belarusian" }, { "FA", "Farsi" }, { "EU", "Basque" }, { "MK", "Macedonian" },
            { "AF", "Afrikaans" }, { "FO", "Faeroese" }, { "LA", "Latin" }, { "EO", "Esperanto" },
            { "HY", "Armenian" }
        };

        /// <summary>
        /// Filler after the six-byte signature: the signature gives 6 + 99 = 105 as the offset of
        /// the compressed body.
        /// </summary>
        public static byte[] Bgl_dummyHeader = new byte[99];
    }
}
