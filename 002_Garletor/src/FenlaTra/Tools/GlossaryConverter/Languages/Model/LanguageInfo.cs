using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Languages.Model
{
    /// <summary>
    /// One language as the language data file describes it; the members carry the names of the
    /// file's properties.
    /// </summary>
    public class LanguageInfo
    {
        public string LanguageCode { get; set; }
        public string EnglishName { get; set; }
        public bool IsNeutral { get; set; }
        public string Direction { get; set; }
        public string ParentLanguageCode { get; set; }
        public string DefaultSpecificLanguageCode { get; set; }
        public string Script { get; set; }

        /// <summary>
        /// The products that know the language, each with its code for it.
        /// </summary>
        public List<Product> SupportedProducts { get; } = new List<Product>();
    }
}
