/*
 * Builds a single-sheet glossary spreadsheet with NPOI and writes it to the path given to Open
 * when Close is called. CreateSpreadSheet must run first: it picks the workbook type from the file
 * extension, adds the "Glossary" sheet and prepares the cell styles. AddCell takes row and column
 * numbers starting at 1 and records the longest text per column, which AutoAdjustColumnWidth later
 * uses to size columns. FormatCell styles whichever cell AddCell created last. Plain mode skips
 * styling, grouping and width measuring.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.Streaming;
using NPOI.XSSF.UserModel;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
	internal class ExcelWriteCoreNPOI : ExcelWriteCoreBase
	{
		private IWorkbook _workbook;
		private ISheet _worksheet;
		private ICell _currentCell;
		
		private ICellStyle _headerStyle;
		private ICellStyle _termStyle;
		private ICellStyle _defaultStyle;

		private Dictionary<int, int> _colWidths;
		private Dictionary<int, string> _colTexts;

		public ExcelWriteCoreNPOI()
		{
			_colWidths = new Dictionary<int, int>();
			_colTexts = new Dictionary<int, string>();
		}

		public override void Open(string path)
		{
			base.Open(path);
		}

		public override void Close()
		{
			try
			{
				using (FileStream fileStream = new FileStream(_path, FileMode.Create))
				{
					_workbook.Write(fileStream, false);
				}
			}
			catch (Exception e)
			{
				// Any failure while writing, including a workbook that was never created, is
				// reported as one localized save error naming the path.
				throw new Exception(string.Format(ResourceLibrary.GetString("ErrCantSaveSpreadsheet"), _path) + Environment.NewLine + e.Message);
			}

			if (_workbook != null)
			{
				_workbook.Close();
			}
		}


		public override void CreateSpreadSheet()
		{
			try
			{
				// Any other extension leaves _workbook null, so CreateSheet below throws and the
				// error is reported as ErrCantCreateWorksheet.
				switch (Path.GetExtension(_path))
				{
					case ".xls":
						_workbook = new HSSFWorkbook();
						break;
					case ".xlsx":
						if(ApplicationSettings.Instance.PlainExcelMode)
						{
							_workbook = new SXSSFWorkbook();
						}
						else
						{
							_workbook = new XSSFWorkbook();
						}
						break;
				}

				_worksheet = _workbook.CreateSheet("Glossary");
				InitStyles();

			}
			catch (Exception e)
			{
				throw new Exception(ResourceLibrary.GetString("ErrCantCreateWorksheet") + " - " + e.Message);
			}
		}

		public override void AddCell(int row, int column, string value)
		{
			// The first value seen for a column seeds its entry, and after that only a longer
			// value replaces it. For example, "cat" then "horse" in column 2 leaves "horse" with
			// width 5.
			if (!_colWidths.ContainsKey(column))
			{
				_colTexts[column] = "";
				_colWidths[column] = 0;
			}

			if (_colWidths[column] < value.Length)
			{
				_colTexts[column] = value;
				_colWidths[column] = value.Length;
			}

			// Callers number from 1 and NPOI from 0, so AddCell(1, 1, ...) writes cell A1.
			row--; column--;

			IRow currentRow = _worksheet.GetRow(row);
			if (currentRow == null)
			{
				currentRow = _worksheet.CreateRow(row);
			}

			// CreateCell replaces any cell already at that position, so writing a cell twice keeps
			// the second value.
			ICell cell = currentRow.CreateCell(column);

			cell.SetCellValue(value);
			_currentCell = cell;
		}

		public override void FormatCell(int row, int column)
		{
            // Only column is used, to choose the style; the style goes onto the cell from the
            // latest AddCell, so FormatCell must directly follow the AddCell for that cell.
            if (!ApplicationSettings.Instance.PlainExcelMode)
            {
                if (TermColumns.Contains(column))
                {
                    _currentCell.CellStyle = _termStyle;
                }
                else
                {
                    _currentCell.CellStyle = _defaultStyle;
                }
            }
		}

		public override void FormatHeader()
		{
			// Styles every cell present in the first row, so it must run after the header cells
			// are added.
			foreach (NPOI.SS.UserModel.ICell cell in _worksheet.GetRow(0))
			{
				cell.CellStyle = _headerStyle;
			}
		}
		
		public override void AutoAdjustColumnWidth()
		{
			// Grouping is requested even in plain mode, though GroupColumn itself does nothing
			// there.
			if (ApplicationSettings.Instance.CollapseExcelFields)
			{
				GroupColumns();
			}

			if (ApplicationSettings.Instance.PlainExcelMode)
			{
				return;
			}

			// Normal method - go through each cell, measure text length, record widths, then set cell widths at the end.
			// Gets slow with lotsa columns.


			// Count text length, find maxima

			CalculateWidths();

			// Freeze header.
			if (!ApplicationSettings.Instance.ForceBilingual || ApplicationSettings.Instance.ForceBilingualHeader)
			{
				// Also step one up front, so you know what's a header when you're scrolling.
				_worksheet.GetRow(0).Height = (short)(_worksheet.GetRow(0).Height*1.5);
				// The header row is made 1.5 times taller and frozen; this is skipped when
				// bilingual output is forced without a header.
				_worksheet.CreateFreezePane(0, 1);
			}
		}


		/// <summary>
		/// <para>Terms are grey.  Header is bold and green.</para>
		/// </summary>
		private void InitStyles()
		{
			// Without TermColumns no styles are created, so all three style fields stay null.
			if (TermColumns == null)
			{
				return;
			}

			_termStyle = _workbook.CreateCellStyle();
			_termStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
			_termStyle.FillPattern = FillPattern.SolidForeground;
			_termStyle.WrapText = true;

			// Get the style from the template
			AddCell(1,1,"");
			// The AddCell(1, 1, "") just before creates A1 only so its default font size can be
			// read, and it also registers column 1 for width tracking with empty text. The header
			// font copies that size and adds bold.
			double fontSize = _worksheet.GetRow(0).Cells[0].CellStyle.GetFont(_workbook).FontHeightInPoints;
			IFont headerFont = _workbook.CreateFont();

			headerFont.FontHeightInPoints = fontSize;
			headerFont.IsBold = true;

			_headerStyle = _workbook.CreateCellStyle();
			_headerStyle.SetFont(headerFont);
			_headerStyle.VerticalAlignment = VerticalAlignment.Center;
			_headerStyle.FillForegroundColor = IndexedColors.LightGreen.Index;
			_headerStyle.FillPattern = FillPattern.SolidForeground;

			_defaultStyle = _workbook.CreateCellStyle();
			_defaultStyle.WrapText = true;
		}


		private void CalculateWidths()
		{
			// Widths are in units of 1/256 of a character, so the 15000 cap is roughly 58
			// characters.
			int maxWidth = 15000;

			// The scratch cell goes in the first row at an index equal to the number of tracked
			// columns, just past columns 1..n when they are contiguous.
			int hiddenindex = _colTexts.Count;

			IRow lastrow = _worksheet.GetRow(0);

			ICell hiddencell = lastrow.CreateCell(hiddenindex);
			foreach (int key in _colTexts.Keys)
			{
				// Each column's longest text is auto-sized in the scratch cell and the width
				// copied to the real column, so only one cell per column is measured. For example,
				// a measured 2560 becomes 2816 after the 1.1 factor.
				hiddencell.SetCellValue(_colTexts[key]);
				_worksheet.AutoSizeColumn(hiddenindex);
				int width = (int)_worksheet.GetColumnWidth(hiddenindex);
				width = (int)(width * 1.1); // Fudge factor for bold characters
				if (width > maxWidth)
				{
					width = maxWidth;
				}

				_worksheet.SetColumnWidth(key-1, width);
			}
			lastrow.RemoveCell(hiddencell);
		}

		protected override void GroupColumn(int first, int last)
		{
			if (!ApplicationSettings.Instance.PlainExcelMode)
			{
				_worksheet.GroupColumn(first, last);
				// Grouped columns are left expanded.
				_worksheet.SetColumnGroupCollapsed(first, false);
			}
		}
	}
}
