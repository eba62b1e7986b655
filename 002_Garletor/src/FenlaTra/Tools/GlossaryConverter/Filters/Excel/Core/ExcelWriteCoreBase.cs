/*
 * Base for spreadsheet writers: Open records the output path and AddCell is left to subclasses.
 * The other virtual hooks do nothing, except GroupColumns, which works out the column ranges it
 * passes to GroupColumn.
 */
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
    public abstract class ExcelWriteCoreBase : IExcelWriteCore
    {
        protected string _path;

        public List<int> TermColumns { get; set; }
        public int TotalColumns { get; set; }

        public virtual void Open(string path)
        {
            _path = path;
        }

        public virtual void CreateSpreadSheet()
        {
        }

        public virtual void Close()
        {
        }

        public abstract void AddCell(int row, int column, string value);

        public virtual void StartRow(int columns)
        {
        }

        public virtual void CommitRow()
        {
        }

        public virtual void FormatCell(int row, int column)
        {
        }

        public virtual void FormatHeader()
        {
        }

        public virtual void AutoAdjustColumnWidth()
        {
        }

        /// <summary>
        /// Groups each run of columns that lies between term columns. TermColumns holds ascending
        /// 1-based numbers; TotalColumns + 1 is appended as an end marker and removed afterwards.
        /// With 6 columns and terms [2, 5], GroupColumn gets the 0-based ranges (0,0), (2,3) and
        /// (5,5).
        /// </summary>
        public virtual void GroupColumns()
        {
            TermColumns.Add(TotalColumns + 1);
            int p = 0;
            int l;
            for (int i = 0; i < TermColumns.Count; i++)
            {
                l = TermColumns[i] - 1;
                if (l - p > 0) GroupColumn(p, l - 1);
                p = l + 1;
            }

            TermColumns.RemoveAt(TermColumns.Count - 1);            
        }

        protected virtual void GroupColumn(int first, int last)
        { 
        }
    }
}
