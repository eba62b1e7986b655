/*
 * Sets up the user interface settings panel. Controls are localised and given tooltips from
 * resource keys, the check-now button runs a version check, and the two list boxes hand focus to
 * their selected entry when they receive focus. Double-clicking a list raises the Apply event for
 * whatever handlers are subscribed, while a double-click on the panel goes to GatherHotkeys.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;
using static Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.XamlHelper;
using Application = System.Windows.Forms.Application;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for UiControl.xaml
    /// </summary>
    public partial class UiControl : UserControl
    {
        public UiControl()
        {
            InitializeComponent();
            chkAlwaysShowSettings.Localise();
            chkCheckForUpdates.Localise();
            chkPlaySound.Localise();
            chkSkipVerify.Localise();
            LabelUiTheme.Localise();
            lblUiLanguage.Localise();
            cmdCheckNow.Localise();

            chkAlwaysShowSettings.SetToolTip(ResourceLibrary.GetString("TtAlwaysShow"));
            chkCheckForUpdates.SetToolTip(ResourceLibrary.GetString("TtCheckForUpdates"));
            cmdCheckNow.SetToolTip(ResourceLibrary.GetString("TtCheckNow"));
            chkPlaySound.SetToolTip(ResourceLibrary.GetString("TtPlaySound"));
            chkSkipVerify.SetToolTip(ResourceLibrary.GetString("TtUiSkipVerify"));
            lstUiLanguages.SetToolTip(ResourceLibrary.GetString("TtUiLanguages"));
            lstUiThemes.SetToolTip(ResourceLibrary.GetString("TtUiThemes"));
        }

        /// <summary>
        /// Walks up the logical Parent chain from element and returns the first Window found. It
        /// returns null once an element is not a FrameworkElement, which includes a null Parent at
        /// the top of the tree.
        /// </summary>
        private object GetParentWin(object element)
        {
            // On cherche la fenêtre racine du user control
            if (element as FrameworkElement is FrameworkElement fwelem)
            {
                // A Window is itself a FrameworkElement, so it must be tested here before
                // recursing further.
                if (element is Window win) return element;
                return GetParentWin(fwelem.Parent);
            }
            return null;
        }

        private void btnCheckNow_Click(object sender, RoutedEventArgs e)
        {
            // Only the no-update result is reported here; when CheckForUpdate returns true this
            // handler shows nothing.
            bool hasUpdate = VersionChecker.CheckForUpdate();
            if (!hasUpdate)
            {
                Toast toast = new Toast();
                toast.SetJam(ResourceLibrary.GetString("NoNewVersion"));
                toast.Show();
                // The toast is positioned next to cmdCheckNow after Show has been called.
                ScreenHelper.PositionWindowRelativeToButton(this, toast, cmdCheckNow);
                // DoEvents lets pending window messages run so the toast can paint before
                // Thread.Sleep blocks the UI thread for 2000 ms. The toast is then closed, so it
                // stays visible for about two seconds.
                Application.DoEvents();
                Thread.Sleep(2000);
                toast.Close();
            }
        }

        /// <summary>
        /// When the list itself takes focus, focus moves to the selected item's container so
        /// keyboard navigation starts there; a missing selection or container leaves focus on the list.
        /// </summary>
        private void lstUiLanguages_GotFocus(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == lstUiLanguages)
            {
                (lstUiLanguages.ItemContainerGenerator.
                    ContainerFromIndex(lstUiLanguages.SelectedIndex) as ListBoxItem)?.Focus();
            }
        }

        private void lstUiThemes_GotFocus(object sender, RoutedEventArgs e)
        {
            // This is the same focus handoff as the language list. With no selection SelectedIndex
            // is -1, ContainerFromIndex yields no item, and the null-conditional call skips Focus.
            if (e.OriginalSource == lstUiThemes)
            {
                (lstUiThemes.ItemContainerGenerator.
                    ContainerFromIndex(lstUiThemes.SelectedIndex) as ListBoxItem)?.Focus();
            }
        }

        /// <summary>
        /// Apply has no parameters, so handlers are not told which list was double-clicked.
        /// </summary>
        public delegate void ApplyHandler();
        public event ApplyHandler Apply;

        // Le changement de langue est immédiat pour qu'on puisse la tester
        private void lstUi_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // With no subscribers Apply is null and the double-click does nothing.
            if (Apply != null) Apply();
        }

        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GatherHotkeys(this);
        }
    }
}
