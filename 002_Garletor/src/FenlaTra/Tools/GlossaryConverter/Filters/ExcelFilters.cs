/*
 * Three spreadsheet filters that differ in their name and file extension share one base class. The
 * base reads every format with ExcelReader and reports a tabular, plain-text layout with no
 * languages or fields of its own. Each constructor chooses its writer once, from
 * ApplicationSettings.Instance.ForceBilingual, and wraps ExcelWriter in MultiBilingualWriter when
 * that flag is set. Both the reader and the writer are Lazy, so neither object is built until it
 * is first used.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{   
    public class Excel2003Filter : ExcelFilter
    {        
        public Excel2003Filter()
        {
            Name = "Excel 2003 Workbook";            
            WriteType = new FileType("xls", "Excel 2003 Workbook");
            _ReadTypes.Add(new FileType("xls", "Excel 2003 Workbook"));
            
            // The flag is read only when the filter is constructed. A later change to
            // ForceBilingual affects only filters created afterwards, for example through
            // Instance.
            if (ApplicationSettings.Instance.ForceBilingual)
                _Writer = new Lazy<IEntryWriter>(() => new MultiBilingualWriter<ExcelWriter>());
            else
                _Writer = new Lazy<IEntryWriter>(() => new ExcelWriter());

        }        
    }

    public class Excel2007Filter : ExcelFilter
    {        
        public Excel2007Filter()
        {
            Name = "Excel 2007 Workbook";
            WriteType = new FileType("xlsx", "Excel 2007 Workbook");
            _ReadTypes.Add(new FileType("xlsx", "Excel 2007 Workbook"));
            

            
            if (ApplicationSettings.Instance.ForceBilingual)
                _Writer = new Lazy<IEntryWriter>(() => new MultiBilingualWriter<ExcelWriter>());
            else
                _Writer = new Lazy<IEntryWriter>(() => new ExcelWriter());
        }

    }

    public class ExcelCsvFilter : ExcelFilter
    {
        public ExcelCsvFilter()
        {
            Name = "Excel CSV";
            WriteType = new FileType("csv", "Excel CSV");
            _ReadTypes.Add(new FileType("csv", "Excel CSV"));

            if (ApplicationSettings.Instance.ForceBilingual)
                _Writer = new Lazy<IEntryWriter>(() => new MultiBilingualWriter<ExcelWriter>());
            else
                _Writer = new Lazy<IEntryWriter>(() => new ExcelWriter());
        }

        /// <summary>
        /// Returns a new filter, so its writer matches the current ForceBilingual setting. The
        /// result is the same as the Activator-based Instance in the base class would give.
        /// </summary>
        public override IFilter Instance
        {
            get { return new ExcelCsvFilter(); }
        }
    }

    /// <summary>
    /// Base for the spreadsheet filters. It sets the shared reader and fixes the capability flags,
    /// so the sheet is handled as plain tabular data.
    /// </summary>
    public abstract class ExcelFilter : FilterBase
    {

        protected ExcelFilter()
        {
            _Reader = new Lazy<IEntryReader>(() => new ExcelReader());
        }

        public override IFilter Instance
        {
            // Activator needs a public parameterless constructor on the runtime type, and each
            // subclass here has one. Each call therefore reads ForceBilingual again.
            get { return (IFilter)Activator.CreateInstance(GetType()); }
        }

        /// <summary>
        /// The default Excel filter is the xlsx (2007) one.
        /// </summary>
        public static IFilter GetExcelFilter()
        {
            return new Excel2007Filter();
        }

        public override bool KnowsLanguages
        {
            get { return false;}
        }

        public override bool KnowsFields
        {
            get { return false;}
        }

        public override tLanguageEncoding LanguageEncoding
        {
            get { return tLanguageEncoding.PlainText; }
        }

        public override bool CanHandleUnknownFields
        {
            get { return false; }
        }        

        public override bool TabularFormat
        {
            get { return true; }
        }

    }

}
