/*
 * Replaces this application's Settings.xml under both the shared and the per-user application data
 * folders with a fixed minimal settings document, creating the folder if it is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    class Fixer
    {
        public static void DeleteSettingsXml()
        {
            DeleteSettingsXml(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            DeleteSettingsXml(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        public static void DeleteSettingsXml(string root)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string version = assembly.GetName().Version.ToString();
                // The folder is named after the namespace of the type called App and the assembly
                // version. If no such type exists or any file step throws, the empty catch ends
                // the method silently.
                string appNamespace = assembly.GetTypes().First(t => t.Name == "App").Namespace;
                string path = root + @"\GARLETOR\" + appNamespace + @"\" + version + @"\Settings.xml";
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, @"<?xml version=""1.0""?><settings><key name=""FenlaTra\ServerDatabaseInfo""><value name=""(default)""></value></key></settings>");
            }
            catch { }
        }
    }
}
