/*
 * Wraps an Excel automation session that reads glossary spreadsheets into rows of strings, and
 * that builds a new single-sheet workbook and saves it as a workbook, CSV or tab-delimited text.
 * InitExcel must run first to start the application. OpenFile or CreateSpreadSheet then sets the
 * workbook, and SetSheet selects a worksheet. When asked, SetSheet also loads the sheet's used
 * range into _sheetRows through GetCellsForSheet, and ReadRow serves rows from that list. Loaded
 * sheets stay cached in _allSheetRows by sheet number until the next OpenFile. Each COM object
 * fetched along the way is released explicitly, and CloseFile and CloseExcel tear down the
 * workbook, the temporary copy and the application in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;
using Excel = Microsoft.Office.Interop.Excel;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public class ExcelHandler
    {
        public string DefaultExtension
        {
            get { return _defaultExtension; }
        }
        public tTextFileType TextFileType { get;  set; }
        public bool FastMode { get;  set; }

        /// <summary>
        /// Number of rows cached for the current sheet, counted after hidden rows were skipped; 0
        /// before any sheet has been loaded.
        /// </summary>
        public int SheetRows
        {
            get
            {
                if (_sheetRows != null)
                {
                    return _sheetRows.Count;
                }
                return 0;
            }
        }

        public virtual int SheetCount
        {
            get
            {
                if (_workbook != null)
                {
                    // The Sheets collection is a COM object of its own, so it is released as soon
                    // as the count has been read.
                    Excel.Sheets sheets = _workbook.Worksheets;
                    int count = sheets.Count;
                    Marshal.ReleaseComObject(sheets);
                    return count;
                }
                return 0;
            }
        }

        protected string _defaultExtension = ".xlsx";
        /// <summary>
        /// -1 means no sheet is selected. OpenFile resets it so that SetSheet's early return cannot
        /// reuse a sheet number left over from the previous workbook.
        /// </summary>
        protected int _currentSheet = -1;
        /// <summary>
        /// Keyed by the number passed to SetSheet. Each value is the same list object that is
        /// assigned to _sheetRows, so the cache entry fills as that list is filled.
        /// </summary>
        protected Dictionary<int, List<List<string>>> _allSheetRows = new Dictionary<int, List<List<string>>>();
        private Excel.Application _excelApp;
        private Excel.Workbook _workbook;
        private Excel._Worksheet _worksheet;
        private Excel.Range _reader;
        /// <summary>
        /// Path of the converted copy of a text file made in OpenFile, which CloseFile deletes;
        /// null when the original path was opened directly.
        /// </summary>
        private string _tmpPath;

        protected List<List<string>> _sheetRows;

		public enum tTextFileType
		{
			Csv,
			TabDelimited
		}

		public virtual void InitExcel()
        {
            _excelApp = null;
            try
            {
                _excelApp = new Excel.Application();
				// The newer installation check wins and gives .xlsx; otherwise the older one gives
				// .xls; if neither passes, the field's initial value stays.
				if (MsExcelFactory.MsExcel2007Installed)
				{
					_defaultExtension = ".xlsx";
				}
				else if (MsExcelFactory.MsExcel2003Installed)
				{
					_defaultExtension = ".xls";
				}
            	TextFileType = tTextFileType.Csv;
			}
            catch
            {
                // Any failure while creating the application becomes one localized error, and the
                // original exception is not kept.
                throw new Exception(ResourceLibrary.GetString("ErrExcelNotFound"));
            }
        }

		public virtual void CloseFile()
		{
			if (_worksheet != null)
			{
				Marshal.ReleaseComObject(_worksheet);
				_worksheet = null;
			}
			if (_workbook != null)
			{
				// The first argument is SaveChanges, so the workbook is saved as it closes.
				_workbook.Close(true, Type.Missing, Type.Missing);
				Marshal.ReleaseComObject(_workbook);
				_workbook = null;
			}
            // The temporary copy can only be deleted after the workbook that holds it open has
            // been closed.
            if (_tmpPath != null && File.Exists(_tmpPath))
            {
                File.Delete(_tmpPath);
            }
		}

        public virtual void CloseExcel()
        {
			// The workbook is closed first so that the application reference is the last one
			// released.
			CloseFile();
			if (_excelApp != null)
			{
				Marshal.ReleaseComObject(_excelApp);
                _excelApp = null;
            }

            //This is a BUG
            //http://support.microsoft.com/kb/317109/EN-US
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public void OpenFile(string path)
        {
	        OpenFile(path, false);
        }

        public List<string> ReadRow(int rowNumber)
        {
        	// rowNumber is 1-based: ReadRow(1) returns _sheetRows[0]. Because hidden rows are
        	// skipped when loading, the numbers can differ from Excel's row numbers.
        	return _sheetRows[rowNumber - 1];
        }

        public void SetSheet(int sheetNumber)
        {
        	SetSheet(sheetNumber, true);
        }

        public virtual void OpenFile(string path, bool readonlyMode)
        {
			//Convert the path, just to be safe
			path = path.ToLower();

			// Clears the cache and the sheet index so that rows from the previous file are never
			// served for this one.
			_allSheetRows.Clear();
			_currentSheet = -1;

			Excel.Workbooks wbs = _excelApp.Workbooks;

            //If this is a text file, we need to convert it to Excel first so
            //that Excel doesn't jack up any UTF-8 glossaries.
            if (path.EndsWith(".csv") || path.EndsWith(".txt"))
            {
                // The delimiter sniffed from the file is passed as Open's Delimiter argument;
                // Format 6 tells Excel to split on that custom character.
                String delimiter = ExcelCsvSniffer.SniffDelimiter(path).ToString();

                String safePath = ExcelCsvSniffer.GetSafeExcelFileCopy(path);
                // A different path back from the copy helper means a copy was made, and it is
                // remembered for deletion in CloseFile.
                if (safePath != path)
                {
                    _tmpPath = safePath;
                }
                else
                {
                    _tmpPath = null;
                }

                //Use: CsvDelimited, CsvSemicolonDelimited, CsvCommaDelimited, CsvTabDelimited
                wbs.Open(safePath, 0, readonlyMode, 6, "", "", false, Excel.XlPlatform.xlWindows, delimiter,
                         Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // The Workbooks collection is 1-based, so item 1 is its first workbook.
                _workbook = wbs[1];
            }
            else
            {

                //Open(Filename, UpdateLinks, ReadOnly, Format, Password, WriteResPassword, IgnoreReadOnlyRecommended,
                //                 Origin, Delimiter, Editable, Notify, Converter, AddToMru)
                _workbook = wbs.Open(path,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing,
                                     Type.Missing);
            }

            // Only the collection wrapper is released; _workbook keeps its own reference.
            Marshal.ReleaseComObject(wbs);
		}

        public virtual void SetSheet(int sheetNumber, bool loadCells)
        {
			//If this has already been loaded -- no need to pause for 0.1 seconds!
			if (_currentSheet == (sheetNumber)) return;
        	// Set before loading because GetCellsForSheet uses _currentSheet as its cache key.
        	_currentSheet = (sheetNumber);

			Excel.Sheets sheets = _workbook.Worksheets;

			if (_worksheet != null)
			{
				Marshal.ReleaseComObject(_worksheet);
				_worksheet = null;
			}
        	// sheetNumber is Excel's 1-based worksheet index.
        	dynamic temp = sheets.get_Item(sheetNumber);
            _worksheet = temp;

            // With loadCells false, only the worksheet is switched, and _sheetRows still holds the
            // rows that were loaded before.
            if (loadCells)
            {
                GetCellsForSheet();
            }

            Marshal.ReleaseComObject(sheets);
        }

	    /// <summary>
	    /// Returns false on cancellation or when the used range is a single empty cell. Otherwise
	    /// it fills the two lists with 0-based positions within the used range, which
	    /// GetCellsForSheet later skips.
	    /// </summary>
	    private bool CountVisibleCells(List<int> hiddenRows, List<int> hiddenColumns)
		{
            int numCols = 0;
			int numRows = 0;

            // Fast mode only counts rows and columns and skips the per-row and per-column Hidden
            // checks, so both lists stay empty.
            if (FastMode)
            {
				numRows = _reader.Rows.Count;
				numCols = _reader.Columns.Count;
			}
            else
            {
            foreach (Excel.Range col in _reader.Columns)
            {
            	if (Coordinator.Cancelled)
            	{
            		return false;
            	}

				if (col.EntireColumn.Hidden == true)
                {
                    // The position is relative to the used range: if it starts at column C, then C
                    // is index 0.
                    hiddenColumns.Add(numCols);
                }
                numCols++;
            }
            foreach (Excel.Range row in _reader.Rows)
			{
				if (Coordinator.Cancelled)
				{
					return false;
				}

				if (row.EntireRow.Hidden == true)
				{
					hiddenRows.Add(numRows);
				}
				numRows++;
			}
            }

			//Check the special condition for numRows == 1 and numCols == 1
			//the loop above will return 1 for each, when in fact there is no
			//row or column with data, just 1 empty cell.
			if (numRows == 1 && numCols == 1)
			{
				Excel.Range cell = _worksheet.Cells[1, 1] as Excel.Range;
				// Cell values come back as object; a non-string value here, such as a number, is
				// converted to text before the check.
				if (String.IsNullOrEmpty(Convert.ToString((object)cell.Value)))
				{
					return false;
				}
			}

			return true;
		}

		private void GetCellsForSheet()
		{
            // A sheet loaded before is reused without going back to Excel.
            if (_allSheetRows.ContainsKey(_currentSheet))
            {
                _sheetRows = _allSheetRows[_currentSheet];
                return;
            }
			
			_reader = _worksheet.UsedRange;

			_sheetRows = new List<List<string>>();
			// Registered before reading, so a sheet that turns out empty or is cancelled stays
			// cached as an empty or partial list.
			_allSheetRows.Add(_currentSheet, _sheetRows);

			List<int> hiddenRows = new List<int>();
			List<int> hiddenColumns = new List<int>();
            if (!CountVisibleCells(hiddenRows, hiddenColumns))
            {
	            //Hopefully this call doesn't load anything...
	            Marshal.ReleaseComObject(_reader);
                return;
            }

            Array values = null;
            int padding = 1;

            // For a multi-cell range, Value is a 1-based two-dimensional array; for a single cell
            // it is just that cell's value.
            object xlValues = _reader.Cells.Value;
            // A single string is wrapped in a 0-based 1x1 array with padding 0, so GetValue(row +
            // padding, col + padding) indexes both shapes the same way.
            if (xlValues.GetType().Name == "String")
            {
                string[,] singleValue = new String[1, 1];
                singleValue[0, 0] = xlValues as String;
                values = singleValue;
                padding = 0;
            }
            else
            {
                values = (Array)xlValues;
            }

            int currentRow = 0;
            // Example: a 3-row used range with hiddenRows {1} gives rows 0 and 2 as _sheetRows[0]
            // and [1], which are read from array rows 1 and 3.
            for (int row = 0; row < values.GetLength(0); row++)
            {
	            if (Coordinator.Cancelled)
	            {
		            // After cancellation, the rows read so far stay in the cache.
		            break;
	            }

                if (FastMode || !hiddenRows.Contains(row))
                {
                    List<String> activeRow = new List<String>();
                    _sheetRows.Add(activeRow);

                    int currentColumn = 0;
                    for (int col = 0; col < values.GetLength(1); col++)
                    {
	                    if (Coordinator.Cancelled)
	                    {
		                    break;
	                    }

                        if (FastMode || !hiddenColumns.Contains(col))
                        {
                            Object value = values.GetValue(row + padding, col + padding);
                            String val = null;
                            if (value != null)
                            {
                                // Values are converted with ToString and trimmed. Empty cells are
                                // added as null, so the columns keep their positions.
                                val = value.ToString().Trim();
                            }
                            activeRow.Add(val);
                            currentColumn++;
                        }
                    }
                    currentRow++;
                }
            }

            Marshal.ReleaseComObject(_reader);
		}

		/// <summary>
		/// Adds a workbook, trims it to one worksheet and names that sheet "Glossary", which then
		/// becomes _worksheet for AddCell and the other writers.
		/// </summary>
		public virtual void CreateSpreadSheet()
		{
			try
			{
				Excel.Workbooks wbs = _excelApp.Workbooks;
				_workbook = wbs.Add(Type.Missing);
				Excel.Workbook wb = _excelApp.ActiveWorkbook;
				Excel.Sheets sh = wb.Worksheets;
				int sts = sh.Count;
				while (sts > 1)
				{
					// Item 1 is always deleted because the indexes shift after each delete; with 3
					// sheets, two are removed and one is left, as a workbook needs at least one
					// sheet.
					sh.get_Item(1).Delete();
					sts--;
				}
				Marshal.ReleaseComObject(sh);
				Marshal.ReleaseComObject(wb);
				Marshal.ReleaseComObject(wbs);
                // After the extra sheets are deleted, the active sheet is the one that remains.
                dynamic temp = _excelApp.ActiveSheet;
                _worksheet = temp;
				_worksheet.Name = "Glossary";
				_worksheet.Activate();
			}
			catch
			{
				throw new Exception(ResourceLibrary.GetString("ErrCantCreateWorksheet"));
			}
		}

        public virtual void AddCell(int row, int column, string value)
        {
            // row and column are 1-based Excel cell indexes. The leading apostrophe makes Excel
            // keep the text as is, so a value starting with "=" or looking numeric stays text.
            dynamic temp = _worksheet.Cells[row, column];
            // Null or empty values are written unchanged, without the apostrophe.
            temp.Value2 = string.IsNullOrEmpty(value) ? value : "'" + value;
        }

		public virtual void MakeRowBold(int row)
		{
            // The cell in column 1 is used only to reach its whole row.
            dynamic temp = _worksheet.Cells[row, 1];
			temp.EntireRow.Font.Bold = true;
		}

		public virtual void NameSheet(int sheet, string name)
		{
			// The name is applied to the worksheet currently held in _worksheet.
			_worksheet.Name = name;
		}

		public virtual void AutoAdjustColumnWidth()
		{
			// AutoFit runs over every column of the current worksheet.
			_worksheet.Columns.EntireColumn.AutoFit();
		}

		public virtual void SaveAsXls(string path)
		{
			try
			{
				// A path ending in .xls while the CanHandleXlsx flag is set is saved as xlExcel8;
				// every other path is saved as an Open XML workbook.
				if (path.EndsWith(".xls") && Diagnostics.CanHandleXlsx)
				{
					_workbook.SaveAs(path, Excel.XlFileFormat.xlExcel8, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
				}
				else
				{
					_workbook.SaveAs(path, Excel.XlFileFormat.xlOpenXMLWorkbook, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
				}
			}
			catch (Exception ex)
			{
				// The path is inserted into the localized message, and Excel's own message is
				// appended on a new line.
				throw new Exception(String.Format(ResourceLibrary.GetString("ErrCantSaveSpreadsheet"), path) + Environment.NewLine + ex.Message);
			}
		}

		public virtual void SaveAsCsv(string path)
		{
			try
			{
				// InitExcel sets Csv; any other value saves as xlUnicodeText.
				if (TextFileType == tTextFileType.Csv)
				{
					// We want comma-delimited
					_workbook.SaveAs(path, Excel.XlFileFormat.xlCSV, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
				}
				else
				{
					// We want tab-delimited
					_workbook.SaveAs(path, Excel.XlFileFormat.xlUnicodeText, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ResourceLibrary.GetString("ErrCantSaveCsv") + Environment.NewLine + ex.Message);
			}
		}
		
		private void KillInstances()
		{
			// Ends every running process named EXCEL, not only the instance held in _excelApp.
			Process[] processes = Process.GetProcessesByName("EXCEL");
			foreach (Process p in processes)
			{
				p.Kill();
			}
		}

        public string ConvertToCsv(string filePath)
        {
			// "C:\data\terms.xlsx" becomes "C:\data\terms.csv". A path with no dot makes
			// LastIndexOf return -1, and Substring then throws ArgumentOutOfRangeException.
			string csvPath = filePath.Substring(0, filePath.LastIndexOf('.')) + ".csv";
            // The file is opened writable, saved as text, then closed. CloseFile also saves the
            // workbook as it closes it and deletes any temporary copy.
            OpenFile(filePath);
            SaveAsCsv(csvPath);
            CloseFile();
            return csvPath;
        }

		#region Hidden things

		public virtual bool IsSheetHidden(int number)
		{
			// In fast mode every sheet is reported as visible without asking Excel.
			if (FastMode)
			{
				return false;
			}

			Excel.Sheets sheets = _workbook.Worksheets;
			dynamic temp = sheets[number];
			// Only a Visible value of 0 counts as hidden.
			bool isHidden = temp.Visible == 0;
			
			Marshal.ReleaseComObject(sheets);
			return isHidden;
		}

		#endregion
    }
}
