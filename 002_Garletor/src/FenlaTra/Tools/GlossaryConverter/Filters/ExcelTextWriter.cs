/*
 * Writes glossary rows as delimited UTF-8 text, using a comma for CSV and a tab otherwise, through
 * the ExcelWriter hooks. InitHandler creates the output file, StartRow allocates a row buffer,
 * AddCell fills it by 1-based column, and CommitRow writes the row with quoting. Finalise closes
 * the writer and then refreshes the picklist field settings.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System;
using System.IO;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class ExcelTextWriter : ExcelWriter
    {
        private StreamWriter _writer;
        private string[] _cells;

        public ExcelTextWriter()
        {
            _delimiter = '\t';
        }

        public ExcelTextWriter(ExcelNPOIHandler.tTextFileType type)
        {
            switch (type)
            {
                case ExcelNPOIHandler.tTextFileType.Csv:
                    _delimiter = ',';
                    break;
                case ExcelNPOIHandler.tTextFileType.TabDelimited:
                    _delimiter = '\t';
                    break;
            }
        }

        public override void Finalise()
        {
            _writer.Close();
            var e = new PicklistEditor(null, null);
            e.UpdateFieldSettings();
        }

        protected override void InitHandler()
        {
            _writer = new StreamWriter(new FileStream(_outputPath, FileMode.Create), Encoding.UTF8);
        }

        protected override void AddCell(int row, int column, string text)
        {
            // column is 1-based; a column past the count given to StartRow throws.
            _cells[column - 1] = text;
        }

        protected override void StartRow(int columns)
        {
            _cells = new string[columns];
        }

        protected override void CommitRow()
        {
            for (int i=0 ; i<_cells.Length ; i++)
            {
                string cell = _cells[i];

                // Cells never set stay null and are written as empty text, so the row still gets
                // all its delimiters.
                if (cell != null)
                {
                    // Quotes a cell only if it has a newline, the delimiter or a double quote.
                    // Embedded quotes are doubled: a"b
                    // becomes "a""b".
                    if (cell.Contains("\n") || cell.IndexOf(_delimiter) >= 0 || cell.Contains("\""))
                    {
                        cell = cell.Replace("\"", "\"\"");
                        cell = "\"" + cell + "\"";
                    }
                }

                _writer.Write(cell);

                if (i < _cells.Length - 1)
                {
                    _writer.Write(_delimiter);
                }
                else
                {
                    // Rows end with the platform newline, while line breaks inside a quoted cell
                    // are written unchanged.
                    _writer.Write(Environment.NewLine);
                }
            }
        }
    }
}
