using System;
using System.IO;
using System.Xml;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// File helpers shared by the readers, writers and dialogs.
    /// </summary>
    public static class IO
    {
        /// <summary>
        /// A reader that neither fetches nor checks the DTD a glossary file names and lets
        /// characters through that XML 1.0 forbids.
        /// </summary>
        public static XmlReader GetSaneReader(this string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                CheckCharacters = false
            };
            return XmlReader.Create(path, settings);
        }

        /// <summary>
        /// A path of that name in the temp folder; without a name a new, unused file name.
        /// </summary>
        public static string GetTmpPath(string name = null)
        {
            return ConversionSettings.TempPath(name ?? Guid.NewGuid().ToString("N") + ".tmp");
        }

        public static string ChangeExtension(string path, string extension)
        {
            return Path.ChangeExtension(path, extension);
        }

        /// <summary>
        /// The same file name in folder; null when the folder is not set or does not exist.
        /// </summary>
        public static string ChangeLocation(string path, string folder)
        {
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            {
                return null;
            }
            return Path.Combine(folder, Path.GetFileName(path));
        }

        /// <summary>
        /// Deletes the file if it can; a file still held (e.g. by a closed SQLite connection not
        /// yet finalised) is tried once more after a collection, then left.
        /// </summary>
        public static void SafeFileDelete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                try
                {
                    File.Delete(path);
                }
                catch (IOException)
                {
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// File dialog filter for the termbase types the termbase filter reads.
        /// </summary>
        public static string GetBrowseTermbaseFilter()
        {
            return "FenlaTra Termbase (*.sdltb)|*.sdltb|FenlaTra 2007 Termbase (*.mdb)|*.mdb";
        }
    }
}
