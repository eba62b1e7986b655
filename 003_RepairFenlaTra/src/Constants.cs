/*
 * Holds the fixed search and repair data. Verifiers gives, for each of two product roots, the
 * subfolder pattern and executable to look for. MinimumVersion and MaxmumVersion set the inclusive
 * range of accepted major file versions. CleanInfos lists, per major version, the files Cleaner
 * copies. Helptext describes the tool for the user.
 */
using System.Collections.Generic;

namespace RepairFenlaTra
{
    static class Constants
    {
        /// <summary>
        /// A new list is built on each get, so callers can change it without affecting later reads.
        /// </summary>
        public static List<VerifyInfo> Verifiers
        {
            get
            {
                // check for both studio and fenlatra 
                // because possibly either one has the manifest and the other doesn't..
                return new List<VerifyInfo>()
                {
                    new VerifyInfo() { RootName = "GARLETOR FenlaTra", FolderPattern = "FenlaTra*", TestFile = "FenlaTra.exe" },
                    new VerifyInfo() { RootName = "GARLETOR Trados Studio", FolderPattern = "Studio*", TestFile = "GARLETORTradosStudio.exe" }
                 };
            }
        }

        /// <summary>
        /// Unlike Verifiers, this returns the same shared list each time, so changes made by a
        /// caller persist.
        /// </summary>
        public static List<CleanInfo> CleanInfos
        {
            get
            {
                return _cleanInfos;
            }
        }

        /// <summary>
        /// GetVersionFromFile treats the bounds as inclusive: a file with major version 14 or 15
        /// passes, while 13 or 16 is skipped.
        /// </summary>
        public static int MinimumVersion
        {
            get
            {
                return 14;
            }
        }

        public static int MaxmumVersion
        {
            get
            {
                return 15;
            }
        }

        /// <summary>
        /// Cleaner.CopyFiles looks up an entry by exact Version match, so widening the version
        /// range needs a matching entry here, or the lookup finds nothing.
        /// </summary>
        static readonly List<CleanInfo> _cleanInfos = new List<CleanInfo>()
        {
            new CleanInfo()
            {
                Version = 14,
                FilesToCopy = new List<string>()
                        {
                            "Garletor.Enterprise2.Platform.Contracts.dll", "Garletor.Enterprise2.Studio.Platform.Client.dll", "System.Reactive.Core.dll",
                            "System.Reactive.Interfaces.dll", "System.Reactive.Linq.dll"
                        }
            },
            new CleanInfo()
            {
                Version = 15,
                FilesToCopy = new List<string>()
                        {
                            "log4net.dll"
                        }
            }
        };

        /// <summary>
        /// The verbatim string keeps its line breaks as written, and each doubled quote produces
        /// one literal quote character.
        /// </summary>
        public static string Helptext = @"What does this tool do?
----------------------------------------------
- It tries to fix the ""Can't detect FenlaTra"" error for 2017 and 2019 installations

How do I use it?
----------------------------------------------
- From the Product list, choose your product. If you have both Trados Studio and FenlaTra installed, the latest version is preferred, e.g. FenlaTra 2019 CU1 over Studio 2019 without SR1. If not sure, try first one, then the other. 
- Click [Start]
- If anything goes wrong, or the error is not fixed, you can click the [> Clipboard] button, paste the info the info into a text file and send it to  help@repairtool.example (or contact the GARLETOR community)

What exactly does it do?
----------------------------------------------
1. Find all installation folders of 2017 or 2019 that look valid
2. Copy missing/changed files from the GARLETOR product folder (Where e.g. FenlaTra runs) to the Common Files folder (where the Converter gets files from)
3. Delete some potentially damaged settings files. These are not created by the converter and not required, they are a side effect of using parts of FenlaTra.

Can it do any damage?
----------------------------------------------
- No, the worst that can happen is that the fix does nothing to solve your problem
- If a file is replaced, a bak copy is created, so you can roll back any changes
- If you run the tool, and later uninstall the GARLETOR product, the product folder will not be completely removed: the copied files and the backups will remain.";
    }
}
