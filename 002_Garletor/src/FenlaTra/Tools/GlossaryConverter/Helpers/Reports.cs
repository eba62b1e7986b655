/*
 * Central place for user messages, exception reports, debug logging, tooltips and simple timing.
 * In command-line mode, messages and exceptions go to Helpers.Log. Otherwise they are wrapped in a
 * UiHandlerItem and passed to MainWindow.ProcessUiItem, with a direct message box as fallback when
 * no main window exists. Debug output goes either to an in-memory capture or to a file in the
 * temporary folder. All state is static and shared by the whole application.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using Garletor.FenlaTra.Tools.GlossaryConverter;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Collections.Generic;
using System.Diagnostics;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    class Reports
    {
        /// <summary>
        /// Named stopwatches; repeated StartWatch calls on one name resume the same stopwatch, so
        /// times add up until InitPerformance clears them.
        /// </summary>
        static Dictionary<string, Stopwatch> _performanceTimes = new Dictionary<string, Stopwatch>();

        #region Properties

        private static IWin32Window _owner = null;
        public static IWin32Window Owner { get { return _owner; } set { _owner = value; } }
        /// <summary>
        /// Path of the debug log file, filled in by GetLogFile on the first file write.
        /// </summary>
        private static string _logfile = null;

        /// <summary>
        /// Non-null only between StartStringLog and EndStringLog; while set, Log writes here
        /// instead of to the file, even when DebugMode is off.
        /// </summary>
        private static StringBuilder _stringLog = null;

        /// <summary>
        /// WPF controls whose tooltips ActivateToolTips and DeActivateToolTips switch together.
        /// </summary>
        private static List<FrameworkElement> _tooledControls = new List<FrameworkElement>();

        /// <summary>
        /// Milliseconds before a WPF tooltip opens; DeActivateToolTips also restores this value.
        /// </summary>
        private const int _defaultTooltipDelay = 2000;

        public static bool _debugMode = false;
        public static bool DebugMode { get { return _debugMode; } set { _debugMode = value; } }

        #endregion

        #region Error Handling (Methods)

        /// <summary>
        /// In command-line mode the message is only logged as an error and no dialog is shown.
        /// </summary>
        public static void Error(string message)
        {
            if (ApplicationSettings.Instance.CommandLineMode)
            {
                Helpers.Log.Error(message);
                return;
            }
            GenericMessageBox(message,
                ResourceLibrary.GetString("ErrorMessageBoxTitle"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        #region Exceptions

        #region Alternate Forms For Backward Compatibility

        /// <summary>
        /// Unlike Exception, this opens ExceptionWindow directly with ShowDialog instead of going
        /// through MainWindow.ProcessUiItem; the owner is set only once the main window has loaded.
        /// </summary>
        public static void _Exception(Exception ex, string additionalMessage)
        {
            if (ApplicationSettings.Instance.CommandLineMode)
            {
                Helpers.Log.Exception(additionalMessage, ex);
                return;
            }
            ExceptionWindow w = new ExceptionWindow(ex, ResourceLibrary.GetString("ErrorMessageBoxTitle"), additionalMessage);
            if (MainWindow.Instance != null && MainWindow.HasBeenLoaded) w.Owner = MainWindow.Instance;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.ShowDialog();
        }

        public static void Exception(Exception ex, string additionalMessage)
        {
            if (ApplicationSettings.Instance.CommandLineMode)
            {
                Helpers.Log.Exception(additionalMessage, ex);
                return;
            }
            // The extra message travels in Stuff next to the exception, under the item type
            // "Exception".
            UiHandlerItem item = new UiHandlerItem("Exception", ex);
            item.Stuff.Add(additionalMessage);
            item.Wait = true;
            if (MainWindow.Instance != null)
            {
                MainWindow.Instance.ProcessUiItem(item);
            }
            else
            {
                // Without a main window, the text and the full exception string are shown in a WPF
                // message box.
                System.Windows.MessageBox.Show(additionalMessage + "\n" + ex.ToString(),
                    "Something went seriously wrong...",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public static void VerifyException(Exception ex, string filterText)
        {
            if (ApplicationSettings.Instance.CommandLineMode)
            {
                Helpers.Log.Exception(filterText, ex);
                return;
            }
            // Same route as Exception, but the item is tagged "VerifyException" and carries the
            // filter text instead of an extra message.
            UiHandlerItem item = new UiHandlerItem("VerifyException", ex);
            item.Stuff.Add(filterText);
            item.Wait = true;
            if (MainWindow.Instance != null)
            {
                MainWindow.Instance.ProcessUiItem(item);
            }
            else
            {
                System.Windows.MessageBox.Show(filterText + "\n" + ex.ToString(),
                    "Something went seriously wrong...",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }
        #endregion

        #endregion

        public static void Exception(Exception ex)
        {
            Exception(ex, "");
        }

        public static void SettingsException(Exception ex, string id)
        {
            // The message is the resource text for id, a colon and a line break, then the path of
            // settings.xml in the temporary folder.
            Exception(ex, ResourceLibrary.GetString(id) + ": \n" + ConversionSettings.TempPath("settings.xml"));
        }

        /// <summary>
        /// Every message box in this class except the debug and performance boxes goes through
        /// here; in command-line mode it returns OK, so AskYesNo and AskYesNoCancel callers see
        /// neither Yes nor No.
        /// </summary>
        private static DialogResult GenericMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (ApplicationSettings.Instance.CommandLineMode)
            {
                Helpers.Log.Error(message);
                return DialogResult.OK;
            }
            UiHandlerItem item = new UiHandlerItem("MessageBox");
            // Wait is set because item.Result is read as the answer straight after ProcessUiItem
            // returns.
            item.Wait = true;
            // Message, title, buttons and icon are added in that order for the "MessageBox"
            // handler.
            item.Stuff.Add(message);
            item.Stuff.Add(title);
            item.Stuff.Add(buttons);
            item.Stuff.Add(icon);
            if (MainWindow.Instance != null)
            {
                MainWindow.Instance.ProcessUiItem(item);
                return (DialogResult)item.Result;
            }
            else
            {
                return System.Windows.Forms.MessageBox.Show(message, title, buttons, icon);
            }
        }

        public static void Info(string message)
        {
            GenericMessageBox(message,
                ResourceLibrary.GetString("InformationMessageBoxTitle"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Uses the information title and differs from Info only by its icon.
        /// </summary>
        static public void Warning(string message)
        {
            GenericMessageBox(message,
                ResourceLibrary.GetString("InformationMessageBoxTitle"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        public static DialogResult AskYesNoCancel(string message, string title)
        {
            return GenericMessageBox(message, title, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        public static DialogResult AskYesNo(string message, string title)
        {
            return GenericMessageBox(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        #endregion
        #region Debugging

        public static void StartStringLog()
        {
            _stringLog = new StringBuilder();
        }

        /// <summary>
        /// Returns everything captured since StartStringLog and ends the capture; StartStringLog
        /// must have been called first.
        /// </summary>
        public static string EndStringLog()
        {
            string ret = _stringLog.ToString();
            _stringLog = null;
            return ret;
        }

        public static void Log(string message)
        {
            // Nothing is written unless debug mode is on or an in-memory capture is running.
            if (!DebugMode && _stringLog == null) return;
            DateTime now = DateTime.Now;
            // Milliseconds are padded to three digits, so 45 ms prints as ".045", and a tab
            // separates the timestamp from the message.
            string s = now.ToShortDateString() + " " + now.ToLongTimeString() + "." + now.Millisecond.ToString("D3") + "\t" + message;
            if (_stringLog != null)
            {
                _stringLog.AppendLine(s);
            }
            else
            {
                GetLogFile();
                // The file is opened in append mode and closed again for every line, so each
                // message reaches the disk at once.
                using (StreamWriter file = new StreamWriter(_logfile, true))
                {
                    file.WriteLine(s);
                }
            }
        }

        /// <summary>
        /// Chooses the log path once and shows it to the user, so the box appears only on the first
        /// file write of a run.
        /// </summary>
        static private void GetLogFile()
        {
            if (_logfile == null)
            {
                _logfile = ConversionSettings.TempPath("debugLog.txt");
                System.Windows.Forms.MessageBox.Show("Writing Log File to " + _logfile, "Debug Mode Active", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
        }

        #endregion
        #region Tooltips

        /// <summary>
        /// Each call makes a new WinForms balloon tooltip; an AutomaticDelay of 1500 ms sets its
        /// initial, pop-up and reshow delays together.
        /// </summary>
        public static void SetToolTip(System.Windows.Forms.Control control, string text)
        {
            System.Windows.Forms.ToolTip tooltip = new System.Windows.Forms.ToolTip();
            tooltip.IsBalloon = true;
            tooltip.AutomaticDelay = 1500;
            tooltip.SetToolTip(control, text);
        }

        /// <summary>
        /// The tooltip starts disabled and is enabled on mouse entry by the handlers below; text
        /// wraps at 400 pixels and stays up for 10 seconds, and a delay of zero keeps the control
        /// out of the list ActivateToolTips uses.
        /// </summary>
        public static void SetToolTip(FrameworkElement control, string text, int delay = _defaultTooltipDelay)
        {
            control.MouseEnter += Control_MouseEnter;
            control.MouseLeave += Control_MouseLeave;
            ToolTipService.SetIsEnabled(control, false);
            System.Windows.Controls.ToolTip tt = new System.Windows.Controls.ToolTip();
            TextBlock tb = new TextBlock()
            {
                MaxWidth = 400,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Text = text
            };
            tt.Content = tb;
            ToolTipService.SetInitialShowDelay(control, delay);
            ToolTipService.SetShowDuration(control, 10000);
            control.ToolTip = tt;
            if (delay != 0) _tooledControls.Add(control);
        }

        /// <summary>
        /// Skips controls whose delay is zero, so after ActivateToolTips the tooltips stay enabled
        /// when the mouse leaves.
        /// </summary>
        private static void Control_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ToolTipService.GetInitialShowDelay(sender as FrameworkElement) != 0)
                ToolTipService.SetIsEnabled(sender as FrameworkElement, false);
        }

        /// <summary>
        /// With the default delay the tooltip is enabled on entry and opens after 2000 ms; a zero
        /// delay makes this handler do nothing.
        /// </summary>
        private static void Control_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ToolTipService.GetInitialShowDelay(sender as FrameworkElement) != 0)
                ToolTipService.SetIsEnabled(sender as FrameworkElement, true);
        }

        /// <summary>
        /// Makes every registered tooltip show at once and stay enabled, since the enter and leave
        /// handlers then ignore these controls.
        /// </summary>
        public static void ActivateToolTips()
        {
            foreach (FrameworkElement control in _tooledControls)
            {
                ToolTipService.SetInitialShowDelay(control, 0);
                ToolTipService.SetIsEnabled(control, true);
            }
        }

        /// <summary>
        /// Puts back the default delay and the disabled state, so the mouse handlers control the
        /// tooltips again.
        /// </summary>
        public static void DeActivateToolTips()
        {
            foreach (FrameworkElement control in _tooledControls)
            {
                ToolTipService.SetInitialShowDelay(control, _defaultTooltipDelay);
                ToolTipService.SetIsEnabled(control, false);
            }
        }

        #endregion


        public static void InitPerformance()
        {
            _performanceTimes.Clear();
        }

        /// <summary>
        /// A stopwatch stopped earlier resumes from its elapsed time rather than restarting at
        /// zero.
        /// </summary>
        public static void StartWatch(string name)
        {
            if (!_performanceTimes.ContainsKey(name)) _performanceTimes.Add(name, new Stopwatch());
            _performanceTimes[name].Start();
        }
        public static void StopWatch(string name)
        {
            // Stopping a name that was never started does nothing.
            if (!_performanceTimes.ContainsKey(name)) return;
            _performanceTimes[name].Stop();
        }

        public static void ShowPerformance()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string name in _performanceTimes.Keys)
            {
                Stopwatch sw = _performanceTimes[name];
                sb.Append(name);
                sb.Append(":\t ");
                // A stopwatch still running is read up to this moment.
                sb.Append(sw.Elapsed.TotalMilliseconds);
                sb.Append("\n");
            }
            System.Windows.Forms.MessageBox.Show(sb.ToString(), "Performance data");
        }
    }
}
