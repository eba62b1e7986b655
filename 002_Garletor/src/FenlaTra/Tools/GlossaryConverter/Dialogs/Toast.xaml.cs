using System;
using System.Windows;
using System.Windows.Threading;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// A small frameless window with an optional image (Butter) and a text (Jam): the start-up
    /// splash, the "loading" notes of the helper applications and the tooltips shown on a right
    /// click.
    /// </summary>
    public partial class Toast : Window
    {
        public Toast()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the text from any thread. A visible toast is repainted at once, since the splash is
        /// shown while the UI thread is busy loading.
        /// </summary>
        public void SetJam(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => SetJam(text)));
                return;
            }
            Jam.Text = text;
            if (IsVisible)
            {
                Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
            }
        }

        /// <summary>
        /// Shows the start-up splash again with the text of a resource id, while a helper
        /// application (FenlaTra, LibreOffice, Studio) starts.
        /// </summary>
        public static void Splash(string resourceId)
        {
            Toast splash = App.SplashText;
            if (splash == null)
            {
                return;
            }
            splash.Dispatcher.Invoke(new Action(() =>
            {
                splash.Show();
                splash.SetJam(ResourceLibrary.GetString(resourceId));
            }));
        }

        public static void HideSplash()
        {
            Toast splash = App.SplashText;
            if (splash == null)
            {
                return;
            }
            splash.Dispatcher.Invoke(new Action(splash.Hide));
        }
    }
}
