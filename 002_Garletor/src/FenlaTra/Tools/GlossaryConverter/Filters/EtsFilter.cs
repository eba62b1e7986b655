/*
 * Registers the ETS dictionary format. It reads .xml and .ets files with EtsReader and writes .xml
 * through MultiBilingualWriter wrapping EtsWriter. It reports that the format is XML, carries its
 * own languages and fields, and uses LanguageWeaver language codes.
 */
using System;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public class EtsFilter : FilterBase
    {
        public EtsFilter()
        {
            // Lazy builds the reader or writer only when its Value is first used, so a filter that
            // only writes never creates a reader.
            _Reader = new Lazy<IEntryReader>(() => new EtsReader());
            _Writer = new Lazy<IEntryWriter>(() => new MultiBilingualWriter<EtsWriter>());
            Name = "GARLETOR ETS dictionary";
            WriteType = new FileType("xml", "XML (GARLETOR ETS dictionary)");
            _ReadTypes.Add(new FileType("xml", "XML (GARLETOR ETS dictionary)"));
            _ReadTypes.Add(new FileType("ets", "XML (GARLETOR ETS dictionary)"));
        }

        public override IFilter Instance
        {
            // Each call returns a new filter with its own lazy reader and writer, rather than this
            // instance.
            get { return new EtsFilter(); }
        }

        public override bool XmlFormat
        {
            get { return true; }
        }

        public override bool KnowsLanguages
        {
            get { return true; }
        }

        public override bool KnowsFields
        {
            get { return true; }
        }

        public override tLanguageEncoding LanguageEncoding
        {
            get { return tLanguageEncoding.LanguageWeaver; }
        }
    }
}
