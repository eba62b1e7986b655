using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// Installs a newer version: the installer is downloaded beside the settings and started, and
    /// this program ends so that it can be replaced. The next start removes the installer.
    /// </summary>
    public static class Upgrader
    {
        private const string InstallerUrl = "http://updates.example/glossaryconverter/GlossaryConverterSetup.exe";

        private static string InstallerPath
        {
            get { return ConversionSettings.TempPath("GlossaryConverterSetup.exe"); }
        }

        public static void Install()
        {
            using (var client = new WebClient())
            {
                client.DownloadFile(InstallerUrl, InstallerPath);
            }
            Process.Start(InstallerPath);
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Removes the installer of an earlier update. A file still in use is left for the next
        /// start.
        /// </summary>
        public static void CleanupInstaller()
        {
            try
            {
                if (File.Exists(InstallerPath))
                {
                    File.Delete(InstallerPath);
                }
            }
            catch (Exception e)
            {
                Reports.Log("installer not removed: " + e.Message);
            }
        }
    }
}
