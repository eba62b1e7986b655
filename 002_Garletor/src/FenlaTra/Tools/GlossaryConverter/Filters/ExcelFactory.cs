/*
 * Maps a spreadsheet file's extension, lower-cased so the match ignores case, to the reader or
 * writer class that handles it, and logs the choice through Reports. Readers and writers are
 * chosen separately, so one format can be read and written by different classes.
 */
using System;
using System.IO;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
  public class ExcelFactory
  {
    public static IExcelReadCore GetExcelReadCore(string path)
    {
      switch(Path.GetExtension(path).ToLower())
      {
        case ".txt":
        case ".csv":
          Reports.Log("using native txt/csv reader");
          return new ExcelReadCoreText();
        case ".xlsx":
        case ".xls":
          Reports.Log("using DataReader reader");
          return new ExcelReadCoreDataReader();
        case ".ods":
          Reports.Log("using LibreOffice reader");
          return new ExcelReadCoreLibreOffice();
        // An unknown extension does not fail on read; it logs an error and still returns a reader.
        default:
          Log.Error("Unknown spreadsheet format " + path + ", trying txt reader");
          return new ExcelReadCoreLibreOffice();
          
      }
    }

    public static IExcelWriteCore GetExcelWriteCore(string path)
    {
      switch (Path.GetExtension(path).ToLower())
      {
        // Both text formats share one writer class and differ only in separator: a comma for .csv
        // and a tab for .txt.
        case ".csv":
          Reports.Log("using native csv writer");
          return new ExcelWriteCoreText(',');
        case ".txt":
          Reports.Log("using native txt writer");
          return new ExcelWriteCoreText('\t');
        case ".ods":
          Reports.Log("using Libre/Open Office writer");
          return new ExcelWriteCoreLibreOffice();
        case ".xlsx":
          Reports.Log("using GC writer");
          return new ExcelWriteCoreGc();
        case ".xls":
          Reports.Log("using GC/ExcelLibrary writer");
          return new ExcelWriteCoreGcXls();
        // Unlike reading, writing to an unknown extension throws, so callers must pass a path with
        // a supported extension.
        default:
          Reports.Log("Invalid output format " + Path.GetExtension(path).ToLower());
          throw (new Exception("Invalid output format " + Path.GetExtension(path).ToLower()));
      }
    }
  }
}
