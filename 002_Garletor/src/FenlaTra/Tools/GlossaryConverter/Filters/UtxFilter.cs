/*
 * Registers the UTX format for conversion. The constructor wires a UtxReader and a
 * MultiBilingualWriter over UtxWriter behind Lazy wrappers, so neither is built until it is first
 * used. It also sets the display name and the read and write file types, both with the extension
 * utx.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;
using System.Windows;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public class UtxFilter : FilterBase
    {
        public UtxFilter()
            : base()
        {
            _Reader = new Lazy<Interfaces.IEntryReader>(() => new UtxReader());
            _Writer = new Lazy<Interfaces.IEntryWriter>(() => new MultiBilingualWriter<UtxWriter>());

            Name = "Universal Terminology eXchange";
            WriteType = new FileType("utx", "UTX (Universal Terminology eXchange)");
            _ReadTypes.Add(new FileType("utx", "UTX (Universal Terminology eXchange)"));
        }

        /// <summary>
        /// Each access returns a new filter, with its own not-yet-created reader and writer.
        /// </summary>
        public override Interfaces.IFilter Instance
        {
            get
            {
                return new UtxFilter();
            }
        }

        public override bool KnowsLanguages
        {
            get
            {
                return false;
            }
        }

        public override bool KnowsFields
        {
            get
            {
                return true;
            }
        }

        public override bool TabularFormat
        {
            get
            {
                return true;
            }
        }
        
        public override bool CanHandleUnknownFields
        {
            get
            {
                return false;
            }
        }

        public override Interfaces.tLanguageEncoding LanguageEncoding
        {
            get
            {
                return Interfaces.tLanguageEncoding.Iso;
            }
        }
    }
}
