using System.Threading;
using System.Windows;
using System.Windows.Input;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    ///     Generic popup window to show progress, including cancel button
    /// </summary>
    public partial class ProgressWindow : System.Windows.Window, IProgressReporter
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
            ResourceLibrary.Localise(Cancel);
            Background = (System.Windows.Media.SolidColorBrush)Resources["WindowBackgroundBrush"];
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        ///     Allow draggin of window, since it has no frame
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        /// <summary>
        ///     Set up progress
        /// </summary>
        public void InitProgress()
        {
            // ParentWindow is set before the first update, because the taskbar progress needs a
            // window.
            ctlProgress.ParentWindow = this;
            ctlProgress.InitProgress();
            // Show is non-modal, so the caller keeps running and drives progress through this
            // window.
            Show();
        }

        /// <summary>
        ///     End progress
        /// </summary>
        public void EndProgress(int successfulFiles)
        {
            ctlProgress.EndProgress(successfulFiles);
            //display for a second if visible
            if (!ApplicationSettings.Instance.CommandLineMode) Thread.Sleep(1000);
            // The message is cleared before Close. In PerformanceMode this call does nothing.
            SetProgressMessage("");
            Close();
        }

        /// <summary>
        ///     Get the max progress value from the the control
        /// </summary>
        /// <returns>
        ///     The max progress value
        /// </returns>
        public int GetProgressMax()
        {
            return ctlProgress.GetProgressMax();
        }

        /// <summary>
        ///     Set the current progress value within the control
        /// </summary>
        /// <param name="val">
        ///     The value to set
        /// </param>
        public void SetProgressValue(int val)
        {
            ctlProgress.SetProgressValue(val);
        }

        /// <summary>
        ///     Set the max value for progress within the control
        /// </summary>
        /// <param name="val">
        ///     The max value to set
        /// </param>
        public void SetProgressMax(int val)
        {
            ctlProgress.SetProgressMax(val);
        }

        /// <summary>
        ///     Set the message within the control.  This appears next to the progress bar.
        /// </summary>
        /// <param name="val">
        ///     The message to set
        /// </param>
        public void SetProgressMessage(string val)
        {
            ctlProgress.SetProgressMessage(val);
        }

        /// <summary>
        ///     Set the indeterminate state of the progress bar within the control
        /// </summary>
        /// <param name="value">
        ///     If true, the progress bar changes to just a blob moving backwards and forwards across the bar,
        ///     showing that the conversion is working but not how long it will take.  This would typically be set while files are
        ///     being added to the queue.
        /// <br/>
        ///     If false, the progress bar changes to a percentage completion bar, using the setminimum/setmaximum/value methods.
        /// </param>
        public void SetProgressIndeterminate(bool value)
        {
            ctlProgress.SetProgressIndeterminate(value);
        }

        /// <summary>
        ///     If the cancel button is pressed, we let the coordinator know and change the border to red to show that the process
        ///     will stop.  The process doesn't stop until the current file item being converted is complete.  The "Processed"
        ///     event for the queue is called regardless of success of failure, and at this point we check if we should continue or
        ///     stop.
        ///     If pressed a second time, we close the entire application.
        /// </summary>
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // A second click while already cancelled shuts down the whole application at once
            // instead of waiting for the current file.
            if (Coordinator.Cancelled)
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }
            // This only sets a shared flag and does not stop work directly. The red border tells
            // the user that cancel was registered.
            Coordinator.Cancelled = true;
            borderProgress.BorderBrush = (System.Windows.Media.SolidColorBrush)Resources["MainWindowRejectBrush"];
        }
    }
}
