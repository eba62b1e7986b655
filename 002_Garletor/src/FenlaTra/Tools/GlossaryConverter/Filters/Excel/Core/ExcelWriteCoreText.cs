/*
 * Writes rows as delimited UTF-8 text: StartRow sizes a cell buffer, AddCell fills it by 1-based
 * column, and CommitRow writes the buffer as one line. Open must run before any row, and Close
 * ends the file.
 */
using System.IO;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
	class ExcelWriteCoreText : ExcelWriteCoreBase
	{
		private StreamWriter _writer;
		private string[] _cells;
		private bool _firstRow;
		private char _delimiter;

		public ExcelWriteCoreText(char delimiter) : base()
		{
			this._delimiter = delimiter;
		}

		public override void StartRow(int columns)
		{
			_cells = new string[ columns ];
		}

		public override void CommitRow()
		{
			// A line break goes before every row except the first, so the file has no trailing
			// newline.
			if (_firstRow)
				_firstRow = false;
			else
				_writer.WriteLine();

			for(int i = 0; i < _cells.Length; i++ )
			{
				string s = _cells[ i ] ?? "";

				// strip white space characters
				if(s != "")
				{
					if(s.Contains("\r") || s.Contains("\n") || s.Contains("\t"))
					{
						s = s.Replace( "\r", "" );
						s = s.Replace( "\n", " " );
						s = s.Replace("\t", " ");
					}

					// A field holding a quote, or a comma under comma delimiting, is wrapped in
					// quotes with its inner quotes doubled: a"b becomes "a""b".
					if(s.Contains("\"") || (_delimiter == ',' && s.Contains(",")))
					{
						s = s.Replace("\"", "\"\"");
						if (_delimiter == ',')
							s.Replace(",", "\",\"");
						s = "\"" + s + "\"";
					}
				}

				if( i > 0)
					_writer.Write(_delimiter);

				_writer.Write( s );
			}
		}

		public override void AddCell( int row, int column, string value )
		{	
			_cells[ column - 1] = value;
		}

		public override void Open(string path)
		{
			base.Open(path);
			_writer = new StreamWriter( new FileStream( path, FileMode.Create ), Encoding.UTF8 );
			_firstRow = true;
		}

		public override void Close()
		{
			_writer.Close();
		}
	}
}
