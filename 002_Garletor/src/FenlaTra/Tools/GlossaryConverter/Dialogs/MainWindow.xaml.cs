/*
 * Runs the main window of a glossary converter. It sets up labels, tooltips, shortcuts and the
 * lists of input and output types. It takes files from the constructor, the open dialog or a
 * drag-and-drop and converts them on a BackgroundWorker. While that worker exists, UI requests
 * from the conversion are passed to the UI thread through ReportProgress, and waiting requests are
 * tracked in a locked stack. Converter progress events go to the static ProgressReporter, which is
 * either this window or a separate ProgressWindow. When a run completes, the worker is torn down
 * and the buttons are enabled again; in command-line mode the application then shuts down.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Diagnostics;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    public partial class MainWindow : IProgressReporter
    {
        /// <summary>
        /// Set from the converter's ProgressDone event and reset to 0 before each run, then passed
        /// to EndProgress when the worker completes; it stays 0 if ProgressDone never fires.
        /// </summary>
        private int _successCounter;
        private Coordinator _coordinator;
        /// <summary>
        /// Comma-separated list of the allowed extensions, built once by InitFileTypes and shown
        /// only when none of the files given at startup is accepted.
        /// </summary>
        private string _validFileTypes;
        /// <summary>
        /// Set just before a scheduled restart, after the settings were already saved, so
        /// MainWindow_Closing does not save them a second time.
        /// </summary>
        private bool _skipSaveOnExit;
        /// <summary>
        /// Non-null only while a conversion runs: created in ProcessFilesInBackground and nulled in
        /// the completed handler. Several methods treat it as the busy flag: new runs are refused,
        /// Exit cancels instead of quitting, and ProcessUiItem routes items through ReportProgress.
        /// </summary>
        private BackgroundWorker _workerThread;
        /// <summary>
        /// UI items the worker is waiting on; pushed on the worker thread and popped on the UI
        /// thread, so every access locks on the stack itself.
        /// </summary>
        private Stack<UiHandlerItem> _runningUiActions = new Stack<UiHandlerItem>();
        private UiHandler _uiHandler;
        /// <summary>
        /// Starts as an unshown instance so the IsLoaded checks on mouse leave and right-button up
        /// work before the first toast; Button_MouseDown replaces it each time.
        /// </summary>
        private Toast _toast = new Toast();
        /// <summary>
        /// Tooltip text of the border under the mouse, set on enter and cleared on leave; a
        /// right-click shows it in a toast only while it is non-null.
        /// </summary>
        private string _currentToolTip;

        /// <summary>
        /// The commands are static, so InitShortcuts adds its gestures to shared objects; each
        /// constructed window adds them again.
        /// </summary>
        public static RoutedCommand SettingsCommand = new RoutedCommand();
        public static RoutedCommand FieldsCommand = new RoutedCommand();
        public static RoutedCommand FormatsCommand = new RoutedCommand();
        public static RoutedCommand HelpCommand = new RoutedCommand();
        public static RoutedCommand ExitCommand = new RoutedCommand();
        public static RoutedCommand OpenFilesCommand = new RoutedCommand();
        public static RoutedCommand ShowConfigCommand = new RoutedCommand();
        public static bool HasBeenLoaded = false;
        /// <summary>
        /// Separate from ApplicationSettings.Instance.CommandLineMode, which the constructor reads;
        /// this static flag is what RunImmediately and the completion handler check before shutting
        /// the application down.
        /// </summary>
        public static bool CommandLineMode = false;


        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed window;
        /// QuickChooseOutput goes through it.
        /// </summary>
        private static MainWindow _instance;
        private static IProgressReporter _progressReporter;

        public static MainWindow Instance
        {
            get => _instance;
            private set => _instance = value;
        }

        /// <summary>
        /// Empty implementation to be used before the UI is fully initialized, if necessary.
        /// </summary>
        public static IProgressReporter ProgressReporter
        {
            // While nothing is assigned, every read returns a new DummyProgressReporter, so
            // nothing set through it is kept between calls.
            get => _progressReporter == null ? new DummyProgressReporter() : _progressReporter;
            set => _progressReporter = value;
        }

        /// <summary>
        /// An empty list makes this window the progress reporter. Otherwise a ProgressWindow
        /// reports progress and conversion starts before the constructor returns. The list must not
        /// be null, since its Count is read.
        /// </summary>
        public MainWindow(List<string> files)
        {
            this.InitializeComponent();

            MainWindow.Instance = this;

            // In command-line mode the version label, the update check and the Loaded handler are
            // skipped, so panelOptions.InitOptions then runs only through RefreshStrings.
            if (!ApplicationSettings.Instance.CommandLineMode)
            {
                this.InitVersion();
                this.Loaded += MainWindow_Loaded;

                // The LED image and hand cursor are shown only when an update is found. The
                // lblVersion mouse handlers test the LED's visibility to decide whether a click
                // opens the update dialog.
                this.imgLedVersion.Visibility = Visibility.Collapsed;
                this.lblVersion.Cursor = null;
                Reports.Log("CheckForUpdate");
                string newer;

                // The short-circuit keeps VersionChecker from being called at all when update
                // checks are turned off.
                if (ApplicationSettings.Instance.CheckForUpdates && VersionChecker.UpdateAvailable(out newer))
                {
                    this.lblVersion.Content = ResourceLibrary.GetString("LabelUpdateAvailable");
                    this.imgLedVersion.Visibility = Visibility.Visible;
                    lblVersion.Cursor = Cursors.Hand;
                }
            }
            // Both are created before the try block because InitEvents and InitFileTypes read
            // _coordinator.
            _uiHandler = new UiHandler();
            _coordinator = new Coordinator();

            // Each step is logged before it runs, so the log shows where startup stopped. An
            // exception is reported and construction goes on, which can leave later steps such as
            // the file type labels unset.
            try
            {
                Reports.Log("InitEvents");
                this.InitEvents();
                Reports.Log("InitShortcuts");
                this.InitShortcuts();
                Reports.Log("InitToolTips");
                this.InitToolTips();
                Reports.Log("InitLabels");
                this.InitLabels();
                Reports.Log("InitFileTypes");
                this.InitFileTypes();

                Reports.Log("RestoreWindowPosition");
                ApplicationSettings.Instance.RestoreWindowPosition("MainWindow", this);
                Closing += this.MainWindow_Closing;

                Reports.Log("DisplayInFileTypes");
                this.DisplayInFileTypes();
                Reports.Log("DisplayOutFileTypes");
                this.DisplayOutFileTypes();
                Reports.Log("DisplayOptions");
                this.panelOptions.UpdateOptions();

                // Only an enabled but missing FenlaTra, outside command-line mode, produces a
                // message to the user; the other cases are just logged.
                if (!ApplicationSettings.Instance.UseFenlatra)
                {
                    Reports.Log("FenlaTra has been disabled.");
                }
                else if (!FenlaTraFactory.AppInstalled && !ApplicationSettings.Instance.CommandLineMode)
                {
                    Reports.Info(ResourceLibrary.GetString("ErrFenlaTraNotFound"));
                }

                if (!ApplicationSettings.Instance.UseStudio)
                {
                    Reports.Log("Studio has been disabled.");
                }
                if (!ApplicationSettings.Instance.UseLibreOffice)
                {
                    Reports.Log("Libre Office has been disabled.");
                }
            }
            catch (Exception exception)
            {
                Reports.Exception(exception);
            }

            // On the immediate-run path the window's own progress bar is not used, because the
            // ProgressWindow receives all progress calls.
            if (files.Count == 0)
            {
                ProgressReporter = this;
            }
            else
            {
                ProgressReporter = new ProgressWindow();
                var progressionWindow = ProgressReporter as ProgressWindow;
                progressionWindow.Show();
                this.RunImmediately(files);
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.panelOptions.InitOptions();
        }

        /// <summary>
        /// Re-applies localised labels, tooltips and options. InitVersion puts the assembly version
        /// back into lblVersion, replacing any update-available text.
        /// </summary>
        public void RefreshStrings()
        {
            this.InitLabels();
            this.InitToolTips();
            this.InitVersion();
            this.panelOptions.InitOptions();
        }

        /// <summary>
        /// Save window positions in application settings
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // LibreOffice is shut down on every close, including after a restart, when the
            // settings save below is skipped.
            LibreOfficeFactory.Shutdown();
            if (!this._skipSaveOnExit)
            {
                ApplicationSettings.Instance.SaveWindow("MainWindow", this);
                // Saves to the default path here, while the restart path in
                // Settings_MouseLeftButtonUp calls the parameterless Save.
                ApplicationSettings.Instance.Save(ConversionSettings.GetDefaultPath());
            }
        }

        /// <summary>
        /// All four converter events end up on the static ProgressReporter, so progress goes to
        /// whichever reporter is current when they fire.
        /// </summary>
        private void InitEvents()
        {
            this._coordinator.GetConverter().StartProgress += this._converter_StartProgress;
            this._coordinator.GetConverter().InitProgressCount += this._converter_InitProgressCount;
            this._coordinator.GetConverter().Progress += this._converter_Progress;
            this._coordinator.GetConverter().ProgressDone += this._converter_ProgressDone;
        }

        /// <summary>
        /// Joins the coordinator's extensions with ", ". For example, ".sdltb" and ".tbx" give
        /// ".sdltb, .tbx"; the separator is added only once the string is non-empty.
        /// </summary>
        private void InitFileTypes()
        {
            this._validFileTypes = "";

            foreach (string extension in this._coordinator.GetAllowedExtensions())
            {
                if (this._validFileTypes != "")
                {
                    this._validFileTypes += ", ";
                }

                this._validFileTypes += extension;
            }
        }

        /// <summary>
        /// Alt+O and Ctrl+Alt+O both run FormatsCommand. Output_MouseLeftButtonUp tests for
        /// Control, so the second gesture opens the quick output chooser instead of the settings
        /// dialog.
        /// </summary>
        private void InitShortcuts()
        {
            SettingsCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Alt));
            FieldsCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Alt));
            FormatsCommand.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Alt));
            FormatsCommand.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Alt | ModifierKeys.Control));
            HelpCommand.InputGestures.Add(new KeyGesture(Key.H, ModifierKeys.Alt));
            HelpCommand.InputGestures.Add(new KeyGesture(Key.F1));
            ExitCommand.InputGestures.Add(new KeyGesture(Key.X, ModifierKeys.Alt));
            OpenFilesCommand.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Alt));
            ShowConfigCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Alt | ModifierKeys.Control));
        }

        private void InitLabels()
        {
            ResourceLibrary.Localise(this.Labmain_settings);
            ResourceLibrary.Localise(this.Labmain_fields);
            ResourceLibrary.Localise(this.Labmain_flags);
            ResourceLibrary.Localise(this.Labmain_help);
            ResourceLibrary.Localise(this.lblExitCancel);
            ResourceLibrary.Localise(this.Labmain_out);
            ResourceLibrary.Localise(this.lblIn);
        }

        private void InitToolTips()
        {
            // Label_MouseEnter later reads each border's tooltip back as a ToolTip whose Content
            // is a TextBlock, so these elements rely on that shape.
            Reports.SetToolTip(btnExit, ResourceLibrary.GetString("TtMainExit"), 2000);
            Reports.SetToolTip(btnHelp, ResourceLibrary.GetString("TtMainHelp"), 2000);
            Reports.SetToolTip(btnInput, ResourceLibrary.GetString("TtMainInput"), 2000);
            Reports.SetToolTip(panelOutput, ResourceLibrary.GetString("TtMainOutput"), 2000);
            Reports.SetToolTip(btnSettings, ResourceLibrary.GetString("TtMainSettings"), 2000);
            Reports.SetToolTip(panelTitle, ResourceLibrary.GetString("TtMainTitle"), 2000);
            Reports.SetToolTip(panelFlags, ResourceLibrary.GetString("TtMainFlags"), 2000);
            Reports.SetToolTip(btnFields, ResourceLibrary.GetString("TtMainFields"), 2000);
        }
        
        /// <summary>
        /// update the version shown in the version label.
        /// </summary>
        private void InitVersion()
        {
            // Shows the executing assembly's Version object; it overwrites any update-available
            // text set in the constructor.
            lblVersion.Content = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Called from RunInBackground, so it sets the worker thread's UI culture for resources
        /// looked up during conversion. A null or empty setting changes nothing, and an invalid
        /// culture name is reported without changing the culture.
        /// </summary>
        private void SetUiLocale()
        {
            string uiCulture = Helpers.ConversionSettings.GetSetting(ConversionSettings.XpathUiLocale, null);

            if (!String.IsNullOrEmpty(uiCulture))
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture =
                        CultureInfo.CreateSpecificCulture(uiCulture);
                }
                catch (Exception e)
                {
                    Reports.SettingsException(e, "ErrSettingsUiLocale");
                }
            }
        }

        /// <summary>
        /// Shows the default output format first, then at most three other targets after
        /// deduplication with FormatMapTargetComparer. For example, five other targets give four
        /// lines plus "  . . .".
        /// </summary>
        private void DisplayOutFileTypes()
        {
            var settings = ApplicationSettings.Instance;

            var extensions = GetExtensionDisplay(settings.DefaultOutputFilter);

            var others =
                    (settings.DefaultOutputFilter == null ? settings.FormatMaps :
                      settings.FormatMaps.Where(m => m.Target != settings.DefaultOutputFilter.Name)).Distinct(new FormatMapTargetComparer()).ToList()
                      ;

            for (int i = 0; i < 3; i++)
            {
                if (others.Count > i)
                {
                    // First throws if no output filter has the mapped target's name.
                    extensions += "\n" + GetExtensionDisplay(settings.OutputFilters.First(f => f.Name == others[i].Target));
                }
            }
            if (others.Count > 3) extensions += "\n  . . .";
            this.lblOutFileTypes.Content = extensions;
        }

        private string GetExtensionDisplay(IFilter filter)
        {
            // "???" marks that no default output filter is set.
            if (filter == null) return "???";
            string display = filter.WriteType.Extension;
            // The two TBX filters are shown as tbx2 and tbx3, whatever extension their WriteType
            // carries.
            if (filter is TbxFilter)
            {
                display = "tbx2";
            }
            else if (filter is TbxV3Filter)
            {
                display = "tbx3";
            }
            return display;
        }

        /// <summary>
        /// sdltb is always listed; sdltm and ods depend on the filter names. The list is then
        /// padded to three entries with xls(x) and tbx. For example, neither match gives sdltb,
        /// xls(x), tbx; only the Libre match gives sdltb, ods, xls(x); both give sdltb, sdltm, ods.
        /// A final ". . ." is always added.
        /// </summary>
        private void DisplayInFileTypes()
        {
            var extensions = new List<string>();

            extensions.Add("sdltb");

            if (ApplicationSettings.Instance.AllFilters.Any(f => f.Name.Contains("GARLETOR Translation Memory")))
            {
                extensions.Add("sdltm");
            }

            if (ApplicationSettings.Instance.AllFilters.Any(f => f.Name.Contains("Libre")))
            {
                extensions.Add("ods");
            }

            if (extensions.Count < 3)
            {
                extensions.Add("xls(x)");
            }

            if (extensions.Count < 3)
            {
                extensions.Add("tbx");
            }
            extensions.Add(". . .");

            var sb = new StringBuilder();
            foreach (string extension in extensions)
            {
                if (sb.Length > 0) sb.Append(Environment.NewLine);
                sb.Append(extension);
            }
            this.lblInFileTypes.Content = sb.ToString();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.PaintBackground("MainWindowBackgroundBrush");
            // Reports gets this window as its owner once the window is loaded.
            MainWindow.HasBeenLoaded = true;
            Reports.Owner = new WindowWrapper(this);
        }

        /// <param name="files">List of files</param>
        private void RunImmediately(List<string> files)
        {
            // Only files whose extension passes ValidFile go on; the others are dropped without a
            // message as long as at least one file is accepted.
            List<string> validFiles = files.FindAll(this.ValidFile);

            if (validFiles.Count == 0)
            {
                // No conversion starts when none of the given files has an allowed extension. The
                // message lists the accepted types instead; on the command line it is logged and
                // the program ends, as it does after a conversion.
                Reports.Info(ResourceLibrary.GetString("ErrInvalidFileType") + "\n" + this._validFileTypes);
                if (CommandLineMode) { System.Windows.Application.Current.Shutdown(); }
                return;
            }
            this.ProcessFilesInBackground(validFiles);
        }

        /// <param name="files">List of files</param>
        private void ProcessFilesInBackground(List<string> files)
        {
            // A request that arrives while a run is going is ignored silently, so files dropped or
            // chosen during a conversion are not queued.
            if (this._workerThread != null)
            {
                return;
            }
            this.btnSettings.IsEnabled = false;
            this.btnHelp.IsEnabled = false;
            // The exit label turns into a cancel label for the run; Exit_MouseLeftButtonUp and
            // EndProgress set it back to "main_exit".
            this.lblExitCancel.Content = ResourceLibrary.GetString("main_cancel");

            if (this._workerThread == null)
            {
                this._workerThread = new BackgroundWorker();
            }
            // For this window InitProgress makes the window 38 pixels taller to show the progress
            // bar.
            ProgressReporter.InitProgress();
            this._successCounter = 0;

            // Handlers are attached for each run and removed in the completed handler, matching
            // the new BackgroundWorker created for each run.
            this._workerThread.DoWork += this.RunInBackground;
            this._workerThread.RunWorkerCompleted += this._workerThread_RunWorkerCompleted;
            this._workerThread.WorkerReportsProgress = true;
            this._workerThread.ProgressChanged += this._workerThread_ProgressChanged;
            this._workerThread.RunWorkerAsync(files);
        }

        private void RunInBackground(object sender, DoWorkEventArgs e)
        {
            this.SetUiLocale();
            var files = (List<string>)e.Argument;
            try
            {
                // The log sits next to the first file, for example "terms.sdltb" logs to
                // "terms.sdltb.log". files[0] needs a non-empty list, which RunImmediately and
                // Window_Drop check before calling.
                Log.Init(files[0] + ".log");
                this._coordinator.ProcessFiles(files);
            }
            catch (Exception exc)
            {
                Log.Info(exc.ToString(), true);
                // Rethrowing ends the work with the error; the BackgroundWorker passes it to the
                // completed handler, which runs its cleanup either way.
                throw;
            }
        }

        private void _workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reports the count from the last ProgressDone event, or 0 if none arrived.
            ProgressReporter.EndProgress(this._successCounter);
            this._workerThread.DoWork -= this.RunInBackground;
            this._workerThread.ProgressChanged -= this._workerThread_ProgressChanged;
            this._workerThread.RunWorkerCompleted -= this._workerThread_RunWorkerCompleted;
            this._workerThread.Dispose();
            // Clearing the field ends the busy state: ProcessUiItem handles items directly again,
            // and Exit quits instead of cancelling.
            this._workerThread = null;
            this.btnSettings.IsEnabled = true;
            this.btnHelp.IsEnabled = true;

            if (CommandLineMode) { System.Windows.Application.Current.Shutdown(); }
        }

        /// <summary>
        /// MouseUp on version label. When update is available and user leftclicks the label, the update dialog opens.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void lblVersion_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks do nothing unless the constructor found an update and showed the LED.
            if (imgLedVersion.Visibility == Visibility.Collapsed) return;
            VersionChecker.CheckForUpdate();
        }
        /// <summary>
        /// MouseDown on version label. Prevents it from moving the window when clicked while version update is available.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void lblVersion_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps it from reaching the window's MouseDown handler,
            // which would start DragMove instead of letting the click open the update dialog.
            if (imgLedVersion.Visibility == Visibility.Visible)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The left button drags the window. Other buttons go to Button_MouseDown while a tooltip
        /// text is current, and that method acts only on the right button.
        /// </summary>
        private void MainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }

            else if (_currentToolTip != null)
            {
                Button_MouseDown(sender, e);
            }
        }

        /// <summary>
        /// These handlers are meant for Border elements; for any other sender the as-cast yields
        /// null and setting Background throws.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = (SolidColorBrush)Resources["PaleBaseColourBrush"];
            Label_MouseEnter(sender, e);
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = (SolidColorBrush)Resources["LightBaseColourBrush"];
            Label_MouseLeave(sender, e);
        }

        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            var senderBorder = sender as Border;
             // Expects a ToolTip whose Content is a TextBlock; any other tooltip shape throws
             // here.
             _currentToolTip = ((senderBorder.ToolTip as ToolTip).Content as TextBlock).Text;
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
             // Leaving the element clears the text and closes any toast still shown, so a toast
             // does not outlive the hover.
             _currentToolTip = null;
            if (_toast.IsLoaded)
            {
               _toast.Close();
            }
        }

        private void Panel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
            else
            {
                Button_MouseDown(sender, e);
            }
            // Marking it handled stops the window's own MouseDown handler from running DragMove a
            // second time.
            e.Handled = true;
        }

        /// <summary>
        /// A right-click shows the current tooltip text in a new toast placed 15 pixels right of
        /// and below the cursor. Other buttons only mark the event handled.
        /// </summary>
        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                if (_currentToolTip != null)
                {
                    _toast = new Toast();
                    _toast.Jam.Text = _currentToolTip;
                    int x, y;
                    ScreenHelper.GetWPFCursorPos(out x, out y, sender as Visual);
                    _toast.Left = x + 15;
                    _toast.Top = y + 15;
                    _toast.Show();
                }
            }
            e.Handled = true;
        }

        private void btn_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_toast.IsLoaded)
            {
                _toast.Close();
            }
        }

        /// <summary>
        /// When idle, or after a cancel was already requested, this quits. During a run the first
        /// use only sets Coordinator.Cancelled, paints the reject colour and relabels the button,
        /// so a second use quits.
        /// </summary>
        private void Exit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this._workerThread == null || Coordinator.Cancelled)
            {
                System.Windows.Application.Current.Shutdown();
            }
            else {
                Coordinator.Cancelled = true;
                this.PaintBackground("MainWindowRejectBrush");
                this.lblExitCancel.Content = ResourceLibrary.GetString("main_exit");
            }
        }

        private void Help_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Man.ShowHelp("ConvertingFiles");
        }

        private void Input_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenFilesCommandExecuted(null, null);
        }

        private void Output_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The Formats tab is preselected even on the Ctrl path, so the next time settings open
            // they start on that tab.
            ApplicationSettings.Instance.SettingsPage = "TabFormats";

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                QuickChooseOutput();
            }
            else
            {
                this.Settings_MouseLeftButtonUp(sender, e);
            }
        }

        private void Fields_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ApplicationSettings.Instance.SettingsPage = "TabFields";
            this.Settings_MouseLeftButtonUp(sender, e);
        }

        /// <summary>
        /// The modal settings dialog either schedules a restart or returns. After it returns, both
        /// file type lists and the options panel are redrawn to reflect changed settings.
        /// </summary>
        private void Settings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Settings sf = new Settings
            {
                Owner = this
            };
            sf.ShowDialog();
            if (sf.RestartScheduled)
            {
                // The window and settings are saved first and _skipSaveOnExit is set, so the
                // Closing handler does not save again. Then a new process of the same executable
                // is started and this one shuts down.
                ApplicationSettings.Instance.SaveWindow("MainWindow", this);
                ApplicationSettings.Instance.Save();
                _skipSaveOnExit = true;
                Process.Start(System.Windows.Application.ResourceAssembly.Location);
                System.Windows.Application.Current.Shutdown();
            }
            this.DisplayInFileTypes();
            this.DisplayOutFileTypes();
            this.panelOptions.UpdateOptions();
        }

        /// <summary>
        /// Offers every output filter in a select dialog. The four Stuff entries are read by the UI
        /// handler in this order, so their order is kept.
        /// </summary>
        private void QuickChooseOutput()
        {
            var choosables = new List<IFilter>(ApplicationSettings.Instance.OutputFilters);
            UiHandlerItem dlgHandler = new UiHandlerItem("SelectItemDialog", choosables, true);
            dlgHandler.Stuff.Add(ApplicationSettings.Instance.DefaultOutputFilterName);
            dlgHandler.Stuff.Add("TitleDefaultOutput");
            dlgHandler.Stuff.Add("TitleDefaultOutput");
            dlgHandler.Stuff.Add(null);
            // With no run going, ProcessUiItem hands the item straight to the UiHandler, and
            // Result is read right after.
            Instance.ProcessUiItem(dlgHandler);
            if (dlgHandler.Result != null)
            {
                // The chosen name is matched against AllFilters with First, which throws if no
                // filter has that name.
                ApplicationSettings.Instance.DefaultOutputFilter = ApplicationSettings.Instance.AllFilters.First(f => f.Name == dlgHandler.Result.ToString());
                DisplayInFileTypes();
                DisplayOutFileTypes();
                panelOptions.UpdateOptions();
            }
        }

        /// <summary>
        /// The command handlers pass null sender and event args; the called mouse handlers do not
        /// read them.
        /// </summary>
        public void HelpCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Help_MouseLeftButtonUp(null,null);
        }

        public void ExitCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Exit_MouseLeftButtonUp(null, null);
        }

        public void SettingsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Settings_MouseLeftButtonUp(null, null);
        }

        public void FieldsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Fields_MouseLeftButtonUp(null, null);
        }

        public void FormatsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Output_MouseLeftButtonUp(null, null);
        }

        /// <summary>
        /// Builds one filter entry from every read type of every filter. For example, types sdltb
        /// and tbx give "Supported glossary files (*.sdltb;*.tbx)|*.sdltb;*.tbx". Chosen files are
        /// not checked with ValidFile before processing.
        /// </summary>
        public void OpenFilesCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            StringBuilder filesSB = new StringBuilder();
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            foreach (var filter in ApplicationSettings.Instance.AllFilters)
            {
                foreach (FileType fileType in filter.ReadTypes) {
                    if (filesSB.Length > 0) filesSB.Append(String.Format(";"));
                    filesSB.Append(String.Format("*.{0}", fileType.Extension));
                }
            }
            dlg.Multiselect = true;
            dlg.Filter = String.Format("Supported glossary files ({0})|{0}", filesSB.ToString());
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                List<string> files = new List<string>(dlg.FileNames);
                this.ProcessFilesInBackground(files);
            }
        }

        public void ShowConfigCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The exception carries only a message; the exception window is used here to show
            // setup information.
            ExceptionWindow messageWindow = new ExceptionWindow(new Exception("No error - Press Ctrl+Alt+D to see setup information"), "Setup info");
            messageWindow.ShowDialog();
        }

        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void Window_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Check for valid file types.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop, false))
            {
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                // Only the first dropped path decides: a valid first path accepts the drop and
                // returns, and an invalid one breaks out to the reject branch.
                foreach (string path in files)
                {
                    if (!this.ValidFile(path))
                    {
                        break;
                    }
                    this.PaintBackground("MainWindowAcceptBrush");

                    e.Effects = System.Windows.DragDropEffects.All;
                    return;
                }
            }
            // The file is invalid, so reject it.
            this.PaintBackground("MainWindowRejectBrush");
            e.Effects = System.Windows.DragDropEffects.None;
            e.Handled = true;
        }

        /// <param name="path">File path</param>
        private bool ValidFile(string path)
        {
            // Matching is case-insensitive only on the file side. For example, "Terms.TBX" yields
            // ".tbx", so the allowed list must hold lowercase extensions with a leading dot.
            List<string> allowableExtensions = this._coordinator.GetAllowedExtensions();

            string fileExtension = Path.GetExtension(path).ToLower();
            return allowableExtensions.Find((string extension) => { return extension == fileExtension; }) != null;
        }

        private void Window_Drop(object sender, System.Windows.DragEventArgs e)
        {
             // Every dropped path is checked again here; if none is valid, nothing starts and no
             // message is shown.
             List<string> validFiles = new List<string>(Array.FindAll((string[])e.Data.GetData(System.Windows.DataFormats.FileDrop), this.ValidFile));
            if (validFiles.Count > 0)
            {
                this.ProcessFilesInBackground(validFiles);
            }
        }

        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void Window_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            this.PaintBackground("MainWindowBackgroundBrush");
        }

        /// <summary>
        /// This allows a calling method to pass a UiItem which will either be handled
        /// directly, or passed to the main UI thread.
        /// </summary>
        public void ProcessUiItem(UiHandlerItem item)
        {
            // The direct path is also taken when no run is going, as in QuickChooseOutput.
            if (this._workerThread == null)
            {
                this._uiHandler.ProcessItem(item);
            }
            else
            {
                if (item.Wait)
                {
                    lock (this._runningUiActions)
                    {
                        this._runningUiActions.Push(item);
                    }
                }
                this._workerThread.ReportProgress(0, item);
                if (item.Wait)
                {
                    while (this.IsUiActionPending(item))
                    {
                        // Keeps pumping messages while polling, instead of blocking, until
                        // IsUiActionPending turns false.
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
            }
        }

        private bool IsUiActionPending(UiHandlerItem item)
        {
            lock (this._runningUiActions)
            {
                return this._runningUiActions.Contains(item);
            }
        }

        /// <summary>
        /// Runs on the UI thread through the BackgroundWorker's progress event.
        /// </summary>
        private void _workerThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var item = (UiHandlerItem)e.UserState;
            try
            { 
                this._uiHandler.ProcessItem(item);
            } 
            catch
            {}
            finally
            {
                // This pops one item for each waiting item handled, even if the handler throws.
                // Any exception from the handler is swallowed, so a failing item does not stop
                // the run.
                if (item.Wait)
                {
                    lock (this._runningUiActions)
                    {
                        this._runningUiActions.Pop();
                    }
                }
            }
        }

        private void _converter_Progress(int value)
        {
            // Converter progress is forwarded to whichever reporter is current rather than to this
            // window's bar directly.
            ProgressReporter.SetProgressValue(value);
        }

        private void _converter_StartProgress(string fileName)
        {
            ProgressReporter.SetProgressMessage(fileName + "...");
        }

        /// <summary>
        /// The file name message is set again before the new maximum.
        /// </summary>
        private void _converter_InitProgressCount(string fileName, int max)
        {
            ProgressReporter.SetProgressMessage(fileName + "...");
            ProgressReporter.SetProgressMax(max);
        }

        private void _converter_ProgressDone(int value)
        {
            // Holds the value reported by the converter, which the completion handler passes to
            // EndProgress.
            this._successCounter = value;
        }

        public void InitProgress()
        {
            this.ctlProgress.ParentWindow = this;
            this.ctlProgress.InitProgress();
            // The 38 pixels added here make room for the progress bar; EndProgress takes the bar's
            // ActualHeight back off.
            this.Height += 38;
            this.ctlProgress.Visibility = Visibility.Visible;
            this.ctlProgress.SetProgressIndeterminate(false);
        }

        public void EndProgress(int successfulFiles)
        {
            this.PaintBackground("MainWindowBackgroundBrush");
            this.lblExitCancel.Content = ResourceLibrary.GetString("main_exit");
            this.ctlProgress.EndProgress(successfulFiles);
            // 150 one-millisecond sleeps with message pumping, then a one-second sleep, keep the
            // finished bar visible for at least about 1.15 seconds while the UI thread is blocked.
            for (var i = 0; i < 150; i++) { Thread.Sleep(1); System.Windows.Forms.Application.DoEvents(); }
            Thread.Sleep(1000);
            this.Height -= this.ctlProgress.ActualHeight;
            this.ctlProgress.Visibility = Visibility.Collapsed;
            Title = "Glossary Converter";
            this.SetProgressMessage("");
            // Resets the value through the static reporter, which on this path is this window.
            ProgressReporter.SetProgressValue(0);
        }

        public int GetProgressMax()
        {
            return this.ctlProgress.GetProgressMax();
        }

        public void SetProgressValue(int val)
        {
            this.ctlProgress.SetProgressValue(val);
        }

        public void SetProgressMax(int val)
        {
            this.ctlProgress.SetProgressMax(val);
        }

        public void SetProgressMessage(string val)
        {
            this.ctlProgress.SetProgressMessage(val);
        }

        public void SetProgressIndeterminate(bool value)
        {
            this.ctlProgress.SetProgressIndeterminate(value);
        }

        /// <summary>
        /// The same brush fills the background and the border, so the whole frame shows the accept,
        /// reject or normal colour.
        /// </summary>
        private void PaintBackground(string resourceName)
        {
            this.MainBorder.Background = (SolidColorBrush)Resources[resourceName];
            this.MainBorder.BorderBrush = (SolidColorBrush)Resources[resourceName];
        }

         private void Window_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The title panel is darkened while the window has keyboard focus and greyed when
            // focus leaves.
            this.panelTitle.Background = (SolidColorBrush)Resources["DarkBaseColourBrush"];
        }

        private void Window_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            this.panelTitle.Background = (SolidColorBrush)Resources["BaseGrayedBrushed"];
        }
    }
}
