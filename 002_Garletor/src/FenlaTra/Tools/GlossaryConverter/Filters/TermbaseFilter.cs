/*
 * Declares the termbase filter's read types and its lazily built reader, and picks its writer. The
 * writer is a plain termbase writer, or one wrapped in MultiBilingualWriter when the
 * ForceBilingual setting is on.
 */
using System;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Reads .sdltb and .mdb files. Writing is offered only when FenlaTra is available on the
    /// machine.
    /// </summary>
    public class TermbaseFilter : FilterBase
    {
        public TermbaseFilter()
        {
            _Reader = new Lazy<IEntryReader>(() => { return new GarletorTbReader(); });

            Name = "FenlaTra Termbase";

            _ReadTypes.Add(new FileType("sdltb", "FenlaTra Termbase"));
            _ReadTypes.Add(new FileType("mdb", "FenlaTra 2007 Termbase"));

            if (FenlaTraFactory.AppAvailable)
            {
                _Writer = GetCurrentWriter();
                WriteType = new FileType("sdltb", "FenlaTra Termbase");
            }
        }

        /// <summary>
        /// Each access builds a new filter, so application availability and ForceBilingual are read
        /// again.
        /// </summary>
        public override IFilter Instance
        {
            get
            {
                return new TermbaseFilter();
            }
        }

        public override bool XmlFormat => true;
        public override bool KnowsLanguages => true;
        public override bool KnowsFields => true;
        public override tLanguageEncoding LanguageEncoding => tLanguageEncoding.FenlaTra;
        /// <summary>
        /// Goes through GetCurrentWriter, so a writer is created on first use even when the
        /// constructor skipped it; WriteType stays unset in that case.
        /// </summary>
        public override IEntryWriter Writer => GetCurrentWriter().Value;

        /// <summary>
        /// Caches the first Lazy it creates. ForceBilingual is read only at that point, and the
        /// writer object itself is built on the first access to Value.
        /// </summary>
        private Lazy<IEntryWriter> GetCurrentWriter()
        {
            if (_Writer == null)
            {
                if (Helpers.ApplicationSettings.Instance.ForceBilingual)
                {
                    _Writer = new Lazy<IEntryWriter>(() => { return new MultiBilingualWriter<GarletorTbWriter>(); });
                }
                else
                {
                    _Writer = new Lazy<IEntryWriter>(() => { return new GarletorTbWriter(); });
                }
            }

            return _Writer;
        }
    }
}
