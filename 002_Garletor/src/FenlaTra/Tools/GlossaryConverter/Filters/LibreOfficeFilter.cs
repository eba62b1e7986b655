/*
 * Registers the ODS workbook format for both reading and writing and reuses ExcelFilter's
 * handling. ForceBilingual is read once, when the filter is constructed; the Lazy only delays
 * building the writer, which is an ExcelWriter wrapped in MultiBilingualWriter when the setting is
 * on.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
  public class LibreOfficeFilter : ExcelFilter
  {
    public LibreOfficeFilter() : base()
    {
      Name = "Open/Libre Office Workbook";
      WriteType = new FileType("ods", "Open/Libre Office Workbook");

      _ReadTypes.Add(new FileType("ods", "Open/Libre Office Workbook"));

      // init the writer
      if (ApplicationSettings.Instance.ForceBilingual)
      {
        _Writer = new Lazy<Interfaces.IEntryWriter>(() => { return new MultiBilingualWriter<ExcelWriter>(); });
      }
      else
      {
        _Writer = new Lazy<Interfaces.IEntryWriter>(() => { return new ExcelWriter(); });
      }

    }
  }
}
