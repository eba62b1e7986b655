using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace RepairFenlaTra
{
    /// <summary>
    /// Discovery only. It finds product folders, their Common Files folders and unreadable settings
    /// files, and changes nothing on disk.
    /// </summary>
    class InfoCollector
    {
        RichTextBoxReport _report;

        public InfoCollector(RichTextBoxReport report)
        {
            _report = report;
        }
        /// <summary>
        /// Only installations whose Common Files folder contains the test DLL are returned, as
        /// copies with TargetPath set.
        /// </summary>
        public List<InstallationInfo> GetInstallations()
        {
            List<InstallationInfo> results = new List<InstallationInfo>();
            List<InstallationInfo> installFolders = GetInstallFolders();
            _report.Info("");
            foreach (var install in installFolders)
            {                
                string commonFilesForInstall = GetCommonFilesFolder(install);
                if (commonFilesForInstall != null)
                {
                    InstallationInfo info = new InstallationInfo(install);
                    info.TargetPath = commonFilesForInstall;
                    results.Add(info);
                    _report.Info("Found installation of " + info.Product);
                }                
            }
            return results;
        }

        /// <summary>
        /// Both products are scanned, so the same major version can appear twice, once per product
        /// folder.
        /// </summary>
        public List<InstallationInfo> GetInstallFolders()
        {
            List<InstallationInfo> results = new List<InstallationInfo>();
            foreach (var verifier in Constants.Verifiers)
            {
                _report.Info("Looking for " + verifier.RootName + " installation folders...");
                results.AddRange(GetInstallFolders(verifier.RootName, verifier.FolderPattern, verifier.TestFile));
            }
            return results;
        }

        public List<InstallationInfo> GetInstallFolders(string rootName, string folderPattern, string testFile)
        {
            List<InstallationInfo> results = new List<InstallationInfo>();

            string root = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (root == string.Empty)
            {
                // use non-x86 folder if it exists
                root = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            // For example C:\Program Files (x86)\GARLETOR\GARLETOR FenlaTra.
            root = Path.Combine(root, "GARLETOR", rootName);
            
            if (!Directory.Exists(root))
            {
                _report.Warning(root + " does not exist");
                return results;
            }

            // The pattern only matches direct subfolders, for example FenlaTra 2017.
            string[] folders = Directory.GetDirectories(root, folderPattern);
            foreach (string folder in folders)
            {
                _report.Info("Found " + folder);

                // must contain the test file
                string testPath = Path.Combine(folder, testFile);
                if (File.Exists(testPath))
                {
                    // Null means a non-GARLETOR file or a version outside the accepted range, and the
                    // folder is skipped. Only the non-GARLETOR case logs a warning.
                    InstallationInfo version = GetVersionFromFile(testPath);
                    if (version != null)
                    {
                        version.SourcePath = folder;
                        results.Add(version);
                    }
                } 
                else
                {
                    _report.Warning("--- not a valid installation, missing " + testFile);
                }                
            }

            return results;
        }

        /// <summary>
        /// Returns null unless CompanyName is exactly "GARLETOR" and the major version is within
        /// MinimumVersion..MaxmumVersion. Product is Comments plus FileVersion, for example "...
        /// (14.0.1520.44207)".
        /// </summary>
        InstallationInfo GetVersionFromFile(string path)
        {
            FileVersionInfo vInfo = FileVersionInfo.GetVersionInfo(path);

            // some applications installed only ONE Garletor.Fenlatra.Tmo file, all others were considered plugins and got their own
            // we want to target those which have the main installation
            if (vInfo.CompanyName != "GARLETOR")
            {
                _report.Warning("--- not a valid GARLETOR file: " + path);
                return null;
            }
            if (vInfo.FileMajorPart < Constants.MinimumVersion || vInfo.FileMajorPart > Constants.MaxmumVersion)
            {
                return null;
            }

            // Returns the exact version with revision, e.g. 14.0.1520.44207 
            // Also shows below when hovering over the file in properties - Details
            // Another way to get it: The Options/About dialog of FenlaTra shows it below Build 


            var exactRelease = vInfo.FileVersion;

            var product = vInfo.Comments + " (" + exactRelease + ")";

            return new InstallationInfo()
            {
                Product = product,
                Version = vInfo
            };
        }

        /// <summary>
        /// Returns the Common Files folder, or null if it lacks the test DLL.
        /// </summary>
        public string GetCommonFilesFolder(InstallationInfo info)
        {
            string installFolder = info.SourcePath;
            _report.Info("\nLooking for Common Files folder matching " + installFolder);

            // transform C:\Program Files (x86)\GARLETOR\FenlaTra 2017 to C:\Program Files (x86)\Common Files\GARLETOR\FenlaTra14
            int garletorIndex = installFolder.IndexOf("\\GARLETOR\\");
            // Every SourcePath contains \GARLETOR\, because GetInstallFolders builds it under root\GARLETOR.
            // For C:\Program Files (x86)\GARLETOR\FenlaTra 2017 this keeps "C:\Program Files (x86)".
            string commonFilesPath = installFolder.Substring(0, garletorIndex); // drop the GARLETOR folder at the end
            string majorVersion = info.Version.FileMajorPart.ToString(); // drop minor
            commonFilesPath = commonFilesPath + "\\Common Files\\GARLETOR\\FenlaTra" + majorVersion;
            _report.Info("Expected common folder: " + commonFilesPath);

            // This DLL being present is the only thing that makes the folder count as valid.
            string testFile = "Garletor.FenlaTra.TMO.dll";
            if (File.Exists(Path.Combine(commonFilesPath, testFile)))
            {
                _report.Info("--- Success ");
                return commonFilesPath;
            }
            else
            {
                if (!Directory.Exists(commonFilesPath))
                {
                    _report.Warning("--- folder does not exist.");
                }
                else
                {
                    _report.Warning("--- not a valid Common Files folder, missing " + testFile);
                }
            }

            return null;
        }
        
              
        /// <summary>
        /// All-users entries are listed before the current user's.
        /// </summary>
        public List<string> GetBrokenSettingsFiles()
        {
            _report.Info("\nLooking for broken settings files...");
            List<string> results = new List<string>();

            // all users: C:\ProgramData\GARLETOR\Garletor.FenlaTra.Tools.GlossaryConverter\14.0.2337.41856
            // specific user: C:\Users\<user>\AppData\Roaming\GARLETOR\Garletor.FenlaTra.Tools.GlossaryConverter\14.0.2337.41856
            
            results.AddRange(GetBrokenSettingsFiles(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)));
            results.AddRange(GetBrokenSettingsFiles(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)));            

            return results;
        }

        /// <summary>
        /// Returns the Settings.xml paths to delete. Cleaner also removes the folder that contains
        /// each one.
        /// </summary>
        public List<string> GetBrokenSettingsFiles(string root)
        {            
            List<string> results = new List<string>();
            // all users: C:\ProgramData\GARLETOR\Garletor.FenlaTra.Tools.GlossaryConverter\14.0.2337.41856
            // specific user: C:\Users\<user>\AppData\Roaming\GARLETOR\Garletor.FenlaTra.Tools.GlossaryConverter\14.0.2337.41856

            root = Path.Combine(root, "GARLETOR", "Garletor.FenlaTra.Tools.GlossaryConverter");
            if (!Directory.Exists(root))
            {
                _report.Info("No settings folders found.");
                return results;
            }

            // only get folders that match x.y.num.num = x can be 1 or 2 digits, y can be 1-2 digits, the numbers can have 1-5 digits           
            var directories = Directory.GetDirectories(root).Where(s => Regex.IsMatch(s, @"\d{1,2}\.\d{1,2}\.\d{1,5}\.\d{1,5}")).ToList();
            
            // any directories? find broken settings files
            foreach (string dir in directories)
            {
                _report.Info("Verifying " + dir);
                string filePath = Path.Combine(dir, "Settings.xml");                
                // A missing Settings.xml also counts as broken, so that folder is removed too.
                if (!FileIsOK(filePath))
                {
                    _report.Error("--- File is not a valid XML file.");
                    results.Add(filePath);
                }                                
            }

            return results;
        }

        /// <summary>
        /// True only if the file exists and loads as XML.
        /// </summary>
        bool FileIsOK(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, no external DTDs or entities are fetched during Load.
                doc.XmlResolver = null;
                doc.Load(path);
                return true;                                
            }
            catch
            {
                return false;
            }
        }
    }
}
