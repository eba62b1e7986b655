/*
 * Defines spreadsheet writing. Rows are started with a column count, filled by row and column,
 * then committed. Header, cell, width and grouping formatting follow, with TermColumns and
 * TotalColumns as settable layout state.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    using System.Collections.Generic;

    public interface IExcelWriteCore
    {
        void AddCell(int row, int column, string value);
        void AutoAdjustColumnWidth();
        void Close();
        void CommitRow();
        void CreateSpreadSheet();
        void FormatCell(int row, int column);
        void FormatHeader();
        void GroupColumns();
        void Open(string path);
        void StartRow(int columns);

        List<int> TermColumns { get; set; }
        int TotalColumns { get; set; }
    }
}
