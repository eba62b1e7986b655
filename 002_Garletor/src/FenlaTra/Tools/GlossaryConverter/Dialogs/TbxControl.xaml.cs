/*
 * A WPF options panel for TBX output whose constructor fills labels and tooltips from the resource
 * library, hooks up F1 help and enables the mapping area from the saved TbxUseMappingFile setting.
 * The edit and new buttons first put a mapping file path into txtMappingFile, by browsing for an
 * existing file or choosing a save location, then read the dialect from the radio buttons and open
 * TbxV3FieldDialog modally with that path and dialect. If the user cancels the file dialog, no
 * mapping dialog opens. The check box handlers enable or disable the controls that depend on them.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for TbxControl.xaml
    /// </summary>
    public partial class TbxControl : UserControl
    {
        /// <summary>
        /// Creates the TBX option control.
        /// </summary>
        public TbxControl()
        {
            // Must run first, because it creates the named controls that every later line of the
            // constructor uses.
            InitializeComponent();

            // Put the correct text in the controls.
            chkResolveNote.Content = ResourceLibrary.GetString("LabelTbxResolveNote");
            chkTbxHistory.Content = ResourceLibrary.GetString("LabelTbxHistory");
            chkUseMapping.Content = ResourceLibrary.GetString("LabelTbxUseMappingFile");
            chkUseXcs.Content = ResourceLibrary.GetString("LabelUseXcs");
            chkAskXcs.Content = ResourceLibrary.GetString("LabelAskXcs");
            grpDialect.Header = ResourceLibrary.GetString("LabelTbxDialect");
            ButtonEdit.Content = ResourceLibrary.GetString("ButtonEdit");
            ButtonNew.Content = ResourceLibrary.GetString("ButtonNew");

            // Set tool tips.
            Reports.SetToolTip(txtMappingFile, ResourceLibrary.GetString("TtTbxUseMapping"));
            // The mapping path box and its check box share one tooltip key, so both show the same
            // text.
            Reports.SetToolTip(chkUseMapping, ResourceLibrary.GetString("TtTbxUseMapping"));
            Reports.SetToolTip(chkResolveNote, ResourceLibrary.GetString("TtTbxResolveNote"));
            Reports.SetToolTip(chkTbxHistory, ResourceLibrary.GetString("TtTbxHistory"));
            Reports.SetToolTip(optCore, ResourceLibrary.GetString("TtTbxDialectCore"));
            Reports.SetToolTip(optMin, ResourceLibrary.GetString("TtTbxDialectMin"));
            Reports.SetToolTip(optBasic, ResourceLibrary.GetString("TtTbxDialectBasic"));
            Reports.SetToolTip(chkTbxV2Basic, ResourceLibrary.GetString("TtTbxV2Basic"));
            Reports.SetToolTip(chkUseXcs, ResourceLibrary.GetString("TtUseXcs"));
            Reports.SetToolTip(chkAskXcs, ResourceLibrary.GetString("TtAskXcs"));
            Reports.SetToolTip(ButtonNew, ResourceLibrary.GetString("TtTbxNewMapping"));
            Reports.SetToolTip(ButtonEdit, ResourceLibrary.GetString("TtTbxEditMapping"));

            // Allow help
            this.KeyDown += new KeyEventHandler(TbxControl_KeyDown);

            // Matching grid.
            borderUseMapping.IsEnabled = ApplicationSettings.Instance.TbxUseMappingFile;
        }

        /// <summary>
        /// Edit an existing mapping
        /// </summary>
        private void EditMapping_Click(object sender, RoutedEventArgs e)
        {
            // Browse a new file if no file entered.
            if (string.IsNullOrWhiteSpace(txtMappingFile.Text))
                if (!this.BrowseMappingFile())
                    return;

            // Get dialect
            tDialect dialect = tDialect.Core;
            // Core is the default and is kept when neither Min nor Basic is checked; Min is tested
            // first, so it wins if both were somehow checked.
            if (optMin.IsChecked.Value)
                dialect = tDialect.Min;
            else if (optBasic.IsChecked.Value)
                dialect = tDialect.Basic;

            // Create the dialog.
            TbxV3FieldDialog dialog = new TbxV3FieldDialog(txtMappingFile.Text, dialect);
            // Blocks until the mapping editor closes; its dialog result is not read here.
            dialog.ShowDialog();
        }

        /// <summary>
        /// Create a new mapping
        /// </summary>
        private void NewMapping_Click(object sender, RoutedEventArgs e)
        {
            // Browse a new file.
            if (!this.BrowseNewMappingFile())
                return;

            // Get dialect
            tDialect dialect = tDialect.Core;
            // The same dialect choice as in EditMapping_Click, read after the new path has been
            // chosen.
            if (optMin.IsChecked.Value)
                dialect = tDialect.Min;
            else if (optBasic.IsChecked.Value)
                dialect = tDialect.Basic;

            // Create the dialog.
            TbxV3FieldDialog dialog = new TbxV3FieldDialog(txtMappingFile.Text, dialect);
            // Opens the editor on the path that BrowseNewMappingFile has just stored.
            dialog.ShowDialog();
        }

        /// <summary>
        /// Browse for an existing mapping file.
        /// </summary>
        private void BrowseMapping_Click(object sender, RoutedEventArgs e)
        {
            // The returned flag is ignored here; only the edit handler uses it to decide whether
            // to carry on.
            this.BrowseMappingFile();
        }

        /// <summary>
        /// Returns true only when the user confirms a file, which is the signal EditMapping_Click
        /// needs before opening the editor.
        /// </summary>
        private bool BrowseMappingFile()
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            // Filter pairs are "label|pattern", so this gives a localised *.tbxmap entry first,
            // selected by default, and an all-files entry second.
            dialog.Filter = ResourceLibrary.GetString("TBXMapFiles") + " (*.tbxmap)|*.tbxmap|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
            // On Cancel the text box keeps its old path and false is returned.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtMappingFile.Text = dialog.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike BrowseMappingFile, this picks a save location, and any existing file at that path
        /// is removed.
        /// </summary>
        private bool BrowseNewMappingFile()
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = ResourceLibrary.GetString("TBXMapFiles") + " (*.tbxmap)|*.tbxmap|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The path is stored before the delete, so the text box holds it even when no file
                // exists there yet.
                txtMappingFile.Text = dialog.FileName;

                // Overwrite existing file.
                if (System.IO.File.Exists(dialog.FileName))
                    System.IO.File.Delete(dialog.FileName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when use mapping option checked.
        /// </summary>
        private void chkUseMapping_Checked(object sender, RoutedEventArgs e)
        {
            // Relies on the sender being a two-state CheckBox, because IsChecked.Value throws if
            // IsChecked is null.
            borderUseMapping.IsEnabled = (sender as CheckBox).IsChecked.Value;
        }

        /// <summary>
        /// Called when use XCS option checked.
        /// </summary>
        private void chkUseXcs_Checked(object sender, RoutedEventArgs e)
        {
            // The ask option only applies when XCS use is on, so it is enabled to match that check
            // state.
            chkAskXcs.IsEnabled = (sender as CheckBox).IsChecked.Value;
        }

        /// <summary>
        /// Allow help to be opened when F1 pressed.
        /// </summary>
        private void TbxControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keys other than F1 are left unhandled.
            if (e.Key == Key.F1)
                Man.ShowHelp("TBX");
        }

        /// <summary>
        /// Opens a window that gathers all the hotkeys used on this control.
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Any double-click on the control, not only on a particular child, opens the hotkey
            // list.
            XamlHelper.GatherHotkeys(this);
        }
    }
}
