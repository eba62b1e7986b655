/*
 * Appends plain-text log lines to one file. Its path is set by Init or, if Init was never called,
 * defaults to InitLog.txt under the local application data settings folder. Each write opens and
 * closes the file. Error and Exception count the errors logged since the last Init.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System;
using System.IO;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    class Log
    {
        public static string _path;
        public static int RecentErorrs { get; set; }

        /// <summary>
        /// Truncates the file at the path, so earlier content is lost, and resets the error count.
        /// </summary>
        public static void Init(string path)
        {
            RecentErorrs = 0;
            _path = path;
            using (StreamWriter writer = new StreamWriter(_path))
            {
                writer.Write("");
            }
        }

        private static void EnsurePath()
        {
            if (_path == null)
            {
                // Path.Combine only joins the file name; the settings folder is joined to the data
                // folder by plain concatenation.
                _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + ApplicationSettings.AppSettingsFolder, @"InitLog.txt");
            }
        }

        public static void Info(string text, bool newline = true)
        {
            EnsurePath();
            using (StreamWriter writer = new StreamWriter(_path, true))
            {
                if (newline)
                {
                    writer.WriteLine(text);
                }
                else
                {
                    writer.Write(text);
                }
            }
        }

        public static string GetEntryMessage(GlossaryEntry entry, int position, Exception ex, bool write, bool merge)
        {
            // Example: a read error at position 7 during a merge gives the ErrReadEntry text for
            // 7, the merge tag in parentheses, then the first language's name and its first term.
            string text = string.Format(ResourceLibrary.GetString(write ? "ErrWriteEntry" : "ErrReadEntry"), position);
            if (merge)
            {
                text = text + " (" + ResourceLibrary.GetString("main_merge") + ")";
            }
            if (entry != null && entry.Languages.Count > 0 && entry.Languages[0].Terms.Count > 0)
            {
                text = text + " " + entry.Languages[0].Name + " = " + entry.Languages[0].Terms[0].Text;
            }
            return text;
        }

        public static void Entry(GlossaryEntry entry, int position, Exception ex, bool write, bool merge)
        {
            Exception(GetEntryMessage(entry, position, ex, write, merge), ex);
        }

        public static void Exception(string message, Exception ex)
        {
            ++RecentErorrs;
            // The leading asterisks set error lines apart from ordinary info lines.
            Info("****  " + message, true);
            Info(ex.ToString(), true);
        }

        public static void Error(string message)
        {
            ++RecentErorrs;
            Info("****  " + message, true);
        }

        public static string GetLogFile()
        {
            return File.Exists(_path) ? File.ReadAllText(_path) : "";
        }
    }
}
