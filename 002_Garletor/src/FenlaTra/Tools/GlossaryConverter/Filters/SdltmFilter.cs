/*
 * Registers the GarletorTM translation memory format for .sdltm files. It creates SdltmReader and
 * a MultiBilingualWriter of SdltmWriter lazily, on first use. It reports that the format carries
 * neither its own languages nor its own fields, and uses FenlaTra language codes.
 */
using System;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public class SdltmFilter : FilterBase
    {
        public SdltmFilter()
        {
            _Reader = new Lazy<IEntryReader>(() => new SdltmReader());
            _Writer = new Lazy<IEntryWriter>(() => new MultiBilingualWriter<SdltmWriter>());
            Name = "GARLETOR Translation Memory";
            WriteType = new FileType("sdltm", "GarletorTM (GARLETOR Translation Memory)");
            _ReadTypes.Add(new FileType("sdltm", "GarletorTM (GARLETOR Translation Memory)"));
        }

        public override IFilter Instance
        {
            // Each call returns a new filter, so callers do not share one lazily created reader or
            // writer.
            get { return new SdltmFilter(); }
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
            get { return tLanguageEncoding.FenlaTra; }
        }
    }
}
