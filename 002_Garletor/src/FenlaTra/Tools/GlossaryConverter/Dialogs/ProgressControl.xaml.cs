using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    ///     Reusable control to display progress
    /// </summary>
    public partial class ProgressControl : System.Windows.Controls.UserControl, IProgressReporter
    {
        /// <summary>
        /// These delegates let each public method run its handler on the control's Dispatcher, so a
        /// worker thread can report progress.
        /// </summary>
        private delegate int GetProgressMaxDelegate();
        private delegate void SetProgressIndeterminateDelegate(bool val);
        private delegate void SetProgressMaxDelegate(int val);
        private delegate void SetProgressMessageDelegate(string val);
        private delegate void SetProgressValueDelegate(int val);

        /// <summary>
        ///     Use this to set taskbar values
        /// </summary>
        public Window ParentWindow { get; set; }

        /// <summary>
        ///     Constructor
        /// </summary>
        public ProgressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Set the message colour
        /// </summary>
        public void SetMessageColour(System.Windows.Media.Color colour)
        {
            ProgressMessage.Foreground = new SolidColorBrush(colour);
        }

        /// <summary>
        ///     Code to set up progress at the start, sets value to 0
        /// </summary>
        public void InitProgress()
        {
            SetProgressValue(0);
        }

        /// <summary>
        ///     Code to set up progress at the end
        /// </summary>
        /// <param name="successfulFiles">
        ///     Number of files successfully converted
        /// </param>
        public void EndProgress(int successfulFiles)
        {
            SetProgressMessage(string.Format(ResourceLibrary.GetString("ProcessedFiles"), (object)successfulFiles));
            // DoEvents lets the final message paint before the caller goes on, for example before
            // the one-second sleep in ProgressWindow.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        ///     Get the maximum progress value
        /// </summary>
        /// <returns>
        ///     The max progress value
        /// </returns>
        public int GetProgressMax()
        {
            var tmpDel = new GetProgressMaxDelegate(GetProgressMaxHandler);
            // Dispatcher.Invoke runs synchronously, so the caller waits until the UI thread has
            // read the value.
            return (int)Dispatcher.Invoke(tmpDel, null);
        }

        /// <summary>
        ///     Sets the current value of progress
        /// </summary>
        /// <param name="val">
        ///     The current value of progress
        /// </param>
        public void SetProgressValue(int val)
        {
            // In PerformanceMode, value, message and indeterminate updates are all skipped.
            // SetProgressMax and GetProgressMax still run.
            if (ApplicationSettings.Instance.PerformanceMode)
            {
                return;
            }

            // A value above zero switches the bar to determinate. A value of zero leaves the
            // current mode, so InitProgress does not stop an indeterminate animation.
            if (val > 0) SetProgressIndeterminate(false);
            var tmpDel = new SetProgressValueDelegate(SetProgressValueHandler);
            Dispatcher.Invoke(tmpDel, val);
            // DoEvents pumps the message loop, so the bar repaints even when the caller is running
            // on the UI thread.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        ///     Set the maximum value of progress
        /// </summary>
        /// <param name="val">
        ///     The maximum value of progress
        /// </param>
        public void SetProgressMax(int val)
        {
            var tmpDel = new SetProgressMaxDelegate(SetProgressMaxHandler);
            Dispatcher.Invoke(tmpDel, val);
        }

        /// <summary>
        ///     Set the message within the progress area
        /// </summary>
        /// <param name="val">
        ///     The message
        /// </param>
        public void SetProgressMessage(string val)
        {
            if (ApplicationSettings.Instance.PerformanceMode)
            {
                return;
            }

            var tmpDel = new SetProgressMessageDelegate(SetProgressMessageHandler);
            Dispatcher.Invoke(tmpDel, val);
        }

        /// <summary>
        ///     Set the progress bar style.  If set to true it is indeterminate, an animation.  If set to false, it is determinate,
        ///     so we can show percentage progress
        /// </summary>
        /// <param name="val">
        ///     True/False indeterminate/determinate value
        /// </param>
        public void SetProgressIndeterminate(bool val)
        {
            if (ApplicationSettings.Instance.PerformanceMode)
            {
                return;
            }

            var tmpDel = new SetProgressIndeterminateDelegate(SetProgressIndeterminateHandler);
            Dispatcher.Invoke(tmpDel, val);
        }

        /// <summary>
        ///     Return the max progress value
        /// </summary>
        private int GetProgressMaxHandler()
        {
            return (int)FileProgress.Maximum;
        }

        /// <summary>
        ///     Set the value of progress in stateful manner
        /// <br/>
        ///     Updates the progress bar within application and Windows taskbar
        /// </summary>
        private void SetProgressValueHandler(int val)
        {
            // The value is capped at Maximum, so the bar and taskbar never go past 100%. For
            // example, with Maximum 10, a value of 12 is shown as 10.
            if (val > FileProgress.Maximum) val = (int)FileProgress.Maximum;
            FileProgress.Value = val;
            // The taskbar uses the same clamped value and maximum, so it always matches the in-app
            // bar.
            TaskbarProgress.SetValue(new WindowWrapper(this).Handle, val, FileProgress.Maximum);
        }

        /// <summary>
        ///     Set the maximum value of the progress
        /// </summary>
        private void SetProgressMaxHandler(int val)
        {
            FileProgress.Maximum = val;
            // A new maximum resets the taskbar to 0, but FileProgress.Value is left unchanged.
            TaskbarProgress.SetValue(new WindowWrapper(this).Handle, 0, val);
        }

        /// <summary>
        ///     Set the message
        /// </summary>
        private void SetProgressMessageHandler(string val)
        {
            ProgressMessage.Text = val;
        }

        /// <summary>
        ///     Set the indeterminate state of the progress value.  True = indeterminate, animation only.  False = determinate, so
        ///     we can display progress values as a percentage.
        /// </summary>
        private void SetProgressIndeterminateHandler(bool val)
        {
            FileProgress.IsIndeterminate = val;
        }
    }
}
