using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Reads CSV or tab-delimited text as a single sheet, with the delimiter sniffed from the file.
    /// Quoted cells may hold delimiters, doubled quotes and line breaks.
    /// </summary>
    public class ExcelReadHandlerTxt : ExcelNPOIHandler
    {
        private StreamReader _reader;
        private string _delimiter;
        private string _delimiterChar;
        private readonly string _delimiterQuote = "\"";
        private bool _inQuote;

        public override int SheetCount
        {
            get { return 1; }
        }

        public override void InitExcel()
        {
        }

        public override void CloseFile()
        {
            if (_reader != null)
            {
                _reader.Close();
                _reader = null;
            }
            // Dropping the rows lets the next load after reopening read the new file.
            _sheetRows = null;
        }
     
        public override void CloseExcel()
        {
            CloseFile();
        }

        public override void OpenFile(string path, bool readonlyMode)
        {
            _delimiter = ExcelCsvSniffer.SniffDelimiter(path).ToString();
            // A cell ends at the delimiter or a newline.
            _delimiterChar = _delimiter + "\n";
            _reader = new StreamReader(path);
            // Forces the next SetSheet to load even if it asks for the same sheet number as
            // before.
            _currentSheet = -1; // reset sheet
        }

        public override void SetSheet(int sheetNumber, bool loadCells)
        {
            if (_currentSheet == sheetNumber)
            {
                return;
            }

            _currentSheet = sheetNumber;

            if (loadCells)
            {
                GetCellsForSheet();
            }
        }

        // doesn't apply overall to csv (but open-XML may have hidden sheets)
        public override bool IsSheetHidden(int number)
        {
            return false;
        }

        /// <summary>
        /// Reads the whole file once, whatever sheet number is asked for, and closes the reader
        /// afterwards.
        /// </summary>
        private void GetCellsForSheet()
        {
            // we don't support separate csv sheets, but allow setting "sheets" to fit in with the rest of the program
            // any sheet setting call will load the entire csv file

            if(_sheetRows != null)
                return;

            _sheetRows = new List<List<string>>();

            List<string> cells = new List<string>();
            while (ReadRow(cells))
            {
                _sheetRows.Add(cells);
                cells = new List<string>();
            }
            _reader.Close();
        }

        /// <summary>
        /// Appends the cells of one line to row and returns false only when nothing was read, at
        /// end of file.
        /// </summary>
        public bool ReadRow(List<string> row)
        {
            // this frankly isn't tidy, but it allows for reading
            // while maintaining structure such as n lines per cell

            char c;
            char previousc = '\0';
            string cell;
            while ((c = ReadCell(out cell)) != '\0')
            {
                row.Add(cell);
                cell = null;
                previousc = c;

                if (c == '\n')
                {
                    break; // end of row
                }
            }

            // if there was last cell not followed by a newline, or we hit eof without getting a cell to add
            if (previousc == _delimiter[0] || cell != null)
            {
                row.Add(cell);
            }

            return row.Count > 0;
        }

        /// <summary>
        /// Returns the character that ended the cell: the delimiter, '\n', or '\0' at end of file.
        /// A NUL inside the text is also taken as end of file.
        /// </summary>
        public char ReadCell(out string cell)
        {
            cell = null;
            _inQuote = false;

            char c;
            StringBuilder builder = new StringBuilder();
                
            // _delimiter is reused as the set of ending characters and is restored here for each
            // cell.
            _delimiter = _delimiterChar;
            if ((c = _read()) == '\0')
            {
                return c;
            }
            else if (c == '"')
            {
                c = _read();
                _delimiter = _delimiterQuote;
                _inQuote = true;
            }

            while (c != '\0')
            {
                if (_inQuote && c == '"')
                {
                    // A doubled quote inside quotes stands for one literal quote.
                    if (_peek() == '\"')
                    {
                        c = _read();
                        if (c != '\0')
                        {
                            builder.Append(c);
                            c = _read();
                            if (c != '\0')
                                continue;
                        }
                    }
                    // A quote straight after the opening quote closes an empty cell when the
                    // delimiter, a line end or the end of the file follows; before other text it
                    // turns the cell back into unquoted text that starts with a quote character.
                    else if (builder.Length == 0 && _delimiterChar.Contains(_peek()) == false && _peek() != '\r' && _peek() != '\0')
                    {
                        _inQuote = false;
                        _delimiter = _delimiterChar;
                        builder.Append('"');
                    }
                }

                // Inside quotes only the closing quote ends the cell, so delimiters and newlines
                // are kept as text.
                if (_delimiter.Contains(c))
                    break;

                builder.Append(c);
                c = _read();
            }

            // After a closing quote, one more character is read so the delimiter or newline that
            // follows becomes the return value; any other text there is dropped.
            if (_inQuote)
            {
                _inQuote = false;
                c = _read();
            }

            cell = builder.ToString();
            return c;
        }

        private char _read()
        {
            char c = '\0';
            int n;
            if ((n = _reader.Read()) != -1)
            {
                c = (char)n;
                // Outside quotes, \r\n is returned as a single \n; inside quotes both characters
                // stay in the cell text.
                if (!_inQuote && c == '\x0d' && _peek() == '\x0a')
                {
                    c = _read();
                }
            }
            return c;
        }

        private char _peek()
        {
            int n;
            if ((n = _reader.Peek()) == -1)
            {
                return '\0';
            }
            return (char)n;
        }
    }
}
