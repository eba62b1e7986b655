namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    using System;
    using Core;
    using Interfaces;
    using Languages;
    using Helpers;

    /// <summary>
    /// Implementation for FenlaTra xdt/xml files.
    /// </summary>
    public class XdtFilter : FilterBase
    {
        /// <summary>
        /// Does the filter implementation deal with XML or binary formats?
        /// </summary>
        public override bool XmlFormat { get { return true; } }
        /// <summary>
        /// Does this filter implementation provide language data?
        /// </summary>
        public override bool KnowsLanguages { get { return true; } }
        /// <summary>
        /// Does this filter implementation provide non-language data?
        /// </summary>
        public override bool KnowsFields { get { return true; } }
        /// <summary>
        /// Value relating to the language encoding performed by this filter.
        /// </summary>
        public override tLanguageEncoding LanguageEncoding { get { return tLanguageEncoding.FenlaTra; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public XdtFilter()
        {
            // The same xdt file type is registered both for reading and for writing.
            Name = "FenlaTra xdt + xml";
            WriteType = new FileType("xdt", "FenlaTra xdt + xml");
            _ReadTypes.Add(new FileType("xdt", "FenlaTra xdt + xml"));
            // The reader and writer are created lazily on first use.
            _Reader = new Lazy<IEntryReader>(() => { return new XdtMtfReader(); });

            // When ForceBilingual is set, writes go through MultiBilingualWriter wrapping
            // XdtWriter. The setting is read when the filter is constructed.
            if (ApplicationSettings.Instance.ForceBilingual)
            {
                _Writer = new Lazy<IEntryWriter>(() => { return new MultiBilingualWriter<XdtWriter>(); });
            }
            else
            {
                _Writer = new Lazy<IEntryWriter>(() => { return new XdtWriter(); });
            }
            
        }

        /// <summary>
        /// Generates a new instance of this filter.
        /// </summary>
        public override IFilter Instance { get { return new XdtFilter(); } }
    }
}
