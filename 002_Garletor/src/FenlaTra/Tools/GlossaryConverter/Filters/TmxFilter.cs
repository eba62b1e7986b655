/*
 * Describes the TMX file format to the converter: its name, the tmx extension for reading and
 * writing, and which reader and writer to create. The writer is chosen once, when the filter is
 * built, from two application settings: whether to write the Trados flavour of TMX and whether to
 * force bilingual output. Reader and writer are wrapped in Lazy, so they are only created when
 * first used.
 */
using System;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public class TmxFilter : FilterBase
    {
        public TmxFilter()
        {
            Name = "Translation Memory eXchange";

            WriteType = new FileType("tmx", "TMX (Translation Memory eXchange)");
            _ReadTypes.Add(new FileType("tmx", "TMX (Translation Memory eXchange)"));

            _Reader = new Lazy<IEntryReader>(() => new TmxReader());

            // Four combinations are possible: Trados or plain TMX, each either direct or wrapped
            // in MultiBilingualWriter when bilingual output is forced.
            if (ApplicationSettings.Instance.ExportTradosTmx)
            {
                if (ApplicationSettings.Instance.ForceBilingual)
                {
                    _Writer = new Lazy<IEntryWriter>(() => new MultiBilingualWriter<TradosTmxWriter>());
                }
                else
                {
                    _Writer = new Lazy<IEntryWriter>(() => new TradosTmxWriter());
                }
            }
            else
            {
                if (ApplicationSettings.Instance.ForceBilingual)
                {
                    _Writer = new Lazy<IEntryWriter>(() => new MultiBilingualWriter<TmxWriter>());
                }
                else
                {
                    _Writer = new Lazy<IEntryWriter>(() => new TmxWriter());
                }
            }
        }

        public override IFilter Instance
        {
            // Each access builds a fresh filter, so the writer choice reflects the settings at
            // that moment.
            get { return new TmxFilter(); }
        }

        public override bool XmlFormat
        {
            get { return true; }
        }

        /// <summary>
        /// Reports that the format tells the converter neither its languages nor its fields.
        /// </summary>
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
