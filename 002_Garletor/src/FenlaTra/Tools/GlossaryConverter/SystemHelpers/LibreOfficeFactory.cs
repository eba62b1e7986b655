/*
 * Finds a local LibreOffice or OpenOffice through its Calc file association in the registry, reads
 * the program's file version, and bootstraps a UNO context to get the Desktop component loader
 * that callers use through Loader. Initialise does the work once per process unless forced.
 * AppInstalled triggers it, so the first check can show a splash and start the office bridge. The
 * executable path and version stay cached in static fields through Shutdown, which only clears the
 * initialised flag after asking the Desktop to terminate when it has no open components.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.sheet;
using unoidl.com.sun.star.uno;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers
{
    public class LibreOfficeFactory
    {
        private static bool _initialised;
        private static XComponentContext _xComponentContext;
        private static XMultiServiceFactory _multiServiceFactory;
        private static string _path;
        private static string _version;
        /// <summary>
        /// False until CreateLibreOffice succeeds, and reset at the start of every initialisation.
        /// </summary>
        private static bool _libreOfficeInstalled;

        public static XComponentLoader Loader { get; private set; }

        public static string AppVersion { get; set; }

        public static bool Initialised
        {
            // True once CreateLibreOffice has set Loader. Shutdown leaves Loader as it is.
            get { return Loader != null; }
        }

        public static bool AppInstalled
        {
            get
            {
                Initialise();
                return _libreOfficeInstalled;
            }
        }

        public static bool AppAvailable
        {
            get
            {
                return (Helpers.ApplicationSettings.Instance.UseLibreOffice && AppInstalled);
            }
        }


        public static void Initialise()
        {
            Initialise(false);
        }
        public static void Initialise(bool force)
        {
            // With the setting off nothing is probed, and the installed flag keeps its previous
            // value.
            if (!Helpers.ApplicationSettings.Instance.UseLibreOffice)
                return;

            if (_initialised && ! force)
                return;

            if (!Helpers.ApplicationSettings.Instance.CommandLineMode)
            {
                Dialogs.Toast.Splash("SplashLoadingLibreOffice");
            }

            // Marked before the probe, so a missing installation or a failed bootstrap is not
            // retried until a forced call.
            _initialised = true;

            _libreOfficeInstalled = false;
            AppVersion = GetVersionFromRegistry();
            // Null means neither registry association was found. The splash is hidden here only
            // outside command-line mode.
            if (AppVersion == null)
            {
                if (!Helpers.ApplicationSettings.Instance.CommandLineMode)
                {
                    Dialogs.Toast.HideSplash();
                }
                return;
            }

            var officeLocation = GetLocationFromRegistry();
            // UNO_PATH and PATH are set for this process only, pointing at the program folder so
            // the bootstrap below can find the office binaries. A forced re-run appends the folder
            // to PATH again.
            Environment.SetEnvironmentVariable("UNO_PATH", officeLocation, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + officeLocation,
                                               EnvironmentVariableTarget.Process);
            try
            {
                // CreateLibreOffice throws on any failure, so the installed flag is set only when
                // Loader exists.
                CreateLibreOffice();
                _libreOfficeInstalled = true;
            }
            catch (System.Exception e)
            {
                Helpers.Reports.Log("Failed to instantiate Libre/OpenOffice: " + e.ToString());
            }

            Dialogs.Toast.HideSplash();
        }

        public static void Shutdown()
        {
            if (!_initialised)
                return;

            if (_xComponentContext == null)
                return;

            try
            {
                // A Desktop instance is fetched from the existing context. Terminate is called
                // only when it has no open components, so an office still holding documents is
                // left running, and any error is swallowed.
                var loader = (XDesktop)_xComponentContext.getServiceManager().createInstanceWithContext("com.sun.star.frame.Desktop", _xComponentContext);
                if (loader.getComponents().createEnumeration().hasMoreElements() == false)
                    loader.terminate();
            }
            catch { }
            // Only the flag is cleared. The context, factory, Loader and the cached path and
            // version remain, so a later Initialise reuses the cached registry data.
            _initialised = false;
        }

        private static void CreateLibreOffice()
        {
            // Get the UNO component context from a local office installation
            try
            {
                // Any bootstrap failure is logged and rethrown with the localised
                // ErrLibreOfficeNotFound text, with the original kept as the inner exception.
                _xComponentContext = uno.util.Bootstrap.bootstrap();
                _multiServiceFactory = (XMultiServiceFactory)_xComponentContext.getServiceManager();
                if (_multiServiceFactory != null)
                {
                    Helpers.Reports.Log("Instantiated Open Office ");
                }
            }
            catch (System.Exception e)
            {
                Helpers.Reports.Log("Failed instantiating Open Office: " + e.ToString());
                throw new System.Exception(ResourceLibrary.GetString("ErrLibreOfficeNotFound"), e);
            }

            if (_multiServiceFactory == null)
            {
                Helpers.Reports.Log("Failed instantiating Open Office service manager");
                throw new System.Exception(ResourceLibrary.GetString("ErrLibreOfficeNotFound"));
            }

            try
            {
                // The Desktop service implements XComponentLoader, which callers use to open
                // documents.
                Loader = (XComponentLoader)_multiServiceFactory.createInstance("com.sun.star.frame.Desktop");
                if (Loader == null)
                {
                    Helpers.Reports.Log("Cannot instantiate com.sun.star.frame.Desktop");
                    throw new System.Exception("Cannot instantiate com.sun.star.frame.Desktop");
                }
            }
            catch (System.Exception e)
            {
                Helpers.Reports.Log("Failed creating component loader: " + e.ToString());
                throw new System.Exception(ResourceLibrary.GetString("ErrLibreOfficeNotFound"), e);
            }

            Helpers.Reports.Log("Created component loader");
        }


        private static string GetVersionFromRegistry()
        {
            // Cached after the first success. A failed lookup returns null without caching, so the
            // registry is read again the next time.
            if (_version != null)
                return _version;

            var path = GetPathFromRegistry();

            if (path == null)
                return null;

            var info = FileVersionInfo.GetVersionInfo(path);
            Helpers.Reports.Log("Found OpenOffice Version Info: " + info.FileVersion);
            _version = info.FileVersion;
            // Add processor architecture context because LibreOffice and OpenOffice 3 can be x64, but the host application can only ever be 32-bit and needs to know this
            if (Environment.Is64BitOperatingSystem && path.Contains(Environment.ExpandEnvironmentVariables(@"%ProgramW6432%\")))
                _version += " (x64)";
            else
                _version += " (x86)";

            // Example: "C:\Program Files\LibreOffice\program\soffice.exe" on 64-bit Windows
            // contains the expanded "C:\Program Files\" and gets " (x64)". A path under
            // "C:\Program Files (x86)\" has a space after "Program Files", does not match, and
            // gets " (x86)".
            return _version;
        }

        private static string GetPathFromRegistry()
        {
            if (_path != null)
                return _path;
            // The default value of CurVer names the versioned ProgID of the Calc document type.
            // The LibreOffice key is tried first and the opendocument one is the fallback.
            var openOfficeVersion =
                Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("LibreOffice.CalcDocument\\CurVer");
            // Get OpenOffice.org 3.2
            if (openOfficeVersion == null)
            {
                Helpers.Reports.Log("Could not find LibreOffice.CalcDocument\\CurVer in registry");
                openOfficeVersion = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("opendocument.CalcDocument\\CurVer");
                if (openOfficeVersion == null)
                {
                    Helpers.Reports.Log("Could not find opendocument.CalcDocument\\CurVer in registry");
                    return null;
                }
            }
            var openOfficePath = (string)openOfficeVersion.GetValue("");

            // The default value of that ProgID's StdFileEditing server key holds the office
            // executable path, whose file version GetVersionFromRegistry reads.
            openOfficeVersion = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(openOfficePath + @"\protocol\StdFileEditing\server");
            if (openOfficeVersion == null)
            {
                Helpers.Reports.Log(@"Could not find \protocol\StdFileEditing\server in registry");
                return null;
            }
            var officePath = (string)openOfficeVersion.GetValue("");
            Helpers.Reports.Log("Found Libre/OpenOffice path: " + officePath);
            // Only a found path is cached.
            _path = officePath;
            return officePath;
        }

        private static string GetLocationFromRegistry()
        {
            // Initialise calls this only after GetVersionFromRegistry has returned non-null, so
            // the cached path is there. The result is its folder.
            var officePath = GetPathFromRegistry();
            if (officePath == null)
                return null;
            return Path.GetDirectoryName(officePath);
        }

    }
}
