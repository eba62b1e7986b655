/*
 * Registers the BGL format with the converter. It names the format, declares the "bgl" file type
 * and creates its BglReader only when first needed. It reports that it knows neither languages nor
 * fields and treats text as plain.
 */
using System;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// This class represents the glossary filter for Babylon Binary Glossaries (*.BGL)
    /// </summary>
    public class BglFilter : FilterBase
    {
        /// <summary>
        /// Constructs a new filter instance.
        /// </summary>
        public BglFilter()
            : base()
        {
            _Reader = new Lazy<IEntryReader>(() => new BglReader());
            Name = "Babylon BGL glossary";
            _ReadTypes.Add(new FileType("bgl", "Babylon BGL glossary"));
        }

        public override IFilter Instance
        {
            // Returns a fresh filter on every call rather than this instance.
            get { return new BglFilter(); }
        }

        public override bool KnowsLanguages
        {
            get { return false; }
        }

        public override bool KnowsFields
        {
            get { return false; }
        }

        public override tLanguageEncoding LanguageEncoding
        {
            get { return tLanguageEncoding.PlainText; }
        }
    }
}
