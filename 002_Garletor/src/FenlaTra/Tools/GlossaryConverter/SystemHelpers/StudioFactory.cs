/*
 * Finds which Studio connector works by running bundled helper executables, newest first, each
 * asked to report its version through its exit code. Later commands go to the connector that
 * matches that version. AppVersion is -1 before the probe, 0 when no connector answered, and
 * otherwise the reported version. Each command starts the connector hidden, waits for it up to the
 * configured minutes, and returns its exit code.
 */
using System.IO;
using System.Reflection;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers
{
    public class StudioFactory
    {
        /// <summary>
        /// Public and writable, so setting it back to -1 makes the next AppInstalled read probe
        /// again.
        /// </summary>
        public static int AppVersion = -1;

        public static bool Initialised
        {
            get { return AppVersion != -1; }
        }

        public static bool AppInstalled
        {
            get
            {
                if (AppVersion == -1)
                {
                    if (!Helpers.ApplicationSettings.Instance.CommandLineMode)
                    {
                        Dialogs.Toast.Splash("SplashLoadingStudio");
                    }

                    if (AppVersion == -1)
                        InvokeStudio("FoundStudioVersion");

                    if (!Helpers.ApplicationSettings.Instance.CommandLineMode)
                    {
                        App.SplashText.Hide();
                    }
                }

                // A probe that found nothing leaves 0, so this is false.
                return (AppVersion > 0);
            }
        }

        public static bool AppAvailable
        {
            get { return (Helpers.ApplicationSettings.Instance.UseStudio && AppInstalled); }
        }

        public static int InvokeStudio(string args)
        {
            if (AppVersion < 0)
            {
                // Each probe keeps the exit code. A negative code, including -2 for a missing
                // file, moves on to the next older connector.
                AppVersion = InvokeStudio(@"connector\GarletorTmConverter2024.exe", "FoundStudioVersion");

                if (AppVersion < 0)
                    AppVersion = InvokeStudio(@"connector\GarletorTmConverter2022SR2.exe", "FoundStudioVersion");

                if (AppVersion < 0)
                    AppVersion = InvokeStudio(@"connector\GarletorTmConverter2022.exe", "FoundStudioVersion");
                if (AppVersion < 0)
                    AppVersion = InvokeStudio(@"connector\GarletorTmConverter2021.exe", "FoundStudioVersion");
                if (AppVersion < 0)
                    AppVersion = InvokeStudio(@"connector\GarletorTmConverter2019.exe", "FoundStudioVersion");
                if (AppVersion < 0)
                    AppVersion = InvokeStudio(@"connector\GarletorTmConverter2017.exe", "FoundStudioVersion");

                if (AppVersion < 0)
                {
                    // 0 is stored so later calls do not probe again. This call returns -101, and
                    // later commands reach the default case and return -102.
                    AppVersion = 0;
                    Helpers.Log.Error("Can't find any Studio connector");
                    return -101;
                }
            }



            // The probe request returns the cached version instead of running a connector a second
            // time.
            if (args == "FoundStudioVersion")
                return AppVersion;

            switch (AppVersion)
            {
                case 2017 : return InvokeStudio(@"connector\GarletorTmConverter2017.exe", args);
                case 2019 : return InvokeStudio(@"connector\GarletorTmConverter2019.exe", args);
                case 2021 : return InvokeStudio(@"connector\GarletorTmConverter2021.exe", args);
                case 2022: return InvokeStudio(@"connector\GarletorTmConverter2022.exe", args);

                // 20222 is the code matched to the 2022SR2 connector, the same one the probe tries
                // second.
                case 20222: return InvokeStudio(@"connector\GarletorTmConverter2022SR2.exe", args);

                case 2024: return InvokeStudio(@"connector\GarletorTmConverter2024.exe", args);

                default :
                    Helpers.Log.Error("Can't find connector for Studio version " + AppVersion);
                    return -102;
            }
        }

        public static int InvokeStudio(string exeFile, string args)
        {
            // Debug mode prefixes the arguments, e.g. "FoundStudioVersion" becomes
            // "*debug*FoundStudioVersion".
            if (Helpers.Reports.DebugMode)
                args = "*debug*" + args;

            // Relative connector paths are resolved against the folder of the running assembly.
            exeFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), exeFile);
            if (!File.Exists(exeFile))
            {
                Helpers.Log.Error("The required connector file does not exist: " + exeFile);
                return -2;
            }

            var proc = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    FileName = exeFile,
                    Arguments = args,
                    ErrorDialog = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                }
            };

            proc.Start();
            // Example: 5 minutes gives 300000 ms. A setting of 0 or less turns into -1, which
            // WaitForExit treats as no limit.
            var timeout = 60000 * Helpers.ApplicationSettings.Instance.SdltmWaitMinutes;
            if (timeout <= 0)
                timeout = -1;   // Infinite

            if (!proc.WaitForExit(timeout))
            {
                // After a timeout the process is killed and waited for again, because ExitCode can
                // only be read once the process has exited.
                proc.Kill();
                proc.WaitForExit();
            }

            return proc.ExitCode;
        }
    }
}
