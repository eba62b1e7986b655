// Stands in for the LibreOffice CLI UNO types: uno.Any (cli_basetypes), uno.util.Bootstrap (cli_cppuhelper) and the
// unoidl.com.sun.star.* interfaces and structs (cli_uretypes, cli_oootypes) that the glossary converter calls.
// LibreOffice is a host program and no CLI bridge to it is at hand, so Bootstrap.bootstrap() fails the way it does
// when no office is installed; the interfaces only give the calls their shape.
using System;

namespace uno
{
    public struct Any
    {
        public Any(bool value) : this((object)value) { }
        public Any(int value) : this((object)value) { }
        public Any(double value) : this((object)value) { }
        public Any(string value) : this((object)value) { }

        Any(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}

namespace uno.util
{
    public static class Bootstrap
    {
        /// <summary>Connects to a local office; here none can be reached, as on a machine without one.</summary>
        public static unoidl.com.sun.star.uno.XComponentContext bootstrap()
        {
            throw new Exception("no soffice installation found!");
        }
    }
}

namespace unoidl.com.sun.star.uno
{
    /// <summary>
    /// The LibreOffice interface also has getValueByName; only getServiceManager is declared here.
    /// </summary>
    public interface XComponentContext
    {
        lang.XMultiComponentFactory getServiceManager();
    }
}

namespace unoidl.com.sun.star.lang
{
    public interface XMultiComponentFactory
    {
        object createInstanceWithContext(string serviceSpecifier, uno.XComponentContext context);
    }

    public interface XMultiServiceFactory
    {
        object createInstance(string serviceSpecifier);
    }

    public interface XComponent
    {
        void dispose();
    }
}

namespace unoidl.com.sun.star.beans
{
    public class PropertyValue
    {
        public string Name;
        public global::uno.Any Value;
    }

    public interface XPropertySet
    {
        void setPropertyValue(string propertyName, global::uno.Any value);
        global::uno.Any getPropertyValue(string propertyName);
    }
}

namespace unoidl.com.sun.star.container
{
    public interface XIndexAccess
    {
        int getCount();
        global::uno.Any getByIndex(int index);
    }

    public interface XEnumerationAccess
    {
        XEnumeration createEnumeration();
    }

    /// <summary>
    /// Unlike the LibreOffice interface, this one has no nextElement, so code typed against it can
    /// only ask whether elements remain.
    /// </summary>
    public interface XEnumeration
    {
        bool hasMoreElements();
    }
}

namespace unoidl.com.sun.star.frame
{
    public interface XComponentLoader
    {
        lang.XComponent loadComponentFromURL(string url, string targetFrameName, int searchFlags, beans.PropertyValue[] arguments);
    }

    public interface XDesktop
    {
        container.XEnumerationAccess getComponents();
        bool terminate();
    }

    public interface XStorable
    {
        void storeAsURL(string url, beans.PropertyValue[] arguments);
    }
}

namespace unoidl.com.sun.star.table
{
    public class CellRangeAddress
    {
        public short Sheet;
        public int StartColumn;
        public int StartRow;
        public int EndColumn;
        public int EndRow;

        public CellRangeAddress(short sheet, int startColumn, int startRow, int endColumn, int endRow)
        {
            Sheet = sheet;
            StartColumn = startColumn;
            StartRow = startRow;
            EndColumn = endColumn;
            EndRow = endRow;
        }
    }

    public enum TableOrientation
    {
        COLUMNS,
        ROWS,
    }

    public static class CellVertJustify2
    {
        public const int STANDARD = 0;
        public const int TOP = 1;
        public const int CENTER = 2;
        public const int BOTTOM = 3;
    }

    public enum CellContentType
    {
        EMPTY,
        VALUE,
        TEXT,
        FORMULA,
    }

    public interface XCell
    {
        string getFormula();
        void setFormula(string formula);
        CellContentType getType();
    }

    public interface XCellRange
    {
        XCell getCellByPosition(int column, int row);
        XCellRange getCellRangeByPosition(int left, int top, int right, int bottom);
    }

    public interface XColumnRowRange
    {
        XTableColumns getColumns();
        XTableRows getRows();
    }

    /// <summary>
    /// Empty here; in LibreOffice XTableColumns and XTableRows derive from XIndexAccess and add
    /// insertByIndex and removeByIndex.
    /// </summary>
    public interface XTableColumns
    {
    }

    public interface XTableRows
    {
    }
}

namespace unoidl.com.sun.star.text
{
    public interface XText
    {
        void setString(string text);
    }
}

namespace unoidl.com.sun.star.sheet
{
    public interface XSpreadsheetDocument
    {
        XSpreadsheets getSheets();
    }

    public interface XSpreadsheets
    {
    }

    public interface XSheetCellCursor
    {
    }

    /// <summary>
    /// The LibreOffice XSpreadsheet also offers createCursorByRange and reaches XCellRange through
    /// XSheetCellRange; this stub declares only createCursor and derives from XCellRange directly.
    /// </summary>
    public interface XSpreadsheet : table.XCellRange
    {
        XSheetCellCursor createCursor();
    }

    public interface XUsedAreaCursor
    {
        void gotoStartOfUsedArea(bool expand);
        void gotoEndOfUsedArea(bool expand);
    }

    public interface XCellRangeAddressable
    {
        table.CellRangeAddress getRangeAddress();
    }

    public interface XSheetOutline
    {
        void group(table.CellRangeAddress range, table.TableOrientation orientation);
        void hideDetail(table.CellRangeAddress range);
    }
}
