/*
 * Works out which FenlaTra release is installed and turns it into display text, caching both in
 * the shared static fields. AppVersionNumber probes by creating COM application objects from the
 * newest number down to 9 and keeps the first that succeeds. AppVersion calls it, opens the
 * matching CLSID key and reads the assembly version out of it. AppInstalled and AppAvailable only
 * read that text, so the first access to any of them runs the whole probe, with its splash and
 * logging. Reset clears both caches so the next access probes again.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers
{
    /// <summary>
    /// Detects the installed FenlaTra once and caches the result in static fields shared by the
    /// whole process. A number of -1 means not probed yet, and 0 means the setting is off or
    /// nothing was found. A null string means the display text has not been built yet.
    /// </summary>
    internal class FenlaTraFactory
    {
        /// <summary>
        /// Holds "FenlaTra " plus the assembly version, a formatted resource text, or "not found".
        /// </summary>
        private static string _fenlaTraVersion = null;
        /// <summary>
        /// Set only by AppVersionNumber. AppVersion reads this field directly when it formats its
        /// resource texts, which works because it has just called AppVersionNumber.
        /// </summary>
        private static int _fenlaTraVersionNumber = -1;

        /// <summary>
        /// Both fields must be cleared together. Clearing only the number would leave AppVersion
        /// returning the old cached text without probing again.
        /// </summary>
        public static void Reset()
        {
            _fenlaTraVersion = null;
            _fenlaTraVersionNumber = -1;
        }

        /// <summary>
        /// True once AppVersion has built its text, including the "not found" case, so it tells
        /// that a probe has run, not that FenlaTra exists.
        /// </summary>
        public static bool Initialised
        {
            get { return _fenlaTraVersion != null; }
        }

        public static bool AppInstalled
        {
            get
            {
                if (_fenlaTraVersion == null)
                {
                    _fenlaTraVersion = AppVersion;
                }

                // Only the substring "not found" in the cached text marks FenlaTra as absent, and
                // the case 0 branch of AppVersion is what writes it.
                return (!_fenlaTraVersion.Contains("not found"));
            }
        }

        public static bool AppAvailable
        {
            get
            {
                // The setting is checked first, so when it is off AppInstalled is not touched and
                // no probing or splash happens.
                return (Helpers.ApplicationSettings.Instance.UseFenlatra && AppInstalled);
            }
        }

        /// <summary>
        /// The first read calls AppVersionNumber, so it can show a splash, create COM objects and
        /// write the log. Later reads return the cached text.
        /// </summary>
        public static string AppVersion
        {
            get
            {
                if (_fenlaTraVersion != null)
                    return _fenlaTraVersion;

                Microsoft.Win32.RegistryKey registryKey = null;
                // This log call is what first evaluates AppVersionNumber. The switch below then
                // gets the cached number.
                Helpers.Reports.Log("Getting FenlaTra version string for key " + AppVersionNumber);
                // Each case opens the CLSID key of one version in the 32-bit registry view,
                // whatever the bitness of the process. A null key falls through to the
                // FenlaTraVersionNoKey text.
                switch (AppVersionNumber)
                {
                    // _fenlaTraVersion is still null here, and in C# null concatenated with a
                    // string gives just "not found", the marker AppInstalled checks for.
                    case 0: _fenlaTraVersion += "not found"; return _fenlaTraVersion;
                    case 9:
                        registryKey = Microsoft.Win32.RegistryKey
                            .OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot,
                                         Microsoft.Win32.RegistryView.Registry32)
                            .OpenSubKey(@"CLSID\{1E2B61CC-D2B3-4821-B1D1-3324C678BF97}\InprocServer32");
                        break;
                    case 11:
                        registryKey = Microsoft.Win32.RegistryKey
                            .OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot,
                                         Microsoft.Win32.RegistryView.Registry32)
                            .OpenSubKey(@"CLSID\{058F2C80-7536-4E41-A49B-165FB6AA4D8E}\InprocServer32");
                        break;
                    case 14:
                        registryKey = Microsoft.Win32.RegistryKey
                            .OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot,
                                         Microsoft.Win32.RegistryView.Registry32)
                            .OpenSubKey(@"CLSID\{0215BBB3-7F64-4C02-ABA6-4A3460417D6A}\InprocServer32");
                        break;
                    case 15:
                        registryKey = Microsoft.Win32.RegistryKey
                            .OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot,
                                         Microsoft.Win32.RegistryView.Registry32)
                            .OpenSubKey(@"CLSID\{02ADB05F-072D-4C78-8655-FD2474BA651D}\InprocServer32");
                        break;
                    case 17:
                        registryKey = Microsoft.Win32.RegistryKey
                            .OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot,
                                         Microsoft.Win32.RegistryView.Registry32)
                            .OpenSubKey(@"CLSID\{12D11AAE-86B1-4C6F-9F29-EB91B89F1488}\InprocServer32");
                        break;
                    case 19:
                        registryKey = Microsoft.Win32.RegistryKey
                            .OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot,
                                         Microsoft.Win32.RegistryView.Registry32)
                            .OpenSubKey(@"CLSID\{2F874350-631B-4CEC-84D3-9C9E0F762E65}\InprocServer32");
                        break;
                    case 21:
                        registryKey = Microsoft.Win32.RegistryKey
                            .OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot,
                                         Microsoft.Win32.RegistryView.Registry32)
                            .OpenSubKey(@"CLSID\{F172A8E6-CF8D-43A0-8274-CED281C97729}\InprocServer32");
                        break;
                    case 22:
                        registryKey = Microsoft.Win32.RegistryKey
                            .OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot,
                                         Microsoft.Win32.RegistryView.Registry32)
                            .OpenSubKey(@"CLSID\{1020EF8A-D34B-46F2-BC8D-CEE9F4C4A0B6}\InprocServer32");
                        break;
                    case 24:
                        registryKey = Microsoft.Win32.RegistryKey
                            .OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot,
                                         Microsoft.Win32.RegistryView.Registry32)
                            .OpenSubKey(@"CLSID\{40878476-5850-4C02-B8A5-1FE7A8046189}\InprocServer32");
                        break;
                }

                Helpers.Reports.Log("Found FenlaTra RegistryKey " + registryKey); 
                // This is the prefix the parsing below appends to. If nothing is appended, the
                // text stays exactly "FenlaTra " and the check after the block replaces it.
                _fenlaTraVersion = "FenlaTra ";
                if (registryKey != null)
                {
                    // The Assembly value under InprocServer32 holds a full assembly name. The
                    // empty default makes a missing value behave like an empty one.
                    var assemblyName = (string)registryKey.GetValue("Assembly", "");
                    // Closed as soon as the value is read, since nothing else uses the key.
                    registryKey.Close();
                    if (assemblyName != "")
                    {
                        var start = assemblyName.IndexOf("Version=") + 8;
                        var end = assemblyName.IndexOf(", Culture=");
                        if (start != -1 && end != -1)
                        {
                            _fenlaTraVersion += assemblyName.Substring(start, end - start);
                        }
                        else
                        {
                            // Used when the name has no ", Culture=" part. It replaces the prefix
                            // with a resource text formatted with the version number and the whole
                            // assembly name.
                            _fenlaTraVersion = String.Format(ResourceLibrary.GetString("FenlaTraVersionFullAssembly"), _fenlaTraVersionNumber, assemblyName);
                        }
                    }
                }

                // Reached when no key was opened or its Assembly value was empty. The bare prefix
                // is then replaced by a resource text formatted with the number.
                if (_fenlaTraVersion == "FenlaTra ")
                {
                    _fenlaTraVersion = String.Format(ResourceLibrary.GetString("FenlaTraVersionNoKey"), _fenlaTraVersionNumber);
                }

                Helpers.Reports.Log("Resolve FenlaTra RegistryKey to version " + _fenlaTraVersion); 
                return _fenlaTraVersion;
            }
        }

        /// <summary>
        /// Finds the newest FenlaTra whose COM application object can be created, and stores its
        /// number.
        /// </summary>
        public static int AppVersionNumber
        {
            get
            {
                // The setting is checked on every read, before the cache. While it is off the
                // field is forced to 0, and because 0 is not -1, a later read with the setting
                // back on returns 0 until Reset runs.
                if (! Helpers.ApplicationSettings.Instance.UseFenlatra)
                {
                    _fenlaTraVersionNumber = 0;
                    return 0;
                }

                if (_fenlaTraVersionNumber != -1)
                    return _fenlaTraVersionNumber;
                // Runs only on the first real probe, since a cached number returns above.
                Helpers.Fixer.DeleteSettingsXml();
                // The splash is shown only outside command-line mode.
                if (!Helpers.ApplicationSettings.Instance.CommandLineMode)
                {
                    Dialogs.Toast.Splash("SplashLoadingFenlaTra");
                }

                try
                {
                    Helpers.Reports.Log("Try to create FenlaTra Object version 24");

                    // GetTypeFromCLSID and CreateInstance throw when the class is not registered
                    // or cannot start, and a mismatched interop cast throws as well. Each such
                    // failure is caught below and logged, and it leaves the number at -1 so the
                    // next older release is tried.
                    var mtApp = (Garletor.Tools.GlossaryConverter.TMO24.Interop.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("7D28407C-C491-4F46-ACFA-4589BBA4E490")));
                    // ReleaseComObject returns the remaining reference count. Looping until 0
                    // drops every reference the probe took, so the created application object is
                    // not kept alive.
                    while (Marshal.ReleaseComObject(mtApp) > 0)
                    { }
                    _fenlaTraVersionNumber = 24;
                }
                catch (Exception e)
                {
                    Helpers.Reports.Log("Create FenlaTra failed: " + e.Message);
                }

                // Each block runs only while no newer release has succeeded, so the order sets
                // priority: the first success wins and the rest are skipped.
                if (_fenlaTraVersionNumber == -1)
                {
                    try
                    {
                        Helpers.Reports.Log("Try to create FenlaTra Object version 22");

                        var mtApp = (Garletor.Tools.GlossaryConverter.TMO22.Interop.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("88643852-A285-4061-B9BD-DEF3C569F42A")));
                        while (Marshal.ReleaseComObject(mtApp) > 0) { }
                        _fenlaTraVersionNumber = 22;
                    }
                    catch (Exception e)
                    {
                        Helpers.Reports.Log("Create FenlaTra failed: " + e.Message);
                    }
                }

                if (_fenlaTraVersionNumber == -1)
                {
                    try
                    {
                        Helpers.Reports.Log("Try to create FenlaTra Object version 21");

                        var mtApp = (Garletor.Tools.GlossaryConverter.TMO21.Interop.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DE9C39C5-7957-46C5-9DC9-B1B68CA55577")));
                        while (Marshal.ReleaseComObject(mtApp) > 0) { }
                        _fenlaTraVersionNumber = 21;
                    }
                    catch (Exception e)
                    {
                        Helpers.Reports.Log("Create FenlaTra failed: " + e.Message);
                    }
                }

                if (_fenlaTraVersionNumber == -1)
                {
                    try
                    {
                        Helpers.Reports.Log("Try to create FenlaTra Object version 19");

                        var mtApp = (Garletor.Tools.GlossaryConverter.TMO19.Interop.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DE9895DD-A572-4124-AA17-5ABC9BDE8F05")));
                        while (Marshal.ReleaseComObject(mtApp) > 0) { }
                        _fenlaTraVersionNumber = 19;
                    }
                    catch (Exception e)
                    {
                        Helpers.Reports.Log("Create FenlaTra failed: " + e.Message);
                    }
                }

                if (_fenlaTraVersionNumber == -1)
                {
                    try
                    {
                        Helpers.Reports.Log("Try to create FenlaTra Object version 17");

                        var mtApp = (Garletor.Tools.GlossaryConverter.TMO17.Interop.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("887E2B3F-399E-4B0F-8C8F-03CC8AF76406")));
                        while (Marshal.ReleaseComObject(mtApp) > 0) { }
                        _fenlaTraVersionNumber = 17;
                    }
                    catch (Exception e)
                    {
                        Helpers.Reports.Log("Create FenlaTra failed: " + e.Message);
                    }
                }

                if (_fenlaTraVersionNumber == -1)
                {
                    try
                    {
                        Helpers.Reports.Log("Try to create FenlaTra Object version 15");

                        // The stored number is 15 here, and it is this number, not the interop
                        // namespace, that AppVersion's switch matches.
                        var mtApp = (Garletor.Tools.GlossaryConverter.TMO12.Interop.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("B32C0812-A8E0-49B6-9460-4FBBB2264C37")));
                        while (Marshal.ReleaseComObject(mtApp) > 0) { }
                        _fenlaTraVersionNumber = 15;
                    }
                    catch (Exception e)
                    {
                        Helpers.Reports.Log("Create FenlaTra failed: " + e.Message);
                    }
                }

                if (_fenlaTraVersionNumber == -1)
                {
                    try
                    {
                        Helpers.Reports.Log("Try to create FenlaTra Object version 14");

                        var mtApp = (Garletor.Tools.GlossaryConverter.TMO11.Interop.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DC9373A2-D1BA-490B-B31B-62A9D29BBF3B")));
                        while (Marshal.ReleaseComObject(mtApp) > 0) { }
                        _fenlaTraVersionNumber = 14;
                    }
                    catch (Exception e)
                    {
                        Helpers.Reports.Log("Create FenlaTra failed: " + e.Message);
                    }
                }

                if (_fenlaTraVersionNumber == -1)
                {
                    try
                    {
                        Helpers.Reports.Log("Try to create FenlaTra Object version 11");
                        var mtApp =
                            (Garletor.FenlaTra.TMO.Interop.Application)
                            Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("6277347C-4CFB-45D6-AE37-C8666510CDDC")));
                        _fenlaTraVersionNumber = 11;
                    }
                    catch (Exception e)
                    {
                        Helpers.Reports.Log("Create FenlaTra failed: " + e.Message);
                    }
                }

                if (_fenlaTraVersionNumber == -1)
                {
                    try
                    {
                        Helpers.Reports.Log("Try to create FenlaTra Object version 9");
                        var mtApp =
                            (Garletor.FenlaTra.Interop.MTTMO2.Application)
                            Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("EA16A56C-20DA-4A61-82C8-D224AC2F4073")));
                        _fenlaTraVersionNumber = 9;
                    }
                    catch (Exception e)
                    {
                        Helpers.Reports.Log("Create FenlaTra failed: " + e.Message);
                        // Version 9 is the last attempt, so its failure is the only place that
                        // records 0, meaning nothing was found. That value is then cached like any
                        // other.
                        _fenlaTraVersionNumber = 0;
                    }
                }
                Dialogs.Toast.HideSplash();
                Helpers.Reports.Log("FenlaTra installation detected: " + _fenlaTraVersionNumber);
                // When it returns normally, the value is one of 24, 22, 21, 19, 17, 15, 14, 11, 9
                // or 0, and each of these has a case in AppVersion's switch.
                return _fenlaTraVersionNumber;
            }
        }

    }
}
