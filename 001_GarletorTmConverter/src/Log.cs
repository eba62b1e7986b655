/*
 * Static debug logger that appends text lines to the file at _path. Every method returns at once
 * while _debug is false. Init must set _path before Info writes, and each write opens the file,
 * appends and closes it again.
 */
using System;
using System.IO;

namespace GarletorTmConverter
{
    internal class Log
    {
        public static string _path;
        public static bool _debug;

        /// <summary>
        /// When _debug is false this only records the path and leaves the file untouched.
        /// </summary>
        public static void Init(string path)
        {
            _path = path;
            if (!_debug)
                return;

            // Appending an empty string creates the file if it is absent and leaves existing
            // content as it is.
            using (var sw = new StreamWriter(_path, true))
            {
                sw.Write("");
            };
        }

        public static void Info(string text)
        {
            if (!_debug)
                return;

            using (var sw = new StreamWriter(_path, true))
            {
                sw.WriteLine(text);
            };
        }

        public static void Exception(string message, Exception ex)
        {
            if (!_debug)
                return;

            Info("****  " + message);
            Info(ex.ToString());
        }

        public static void Error(string message)
        {
            if (!_debug)
                return;

            Info("****  " + message);
        }
    }
}
