using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// Gives a WPF window, or the window that holds a control, as a Windows Forms owner for
    /// dialogs and message boxes.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public WindowWrapper(Window window)
        {
            // A control not (yet) placed in a window has no handle; IntPtr.Zero means no owner.
            Handle = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
        }

        public WindowWrapper(UserControl control) : this(Window.GetWindow(control))
        {
        }

        public IntPtr Handle { get; private set; }
    }
}
