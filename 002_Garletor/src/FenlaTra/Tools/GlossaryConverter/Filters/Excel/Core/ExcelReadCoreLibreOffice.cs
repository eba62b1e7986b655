/*
 * Reads spreadsheet rows from a hidden, read-only LibreOffice document loaded over UNO, walking
 * the worksheets in index order. Open loads the file, selects the first worksheet, pre-scans all
 * rows to fill the row counts and headers, and then rewinds. NextSheet keeps the current worksheet
 * and its used-area range in fields that NextRow, PeekRow and IsRowEmpty all read. _row holds the
 * 1-based number of the current row, so cells are fetched at _row - 1.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.sheet;
using unoidl.com.sun.star.table;
using uno.util;
using Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
    internal class ExcelReadCoreLibreOffice : ExcelReadCoreBase
    {
        #region properties

        XSpreadsheetDocument _spreadsheetDocument = null;
        XComponentLoader _loader = null;
        XComponent _component = null;
        XSpreadsheets _worksheets = null;
        XIndexAccess _worksheetsIndex = null;
        XSpreadsheet _worksheet = null;
        CellRangeAddress _cursor = null;
        /// <summary>
        /// Index of the loaded worksheet among all sheets, empty ones included; -1 before the first
        /// NextSheet.
        /// </summary>
        int _currentWorksheet;
        #endregion

        #region IExcelRead Members

        public override void Open(string path)
        {
            base.Open(path);

            Reports.Log("Opening file " + path);
            LibreOfficeFactory.Initialise();

            _loader = LibreOfficeFactory.Loader;
            var props = new List<PropertyValue>();
            AddProp(props, "Hidden", true);
            string url;

            if (path.EndsWith("txt"))
            {
                var sniff =  ExcelCsvSniffer.DetectTextEncoding(path);

                // The third FilterOptions token follows the sniffed encoding: 76 by default, 65535
                // when the text was detected as UTF-16 in either byte order.
                int i = 76;
                if (sniff == Encoding.Unicode || sniff == Encoding.BigEndianUnicode)
                    i = 65535;

                AddProp(props, "FilterOptions", "9,0,"+i+",1");
                AddProp(props, "FilterName", "Text - txt - csv (StarCalc)");
               
            }
            url = "file:///" + path.Replace("\\", "/");
            AddProp(props, "ReadOnly", true);
            Reports.Log("Loading from URL " + url);

            // The "_blank" target with no search flags loads the document into a new frame; the
            // Hidden property set above keeps it off screen.
            _component = _loader.loadComponentFromURL(url, "_blank", 0, props.ToArray());
            Reports.Log("getting sheets...");

            _spreadsheetDocument = (XSpreadsheetDocument)_component;
            _worksheets = _spreadsheetDocument.getSheets();
            _worksheetsIndex = (XIndexAccess)_worksheets;

            Reports.Log("Successfully opened.");

            _currentWorksheet = _sheet = -1;
            NextSheet();
            AnalyseSheets();
            Rewind();
        }

        public override void Close()
        {
            _worksheet = null;
            if (_component != null)
            {
                _component.dispose();
                _component = null;
            }
        }

        public override void Rewind()
        {
            base.Rewind();
            _currentWorksheet = _sheet = -1;
            NextSheet();
        }

        public override bool NextRow()
        {
            while (true)
            {
                // Rows run from _row 1 to EndRow + 1, which covers sheet rows 0 through EndRow.
                // Reading starts at row 0 even when the used area starts lower, and IsRowEmpty
                // skips the blank rows above it. Once past the end, NextSheet moves on and resets
                // _row to 0.
                if (_row <= _cursor.EndRow)
                {
                    _row += 1;
                    if (IsRowEmpty())
                    {
                        continue;
                    }
                    return true;
                }
                if (NextSheet() == false) break;
            }
            return false;
        }

        public override List<string> PeekRow()
        {
            var list = new List<string>();
            for (int i = 0; i < _cursor.EndColumn + 1; i++)
            {
                // getFormula returns a formula cell's formula text rather than its computed
                // result, and a number cell's value as text.
                var cell = _worksheet.getCellByPosition(i, _row - 1);
                string value = null;
                if (cell != null)
                {
                    value = cell.getFormula();
                    // For a text cell getFormula puts an apostrophe before text that would read as a
                    // number or that starts with one; it is taken off so the text comes back as written.
                    if (cell.getType() == CellContentType.TEXT && value.StartsWith("'", StringComparison.Ordinal))
                        value = value.Substring(1);
                    value = value.Trim();
                }
                // A missing cell adds a null entry rather than an empty string.
                list.Add(value);
            }
            return list;
        }
        #endregion

        #region local methods

        private bool IsRowEmpty()
        {
            for (int i = 0; i < _cursor.EndColumn + 1; i++)
            {
                var cell = _worksheet.getCellByPosition(i, _row - 1);
                string value = null;
                if (cell != null)
                    value = cell.getFormula().Trim();
                if (string.IsNullOrEmpty(value) == false)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Returns false without changing state once no sheets remain. _sheet only counts sheets
        /// whose used area goes past the first row or whose first row holds a value, so an empty
        /// sheet does not advance it.
        /// </summary>
        private bool NextSheet()
        {
            if (_currentWorksheet + 1 >= _worksheetsIndex.getCount())
            {
                return false;
            }
            
            _currentWorksheet++;
            _worksheet = (XSpreadsheet)_worksheetsIndex.getByIndex(_currentWorksheet).Value;
            XUsedAreaCursor cursor = (XUsedAreaCursor)_worksheet.createCursor();
            // The cursor collapses to the start of the used area and then extends to its end, so
            // its address spans the whole used area.
            cursor.gotoStartOfUsedArea(false);
            cursor.gotoEndOfUsedArea(true);
            var addressable = (XCellRangeAddressable)cursor;
            _cursor = addressable.getRangeAddress();
            // _row is set to 1 only so IsRowEmpty inspects sheet row 0; it is then reset to 0 so
            // the next NextRow starts at that row.
            _row = 1;
            if (_cursor.EndRow > 0 || IsRowEmpty() == false)
                _sheet++;
            _row = 0;

            return true;
        }
        /// <summary>
        /// Adds one row count and one header (the first non-empty row) per worksheet that yields
        /// rows; each row is counted on the entry of the worksheet it was read from.
        /// </summary>
        private void AnalyseSheets()
        {
            var w = Stopwatch.StartNew();
            int oldSheet = -1;
            _row = 0;

            while (NextRow())
            {
                // Sheets are told apart by _currentWorksheet, the physical index, rather than by
                // _sheet.
                if (_currentWorksheet != oldSheet)
                {
                    _sheetRowCounts.Add(0);
                    oldSheet = _currentWorksheet;
                    _sheetHeaders.Add(PeekRow());
                }
                _sheetRowCounts[_sheetRowCounts.Count - 1]++;
            }
            w.Stop();
        }
        private void AddProp(List<PropertyValue> props, string name, object value)
        {
            var prop = new PropertyValue();
            prop.Name = name;
            // Only bool and string values are wrapped into uno.Any; any other type throws.
            if (value is bool)
                prop.Value = new uno.Any((bool)value);
            else if (value is string)
                prop.Value = new uno.Any((string) value);
            else
                throw new Exception("wrong prop type");

            props.Add(prop);
        }
        /// <summary>
        /// Returns the address of the current worksheet's used area, built the same way NextSheet
        /// fills _cursor.
        /// </summary>
        private CellRangeAddress getUsedRange()
        {
            XUsedAreaCursor cursor = (XUsedAreaCursor)_worksheet.createCursor();
            cursor.gotoStartOfUsedArea(false);
            cursor.gotoEndOfUsedArea(true);
            var addressable = (XCellRangeAddressable)cursor;
            return addressable.getRangeAddress();
        }
        #endregion
    }

}
