/*
 * Checks for a newer release by downloading a version file to the temp folder and comparing its
 * first line with the executing assembly's version. When the published version is newer, the
 * remaining lines are shown in an upgrade dialog.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using Garletor.FenlaTra.Tools.GlossaryConverter.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;


namespace Garletor.FenlaTra.Tools.GlossaryConverter.Workflow
{
  public class VersionChecker
  {
    public static bool UpdateAvailable(out string info)
    {
      info = null;
      WebClient client = new WebClient();
      string path = ConversionSettings.TempPath("versionInfo.txt");
      Version version = Assembly.GetExecutingAssembly().GetName().Version;
      // Any failure, such as no network or a first line that is not a version, is logged and
      // counts as no update.
      try
      {
        client.DownloadFile("http://updates.example/glossaryconverter/version.txt", path);
        var webVersion = ParseInfoFile(path, out info);
        File.Delete(path);

        if (webVersion <= version)
          return false;
        else
          return true;
      }
      catch (System.Exception e)
      {
        Reports.Log("error checking update: " + e.Message);
      }
      return false;
    }

    public static bool CheckForUpdate()
    {
      try
      {
        string info;
        if (UpdateAvailable(out info))
        {
          UpgradeWindow win = new UpgradeWindow(info);
          win.ShowDialog();
          return true;
        }
      }
      catch (System.Exception e)
      {
        Reports.Log("error checking update: " + e.Message);
      }
      return false;
    }

    public static Version ParseInfoFile(string path, out string info)
    {
      Version version = null;
      info = null;
      using(StreamReader reader = new StreamReader(path))
      {
        string line = reader.ReadLine();
        version = Version.Parse(line);
        var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
        info = currentVersion + " -> " + version + "\n";
        while((line = reader.ReadLine()) != null)
        {
          info = info + line + "\n";
        }
      }
      return version;
    }
  }
}
