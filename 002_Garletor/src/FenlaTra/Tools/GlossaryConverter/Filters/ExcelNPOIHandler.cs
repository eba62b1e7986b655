/*
 * Reads and writes Excel workbooks through NPOI, and is the base that the text and LibreOffice
 * handlers override. For reading, OpenFile opens the file and picks a formula evaluator by
 * workbook format, SetSheet chooses a 1-based sheet and loads its cells once into a per-sheet
 * cache of string rows, and ReadRow returns rows by 1-based number. For writing, CreateSpreadSheet
 * builds a workbook chosen by the path's extension, with one sheet and its cell styles; AddCell
 * and MakeRowBold fill and format it, and SaveAsXls writes it out. CloseFile releases the workbook
 * and any stream kept open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NPOI.SS.UserModel;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public class ExcelNPOIHandler
    {
        /// <summary>
        /// Chooses the delimiter for text output; ExcelTextWriter maps Csv to a comma and
        /// TabDelimited to a tab.
        /// </summary>
        public enum tTextFileType
        {
            Csv,
            TabDelimited
        }

        /// <summary>
        /// One formatter is shared by every numeric cell read, and renders each value by the cell's
        /// own number format.
        /// </summary>
        private DataFormatter _dataFormatter = new DataFormatter();

        /// <summary>
        /// Subclasses replace this; LibreOfficeHandler sets ".ods".
        /// </summary>
        protected string _defaultExtension = ".xlsx";
        public string DefaultExtension { get { return _defaultExtension; } }
        public tTextFileType TextFileType { get; set; }
        /// <summary>
        /// Set by OpenFile; true for the 2007 format, the only one where hidden rows are skipped
        /// when reading.
        /// </summary>
        private bool isXlsx;

        /// <summary>
        /// -1 means no sheet has been chosen yet, so the first SetSheet call never returns early.
        /// </summary>
        protected int _currentSheet = -1;
        private NPOI.SS.UserModel.IWorkbook _workbook;
        private NPOI.SS.UserModel.ISheet _worksheet;
        private string _path;
        /// <summary>
        /// Holds either the input opened by OpenFile or the output created by SaveAsXls until
        /// CloseFile closes it.
        /// </summary>
        private System.IO.FileStream _stream;
        /// <summary>
        /// Rows already read, keyed by 1-based sheet number, so switching back to a sheet does not
        /// read it again; _sheetRows is the entry for the current sheet.
        /// </summary>
        protected Dictionary<int, List<List<string>>> _allSheetRows = new Dictionary<int, List<List<string>>>();
        protected List<List<string>> _sheetRows;
        public int SheetRows { get { return _sheetRows == null ? 0 : _sheetRows.Count; } }
        private NPOI.SS.UserModel.IFormulaEvaluator _formulaEvaluator;
        private ICellStyle _headerStyle;
        private ICellStyle _termStyle;
        private ICellStyle _defaultStyle;
        /// <summary>
        /// When set, hidden sheets, rows and columns are read like visible ones.
        /// </summary>
        public bool FastMode { get; set; }

        /// <summary>
        /// 1-based column numbers that get the grey term style. Set this before CreateSpreadSheet,
        /// since InitStyles creates no styles without it and AddCell looks columns up in it.
        /// </summary>
        public HashSet<int> TermColumns { get; set; }

        public ExcelNPOIHandler()
        {
        }

        public ExcelNPOIHandler(string path)
        {
            _path = path;
        }

        public virtual void InitExcel()
        {
        }

        public virtual void CloseFile()
        {
            if (_workbook != null)
            {
                if (_stream != null) // close stream as well to free lock on original input (pointless unless using same file for output as input)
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

        public virtual void CloseExcel()
        {
            CloseFile();
        }

        private void InitStyles()
        {
            if (TermColumns == null)
            {
                return;
            }

            _termStyle = _workbook.CreateCellStyle();
            _termStyle.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Grey25Percent.Index;
            _termStyle.FillPattern = FillPattern.SolidForeground;
            _termStyle.WrapText = true;

            // forcibly create a cell to copy size, could get alternative way of getting BaseCellStyle
            AddCell(1, 1, "");

            // The header font copies the size of the style on the first cell, which the
            // placeholder cell above makes sure exists.
            double fontSize = _worksheet.GetRow(0).Cells[0].CellStyle.GetFont(_workbook).FontHeightInPoints;

            var headerFont = _workbook.CreateFont();
            headerFont.FontHeightInPoints = fontSize;
            headerFont.IsBold = true;

            _headerStyle = _workbook.CreateCellStyle();
            _headerStyle.SetFont(headerFont);
            _headerStyle.VerticalAlignment = VerticalAlignment.Center;
            _headerStyle.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.LightGreen.Index;
            _headerStyle.FillPattern = FillPattern.SolidForeground;
            _defaultStyle = _workbook.CreateCellStyle();
            _defaultStyle.WrapText = true;
        }

        public void OpenFile(string path)
        {
            OpenFile(path, false);
        }

        public List<string> ReadRow(int rowNumber)
        {
            // rowNumber is 1-based against the loaded rows. Those rows leave out hidden rows and
            // leading empty rows, so the number can differ from the row number Excel shows.
            return _sheetRows[rowNumber - 1];
        }

        public void SetSheet(int sheetNumber)
        {
            SetSheet(sheetNumber, true);
        }

        private void GetCellsForSheet()
        {
            // if we've already loaded cells for this sheet, get the stored 2D array
            if (_allSheetRows.ContainsKey(_currentSheet))
            {
                _sheetRows = _allSheetRows[_currentSheet];
                return;
            }

            // otherwise load the cells
            _sheetRows = new List<List<string>>();
            _allSheetRows.Add(_currentSheet, _sheetRows);

            System.Collections.IEnumerator rows = _worksheet.GetRowEnumerator();
            // Stays -1 until the first non-empty row, whose width then applies to every row read.
            int maxColumns = -1;

            while (rows.MoveNext())
            {
                NPOI.SS.UserModel.IRow row = (NPOI.SS.UserModel.IRow)rows.Current;

                if(!FastMode && isXlsx && row.Hidden.Value) continue;

                // Empty rows before the first non-empty one are skipped; empty rows after it are
                // kept as rows of empty strings.
                if (maxColumns == -1 && IsRowEmpty(row))
                {
                    continue;
                }

                if (maxColumns == -1)
                {
                    // LastCellNum is one past the last cell index. For example, a header with
                    // cells in A to E gives 5, so later rows are padded with "" to 5 cells and
                    // cells from F on are dropped.
                    maxColumns = row.LastCellNum;
                }
                // A row with no cells reports -1, which is clamped to a zero width.
                if (maxColumns < 0)
                {
                    maxColumns = 0;
                }

                List<string> adjustedRow = Enumerable.Repeat("", maxColumns).ToList();
                foreach (NPOI.SS.UserModel.ICell cell in row.Cells)
                {
                    // Cells come in column order, so the first one past the width ends the row.
                    if (cell.ColumnIndex >= maxColumns)
                    {
                        break;
                    }

                    // Hidden columns keep their "" placeholder so column positions stay aligned.
                    if(!FastMode && _worksheet.IsColumnHidden(cell.ColumnIndex)) continue;
                    
                    if (cell.CellType == CellType.Formula)
                    {
                        // If evaluation throws, the error is logged and the cell's own text is
                        // kept instead of a result.
                        try
                        {
                            NPOI.SS.UserModel.CellValue formValue = _formulaEvaluator.Evaluate(cell);

                            switch (formValue.CellType)
                            {
                                case CellType.Numeric:
                                    // Numeric results go through ResolveNumeric on the cell
                                    // itself, so date detection and number formats apply.
                                    adjustedRow[cell.ColumnIndex] = ResolveNumeric(cell);
                                    break;
                                case CellType.Boolean:
                                    adjustedRow[cell.ColumnIndex] = formValue.BooleanValue.ToString();
                                    break;
                                case CellType.String:
                                    adjustedRow[cell.ColumnIndex] = formValue.StringValue;
                                    break;
                                default:
                                    adjustedRow[cell.ColumnIndex] = formValue.ToString();
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            string additionalInfo = "Can't resolve formula.";
                            if (ex.Message.Contains("external workbook"))
                            {
                                additionalInfo += "external workbooks not supported; save spreadsheet to txt and convert that.";
                            }
                            Helpers.Log.Exception(additionalInfo, ex);
                                
                            adjustedRow[cell.ColumnIndex] = cell.ToString();
                        }
                    }
                    else
                    {
                        switch (cell.CellType)
                        {
                            case CellType.Numeric :
                                adjustedRow[cell.ColumnIndex] = ResolveNumeric(cell);
                                break;
                            case CellType.Boolean: 
                                adjustedRow[cell.ColumnIndex] = cell.BooleanCellValue.ToString();
                                break;
                            case CellType.String:
                                adjustedRow[cell.ColumnIndex] = cell.StringCellValue;
                                break;
                            default:
                                adjustedRow[cell.ColumnIndex] = cell.ToString();
                                break;
                        }
                    }
                }

                // Line breaks are normalised before the row is stored.
                FixNewline(adjustedRow);
                _sheetRows.Add(adjustedRow);
            }
        }

        public virtual void OpenFile(string path, bool readonlyMode)
        {
            path = path.ToLower();
            _path = path;

            // NPOI (latest version as of 13 Oct 2017) doesn't check whether
            // we specified readonly mode when opening the file, so let's
            // make sure we do things right
            if (readonlyMode)
            {
                // open as readonly and allow read/write by other processes
                _stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            }
            else
            {
                // FileMode.Open with no other arguments opens for read and write and lets other
                // processes only read, until CloseFile closes the stream.
                _stream = new System.IO.FileStream(path, System.IO.FileMode.Open);
            }
            
            // WorkbookFactory detects the format from the file's content, not from its extension.
            _workbook = NPOI.SS.UserModel.WorkbookFactory.Create(new NPOI.Util.FileInputStream(_stream));
            // The version name sets both the evaluator type and isXlsx; any format other than
            // these two throws.
            switch (_workbook.SpreadsheetVersion.Name)
            {
                case "EXCEL97":
                    isXlsx = false;
                    _formulaEvaluator = new NPOI.HSSF.UserModel.HSSFFormulaEvaluator(_workbook);
                    break;
                case "EXCEL2007":
                    isXlsx = true;
                    _formulaEvaluator = new NPOI.XSSF.UserModel.XSSFFormulaEvaluator(_workbook);
                    break;
                default:
                    throw new Exception("Unsupported Excel Format " + _workbook.SpreadsheetVersion.Name);
            }
        }

        public virtual void SetSheet(int sheetNumber, bool loadCells)
        {
            // Choosing the current sheet again returns at once, even when loadCells differs. A
            // sheet made current with loadCells false is therefore not loaded by a later call for
            // the same number.
            if (_currentSheet == sheetNumber)
            {
                return;
            }

            _currentSheet = sheetNumber;
            // sheetNumber is 1-based, while NPOI counts sheets from 0.
            _worksheet = _workbook.GetSheetAt(sheetNumber - 1);

            if (loadCells)
            {
                GetCellsForSheet();
            }
        }

        public virtual void CreateSpreadSheet()
        {
            try
            {
                // The extension is compared exactly, so only lowercase ".xls" and ".xlsx" create a
                // workbook. With PlainExcelMode, ".xlsx" uses NPOI's streaming SXSSF workbook.
                switch (System.IO.Path.GetExtension(_path))
                {
                    case ".xls":
                        _workbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
                        break;
                    case ".xlsx":
                        if(ApplicationSettings.Instance.PlainExcelMode)
                        {
                            _workbook = new NPOI.XSSF.Streaming.SXSSFWorkbook();
                        }
                        else
                        {
                            _workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
                        }
                        break;
                }
                _worksheet = _workbook.CreateSheet("Glossary");

                InitStyles();
            }
            catch (Exception ex)
            {
                // Any failure here is rethrown with the localised message and the original message
                // appended.
                throw new Exception(ResourceLibrary.GetString("ErrCantCreateWorksheet") + " - " + ex.Message);
            }
        }

        public virtual void AddCell(int row, int column, string value)
        {
            row--; // row, column are 1-based here
            column--;

            NPOI.SS.UserModel.IRow workingRow = _worksheet.GetRow(row);
            if(workingRow == null)
            {
                workingRow = _worksheet.CreateRow(row);
            }
            // CreateCell replaces any cell already at that column.
            var workingCell = workingRow.CreateCell(column);

            workingCell.SetCellValue(value);

            // TermColumns holds 1-based columns, hence column + 1.
            if (TermColumns.Contains(column + 1))
            {
                workingCell.CellStyle = _termStyle;
            }
            else
            {
                workingCell.CellStyle = _defaultStyle;
            }
        }

        public virtual void MakeRowBold(int rowIndex)
        {
            rowIndex--;

            // Only cells that already exist in the row get the header style, and the row itself
            // must exist.
            foreach(var cell in _worksheet.GetRow(rowIndex))
            {
                cell.CellStyle = _headerStyle;
            }            
        }

        public virtual void NameSheet(int sheet, string name)
        {
        }

        public virtual void AutoAdjustColumnWidth()
        {
            // won't do this for large spreadsheets
            if (ApplicationSettings.Instance.PlainExcelMode)
            {
                return;
            }

            // header row always has full width
            int columns = _worksheet.GetRow(0).Cells.Count;

            // Column widths are in 1/256 of a character, so 15000 caps a column at about 58
            // characters. An auto width of 4000 becomes 4400 after the 10% increase below.
            int maxWidthAll = 15000;
            for (int i = 0; i <= columns; i++)
            {
                _worksheet.AutoSizeColumn(i);
                int currentWidth = (int)_worksheet.GetColumnWidth(i);
                currentWidth = (int)(currentWidth * 1.1); // auto size isn't quite enough for some reason
                
                if (currentWidth > maxWidthAll)
                {
                    currentWidth = maxWidthAll;
                }

                _worksheet.SetColumnWidth(i, currentWidth);
            }

            // increase header height     
            _worksheet.GetRow(0).Height = (short)(_worksheet.GetRow(0).Height * 1.5);
           
        }

        public virtual void SaveAsXls(string path)
        {
            try
            {
                // FileMode.Create overwrites an existing file; the stream is kept in _stream and
                // CloseFile closes it.
                _stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
                _workbook.Write(_stream);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(ResourceLibrary.GetString("ErrCantSaveSpreadsheet"), path) 
                    + Environment.NewLine + ex.Message);
            }
        }

        public virtual void SaveAsCsv(string path)
        {
        }

        public virtual int SheetCount
        {
            get {
                if (_workbook != null)
                {
                    return _workbook.NumberOfSheets;
                }
                
                return 0;
            }
        }

        public virtual bool IsSheetHidden(int number)
        {
            if (FastMode)
            {
                return false;
            }
            else
            {
                // number is 1-based, while NPOI counts from 0.
                return _workbook.IsSheetHidden(number - 1);
            }
        }

        public virtual bool IsRowEmpty(NPOI.SS.UserModel.IRow row)
        {
            foreach (NPOI.SS.UserModel.ICell c in row.Cells)
            {
                // Cells holding only whitespace count as empty.
                if (!string.IsNullOrWhiteSpace(c.ToString()))
                {
                    return false;
                }
            }

            return true;
        }

        private string ResolveNumeric(NPOI.SS.UserModel.ICell cell)
        {
            try
            {
                // The numeric cell is read as a date first. A date before 1980 or in the future is
                // treated as a plain number: 42 reads as 11 Feb 1900 and comes back as the
                // formatted 42, while a serial for a recent day returns the date's current-culture
                // ToString text.
                DateTime dateCell = cell.DateCellValue.GetValueOrDefault();

                // a strange number returned (LibO problem?) which we don't want
                if (dateCell.Year < 1980 || dateCell > DateTime.Now)
                {
                    return ResolveNumber(cell);
                }

                return dateCell.ToString();
            }
            catch
            {
                return ResolveNumber(cell);
            }
        }

        private string ResolveNumber(NPOI.SS.UserModel.ICell cell)
        {
            try
            {
                return _dataFormatter.FormatCellValue(cell, _formulaEvaluator);
            }
            catch
            {
                // Falls back to the raw double's ToString when formatting throws.
                return cell.NumericCellValue.ToString();
            }
        }
  
        /// <summary>
        /// For example, "a\nb" becomes "a\r\nb" while "a\r\nb" is left alone. A leading "\n" also
        /// gets a "\r", since previous starts as a space.
        /// </summary>
        private void FixNewline(List<string> cells)
        {
            // \n needs to be \r\n for Excel file
            List<string> clean = new List<string>();
            
            StringBuilder cleanBuild = new StringBuilder();

            foreach(string cell in cells)
            {
                cleanBuild.Clear();

                char previous = ' ';
                foreach(char c in cell)
                {
                    if (c == '\n' && previous != '\r')
                    {
                        cleanBuild.Append('\r');
                    }
                    cleanBuild.Append(c);
                    previous = c;
                }

                clean.Add(cleanBuild.ToString());
            }

            // The list is refilled in place so the caller's reference sees the fixed values.
            cells.Clear();
            cells.AddRange(clean);
        }
    }
}
