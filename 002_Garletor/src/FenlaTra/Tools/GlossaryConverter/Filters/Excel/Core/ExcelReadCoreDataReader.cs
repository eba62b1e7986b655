/*
 * Reads spreadsheet rows through ExcelDataReader, treating each result set of the reader as one
 * sheet. Open pre-scans the whole file once to record row counts and header rows (the first
 * non-empty row of a sheet) by sheet, then resets the reader so callers start again at the top.
 * NextRow moves past empty rows and PeekRow turns the current row into strings. Close disposes the
 * reader before the stream it reads from.
 */
using ExcelDataReader;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
    internal class ExcelReadCoreDataReader : ExcelReadCoreBase
    {
        #region properties
        IExcelDataReader _reader = null;
        FileStream _stream = null;
        
        #endregion

        #region IExcelRead Members

        public override void Open(string path)
        {
            base.Open(path);

            // FileShare.ReadWrite lets the file be opened while another program still holds it
            // open for writing.
            _stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _reader = ExcelReaderFactory.CreateReader(_stream);            
            
            AnalyseSheets();
            Rewind();
            _reader.Reset();
        }

        public override void Close()
        {
            if (_reader != null)
            {
                _reader.Close();
                _reader.Dispose();
                _reader = null;
            }
            if (_stream != null)
            {
                _stream.Close();
                _stream.Dispose();
                _stream = null;
            }
        }

        public override void Rewind()
        {
            base.Rewind();
            _reader.Reset();
        }

        /// <summary>
        /// _row counts the non-empty rows returned from the current sheet. When a sheet runs out,
        /// NextResult moves to the next one, and _sheet advances only if the finished sheet
        /// returned a row, so empty sheets are not counted. With sheets of 3, 0 and 2 rows, the
        /// third sheet's rows carry the same _sheet value as the second's.
        /// </summary>
        public override bool NextRow()
        {
            while (true)
            {
                if (_reader.Read())
                {
                    if (IsRowEmpty())
                    {
                        continue;
                    }
                    _row++;
                    return true;
                }
                if (_reader.NextResult() == false) break;
                if (_row > 0)
                    _sheet++;
                _row = 0;
            }
            return false;
        }

        public override List<string> PeekRow()
        {
            var list = new List<string>();
            for (int i = 0; i < _reader.FieldCount; i++)
            {
                var o = _reader.GetValue(i);
                // A null field becomes an empty string, so the list always has FieldCount entries.
                string s = o == null ? "" : o.ToString();
                list.Add(s);
            }
            return list;
        }
        #endregion

        #region local methods
        
        private bool IsRowEmpty()
        {
            for (int i = 0; i < _reader.FieldCount; i++)
            {
                var o = _reader.GetValue(i);
                if (o != null && string.IsNullOrEmpty(o.ToString()) == false)
                    return false;
            }
            return true;
        }
        private void AnalyseSheets()
        {
            var w = Stopwatch.StartNew();
            int oldSheet = -1;
            
            while (NextRow())
            {
                if (_sheet != oldSheet)
                {
                    _sheetRowCounts.Add(0);
                    oldSheet = _sheet;
                    _sheetHeaders.Add(PeekRow());
                }
                _sheetRowCounts[_sheet-1]++;
            }
            w.Stop();
            
        }

        #endregion
    }
}
