using System;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    // These are MS Excel interop calls, which are best kept inside their own classes. We don't want them mixing in with other code
    // We are looking to support MS Excel 2003 onwards, but there has been significant changes from 2003 to 2007, so we need to handle both.
    // ReSharper disable once InconsistentNaming
    public class MsExcelFactory
    {
        /// <summary>
        /// Detection runs at most once per process unless Initialise(true) is called; both version
        /// getters trigger it lazily.
        /// </summary>
        private static bool _initialised;
        private static bool _msExcel2007Installed;
        private static bool _msExcel2003Installed;

        public static bool MsExcel2007Installed
        {
            get
            {
                Initialise();
                return _msExcel2007Installed;
            }
        }
        public static bool MsExcel2003Installed
        {
            get
            {
                Initialise();
                return _msExcel2003Installed;
            }
        }

        // Gets or sets the native version string of the installed MS Excel, if detected.
        // The version string is in the following form - MajorVersion.MinorVersion.BuildVersion.RevisionNumber.
        public static string NativeVersionString { get; set; }

        public static void Initialise()
        {
            Initialise(false);
        }

        public static void Initialise(bool force)
        {
            // Forcing a rerun resets both flags, so a failed second attempt reports neither
            // version as installed.
            if (_initialised && !force) return;
            // Reset internal properties
            _msExcel2003Installed = false;
            _msExcel2007Installed = false;
            //Test to see if MS Excel is installed and what version we have.
            //It will either fail to launch, version 2003, or 2007
            if (!ApplicationSettings.Instance.UseLibreOffice)
            {
                try
                {
                    // Creating the COM object starts an Excel host process, so a failure here
                    // means no usable Excel and both flags stay false.
                    var applicationType =
                        Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")); // CLSID Excel Application
                    var excelApplication = (Excel.Application)Activator.CreateInstance(applicationType);
                    NativeVersionString = excelApplication.Version;
                    Reports.Log("Created Excel instance: " + excelApplication.Version);
                    // IsMsExcel2007 checks the version string to see if it is a 2007 or later version
                    _msExcel2007Installed = IsMsExcel2007();
                    // Exactly one flag is true after a successful launch; neither is true when
                    // launch failed or LibreOffice is enforced.
                    _msExcel2003Installed = !_msExcel2007Installed;

                    // Shut down the excel host process
                    excelApplication.Quit();
                    // Quit alone can leave the host process alive while the runtime wrapper still
                    // holds a reference, so the wrapper is released too.
                    Marshal.ReleaseComObject(excelApplication);
                }
                catch (Exception e)
                {
                    Reports.Log("Failed to instantiate MS Excel: " + e);
                }
            }
            // Set even after a failed launch, so a missing Excel is not retried on every property
            // read.
            _initialised = true;
        }

        private static bool IsMsExcel2007()
        {
            // Any unreadable version defaults to 2007 or later, so 2003 is reported only when a
            // major number below 12 is parsed.
            if (string.IsNullOrEmpty(NativeVersionString))
            {
                Reports.Log("There is no excel version available, assuming 2007 or later");
                return true;
            }

            var separatorIndex = NativeVersionString.IndexOf('.');
            if (separatorIndex == -1)
            {
                Reports.Log("Excel version not in format major.minor" + NativeVersionString + ", assuming 2007 or later");
                return true;
            }
            // Have to test if the excel version is 2007 or later
            var firstPart = NativeVersionString.Substring(0, separatorIndex);
            var version = -1;

            if (!int.TryParse(
                firstPart,
                out version))
            {
                Reports.Log("Failed parsing excel number " + NativeVersionString + ", assuming 2007 or later");
                return true;
            }

            // Only the major part counts: "11.0.8169.0" gives 11 and is 2003, while
            // "12.0.4518.1014" gives 12 and is 2007 or later.
            if (version < 12)
            {
                Reports.Log("Detected Excel 2003, version " + version);
                return false;
            }

            Reports.Log("Detected Excel 2007 or later, version " + version);
            return true;
        }
    }
}
