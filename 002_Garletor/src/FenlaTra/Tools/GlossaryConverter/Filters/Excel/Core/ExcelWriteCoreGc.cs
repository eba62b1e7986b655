/*
 * Writes an .xlsx file by streaming XML into a copy of a template package. Open copies the
 * template into a new working folder and splits its shared-strings and sheet XML at the *** marker
 * into a prefix and a postfix held in memory. It then reopens both files to receive the body
 * alone. StartRow, AddCell and CommitRow stream rows and shared strings while tracking counts and
 * each column's longest text. Close appends the postfixes, puts prefixes completed from those
 * counts in front, zips the folder to the output path and deletes the folder. Width tracking is
 * sized from TotalColumns in Open, so TotalColumns has to be set first.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
    internal class ExcelWriteCoreGc : ExcelWriteCoreBase
    {
        const string _insertMarker = "***";
        const string _countMarker = "count=\"";
        const string _uniqueMarker = "uniqueCount=\"";

        string _xlsxPath;
        string _templateFolder;
        string _stringPath;
        string _sheetPath;
        string _stringPrefix;
        string _sheetPrefix;
        string _stringPostfix;
        string _sheetPostfix;

        StreamWriter _stringWriter;
        StreamWriter _sheetWriter;

        int _rowCount;
        int _cellCount;

        /// <summary>
        /// Longest text seen per 0-based column and its length, used for column widths; only
        /// columns 0 to TotalColumns - 1 have entries.
        /// </summary>
        Dictionary<int, string> _widestColumn;
        Dictionary<int, int> _widestColumnSize;
        /// <summary>
        /// Maps each distinct cell text to its shared-string index, with indexes assigned in order
        /// of first use.
        /// </summary>
        Dictionary<string, int> _strings;

        bool _formatHeader;

        public override void Open(string path)
        {
            _xlsxPath = path;
            _rowCount = 0;
            _cellCount = 0;
            _strings = new Dictionary<string, int>();
            _widestColumn = new Dictionary<int, string>();
            _widestColumnSize = new Dictionary<int, int>();
            for (int i = 0; i < TotalColumns; i++)
            {
                _widestColumn[i] = "";
                _widestColumnSize[i] = 0;
            }

            string data;
            // create dir
            _templateFolder = CreateWorkingFolder();
            _stringPath = Path.Combine(_templateFolder, @"xl\sharedStrings.xml");
            _sheetPath = Path.Combine(_templateFolder, @"xl\worksheets\sheet1.xml");

            using (var reader = new StreamReader(_stringPath))
            {
                data = reader.ReadToEnd();
                // Each template must contain the marker: IndexOf returns -1 otherwise, and
                // Substring(0, -1) throws.
                int p = data.IndexOf(_insertMarker);
                _stringPrefix = data.Substring(0, p);
                _stringPostfix = data.Substring(p + _insertMarker.Length);
            }
            using (var reader = new StreamReader(_sheetPath))
            {
                data = reader.ReadToEnd();
                int p = data.IndexOf(_insertMarker);
                _sheetPrefix = data.Substring(0, p);
                _sheetPostfix = data.Substring(p + _insertMarker.Length);
            }

            File.Delete(_stringPath);
            File.Delete(_sheetPath);
            _stringWriter = new StreamWriter(_stringPath);
            _sheetWriter = new StreamWriter(_sheetPath);
            // The header row is styled unless plain mode is on; when bilingual output is forced,
            // it is styled only if the bilingual header is forced too.
            _formatHeader = ApplicationSettings.Instance.PlainExcelMode == false &&
                (ApplicationSettings.Instance.ForceBilingual == false || ApplicationSettings.Instance.ForceBilingualHeader);
            
        }

        public override void Close()
        {
            _stringWriter.Write(_stringPostfix);
            _sheetWriter.Write(_sheetPostfix);

            _stringWriter.Close();
            _sheetWriter.Close();

            FixPrefix();
            Pack();
            Directory.Delete(_templateFolder, true);
            base.Close();
        }

        /// <summary>
        /// The prefix is written last because the column widths and string counts are known only
        /// after all rows. It goes to a separate file, which is joined in front of the streamed
        /// body, and the joined file replaces the original.
        /// </summary>
        private void FixPrefix()
        {
            string prefixPath = _sheetPath + ".prefix.xml";
            string combinedPath = _sheetPath + ".combined.xml";
            _sheetWriter = new StreamWriter(prefixPath);
            _sheetWriter.Write(_sheetPrefix);
            WriteColHeader();
            _sheetWriter.Close();

            using (var f = File.Create(combinedPath))
            {
                foreach (var file in new[] { prefixPath, _sheetPath })
                {
                    using (var fs = File.OpenRead(file))
                    {
                        fs.CopyTo(f);
                    }
                }
            }
            File.Delete(_sheetPath);
            File.Delete(prefixPath);
            File.Move(combinedPath, _sheetPath);
            WriteStringPrefix();
        }

        private void WriteStringPrefix()
        {
            _stringPrefix = ReplacePrefixValue(_countMarker, _cellCount);
            _stringPrefix = ReplacePrefixValue(_uniqueMarker, _strings.Count);

            string prefixPath = _stringPath + ".prefix.xml";
            string combinedPath = _stringPath + ".combined.xml";
            _stringWriter = new StreamWriter(prefixPath);
            _stringWriter.Write(_stringPrefix);
            _stringWriter.Close();

            using (var f = File.Create(combinedPath))
            {
                foreach (var file in new[] { prefixPath, _stringPath })
                {
                    using (var fs = File.OpenRead(file))
                    {
                        fs.CopyTo(f);
                    }
                }
            }
            File.Delete(_stringPath);
            File.Delete(prefixPath);
            File.Move(combinedPath, _stringPath);
        }
        private string ReplacePrefixValue(string marker, int value)
        {
            // start falls just after the marker's opening quote and end at the next quote, so the
            // number between them is replaced: count="0" with value 42 becomes count="42".
            int start = _stringPrefix.IndexOf(marker) + marker.Length;
            int end = _stringPrefix.IndexOf("\"", start + 1);

            _stringPrefix = _stringPrefix.Substring(0, start) + value + _stringPrefix.Substring(end);
            return _stringPrefix;
        }
        /// <summary>
        /// Writes one &lt;col&gt; per column, with a width measured from that column's longest
        /// text. The closing &lt;/cols&gt;&lt;sheetData&gt; means the template's sheet prefix has
        /// to end inside an open &lt;cols&gt; element.
        /// </summary>
        private void WriteColHeader()
        {
            WidthCalculator wc = new WidthCalculator();
            for (int i = 0; i < TotalColumns; i++)
            {
                double w = wc.MeasureXlsx(_widestColumn[i]);
                string level = "0";
                string hidden = "false";

                // With collapsed fields on, every column that is not a term column goes to outline
                // level 1 and is hidden.
                if (ApplicationSettings.Instance.CollapseExcelFields && !TermColumns.Contains(i + 1))
                {
                    level = "1";
                    hidden = "true";
                }
                _sheetWriter.WriteLine(string.Format(@"<col min = ""{0}"" max=""{1}"" width=""{2}"" customWidth=""1"" collapsed=""1"" outlineLevel=""{3}"" hidden=""{4}"" />",
                    i + 1, i + 1, w, level, hidden));

            }

            _sheetWriter.Write("</cols><sheetData>"); // content row
            
        }

        public override void StartRow(int columns)
        {

            // The first row gets a fixed custom height; r is the 1-based row number.
            if (_rowCount == 0)
            {
                _sheetWriter.Write(string.Format(@"<row r=""{0}"" ht=""22.5"" customHeight=""1"">", ++_rowCount));
            }
            else
            {
                _sheetWriter.Write(string.Format(@"<row r=""{0}"" >", ++_rowCount));
            }
        }

        /// <summary>
        /// The cell goes into the row opened by the last StartRow, whose number is _rowCount.
        /// column is 1-based and is converted to 0-based here; a null cell writes nothing.
        /// </summary>
        public override void AddCell(int row, int column, string cell)
        {
            if (cell == null)
            {
                return;
            }

            column -= 1;

            if (_widestColumnSize.ContainsKey(column) && cell.Length > _widestColumnSize[column])
            {
                _widestColumn[column] = cell;
                _widestColumnSize[column] = cell.Length;
            }

            WriteCell(cell, column);
        }

        public override void CommitRow()
        {
            _sheetWriter.Write("</row>");
        }

        private void WriteCell(string cell, int column)
        {
            if (string.IsNullOrEmpty(cell))
            {
                return;
            }

            int pos;
            if (_strings.ContainsKey(cell))
            {
                pos = _strings[cell];
            }
            else
            {
                // A new text takes the next index and is written once, XML-escaped, with
                // xml:space="preserve" so leading and trailing spaces survive. Repeated texts only
                // reference that index.
                _strings[cell] = pos = _strings.Count;
                cell = SecurityElement.Escape(cell);
                _stringWriter.Write("<si><t xml:space=\"preserve\">" + cell + "</t></si>");
            }

            // s picks a cell format by index from the template's styles: 2 for the first row when
            // header formatting is on, 1 for term columns outside plain mode, and none otherwise.
            int style = 0;
            if (_formatHeader && _rowCount == 1)
            {
                style = 2;
            }
            else if (ApplicationSettings.Instance.PlainExcelMode == false && TermColumns.Contains(column + 1))
            {
                style = 1;
            }

            string colName = ExcelColumn(column + 1);
            string s = style == 0 ? "" : string.Format(" s=\"{0}\"", style);
            _sheetWriter.Write(string.Format(@"<c r=""{0}{1}""{2} t=""s""><v>{3}</v></c>",colName, _rowCount, s, pos));
            _cellCount++;
        }

        private void Pack()
        {
            if (File.Exists(_xlsxPath))
                File.Delete(_xlsxPath);

            // Entries are stored relative to the working folder, so the template's layout becomes
            // the package root.
            ZipFile.CreateFromDirectory(_templateFolder, _xlsxPath, CompressionLevel.Fastest, false);
        }

        public static string CreateWorkingFolder()
        {
            // The template folder lies next to the executing assembly; each call copies it into a
            // new GUID-named folder under local application data.
            string srcPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "template");
            //The working folder lives in here
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                @"GARLETOR OpenExchange\GlossaryConverter\GcXlsxTemplate" + System.Guid.NewGuid().ToString());
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            // create temp folder
             Directory.CreateDirectory(path);

            // copy template files to temp folder
            CopyFolder(new DirectoryInfo(srcPath), new DirectoryInfo(path));
            // return path to temp folder
            return path;

        }
        public static void CopyFolder(DirectoryInfo source, DirectoryInfo target)
        {
            // recursively copy all the subfolders
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFolder(dir, target.CreateSubdirectory(dir.Name));
            // copy all te files
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name));
        }
        /// <summary>
        /// Converts a 1-based column number to one or two letters, covering 1 to 702 (A to ZZ). 27
        /// gives 1 remainder 1, so AA. 52 leaves remainder 0, so the first letter steps back and
        /// the second is Z, giving AZ.
        /// </summary>
        private string ExcelColumn(int number)
        {
            if (number <= 26)
            {
                return ExcelDigit(number);
            }
            else
            {
                int dig2 = number % 26;
                int dig1 = (int)System.Math.Floor(number / 26d);
                if (dig2 == 0)
                    return ExcelDigit(dig1 - 1) + ExcelDigit(26);
                else
                    return ExcelDigit(dig1) + ExcelDigit(dig2);
            }
        }
        private string ExcelDigit(int number)
        {
            return char.ConvertFromUtf32(65 + number - 1);
        }
    }
}
