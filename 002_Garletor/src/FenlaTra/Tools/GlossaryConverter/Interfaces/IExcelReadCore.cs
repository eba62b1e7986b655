/*
 * Defines cursor-style spreadsheet reading. After Open, NextRow advances, GetRow reads and PeekRow
 * looks ahead. Per-sheet queries give row counts, headers and hidden state.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    using System.Collections.Generic;

    public interface IExcelReadCore
    {
        void Close();
        int GetRowsPerSheet(int sheet);
        List<string> GetRow();
        int GetSheetCount();
        List<string> GetSheetHeaders(int sheet);
        bool IsSheetHidden(int sheet);
        bool NextRow();
        void Open(string path);
        List<string> PeekRow();
        void Rewind();

        int Row { get; }
        int Sheet { get; }
    }
}
