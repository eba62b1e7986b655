// Stands in for ExcelLibrary.SpreadSheet (the .xls writer library): a workbook of sheets whose cells, formats, row
// heights and column widths are recorded in memory and saved as a real Excel 97 (.xls) file through NPOI's HSSF.
// Row heights are in twips (1/20 point), column widths in 1/256 of a character, as in the xls format.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace ExcelLibrary.SpreadSheet
{
    public enum VerticalAlignStyle
    {
        Top,
        Center,
        Bottom,
    }

    public class ExcelColor
    {
        public static readonly ExcelColor Silver = new ExcelColor(System.Drawing.Color.Silver, (ushort)HSSFColor.Grey25Percent.Index);
        public static readonly ExcelColor LightGreen = new ExcelColor(System.Drawing.Color.FromArgb(0xCC, 0xFF, 0xCC), (ushort)HSSFColor.LightGreen.Index);

        public ExcelColor(System.Drawing.Color color, ushort index)
        {
            Color = color;
            Index = index;
        }

        public System.Drawing.Color Color { get; private set; }

        /// <summary>Entry of the workbook palette that holds the colour.</summary>
        public ushort Index { get; private set; }
    }

    public class CellFont
    {
        public bool Bold { get; set; }
    }

    public class CellFormat
    {
        public CellFont Font { get; } = new CellFont();

        public ExcelColor BackgroundColor { get; private set; }

        public void SetBackgroundColor(ExcelColor color)
        {
            BackgroundColor = color;
        }
    }

    public class Cell
    {
        /// <summary>
        /// ExcelLibrary's Cell holds an object, so numbers and dates can be stored; this stub holds
        /// a string and writes every value as text.
        /// </summary>
        public Cell(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public CellFormat CellFormat { get; set; }

        public VerticalAlignStyle? VerticalAlignment { get; set; }
    }

    public class Row
    {
        public ushort? Height { get; set; }

        internal SortedDictionary<int, Cell> Cells { get; } = new SortedDictionary<int, Cell>();
    }

    public class ColumnWidth
    {
        internal SortedDictionary<ushort, ushort> Widths { get; } = new SortedDictionary<ushort, ushort>();

        public ushort this[ushort column]
        {
            set { Widths[column] = value; }
        }
    }

    public class CellCollection
    {
        public ushort DefaultRowHeight { get; set; } = 255;

        public Dictionary<int, Row> Rows { get; } = new Dictionary<int, Row>();

        public ColumnWidth ColumnWidth { get; } = new ColumnWidth();

        /// <summary>Reading a cell that was never set creates it empty, so it can still be formatted.</summary>
        public Cell this[int row, int column]
        {
            get
            {
                Row r = GetRow(row);
                if (!r.Cells.TryGetValue(column, out Cell cell))
                    r.Cells[column] = cell = new Cell(null);
                return cell;
            }
            set { GetRow(row).Cells[column] = value; }
        }

        Row GetRow(int row)
        {
            if (!Rows.TryGetValue(row, out Row r))
                Rows[row] = r = new Row();
            return r;
        }
    }

    public class Worksheet
    {
        public Worksheet(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public CellCollection Cells { get; } = new CellCollection();
    }

    public class Workbook
    {
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        public void Save(string file)
        {
            var workbook = new HSSFWorkbook();
            var styles = new Dictionary<Tuple<CellFormat, VerticalAlignStyle?>, ICellStyle>();
            foreach (Worksheet ws in Worksheets)
            {
                ISheet sheet = workbook.CreateSheet(ws.Name);
                sheet.DefaultRowHeight = (short)ws.Cells.DefaultRowHeight;
                foreach (KeyValuePair<int, Row> r in ws.Cells.Rows)
                {
                    IRow row = sheet.CreateRow(r.Key);
                    if (r.Value.Height.HasValue)
                        row.Height = (short)r.Value.Height.Value;
                    foreach (KeyValuePair<int, Cell> c in r.Value.Cells)
                    {
                        ICell cell = row.CreateCell(c.Key);
                        if (c.Value.Value != null)
                            cell.SetCellValue(c.Value.Value);
                        if (c.Value.CellFormat != null || c.Value.VerticalAlignment.HasValue)
                            cell.CellStyle = GetStyle(workbook, styles, c.Value.CellFormat, c.Value.VerticalAlignment);
                    }
                }
                foreach (KeyValuePair<ushort, ushort> w in ws.Cells.ColumnWidth.Widths)
                    sheet.SetColumnWidth(w.Key, Math.Min((int)w.Value, 255 * 256));
            }
            using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                workbook.Write(fs);
        }

        /// <summary>One HSSF style per format and alignment pair, as an xls file holds a limited number of styles.</summary>
        static ICellStyle GetStyle(HSSFWorkbook workbook, Dictionary<Tuple<CellFormat, VerticalAlignStyle?>, ICellStyle> styles, CellFormat format, VerticalAlignStyle? align)
        {
            var key = Tuple.Create(format, align);
            if (styles.TryGetValue(key, out ICellStyle style))
                return style;
            style = workbook.CreateCellStyle();
            if (format != null && format.BackgroundColor != null)
            {
                ExcelColor colour = format.BackgroundColor;
                workbook.GetCustomPalette().SetColorAtIndex((short)colour.Index, colour.Color.R, colour.Color.G, colour.Color.B);
                style.FillForegroundColor = (short)colour.Index;
                style.FillPattern = FillPattern.SolidForeground;
            }
            if (format != null && format.Font.Bold)
            {
                IFont font = workbook.CreateFont();
                font.IsBold = true;
                style.SetFont(font);
            }
            if (align.HasValue)
                style.VerticalAlignment = align.Value == VerticalAlignStyle.Top ? VerticalAlignment.Top
                    : align.Value == VerticalAlignStyle.Center ? VerticalAlignment.Center : VerticalAlignment.Bottom;
            return styles[key] = style;
        }
    }
}
