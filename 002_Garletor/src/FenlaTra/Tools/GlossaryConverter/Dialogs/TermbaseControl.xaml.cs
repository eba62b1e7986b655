using Microsoft.Win32;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Windows;
using System.Windows.Input;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for TermbaseControl.xaml
    /// </summary>
    public partial class TermbaseControl
    {
        /// <summary>
        /// Constructor sets tooltips
        /// <para>Localises control</para>
        /// </summary>
        public TermbaseControl()
        {
            // Must run before the calls below, because it creates the named elements they receive;
            // before it those fields are still null.
            InitializeComponent();

            // Localise labels
            ResourceLibrary.Localise(chkExportEntryNumber);
            ResourceLibrary.Localise(AccLabelRawMode);
            ResourceLibrary.Localise(AccLabelDetectWebLinks);
            ResourceLibrary.Localise(chkTermbaseTemplate);
            ResourceLibrary.Localise(lblTbDescription);
            ResourceLibrary.Localise(lblTbCopyright);
            ResourceLibrary.Localise(AccLabelSkipReorg);

            // Set Tooltips
            Reports.SetToolTip(chkRawMode, ResourceLibrary.GetString("TtRawMode"), 2000);
            Reports.SetToolTip(chkDetectWebLinks, ResourceLibrary.GetString("TtDetectWebLinks"), 2000);
            Reports.SetToolTip(chkSkipReorg, ResourceLibrary.GetString("TtSkipReorgTermbase"), 2000);
            Reports.SetToolTip(chkTermbaseTemplate, ResourceLibrary.GetString("TtTermbaseTemplate"), 2000);
            Reports.SetToolTip(txtTermbaseTemplate, ResourceLibrary.GetString("TtTermbaseTemplate"), 2000);
            Reports.SetToolTip(chkExportEntryNumber, ResourceLibrary.GetString("TtExportEntryNumber"), 2000);
            Reports.SetToolTip(txtTbCopyright, ResourceLibrary.GetString("TtTbCopyright"), 2000);
            Reports.SetToolTip(lblTbCopyright, ResourceLibrary.GetString("TtTbCopyright"), 2000);
            Reports.SetToolTip(txtTbDescription, ResourceLibrary.GetString("TtTbDescription"), 2000);
            Reports.SetToolTip(lblTbDescription, ResourceLibrary.GetString("TtTbDescription"), 2000);
        }

        /// <summary>
        /// Opens a standard OpenFileDialog, sets txtTermbaseTemplate with selected filename
        /// </summary>
        private void btnLoadTermbaseTemplate_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            // Each filter is a description|pattern pair; the first lists both .xdt and .sdltb
            // separated by a semicolon and is selected by default, and the second matches any
            // file.
            fileDialog.Filter = ResourceLibrary.GetString("TermbaseTemplateFiles") + " (*.xdt;*.sdltb)|*.xdt;*.sdltb|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
            // Only OK updates the textbox; cancelling keeps the path typed or chosen earlier.
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Sets textbox to selected file's path
                txtTermbaseTemplate.Text = fileDialog.FileName;
            }
        }

        /// <summary>
        /// Event occurs on double click, Calls XamlHelper.GatherHotkeys
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            XamlHelper.GatherHotkeys(this);
        }
    }
}
