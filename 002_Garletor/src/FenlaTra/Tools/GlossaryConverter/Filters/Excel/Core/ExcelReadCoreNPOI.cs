/*
 * Reads an .xls or .xlsx workbook through NPOI as one stream of rows across all sheets, turning
 * each row into a list of display strings. Open loads the workbook and picks a formula evaluator
 * for the format. AnalyseSheets then walks every row once with NextRow, counting rows per sheet
 * and taking each sheet's first row as its header. Rewind returns to the first sheet for the real
 * read. NextRow moves a shared row enumerator and the base class's _row and _sheet counters, and
 * PeekRow converts whatever row that enumerator currently holds, so callers advance with NextRow
 * before each PeekRow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.Util;
using NPOI.XSSF.UserModel;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
	internal class ExcelReadCoreNPOI : ExcelReadCoreBase
	{
		private FileStream _stream;
		private IWorkbook _workbook;
		private ISheet _worksheet;
		private int _currentWorksheet;
		private bool _isXlsx;
		private IFormulaEvaluator _formulaEvaluator;
		private System.Collections.IEnumerator _rowEnumerator;
		private DataFormatter _dataFormatter = new DataFormatter();


		public override void Open(string path)
		{
			Stopwatch sw = Stopwatch.StartNew();
			base.Open(path);

			_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			_workbook = WorkbookFactory.Create(new FileInputStream(_stream));
			
			_currentWorksheet = 0;

			// what kind of a file is this anyway?

			switch (_workbook.SpreadsheetVersion.Name)
			{
				// EXCEL97 is the binary .xls format and needs the HSSF evaluator, while EXCEL2007
				// is .xlsx and needs XSSF; _isXlsx later decides whether PeekRow checks row
				// hiding.
				case "EXCEL97":
					_isXlsx = false;
					_formulaEvaluator = new HSSFFormulaEvaluator(_workbook);
					break;
				case "EXCEL2007":
					_isXlsx = true;
					_formulaEvaluator = new XSSFFormulaEvaluator(_workbook);
					break;
				default:
					throw new Exception("Unsupported Excel Format "+_workbook.SpreadsheetVersion.Name);
			}

			// AnalyseSheets consumes the enumerator to the end, so Rewind must follow before any
			// caller reads rows.
			AnalyseSheets();
			Rewind();

			sw.Stop();
		}


		public override void Close()
		{
			if (_workbook != null)
			{
				if (_stream != null)
				{
					_stream.Close();
					_stream = null;
					_workbook.Close();
				}
				else
				{
					_workbook.Close();
				}
			}
		}


		public override void Rewind()
		{
			base.Rewind();
			_worksheet = _workbook.GetSheetAt(0);
			_rowEnumerator = _worksheet.GetEnumerator();
			_currentWorksheet = 0;
		}

		public override bool NextRow()
		{
			while (true)
			{
				if (_rowEnumerator.MoveNext())
				{ 
					// An empty row ends the whole read: NextRow returns false without counting it,
					// so rows and sheets after it are never reached.
					if (IsRowEmpty()) { return false; }
					_row++;
					return true;
				}
				else
				{
					// next sheeet...

					if (_currentWorksheet >= _workbook.NumberOfSheets - 1)
					{
						break;
					}
					_currentWorksheet++;

					// _sheet only moves on when the sheet just left produced rows, so a sheet with
					// no rows takes no sheet number; _row restarts at 0 for the new sheet.
					if (_row > 0)
					{
						_sheet++;
					}
					_row = 0;
					_worksheet = _workbook.GetSheetAt(_currentWorksheet);
					_rowEnumerator = _worksheet.GetEnumerator();
				}
			}

			return false;
		}


		private bool IsRowEmpty()
		{
			// A row counts as empty when every cell's text is empty, and a row with no cells at
			// all is empty too.
			foreach (ICell cell in ((IRow)_rowEnumerator.Current).Cells  )
			{
				if (!string.IsNullOrEmpty(cell.ToString()))  { return false; }
			}
			return true;	
		}

		/// <summary>
		/// Looks at current row without moving to the next
		/// </summary>
		public override List<string> PeekRow()
		{
			// Avoiding OI errors by checking rowenumerator.
			// There could be a NPE in Npoi, but I don't know how to
			// trigger it.
			if (_rowEnumerator == null) { return null; }
			
			IRow row = (IRow)_rowEnumerator.Current;

			// results stays an empty list for a null row or a hidden .xlsx row, so callers get no
			// values rather than null.
			List<string> results = new List<string>();
			if (row != null)
			{
				if (!_isXlsx || !row.Hidden.Value)
				{
					// One empty string per column up to LastCellNum, so each cell can be written
					// at its ColumnIndex while missing or hidden columns stay empty.
					results = Enumerable.Repeat("", row.LastCellNum + 1).ToList();
					

					foreach (ICell cell in row.Cells)
					{
						if (_worksheet.IsColumnHidden(cell.ColumnIndex))
						{
							continue;
						}

						if (cell.CellType == CellType.Formula)
						{
							try
							{

								// A numeric formula result goes through ResolveNumeric with the
								// cell itself, so the cell's date or number format is applied to
								// the evaluated value.
								CellValue cellValue = _formulaEvaluator.Evaluate(cell);

								switch (cellValue.CellType)
								{
									case CellType.Numeric:
										results[cell.ColumnIndex] = ResolveNumeric(cell);
										break;
									case CellType.Boolean:
										results[cell.ColumnIndex] = cellValue.BooleanValue.ToString();
										break;
									case CellType.String:
										results[cell.ColumnIndex] = cellValue.StringValue;
										break;
									default:
										results[cell.ColumnIndex] = cellValue.ToString();
										break;
								}
							}
							catch (Exception e)
							{
								// On failure the error is logged and the cell's own text is used,
								// so one bad formula does not stop the row.
								string msg = "Can't resolve formula.";
								if (e.Message.Contains("external workbook"))
								{
									msg += "external workbooks not supported; save spreadsheet to txt and convert that.";
								
								}
								Log.Exception(msg,e);
								results[cell.ColumnIndex] = cell.ToString();
							}
								
						}
						else
						{
							switch (cell.CellType)
							{
								case CellType.Numeric:
									results[cell.ColumnIndex] = ResolveNumeric(cell);
									break;
								case CellType.Boolean:
									results[cell.ColumnIndex] = cell.BooleanCellValue.ToString();
									break;
								case CellType.String:
									results[cell.ColumnIndex] = cell.StringCellValue;
									break;
								default:
									results[cell.ColumnIndex] = cell.ToString();
									break;
							}
						}
					}
				}
			}

			FixNewline(results);

			// Peeking has a side effect here: outside plain mode the row's height is reset in the
			// in-memory workbook.
			if (!ApplicationSettings.Instance.PlainExcelMode && row != null)
			{
				// Doesn't apply for the plain mode.
				// auto size rows
				row.Height = -1;
			}


			return results;
		}


		private void AnalyseSheets()
		{
			// Which rows are headers?
			// How many rows in each sheet.

			_worksheet = _workbook.GetSheetAt(0);
			_rowEnumerator = _worksheet.GetEnumerator();

			int lastSheet = -1;
			while (NextRow())
			{
				if (_sheet != lastSheet)
				{
					// A change of _sheet marks the first row of a new sheet, so a count of 0 is
					// appended and that row becomes the sheet's header.
					_sheetRowCounts.Add(0);  // new sheet, start row count again
					lastSheet = _sheet;
					_sheetHeaders.Add(PeekRow());
				}
				// Indexing by _sheet - 1 expects sheet numbers to start at 1, matching the entry
				// appended when this sheet began.
				_sheetRowCounts[_sheet - 1]++; // inc row count
			}
		}

		private string ResolveNumeric(ICell cell)
		{
			try
			{
				// GetValueOrDefault turns a missing date into DateTime.MinValue, whose year is
				// before 1980, so such cells fall through to number formatting.
				DateTime dateTime = cell.DateCellValue.GetValueOrDefault();
                // Dates before 1980 or in the future are treated as plain numbers. For example, a
                // value such as 42 reads as a day long before 1980, so it is formatted as the
                // number.
                if (dateTime.Year < 1980 || dateTime > DateTime.Now)
                {
                    return ResolveNumber(cell);  // Hacky, but it worked with the only file I've seen so far.
                }

				return dateTime.ToString();
			}
			catch
			{
                return ResolveNumber(cell);
            }
        }

        private string ResolveNumber(ICell cell)
        {
            try
            {
				// DataFormatter applies the cell's own number format, using the evaluator for
				// formula cells; if that throws, the raw double is printed.
				return _dataFormatter.FormatCellValue(cell, _formulaEvaluator);
            }
            catch
            {
                return cell.NumericCellValue.ToString();
            }
        }
		
		private void FixNewline(List<string> cells)
		{
			// The list is rebuilt in place rather than replaced, so the caller's reference sees
			// each \n turned into \r\n.
			List<string> cellcopy = new List<string>(cells);	
			cells.Clear();
			foreach (string cell in cellcopy)
			{
				cells.Add(cell.Replace("\n", "\r\n"));
			}
		}

		public override bool IsSheetHidden(int sheet)
		{
			// Sheet numbers here start at 1, while NPOI's sheet index starts at 0.
			return _workbook.IsSheetHidden(sheet - 1);
		}
	}
}
