/*
 * Settings page for merging. The constructor localises the check boxes and the merge field label,
 * then gives each control its tooltip. The browse handler only writes the chosen path into its
 * box. A double-click hands the whole page to GatherHotkeys.
 */
using System.Windows;
using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using static Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.XamlHelper;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Settings page for merging: all input files into one output, the field entries are merged
    /// on, a master termbase, and merging of languages and sub-languages.
    /// </summary>
    public partial class MergingControl : UserControl
    {
        public MergingControl()
        {
            InitializeComponent();
            chkMergeFiles.Localise();
            lblMergeField.Localise();
            chkMasterTermbase.Localise();
            chkMergeLanguages.Localise();
            chkMergeSubLanguages.Localise();

            // The merge field label and its box share one tip, as do the master termbase check
            // box, browse button and path box, so any part of a setting shows the same help.
            chkMergeFiles.SetToolTip(ResourceLibrary.GetString("TtMergeFiles"));
            lblMergeField.SetToolTip(ResourceLibrary.GetString("TtMergeField"));
            txtMergeField.SetToolTip(ResourceLibrary.GetString("TtMergeField"));
            chkMasterTermbase.SetToolTip(ResourceLibrary.GetString("TtMasterTermbase"));
            cmdMasterTermbase.SetToolTip(ResourceLibrary.GetString("TtMasterTermbase"));
            txtMasterTermbase.SetToolTip(ResourceLibrary.GetString("TtMasterTermbase"));
            chkMergeLanguages.SetToolTip(ResourceLibrary.GetString("TtMergeLanguages"));
            chkMergeSubLanguages.SetToolTip(ResourceLibrary.GetString("TtMergeSubLanguages"));
        }

        private void cmdBrowseMasterTermbase_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = false;
            dialog.CheckFileExists = true;
            // The all-files choice follows the termbase filter from IO, joined with '|' as filter
            // pairs require; CheckFileExists keeps the dialog from accepting a file name that does
            // not exist.
            dialog.Filter = IO.GetBrowseTermbaseFilter() + "|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The binding passes the path on to MasterTermbase.
                txtMasterTermbase.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// A double-click anywhere on the page passes the page itself to XamlHelper.GatherHotkeys.
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GatherHotkeys(this);
        }
    }
}
