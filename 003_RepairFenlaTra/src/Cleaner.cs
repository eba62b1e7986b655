/*
 * Repairs an installation in two independent steps: deleting settings files along with their
 * folders, and copying the version's library files from the product folder to the shared folder.
 * Every failure for a single path is written to the report and the loop moves on, so one bad file
 * never stops the rest.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace RepairFenlaTra
{
    class Cleaner
    {
        RichTextBoxReport _report;

        public Cleaner(RichTextBoxReport report)
        {
            _report = report;
        }

        public void CleanSettingsFiles(List<string> paths)
        {            
            _report.Info("\nCleaning potentially corrupted settings files");                        
            foreach (string pathToDelete in paths)
            {
                _report.Info("Removing " + pathToDelete);
                try
                {
                    string folderToDelete = Path.GetDirectoryName(pathToDelete);                    
                    if (File.Exists(pathToDelete))
                    {
                        File.Delete(pathToDelete);
                    }
                    // Directory.Delete without the recursive flag only removes an empty folder, so
                    // any other file left in it makes this throw, and the exception is reported.
                    Directory.Delete(folderToDelete);
                }
                catch (Exception ex)
                {
                    _report.Exception(ex);
                }
            }
        }

        public void CopyFiles(InstallationInfo info)
        {
            // Installations collected by InfoCollector only have major version 14 or 15, and both
            // have an entry; for example, 15 copies just log4net.dll.
            List<string> files = Constants.CleanInfos.Find(i => i.Version == info.Version.FileMajorPart).FilesToCopy;
            _report.Info("");
            foreach (var file in files)
            {
                _report.Info("Copying " + file);
                string sourceFile = Path.Combine(info.SourcePath, file);
                string targetFile = Path.Combine(info.TargetPath, file);
                try
                {
                    if (File.Exists(targetFile))
                    {
                        try
                        {
                            // If a .bak from an earlier run already exists, the move throws, and
                            // the copy below overwrites the target with no new backup.
                            File.Move(targetFile, targetFile + ".bak");
                        }
                        catch 
                        {
                            //if moving fails, just copy over
                        }
                    }
                    // Overwrite is true so the copy still succeeds when the rename above failed
                    // and the target remains.
                    File.Copy(sourceFile, targetFile, true);
                }
                catch (Exception ex)
                {
                    _report.Exception(ex);
                }                                
            }
        }
    }
}
