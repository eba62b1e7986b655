/*
 * Builds an .xls workbook in memory through ExcelLibrary with one sheet named Glossary and saves
 * it on Close, replacing any file at the path. Open sets up the styles and the width tracking,
 * which is sized by TotalColumns. CreateSpreadSheet must run before any cell is added, and the
 * formatting and width calls act on cells already written.
 */
using ExcelLibrary.SpreadSheet;
using System;
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
    internal class ExcelWriteCoreGcXls : ExcelWriteCoreBase
    {
        Workbook _workbook;
        Worksheet _worksheet;
        int _rowCount;
        CellFormat _styleTerm;
        CellFormat _styleHeader;
        ushort _defaultHeight;
        ushort _defaultHeaderHeight;

        Dictionary<int, string> _widestColumn;
        Dictionary<int, int> _widestColumnSize;

        public override void Open(string path)
        {
            base.Open(path);
            _styleTerm = new CellFormat();
            _styleTerm.SetBackgroundColor(ExcelColor.Silver);
            _styleHeader = new CellFormat();
            _styleHeader.SetBackgroundColor(ExcelColor.LightGreen);
            _styleHeader.Font.Bold = true;
            _widestColumn = new Dictionary<int, string>();
            _widestColumnSize = new Dictionary<int, int>();
            for (int i = 0; i < TotalColumns; i++)
            {
                _widestColumn[i] = "";
                _widestColumnSize[i] = 0;
            }            
            _rowCount = 0;
        }

        public override void CreateSpreadSheet()
        {
            _workbook = new Workbook();
            _worksheet = new Worksheet("Glossary");
            _workbook.Worksheets.Add(_worksheet);
            // Row heights are 1.2 and 1.5 times the sheet default, with the fraction dropped by
            // the ushort cast.
            _defaultHeight = (ushort)(_worksheet.Cells.DefaultRowHeight * 1.2);
            _defaultHeaderHeight = (ushort)(_worksheet.Cells.DefaultRowHeight * 1.5);
        }

        public override void Close()
        {
            if (System.IO.File.Exists(_path))
            {
                System.IO.File.Delete(_path);
            }
            
            _workbook.Save(_path);

            base.Close();
        }

        public override void StartRow(int columns)
        {
            // StartRow counts rows, so the 65535th call throws and at most 65534 rows can be
            // written.
            if (++_rowCount == 65535)
                throw new MaxFieldsException("Output format xls can only handle 65534 entries, aborting conversion.");
        }

        public override void AddCell(int row, int column, string cell)
        {
            if (cell == null)
            {
                return;
            }

            // Row and column arrive 1-based and are converted for the 0-based cell grid; each
            // written row also gets the data row height.
            row -= 1;
            column -= 1;
            if (_widestColumnSize.ContainsKey(column) && cell.Length > _widestColumnSize[column])
            {
                _widestColumn[column] = cell;
                _widestColumnSize[column] = cell.Length;                
            }
            _worksheet.Cells[row, column] = new Cell(cell);
            _worksheet.Cells.Rows[row].Height = _defaultHeight;
        }

        public override void CommitRow()
        {
        }

        public override void FormatCell(int row, int column)
        {
            // row and column are 1-based, and TermColumns is checked with the 1-based column. row
            // must be at least 1, since it becomes index row - 1.
            if (row > 0 && TermColumns.Contains(column))
                _worksheet.Cells[row - 1, column - 1].CellFormat = _styleTerm;
        }

        /// <summary>
        /// Fills rows 5 to 132 of the first column with the numbers 0 to 127, each on a grey
        /// background of matching shade and palette index.
        /// </summary>
        public void ListColours()
        {
            for (int i = 0; i < 128; i++)
            {
                AddCell(i + 5, 1, i.ToString());
                var cs = new CellFormat();
                cs.SetBackgroundColor(new ExcelColor(System.Drawing.Color.FromArgb(i, i, i), (ushort)i));
                _worksheet.Cells[i + 4, 0].CellFormat = cs;
            }
        }

        public override void FormatHeader()
        {
            for (int i = 0; i < TotalColumns; i++)
            {
                _worksheet.Cells[0, i].CellFormat = _styleHeader;
                _worksheet.Cells[0, i].VerticalAlignment = VerticalAlignStyle.Center;
            }
            // The header row height set here overrides the data row height that AddCell gave it.
            _worksheet.Cells.Rows[0].Height = _defaultHeaderHeight;
        }

        public override void AutoAdjustColumnWidth()
        {
            WidthCalculator wc = new WidthCalculator();
            for (ushort i = 0; i < TotalColumns; i++)
            {
                // Each width comes from the column's longest text and is truncated to a whole
                // number by the ushort cast.
                double w = wc.MeasureXls(_widestColumn[i]);
                _worksheet.Cells.ColumnWidth[i] = (ushort)w;
            }
        }
    }
}
