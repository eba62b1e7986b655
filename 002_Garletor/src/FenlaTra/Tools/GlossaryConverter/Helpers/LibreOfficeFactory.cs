/*
 * Locates an installed LibreOffice or OpenOffice through the Windows registry and opens one
 * process-wide UNO connection to it, exposing the Desktop's component loader as Loader. All state
 * is static: Initialise runs once unless forced, and reading LibreOfficeInstalled triggers it
 * lazily. Shutdown terminates the office Desktop when no documents are open and lets the next
 * Initialise run again. Registry results are cached in _path and _version, so even a forced
 * Initialise reuses them.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.uno;
using uno.util;
using System.IO;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
	public class LibreOfficeFactory
	{
		public LibreOfficeFactory() { }

		private static bool _initialised = false;
		private static XComponentContext _xComponentContext;
		private static XMultiServiceFactory _multiServiceFactory;
		public static XComponentLoader Loader { get; private set; }

		private static string _path;
		private static string _version;
		public static string NativeVersionString { get; set; }
		private static bool _libreOfficeInstalled;
		
		public static bool LibreOfficeInstalled
		{
			get
			{
				Initialise();
				return _libreOfficeInstalled;
			}
		}

		public static void Initialise()
		{
			Initialise(false);
		}

		public static void Initialise(bool force)
		{
			if (_initialised && !force)
			{
				return;
			}

			// _initialised is set before any check, so a disabled setting, a missing installation
			// or a failed start is remembered until Initialise(true) or Shutdown;
			// _libreOfficeInstalled only becomes true once CreateLibreOffice returns.
			_initialised = true;
			_libreOfficeInstalled = false;

			// If supress Libre Office, then get out of here.

			if (!ApplicationSettings.Instance.UseLibreOffice)
			{
				Reports.Log("Libre Office has been disabled.");
				return;
			}
	
			// If this fails (OpenOffice or LibreOffice not installed) just quit.

			NativeVersionString = GetVersionFromRegistry();
			// NativeVersionString is null only when the registry gives no executable path, since
			// the suffix added in GetVersionFromRegistry keeps it non-null otherwise.
			if (NativeVersionString == null)
			{
				return;
			}

			// Environment path

			string location = GetLocationFromRegistry();
			// The office program directory is set as UNO_PATH and appended to PATH for this
			// process only, and this must happen before CreateLibreOffice bootstraps.
			Environment.SetEnvironmentVariable("UNO_PATH", location, EnvironmentVariableTarget.Process);
			Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + location, EnvironmentVariableTarget.Process);

			try
			{
				CreateLibreOffice();
				_libreOfficeInstalled = true;
			}
			catch (Exception e)
			{
				Reports.Log("Failed to instantiate Libre/OpenOffice: "+e);
			}
		}		


		private static void CreateLibreOffice()
		{
			App.SplashText.SetJam(ResourceLibrary.GetString("SplashLoadingLibreOffice"));			

			try
			{
				// Bootstrap.bootstrap() connects to an office process, starting one if needed, and
				// its service manager is the factory for the Desktop below.
				_xComponentContext = Bootstrap.bootstrap();
				_multiServiceFactory = (XMultiServiceFactory)_xComponentContext.getServiceManager();


				if (_multiServiceFactory != null)
				{
					Reports.Log("Instantiated Open Office ");
				}

			}
			catch (Exception e)
			{
				Reports.Log("Failed instantiating Open Office: "+e);
				throw new Exception(ResourceLibrary.GetString("ErrLibreOfficeNotFound"), e);
			}

			// Each failure is logged and rethrown as the localized ErrLibreOfficeNotFound;
			// Initialise catches it and leaves LibreOfficeInstalled false.
			if (_multiServiceFactory == null)
			{
				Reports.Log("Failed instantiating Open Office service manager");
				throw new Exception(ResourceLibrary.GetString("ErrLibreOfficeNotFound"));
			}

			try
			{
				// The exception thrown for a null Loader is itself caught below and wrapped the
				// same way.
				Loader = (XComponentLoader)_multiServiceFactory.createInstance("com.sun.star.frame.Desktop");
				if (Loader == null)
				{
					Reports.Log("Cannot instantiate com.sun.star.frame.Desktop");
					throw new Exception("Cannot instantiate com.sun.star.frame.Desktop");
				}

			}
			catch (Exception e)
			{
				Reports.Log("Failed creating component loader: " + e);
				throw new Exception(ResourceLibrary.GetString("ErrLibreOfficeNotFound"),e);
			}
			Reports.Log("Created component loader");
		}



		public static void Shutdown()
		{
			// There is nothing to shut down if Initialise never ran or never reached the
			// bootstrap.
			if (!_initialised || _xComponentContext == null)
			{
				return;
			}

			try
			{
				// shutdown libre office if no documents are open.

				XDesktop xDesktop = (XDesktop)_xComponentContext.getServiceManager().createInstanceWithContext("com.sun.star.frame.Desktop", _xComponentContext);

				// The office is terminated only when it has no open components, so documents open
				// in it are left alone; any error here is ignored.
				if (!xDesktop.getComponents().createEnumeration().hasMoreElements())
				{
					xDesktop.terminate();
				}
			}
			catch
			{
			}

			_initialised = false;
		}

		public static void Close()
		{
			// Close does nothing currently.
		}

		// Check the registry for the version and path.
		private static string GetVersionFromRegistry()
		{
			// Cached after the first successful lookup; a null result is not cached, so the lookup
			// repeats until an install is found.
			if (_version != null)
			{
				return _version;
			}

			string path = GetPathFromRegistry();

			if (path == null)
			{
				return null;
			}

			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(path);

			Reports.Log("Found OpenOffice Version Info: " + fvi.FileVersion);

			_version = fvi.FileVersion;

			// On a 64-bit system a path under %ProgramW6432% gets " (x64)", and every other path
			// gets " (x86)".
			if (Environment.Is64BitOperatingSystem && path.Contains(Environment.ExpandEnvironmentVariables("%ProgramW6432%\\")))
			{
				_version += " (x64)";
			}
			else
			{
				_version += " (x86)";
			}


			return _version;
		}


		private static string GetPathFromRegistry()
		{
			if (_path != null)
			{
				return _path;
			}

			// The CurVer default value under the LibreOffice ProgID, or under the opendocument
			// ProgID as fallback, names the versioned Calc ProgID. That ProgID's
			// protocol\StdFileEditing\server default value holds the office executable path.
			RegistryKey key = Registry.ClassesRoot.OpenSubKey("LibreOffice.CalcDocument\\CurVer");
			if (key == null)
			{
				Reports.Log("Could not find LibreOffice.CalcDocument\\CurVer in registry");

				key = Registry.ClassesRoot.OpenSubKey("opendocument.CalcDocument\\CurVer");
				if (key == null)
				{
					Reports.Log("Could not find opendocument.CalcDocument\\CurVer in registry");
					return null;
				}
			}

			string regPath = (string)key.GetValue("");
			key = Registry.ClassesRoot.OpenSubKey(regPath + "\\protocol\\StdFileEditing\\server");
			if (key == null)
			{
				Reports.Log("Could not find \\protocol\\StdFileEditing\\server in registry");
				return null;
			}
			string path = (string)key.GetValue("");

			Reports.Log("Found Libre/OpenOffice path: " + path);

			_path = path;
			return path;
		}

		private static string GetLocationFromRegistry()
		{
			string path = GetPathFromRegistry();
			if (path == null)
			{
				return null;
			}
			// UNO_PATH and PATH take the directory holding that executable.
			return Path.GetDirectoryName(path);
		}
	}
}
