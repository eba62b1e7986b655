/*
 * Language-code helpers: one conversion handed to LanguageMapper2015, and a case fix-up for
 * hyphen-separated codes.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    public static class LanguageMapper
    {
        public static string TradosCodeToIso(string code)
        {
            // The whole conversion, including what null or unknown codes give, is decided by
            // LanguageMapper2015.
            return LanguageMapper2015.TradosCodeToIso(code);
        }

        /// <summary>
        /// Writes a code in the usual case: language lower, script title, region upper, e.g.
        /// "ZH-HANS-CN" gives "zh-Hans-CN".
        /// </summary>
        public static string NormaliseCodeCase(string code)
        {
            if (code == null)
            {
                return null;
            }
            string[] parts = code.Trim().Split('-');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].ToLowerInvariant();
                // Parts after the first are judged by length alone: four letters count as a script
                // and two as a region, while others, such as "419" in "ES-419", stay lowercase,
                // giving "es-419".
                if (i > 0 && part.Length == 4)
                {
                    part = char.ToUpperInvariant(part[0]) + part.Substring(1);
                }
                else if (i > 0 && part.Length == 2)
                {
                    part = part.ToUpperInvariant();
                }
                parts[i] = part;
            }
            return string.Join("-", parts);
        }
    }
}
