using System;
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Languages.Model
{
    /// <summary>
    /// The language tables read from the language data files. Keys compare without case.
    /// </summary>
    public class LanguageMaps
    {
        /// <summary>
        /// Language code (lower case) to its description.
        /// </summary>
        public Dictionary<string, LanguageInfo> LanguageInfos { get; } = new Dictionary<string, LanguageInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// English name to language code.
        /// </summary>
        public Dictionary<string, string> NameCodeMap { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Machine translation (LanguageWeaver) code to language code.
        /// </summary>
        public Dictionary<string, string> LwCodeMap { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// FenlaTra code to language code.
        /// </summary>
        public Dictionary<string, string> FenlaTraCodeMap { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Code no longer in use to the code that replaced it.
        /// </summary>
        public Dictionary<string, string> LegacyCodeMap { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
