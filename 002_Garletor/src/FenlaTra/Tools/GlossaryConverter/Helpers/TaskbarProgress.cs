using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// Shows the progress of a run on the taskbar button of the window with the given handle.
    /// </summary>
    public static class TaskbarProgress
    {
        /// <summary>
        /// The bar is shown while 0 &lt; value &lt; max and cleared otherwise, so a finished or
        /// reset run leaves no bar behind.
        /// </summary>
        public static void SetValue(IntPtr windowHandle, double value, double max)
        {
            Window window = windowHandle == IntPtr.Zero ? null : HwndSource.FromHwnd(windowHandle)?.RootVisual as Window;
            if (window == null)
            {
                return;
            }
            if (window.TaskbarItemInfo == null)
            {
                window.TaskbarItemInfo = new TaskbarItemInfo();
            }
            bool running = max > 0 && value > 0 && value < max;
            window.TaskbarItemInfo.ProgressState = running ? TaskbarItemProgressState.Normal : TaskbarItemProgressState.None;
            window.TaskbarItemInfo.ProgressValue = max > 0 ? value / max : 0;
        }
    }
}
