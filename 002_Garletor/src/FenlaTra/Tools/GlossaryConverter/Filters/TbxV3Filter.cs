/*
 * Describes the TBX v3 format to the converter: its name, the tbx, xml and tbx3 extensions it
 * reads, the tbx type it writes, and a reader and writer that are built lazily. The writer kind is
 * chosen from ApplicationSettings.Instance.ForceBilingual when the filter is constructed. Instance
 * builds a fresh filter, so each instance reads the setting at that moment.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
   public class TbxV3Filter : FilterBase
   {
       public TbxV3Filter()
       {
           Name = "Term Base eXchange V3";
           WriteType = new FileType("tbx", "TBX (Term Base eXchange V3)");

           _ReadTypes.Add(new FileType("tbx", "TBX (Term Base eXchange V3)"));
           _ReadTypes.Add(new FileType("xml", "TBX (Term Base eXchange V3)"));
           _ReadTypes.Add(new FileType("tbx3", "TBX (Term Base eXchange V3)"));

           // Lazy defers creating the reader until its Value is first used.
           _Reader = new Lazy<IEntryReader>(() => { return new TbxV3StreamReader(); });
           if (ApplicationSettings.Instance.ForceBilingual)
               _Writer = new Lazy<IEntryWriter>(() => { return new MultiBilingualWriter<TbxV3Writer>(); });
           else
               _Writer = new Lazy<IEntryWriter>(() => { return new TbxV3Writer(); });
       }

       public override IFilter Instance
       {
           get { return new TbxV3Filter(); }
       }

       public override bool XmlFormat
       {
           get { return true; }
       }

       public override bool KnowsLanguages
       {
           get { return false; }
       }

       public override bool KnowsFields
       {
           get { return true; }
       }

       public override tLanguageEncoding LanguageEncoding
       {
           get { return tLanguageEncoding.PlainText; }
       }
   }
}
