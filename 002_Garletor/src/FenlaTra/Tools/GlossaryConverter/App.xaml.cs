/*
 * Starts the converter by reading options from the command line, setting the UI locale, showing a
 * splash window, loading the selected theme and choosing between a batch run and the interactive
 * window. Arguments starting with '-' are options (-s: settings file, -d debug). Every other
 * argument is a file to convert, and the run counts as command-line only when at least one of
 * those files exists. In that case the main window is constructed with the files but not shown
 * here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Styles;

namespace Garletor.FenlaTra.Tools.GlossaryConverter
{
    public partial class App
    {
        public static bool CommandLineMode { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);  

            // Must run before the locale lookup below, because it points ConversionSettings at any
            // -s: file before calling Init.
            InitSettings(e.Args);
            var uiLocale = ConversionSettings.GetSetting(ConversionSettings.XpathUiLocale, "en");
            SetUiLocale(uiLocale);

            SplashText = new Toast();
            SplashText.SetJam(ResourceLibrary.GetString("LoadingSplash"));
            SplashText.Butter.Source = new BitmapImage(new Uri("pack://application:,,,/GlossaryConverter;component/Resources/images/icon.png"));
            SplashText.Butter.Stretch = System.Windows.Media.Stretch.None;
            SplashText.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            
            // Keeps the process alive while the splash is the only window, so hiding it does not
            // end the app.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (!ApplicationSettings.Instance.CommandLineMode)
            {
                SplashText.Show();
            }

            if (e.Args.Length > 0)
            {
                // Any argument starting with -d, in any case, turns on debug reporting; it also
                // starts with '-', so it is left out of the file list below.
                if (e.Args.Any(a => a.StartsWith("-d", StringComparison.CurrentCultureIgnoreCase)))
                {
                    Reports.DebugMode = true;
                }
            }

            // An XmlException raised while reading ApplicationSettings here is reported under
            // ErrSettingsXml, and startup goes on.
            try
            {
                if (ApplicationSettings.Instance.CommandLineMode)
                {
                    SplashText.SetJam("Loading Settings...");
                }
                Reports.Log("init app settings");
                var alwaysShowFieldsDialog = ApplicationSettings.Instance.AlwaysShowFieldsDialog;
            }
            catch (System.Xml.XmlException ex)
            {
                Reports.SettingsException(ex, "ErrSettingsXml");
            }

            var files = new List<string>();
            // Every argument not starting with '-' is a candidate file, e.g. {"-d", "in.csv"}
            // gives {"in.csv"}.
            var filesToConvert = e.Args.Where(a => !a.StartsWith("-")).ToList();
            try
            {
                Reports.Log("load themes");
                var theme = ApplicationSettings.Instance.SelectedUiTheme;
                var appDir = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\";
                LoadTheme(appDir);

                Reports.Log("validate files");
                files = ValidateFiles(filesToConvert);
            }
            catch (Exception ex)
            {
                // A failure in theme loading or validation is logged and reported and leaves files
                // as the empty list, which forces interactive mode below.
                Reports.Log(ex.ToString());
                Reports.Exception(ex);
            }

            // Only files that exist count: two file arguments with one missing still give one file
            // and a batch run.
            ApplicationSettings.Instance.CommandLineMode = files.Count > 0;

            if (ApplicationSettings.Instance.CommandLineMode)
            {
                Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Dialogs.MainWindow.CommandLineMode = true;
                SplashText.Hide();
                new MainWindow(files);
            }
            else
            {
                Reports.Log("interactive mode");
                var mainWindow = new MainWindow(files);
                // If ScreenHelper, given the 0.2 argument, judges the window's initial position
                // not enough on screen, the window moves to 20,20.
                if (!ScreenHelper.IsOnScreen((int)mainWindow.Left, (int)mainWindow.Top, (int)mainWindow.Width, (int)mainWindow.Height, 0.2))
                {
                    mainWindow.Left = mainWindow.Top = 20;
                }

                // Shutdown switches to main-window close only now, after MainWindow is set, so
                // closing this window ends the process.
                Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                Current.MainWindow = mainWindow;
                Reports.Log("open dialog");
                Upgrader.CleanupInstaller();
                SplashText.Hide();
                mainWindow.ShowDialog();
            }
        }

        private void InitSettings(string[] args)
        {
            string settingsPath = null;

            if (args.Length > 0)
            {
                if (args.Any(a => a.StartsWith("-s:", StringComparison.CurrentCultureIgnoreCase)))
                {
                    // Only the first -s: argument counts; Substring(3) drops the prefix, so "-s:
                    // my.xml" gives "my.xml" after Trim.
                    settingsPath = args.First(a => a.StartsWith("-s:", StringComparison.CurrentCultureIgnoreCase)).Substring(3).Trim();
                    ConversionSettings.SettingsFilePath = settingsPath;
                }
            }

            CommandLineMode = args.Length > 0 && args.Any(a => !a.StartsWith("-"));
            Reports.Log("Load settings from " + settingsPath);
            ConversionSettings.Init();
        }

        private bool LoadTheme(string basePath)
        {
            string theme = ApplicationSettings.Instance.SelectedUiTheme;
            // Themes sit in one folder per theme name under the application directory; if
            // ThemeElements.xaml is absent, Resources stays unchanged and false is returned.
            var themePath = basePath + "Themes\\" + theme + "\\";
            if (File.Exists(themePath + "ThemeElements.xaml"))
            {
                StyleReader.DiskStylePath = themePath;
                StyleReader.MergeDictionary(Resources, "ThemeElements");
                return true;
            }
            return false;
        }

        public static Toast SplashText { get; set; }

        private void SetUiLocale(string uiLocale)
        {
            // An empty locale leaves the thread culture as it is; an invalid one is reported as a
            // settings error instead of stopping startup.
            if (!string.IsNullOrEmpty(uiLocale))
            {
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(uiLocale);
                }
                catch (Exception ex)
                {
                    Reports.SettingsException(ex, "ErrSettingsUiLocale");
                }
            }
        }

        private static List<string> ValidateFiles(List<string> args)
        {
            var files = new List<string>();
            foreach (var arg in args)
            {
                // Each argument is trimmed and made absolute; a missing file is reported with
                // ErrFileNotFound and dropped, so callers get only existing full paths.
                if (File.Exists(arg.Trim()))
                {
                    string cur = arg.Trim();
                    cur = Path.GetFullPath(cur);

                    files.Add(cur);
                }
                else
                {
                    Reports.Error(string.Format(ResourceLibrary.GetString("ErrFileNotFound"), arg.Trim()));
                }
            }
            return files;
        }
    }
}
