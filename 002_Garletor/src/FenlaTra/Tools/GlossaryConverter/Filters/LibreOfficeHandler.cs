/*
 * Drives LibreOffice Calc over UNO to read and write spreadsheets, in place of the NPOI calls of
 * the handler it derives from. InitExcel must run first to take the shared component loader.
 * OpenFile or CreateSpreadSheet then loads a hidden document and keeps its sheet collection,
 * SetSheet picks a 1-based sheet, and reading fills the inherited per-sheet row cache with trimmed
 * cell text. Writing goes through AddCell, the formatting calls and SaveAs, which picks an export
 * filter from the file extension. CloseFile disposes the document and clears the cache; CloseExcel
 * also closes the shared factory.
 */
using Microsoft.Win32;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.sheet;
using unoidl.com.sun.star.table;
using uno;
using unoidl.com.sun.star.frame;
using System.IO;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class LibreOfficeHandler : ExcelNPOIHandler
    {
        private XSpreadsheetDocument _spreadsheetDocument;
        private XComponentLoader _loader;
        private XComponent _component;
        private XSpreadsheets _worksheets;
        private XIndexAccess _worksheetsIndex;

        private XSpreadsheet _worksheet;

        /// <summary>
        /// _worksheets and _worksheetsIndex are set together, so checking one guards reading the
        /// other.
        /// </summary>
        public override int SheetCount
        {
            get
            {
                if (_worksheets != null)
                {
                    return _worksheetsIndex.getCount();
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns the file version of the Calc server executable found in the registry, or null
        /// when none is registered.
        /// </summary>
        public static string GetVersionFromRegistry()
        {
            string path = GetPathFromRegistry();

            if (path == null)
            {
                return null;
            }

            FileVersionInfo info =  FileVersionInfo.GetVersionInfo(path);
            return info.FileVersion;
        }

        public static int GetNumericVersionFromRegistry()
        {   
            string fileVersion = GetVersionFromRegistry();

            if (fileVersion == null)
            {
                return 0;
            }

            Version version = null;
            if (!Version.TryParse(fileVersion, out version))
            {
                return 0;
            }

            return version.Major;
        }
        
        public LibreOfficeHandler()
        {
            _defaultExtension = ".ods";
        }

        public override void InitExcel()
        {
            _loader = LibreOfficeFactory.Loader;
        }
        public override void CloseFile()
        {
            // Resetting the sheet and clearing the cache make the next SetSheet read the newly
            // opened document instead of rows from the previous one.
            _currentSheet = -1;
            _worksheet = null;
            _worksheets = null;
            _worksheetsIndex = null;
            _spreadsheetDocument = null;
            _allSheetRows.Clear();
            if (_component != null)
            {
                _component.dispose();
                _component = null;
            }
        }

        public override void CloseExcel()
        {
            CloseFile();
            LibreOfficeFactory.Close();
        }

        public override void OpenFile(string path, bool readonlyMode)
        {
            Reports.Log("Opening file " + path);

            List<PropertyValue> args = new List<PropertyValue>();

            // Hidden loads the document without showing a window.
            AddProp(args, "Hidden", true);

            // text file with options
            if (path.EndsWith("txt", StringComparison.OrdinalIgnoreCase))
            {
                int charsetIndex = 76; // utf-8
                if (ExcelCsvSniffer.DetectTextEncoding(path) == System.Text.Encoding.Unicode
                    || ExcelCsvSniffer.DetectTextEncoding(path) == System.Text.Encoding.BigEndianUnicode)
                {
                    charsetIndex = 65535;
                }

                AddProp(args, "FilterOptions", "9,0," + charsetIndex + ",1");
                AddProp(args, "FilterName", "Text - txt - csv (StarCalc)");
            }
            
            string url = "file:///" + path.Replace("\\", "/");

            if (readonlyMode)
            {
                AddProp(args, "ReadOnly", true);
            }

            Reports.Log("Loading from URL " + url);
            _component = _loader.loadComponentFromURL(url, "_blank", 0, args.ToArray());

            Reports.Log("getting sheets...");

            _spreadsheetDocument = (XSpreadsheetDocument)_component;
            _worksheets = _spreadsheetDocument.getSheets();
            _worksheetsIndex = (XIndexAccess)_worksheets;

            Reports.Log("Successfully opened.");
        }

        public override void SetSheet(int sheetNumber, bool loadCells)
        {
            if (_currentSheet == sheetNumber)
            {
                return;
            }

            _currentSheet = sheetNumber;
            // sheetNumber is 1-based, while getByIndex counts from 0.
            _worksheet = (XSpreadsheet)_worksheetsIndex.getByIndex(sheetNumber - 1).Value;

            if (loadCells)
            {
                GetCellsForSheet();
            }
        }

        private void GetCellsForSheet()
        {
            // if we've already loaded cells for this sheet, get the stored 2D array
            if (_allSheetRows.ContainsKey(_currentSheet))
            {
                _sheetRows = _allSheetRows[_currentSheet];
                return;
            }

            _sheetRows = new List<List<string>>();
            _allSheetRows.Add(_currentSheet, _sheetRows);

            // The used area's end fixes the size; reading always starts at row 0 and column 0. A
            // used area of B3:D10 gives 10 rows of 4 columns, with the leading empty rows and
            // columns read as "".
            XUsedAreaCursor cellCursor = (XUsedAreaCursor)_worksheet.createCursor();
            cellCursor.gotoStartOfUsedArea(false);
            cellCursor.gotoEndOfUsedArea(true);

            var usedArea = ((XCellRangeAddressable)cellCursor).getRangeAddress();

            int totalRows = usedArea.EndRow + 1;
            int totalColumns = usedArea.EndColumn + 1;

            for (int i = 0; i < totalRows; i++)
            {
                // create a new row
                List<string> row = new List<string>();
                _sheetRows.Add(row);

                for (int j = 0; j < totalColumns; j++)
                {
                    XCell cell = ((XCellRange)_worksheet).getCellByPosition(j, i);

                    string resolved = null;

                    // Unlike the NPOI reader, hidden rows and empty leading rows are kept here.
                    if (cell != null)
                    {
                        // getFormula returns the formula text for formula cells and the entered
                        // value otherwise, trimmed. For a text cell it puts an apostrophe before
                        // text that would read as a number or that starts with one; it is taken off.
                        resolved = cell.getFormula();
                        if (cell.getType() == CellContentType.TEXT && resolved.StartsWith("'", StringComparison.Ordinal))
                        {
                            resolved = resolved.Substring(1);
                        }
                        resolved = resolved.Trim();
                    }

                    row.Add(resolved);
                }
            }
        }
        
        public override void CreateSpreadSheet()
        {
            try
            {
                // This URL opens a new, empty Calc document, whose first sheet becomes the working
                // sheet.
                string path = "private:factory/scalc"; // http://www.openoffice.org/frameworks/documentation/programmer's_guide/framework/2_frame.html

                List<PropertyValue> props = new List<PropertyValue>();

                AddProp(props, "Hidden", true);
                
                _component = _loader.loadComponentFromURL(path, "_blank", 0, props.ToArray());

                _spreadsheetDocument = (XSpreadsheetDocument)_component;
                _worksheets = _spreadsheetDocument.getSheets();
                _worksheetsIndex = (XIndexAccess)_worksheets;

                _worksheet = (XSpreadsheet)_worksheetsIndex.getByIndex(0).Value;

            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception.
                throw new Exception(ResourceLibrary.GetString("ErrCantCreateWorksheet"), ex);
            }
        }

        public override void AddCell(int row, int column, string value)
        {
            // row and column go to getCellByPosition unchanged, with column first and both counted
            // from 0.
            XCell cell = ((XCellRange)_worksheet).getCellByPosition(column, row);
            // setString stores the text as is, so a value starting with "=" or looking numeric
            // stays literal text.
            ((unoidl.com.sun.star.text.XText)cell).setString(value);
        }
        
        public override void MakeRowBold(int row)
        {
            var used = getUsedRange();

            // row is 1-based here. The range runs from column 0 to the last used column, and a
            // CharWeight of 150 is the bold weight.
            XPropertySet propSet = (XPropertySet)((XCellRange)_worksheet).getCellRangeByPosition(0, row - 1, used.EndColumn, row - 1);
            propSet.setPropertyValue("CharWeight", new uno.Any(150.0));
        }
        
        public override void NameSheet(int sheet, string name)
        {
            // This makes the sheet current without loading its cells. A later SetSheet for the
            // same number then returns early without loading them either.
            SetSheet(sheet, false);
            ((XNamed)_worksheet).setName(name);
        }

        public override void AutoAdjustColumnWidth()
        {
            var used = getUsedRange();

            // Setting OptimalWidth on the columns from 0 to the last used one sizes each to its
            // content.
            var range = _worksheet.getCellRangeByPosition(0, 0, used.EndColumn, 0);
            XPropertySet propSet = (XPropertySet)((XColumnRowRange)range).getColumns();
            propSet.setPropertyValue("OptimalWidth", new uno.Any(true));
        }

        public override void SaveAsXls(string path)
        {
            SaveAs(path);
        }

        public override void SaveAsCsv(string path)
        {
            SaveAs(path);
        }

        public override bool IsSheetHidden(int number)
        {
            return false;
        }

        private void SaveAs(string path)
        {
            // A path with no extension makes Substring(1) throw; the extension is lowercased
            // before it is matched.
            string extension = Path.GetExtension(path).Substring(1).ToLower();

            string format;
            List<PropertyValue> extraProps = null;

            switch (extension)
            {
                case "ods":
                    format = "calc8";
                    break;
                case "xlsx":
                    format = "Calc MS Excel 2007 XML";
                    break;
                case "xls":
                    format = "MS Excel 97";
                    break;
                case "txt":
                    extraProps = new List<PropertyValue>();
                    // Both text exports write UTF-8 (76); .txt uses a tab separator (9) and .csv a
                    // comma (44) with double quotes (34) as text delimiter.
                    AddProp(extraProps, "FilterOptions", "9,0,76,1,0,false,true,true");
                    format = "Text - txt - csv (StarCalc)";
                    break;
                case "csv":
                    extraProps = new List<PropertyValue>();
                    AddProp(extraProps, "FilterOptions", "44,34,76,1,,0,false,true,true");
                    format = "Text - txt - csv (StarCalc)";
                    break;
                default:
                    throw new Exception("unsupported file extension for spreadsheeet");
            }

            SaveAs(path, format, extraProps);
        }

        private void SaveAs(string path, string format)
        {
            SaveAs(path, format, null);
        }

        private void SaveAs(string path, string format, List<PropertyValue> extraProps)
        {
            List<PropertyValue> props = new List<PropertyValue>();
            // Overwrite replaces an existing file, and extra options such as FilterOptions are
            // appended after the filter name.
            AddProp(props, "Overwrite", true);
            AddProp(props, "FilterName", format);

            if (extraProps != null)
            {
                props.AddRange(extraProps);
            }
            
            string url = "file:///" + path.Replace("\\", "/");
            ((XStorable)_spreadsheetDocument).storeAsURL(url, props.ToArray());
        }

        private static string GetPathFromRegistry()
        {
            // The CurVer default value names the versioned Calc document class, whose
            // StdFileEditing server entry holds the executable path. If either key is missing,
            // this returns null.
            RegistryKey key = Registry.ClassesRoot.OpenSubKey("LibreOffice.CalcDocument\\CurVer");
            if (key == null)
            {
                key = Registry.ClassesRoot.OpenSubKey("opendocument.CalcDocument\\CurVer");
                if (key == null)
                {
                    return null;
                }
            }

            string version = (string)key.GetValue("");

            key = Registry.ClassesRoot.OpenSubKey(version + "\\protocol\\StdFileEditing\\server");
            if (key == null)
            {
                return null;
            }

            return (string)key.GetValue("");
        }

        private static string GetLocationFromRegistry()
        {
            string path = GetPathFromRegistry();

            if (path == null)
            {
                return null;
            }

            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Only bool and string values are wrapped into uno.Any; any other type throws.
        /// </summary>
        private void AddProp(List<PropertyValue> props, string name, object value)
        {
            PropertyValue prop = new PropertyValue();
            prop.Name = name;

            if (value is bool)
            {
                prop.Value = new uno.Any((bool)value);
            }
            else if (value is string)
            {
                prop.Value = new uno.Any((string)value);
            }
            else
            {
                throw new Exception("wrong prop type");
            }

            props.Add(prop);
        }

        /// <summary>
        /// Returns the address of the used area of the current sheet, from its first to its last
        /// used cell.
        /// </summary>
        private CellRangeAddress getUsedRange()
        {
            XUsedAreaCursor cellCursor = (XUsedAreaCursor)_worksheet.createCursor();
            cellCursor.gotoStartOfUsedArea(false);
            cellCursor.gotoEndOfUsedArea(true);

            return ((XCellRangeAddressable)cellCursor).getRangeAddress();
        }
    }
}
