namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
    using System.Collections.Generic;

    /// <summary>
    /// Reads from an Excel xlsx, xls or xlsm file
    /// </summary>
    internal abstract class ExcelReadCoreBase : Interfaces.IExcelReadCore
    {
        #region Properties

        /// <summary>
        /// Sheet containing glossary
        /// </summary>
        public int Sheet
        {
            get
            {
                return this._sheet;
            }
        }

        /// <summary>
        /// Row containing header columns
        /// </summary>
        public int Row
        {
            get
            {
                return this._row;
            }
        }

        #endregion

        protected List<int> _sheetRowCounts;

        /// <summary>
        /// Contains the column headers for each sheet
        /// </summary>
        protected List<List<string>> _sheetHeaders;

        protected string _path;

        /// <summary>
        /// Current sheet number
        /// </summary>
        protected int _sheet;

        /// <summary>
        /// Current row containing data
        /// </summary>
        protected int _row;

        /// <summary>
        /// Number of rows which look like they contain data
        /// </summary>
        protected int _dataRows;
            
        #region IExcelCoreRead Members

        /// <summary>
        /// Open the workbook
        /// </summary>
        /// <param name="path"></param>
        public virtual void Open(string path)
        {
            this._path = path;

            this._sheetHeaders = new List<List<string>>();

            this._sheetRowCounts = new List<int>();

            // Sheets are 1-based here. The list accessors below subtract 1, so sheet 0 throws
            // ArgumentOutOfRangeException.
            this._sheet = 1;
            // Row 0 means that no row has been read yet. GetRow advances with NextRow before it
            // reads.
            this._row = 0;
        }

        public virtual void Rewind()
        {
            this._sheet = 1;
            this._row = 0;
        }

        /// <summary>
        /// Get next row from the current sheet and return it
        /// </summary>
        /// <returns>List of strings else null</returns>
        public virtual List<string> GetRow()
        {
            if (this.NextRow())
            {
                return this.PeekRow();
            }

            return null;
        }

        /// <summary>
        /// Closes the workbook
        /// </summary>
        public abstract void Close();

        public abstract bool NextRow();

        public abstract List<string> PeekRow();

        public virtual int GetSheetCount()
        {
            return this._sheetRowCounts.Count;
        }

        /// <summary>
        /// This reads counts collected by a derived class. The lists are empty immediately after
        /// Open.
        /// </summary>
        public virtual int GetRowsPerSheet(int sheet)
        {
            return this._sheetRowCounts[sheet - 1];
        }

        public virtual List<string> GetSheetHeaders(int sheet)
        {
            return this._sheetHeaders[sheet - 1];
        }

        public virtual bool IsSheetHidden(int sheet)
        {
            // By default no props available

            return false;
        }

        #endregion
    }
}
