/*
 * Locates an installed Studio through the 64-bit HKLM registry and makes its install folder the
 * source for assemblies the runtime cannot resolve. SetupHandler picks the registry key, plus a
 * beta key for 2022, 20222 and 2024. GetLocation then checks that key, its InstallLocation value
 * and the Studio executable, and records the executable's file version. On success the version
 * goes into FoundStudioVersion and LoadFromFolder is hooked to AssemblyResolve. The fields are
 * shared static state: _idKey is set on each handled call, while _idBetaKey is set only by the
 * 2022, 20222 and 2024 cases.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace GarletorTmConverter
{
    internal class StudioConnector
    {
        /// <summary>
        /// Stays -1 until some SetupHandler call succeeds; Program returns this value for the
        /// FoundStudioVersion mode.
        /// </summary>
        public static int FoundStudioVersion = -1;

        private static string _idKey, _idBetaKey;
        private static string _studioPath;
        private static FileVersionInfo _fileVersionInfo;

        public static void SetupHandler(int studioVersion)
        {
            Log.Info("try version " + studioVersion);

            // 2022 and 20222 share the same keys, and any other unlisted number returns without
            // touching state.
            switch (studioVersion)
            {
                case 2017:
                    _idKey = @"SOFTWARE\WOW6432Node\GARLETOR\Studio5";
                    break;

                case 2019:
                    _idKey = @"SOFTWARE\WOW6432Node\GARLETOR\Studio15";
                    break;

                case 2021:
                    _idKey = @"SOFTWARE\WOW6432Node\GARLETOR\Studio16";
                    break;

                case 2022:
                case 20222:
                    Log.Info(@"found version " + studioVersion);
                    _idKey = @"SOFTWARE\WOW6432Node\Trados\Studio17";
                    _idBetaKey = @"SOFTWARE\WOW6432Node\Trados\Studio17Beta";
                    break;

                case 2024:
                    _idKey = @"SOFTWARE\WOW6432Node\Trados\Studio18";
                    _idBetaKey = @"SOFTWARE\WOW6432Node\Trados\Studio18Beta";
                    break;

                default:
                    return;
            }
            // Besides returning the folder, GetLocation sets _fileVersionInfo, which the lines
            // below read.
            _studioPath = GetLocation();
            Log.Info("studio found in " + _studioPath);
            if (_studioPath != null)
            {
                // Since both inputs use the same keys, the executable's minor version decides: a
                // minor part of 0 gives 2022, and any other minor part gives 20222.
                if (studioVersion==2022 || studioVersion == 20222)
                {
                    Log.Info("using Studio 2022 , version info = " + _fileVersionInfo.FileVersion);
                    if (_fileVersionInfo.FileMinorPart == 0)
                        FoundStudioVersion = 2022;
                    else
                        FoundStudioVersion = 20222;
                }
                else
                {
                    FoundStudioVersion = studioVersion;
                    Log.Info($"using Studio {FoundStudioVersion} , version info = " + _fileVersionInfo.FileVersion);
                }

                // Subscribed once per successful call, after _studioPath holds the folder the
                // handler reads.
                AppDomain.CurrentDomain.AssemblyResolve += LoadFromFolder;
            }
            else
                Log.Error("no key found");
        }

        private static Assembly LoadFromFolder(object sender, ResolveEventArgs args)
        {
            var assemblyPath = Path.Combine(_studioPath, new AssemblyName(args.Name).Name + ".dll");
            Log.Info("Loading assembly: " + assemblyPath);
            if (!File.Exists(assemblyPath))
            {
                Log.Error("registered assembly not found");
                return null;
            }

            try
            {
                return Assembly.LoadFrom(assemblyPath);
            }
            catch (Exception ex)
            {
                Log.Exception("Failed loading assembly.", ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the install folder only when the key, its InstallLocation value and
        /// GARLETORTradosStudio.exe all exist; otherwise null.
        /// </summary>
        private static string GetLocation()
        {
            // The 64-bit view is opened explicitly, and the WOW6432Node paths are then read inside
            // it.
            var hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            var subKey = hklmKey.OpenSubKey(_idKey);
            Log.Info("Try opening HKLM subkey " + _idKey);
            // The beta key is tried only when the main key is absent.
            if (subKey == null)
            {
                if (_idBetaKey != null)
                {
                    Log.Info("Try opening beta HKLM subkey " + _idBetaKey);
                    subKey = hklmKey.OpenSubKey(_idBetaKey);
                }

                if (subKey == null)
                {
                    Log.Error("sub key not found");
                    return null;
                }

                Log.Info("only beta key found");
            }

            var installLocationObject = subKey.GetValue("InstallLocation");
            if (installLocationObject == null)
            {
                Log.Error("InstallLocation not found");
                return null;
            }

            Log.Info("InstallLocation: " + installLocationObject);
            var installLocation = installLocationObject.ToString();
            if (!File.Exists(Path.Combine(installLocation, "GARLETORTradosStudio.exe")))
            {
                Log.Error("Studio exe not found");
                return null;
            }

            Log.Info("Studio executable found for " + _idKey + ": " +
                     Path.Combine(installLocation, "GARLETORTradosStudio.exe"));
            // The version is read from the same executable whose presence was just checked.
            _fileVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(installLocation, @"GARLETORTradosStudio.exe"));

            return installLocation;
        }
    }
}
