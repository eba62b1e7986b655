/*
 * Reads delimited text as a single sheet, character by character, with support for quoted cells.
 * Open sniffs the delimiter and scans the whole file once to record the row count and the header
 * (the first row with a non-empty cell). Rewind then reopens the file so reading starts again from
 * the top. NextRow fills _cells through ReadRow, ReadCell and _read. The end of the data is
 * signalled by the '\0' character, so a NUL character in the text is also taken as that end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
    internal class ExcelReadCoreText : ExcelReadCoreBase
    {
        readonly string _delimiterQuote = "\"";
        StreamReader _reader;
        
        string _delimiter;
        /// <summary>
        /// Characters that end an unquoted cell: the delimiter and the line feed. ReadCell copies
        /// this into _delimiter, which becomes a lone quote while inside a quoted cell.
        /// </summary>
        string _delimiterChar;
        bool _inQuote;
        List<string> _cells;

        public override void Open(string path)
        {
            base.Open(path);

            _cells = new List<string>();
            _delimiter = ExcelCsvSniffer.SniffDelimiter(path).ToString();
            _delimiterChar = _delimiter + "\n";

            _reader = new StreamReader(path);

            AnalyseSheets();
            Rewind();
        }

        public override void Close()
        {
            if (_reader != null)
            {
                _reader.Close();
                _reader = null;
            }
        }

        public override void Rewind()
        {
            base.Rewind();
            Close();
            _reader = new StreamReader(_path);            
        }

        #region local methods
        public override bool NextRow()
        {
            _cells.Clear();
            return ReadRow(_cells);
        }

        public override List<string> PeekRow()
        {
            return new List<string>(_cells);
        }
        private bool IsRowEmpty()
        {
            foreach (var item in _cells)
                if (string.IsNullOrEmpty(item) == false)
                    return false;
            return true;
        }
        private void AnalyseSheets()
        {
            var w = Stopwatch.StartNew();
            _dataRows = 0;
            var first = true;
            while (true)
            {
                var hasRow = NextRow();
                if (hasRow == false)
                {
                    _sheetRowCounts.Add(_dataRows);
                    break;
                }
                // Every row is counted, blank lines included, since a blank line yields one empty
                // cell.
                _dataRows++;

                if (first && IsRowEmpty() == false)
                {
                    _sheetHeaders.Add(PeekRow());
                    first = false;
                }
            }
            
            w.Stop();
        }
        /// <summary>
        /// Collects cells up to a line feed or the end of the data. With ',' as delimiter, "a,b\n"
        /// gives [a, b], and "a,b," at the end of the file gives [a, b, null], because a delimiter
        /// just before the end adds a final null cell. Returns false only when nothing at all was
        /// read.
        /// </summary>
        bool ReadRow(List<string> row)
        {
            char c;
            char prevChar = '\0';
            string cell;

            while ((c = ReadCell(out cell)) != '\0')
            {
                row.Add(cell);
                cell = null;
                prevChar = c;
                if (c == '\n')
                    break;
            }
            if (prevChar == _delimiter[0] || cell != null)
                row.Add(cell);
            return row.Count > 0;
        }

        /// <summary>
        /// Returns the character that ended the cell (delimiter, line feed or '\0') and puts the
        /// cell text in cell. For "x,y",z the opening quote switches to quoted mode, so the comma
        /// is kept as text. The closing quote ends the loop, and the comma after it is read and
        /// returned, giving the cell x,y.
        /// </summary>
        char ReadCell(out string cell)
        {
            cell = null;
            _inQuote = false;
            char c;
            var sb = new StringBuilder();
            _delimiter = _delimiterChar;
            if ((c = _read()) == '\0')
                return c;

            if (c == '"')
            {
                c = _read();
                _delimiter = _delimiterQuote;
                _inQuote = true;
            }
            while (c != '\0')
            {
                // A doubled quote inside a quoted cell stands for one literal quote. A quote
                // straight after the opening quote closes an empty cell when the delimiter, a line
                // end or the end of the file follows; before other text it turns the cell back
                // into unquoted text that starts with a quote character.
                if (_inQuote && c == '"')
                {
                    if (_peek() == '"')
                    {
                        c = _read();
                        if (c != '\0')
                        {
                            sb.Append(c);
                            c = _read();
                            if (c != '\0')
                                continue;
                        }
                    }
                    else if (sb.Length == 0 && _delimiterChar.Contains(_peek()) == false && _peek() != '\r' && _peek() != '\0')
                    {
                        _inQuote = false;
                        _delimiter = _delimiterChar;
                        sb.Append('"');
                    }
                    else
                        break;
                }

                if (_delimiter.Contains(c))
                    break;

                sb.Append(c);
                c = _read();
            }
            if (_inQuote)
            {
                _inQuote = false;
                c = _read(); // skip closing quote
            }

            cell = sb.ToString();
            return c;
        }

        char _read()
        {
            int ci;
            char c = '\0';

            if ((ci = _reader.Read()) != -1)
            {
                c = (char)ci;
                // Outside quotes, a CR followed by an LF is read as the LF alone, so CRLF line
                // ends act as '\n'. Inside quotes both characters are kept, and a lone CR stays in
                // the cell text.
                if (_inQuote == false && c == '\r' && _peek() == '\n')
                {
                    c = _read(); // read \n as next char instead of \r
                }
            }
            return c;
        }

        char _peek()
        {
            int ci;
            if ((ci = _reader.Peek()) == -1)
                return '\0';
            return (char)ci;
        }
        #endregion
    }
}
