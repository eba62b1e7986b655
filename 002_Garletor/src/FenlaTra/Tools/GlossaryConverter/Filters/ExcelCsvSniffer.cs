/*
 * Guesses the layout of a delimited spreadsheet text file and converts its encoding before other
 * readers open it. SniffDelimiter picks the separator from the first lines of the file.
 * DetectTextEncoding picks an encoding from a byte order mark or, when there is none, from whether
 * the leading bytes form valid multi-byte UTF-8. SniffEncoding runs that detection on a temporary
 * copy of the file. GetSafeExcelFileCopy uses the result to return either the original path, when
 * the file is already UTF-16LE, or the path of a new UTF-16LE copy. All members are static and
 * keep no state between calls.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
  class ExcelCsvSniffer
  {
    /// <summary>
    /// Tally for one candidate separator; CompareTo compares the counts in reverse, so sorting puts
    /// the highest count first.
    /// </summary>
    private class DelimiterInfo : IComparable<DelimiterInfo>
    {
      public char Delimiter;
      public int Count = 0;
      public int CompareTo(DelimiterInfo other)
      {
        return other.Count.CompareTo(Count);
      }
    }

    /// <summary>
    /// Counts how many of the first 20 lines contain each candidate at least once, not how often it
    /// occurs, and returns the candidate with the highest count. For example, 20 lines of 'a;b'
    /// give ';' a count of 20 and ',' a count of 0. No rule here breaks ties.
    /// </summary>
    public static char SniffDelimiter(string path)
    {
      char[] possible_delimiters = { ',', ';', '\t' };

      List<DelimiterInfo> delimiter_infos = new List<DelimiterInfo>();

      foreach (char d in possible_delimiters)
      {
        delimiter_infos.Add(new DelimiterInfo { Delimiter = d });
      }

      using (StreamReader sr = new StreamReader(path))
      {
        int line_count = 0;
        string line;
        while ((line = sr.ReadLine()) != null && line_count < 20)
        {
          foreach (DelimiterInfo di in delimiter_infos)
          {
            if (line.Contains(di.Delimiter))
            {
              di.Count++;
            }
          }
          line_count++;
        }
      }

      delimiter_infos.Sort();
      return delimiter_infos[0].Delimiter;
    }

    /// <summary>
    /// File.Copy is called without overwrite, so the fixed temp name must not already exist when
    /// this runs.
    /// </summary>
    public static Encoding SniffEncoding(string path)
    {
      // make a tmp file
      string tmp_path = ConversionSettings.TempPath("tmpCopyForCheckingFileType.tmp");
      // copy the source file to it
      File.Copy(path, tmp_path);
      // guess file encoding
      var encoding = DetectTextEncoding(tmp_path);
      // delete tmp
      File.Delete(tmp_path);

      return encoding;
    }

    public static Encoding DetectTextEncoding(string filename)
    {
      int testSize = 1000; // The number of bytes to test. Set to 0 to test the entire file.

      byte[] data_bytes = File.ReadAllBytes(filename);

      if (testSize == 0 || testSize > data_bytes.Length)
        testSize = data_bytes.Length;

      if (data_bytes.Length >= 4 && data_bytes[0] == 0x00 && data_bytes[1] == 0x00 && data_bytes[2] == 0xfe && data_bytes[3] == 0xff)
        return Encoding.GetEncoding("utf-32BE");

      // The UTF-32LE mark FF FE 00 00 begins with the UTF-16LE mark FF FE, so it must be tested
      // before the UTF-16LE check below.
      if (data_bytes.Length >= 4 && data_bytes[0] == 0xff && data_bytes[1] == 0xfe && data_bytes[2] == 0x00 && data_bytes[3] == 0x00)
        return Encoding.UTF32; //'UTF-32LE' 

      if (data_bytes.Length >= 2 && data_bytes[0] == 0xfe && data_bytes[1] == 0xff)
        return Encoding.BigEndianUnicode; // 'UTF-16BE'

      if (data_bytes.Length >= 2 && data_bytes[0] == 0xff && data_bytes[1] == 0xfe)
        return Encoding.Unicode; //UTF-16LE

      if (data_bytes.Length >= 3 && data_bytes[0] == 0xef && data_bytes[1] == 0xbb && data_bytes[2] == 0xbf)
        return Encoding.UTF8;

      if (data_bytes.Length >= 3 && data_bytes[0] == 0x2b && data_bytes[1] == 0x2f && data_bytes[2] == 0x76)
        return Encoding.UTF7;

      // It's ok - no BOM

      int count = 0;
      bool IsUtf8 = false;
      // The scan stops four bytes short of testSize so that lookahead up to count + 3 stays inside
      // the array; files under five bytes skip the scan and return Encoding.Default. For example,
      // 41 C3 A9 42 reads A as ASCII, then C3 A9 as one 2-byte character, which sets IsUtf8.
      while (count < testSize - 4)
      {
        if (data_bytes[count] <= 0x7F)
        {   //Char is ascii
          count++;
          continue;
        }
        // 2-byte UTF-8 encoded char
        else if (data_bytes[count] >= 0xC2 && data_bytes[count] <= 0xDF &&
                  data_bytes[count + 1] >= 0x80 && data_bytes[count + 1] < 0xC0)
        {// Char is 2-byte UTF-8
          count += 2;
          IsUtf8 = true;
          continue;
        }
        // 3-byte UTF-8 encoded char
        else if (data_bytes[count] >= 0xE0 && data_bytes[count] <= 0xEF &&
                  data_bytes[count + 1] >= 0x80 && data_bytes[count + 1] < 0xC0 &&
                  data_bytes[count + 2] >= 0x80 && data_bytes[count + 2] < 0xC0)
        {// Char is 3-byte UTF-8
          count += 3;
          IsUtf8 = true;
          continue;
        }
        // 4-byte UTF-8 encoded char
        else if (data_bytes[count] >= 0xF0 && data_bytes[count] <= 0xF4 &&
                  data_bytes[count + 1] >= 0x80 && data_bytes[count + 1] < 0xC0 &&
                  data_bytes[count + 2] >= 0x80 && data_bytes[count + 2] < 0xC0 &&
                  data_bytes[count + 3] >= 0x80 && data_bytes[count + 3] < 0xC0)
        {// Char is 4-byte UTF-8
          count += 4;
          IsUtf8 = true;
          continue;
        }
        else
        {  //Not UTF8
          // One invalid sequence rejects UTF-8 even after valid ones have been seen.
          IsUtf8 = false;
          break;
        }
      }
      if (IsUtf8 == true)
      {
        return Encoding.UTF8;
      }
      // Pure ASCII also ends here, because only multi-byte sequences set IsUtf8.
      return Encoding.Default;// "windows-1252";
    }

    public static string GetSafeExcelFileCopy(string path)
    {
      // get the encoding
      Encoding encoding = SniffEncoding(path);

      // Reference comparison works here because DetectTextEncoding returns the shared
      // Encoding.Unicode instance for an FF FE mark.
      if (encoding == Encoding.Unicode)
      {
        return path;
      }

      string tmpPath = Helpers.IO.GetTmpPath(Path.GetFileName(path) + ".tmp.unicode.txt");
      // convert to Unicode
      using (System.IO.StreamReader sr = new System.IO.StreamReader(path, encoding))
      {
        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(tmpPath, false, Encoding.Unicode))
        {
          string line;

          // The copy goes line by line, so line breaks are rewritten as Environment.NewLine, and
          // the writer puts a UTF-16LE byte order mark at the start.
          while ((line = sr.ReadLine()) != null)
          {
            sw.WriteLine(line);
          }
        }
      }
      return tmpPath;
    }
  }
}
