/*
 * Sets up the output options panel. Its check boxes and radio options are passed to Localise, and
 * each control gets a tooltip text read from the resource library by key. The browse button lets
 * the user pick an output folder, which is written both to the shared application settings and to
 * the folder text box. A double-click anywhere on the panel passes the panel to GatherHotkeys.
 */
using System.Windows;
using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using static Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.XamlHelper;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for FileOptionsControl.xaml
    /// </summary>
    public partial class FileOptionsControl : UserControl
    {
        public FileOptionsControl()
        {
            InitializeComponent();
            chkAskOverwrite.Localise();
            chkOpenOutput.Localise();
            optOutputSameFolder.Localise();
            optOutputThisFolder.Localise();
            chkAskOverwrite.SetToolTip(ResourceLibrary.GetString("TtAskOverwrite"));
            chkOpenOutput.SetToolTip(ResourceLibrary.GetString("TtOpenOutput"));
            optOutputSameFolder.SetToolTip(ResourceLibrary.GetString("TtOutputSameFolder"));
            txtOutputFolder.SetToolTip(ResourceLibrary.GetString("TtOutFolder"));
            optOutputThisFolder.SetToolTip(ResourceLibrary.GetString("TtOutputThisFolder"));
        }

        private void BrowseOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the currently saved output folder and is given the temp path as
            // its DefaultFolder.
            var dialog = new OpenFolderDialog
            {
                InitialFolder = ApplicationSettings.Instance.OutputFolder,
                DefaultFolder = IO.GetTmpPath()
            };

            if (dialog.ShowDialog(new WindowWrapper(this)) == System.Windows.Forms.DialogResult.OK)
            {
                // Cancelling leaves both the setting and the text box unchanged; on OK the setting
                // is stored first and then the box is updated to match it.
                ApplicationSettings.Instance.OutputFolder = dialog.Folder;
                txtOutputFolder.Text = dialog.Folder;
            }
        }

        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GatherHotkeys(this);
        }
    }
}
