/*
 * Runs a settings dialog whose controls are bound straight to the shared
 * ApplicationSettings.Instance, so every edit changes the live settings at once. On opening it
 * binds the controls, writes a snapshot of the current settings to a temp file, sets tooltips and
 * restores the window size and last tab. OK saves the live settings. Cancel reloads the snapshot
 * and saves that, so edits made since opening are undone. Load and Reset replace the settings and
 * then call SetContext to rebind. The Closing handler records the window size and the selected
 * tab.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow
    {
        /// <summary>
        /// Path of the snapshot file. It is created in the constructor, read back by Cancel, and
        /// deleted by both OK and Cancel.
        /// </summary>
        private string _tmpSettingsPath;

        public SettingsWindow()
        {
            InitializeComponent();
            Closing += SettingsWindow_Closing;
            // The cast requires the WindowBackgroundBrush resource to be a SolidColorBrush.
            Background = (SolidColorBrush)Resources["WindowBackgroundBrush"];

            // The controls are bound before the snapshot is taken, so the snapshot holds the
            // settings exactly as they were when the dialog opened.
            SetContext();

            // GetTempFileName creates an empty file with a unique name. Save then fills it with
            // the current settings, which gives Cancel something to revert to.
            _tmpSettingsPath = Path.GetTempFileName();
            ApplicationSettings.Instance.Save(_tmpSettingsPath);

            // Set the tooltips
            Reports.SetToolTip(chkAlwaysShowSettings, ResourceLibrary.GetString("TtAlwaysShow"));
            Reports.SetToolTip(chkCheckForUpdates, ResourceLibrary.GetString("TtCheckForUpdates"));
            Reports.SetToolTip(cmdCheckNow, ResourceLibrary.GetString("TtCheckNow"));
            Reports.SetToolTip(chkPlaySound, ResourceLibrary.GetString("TtPlaySound"));
            Reports.SetToolTip(lstUiLanguages, ResourceLibrary.GetString("TtUiLanguages"));
            Reports.SetToolTip(lstUiThemes, ResourceLibrary.GetString("TtUiThemes"));
            Reports.SetToolTip(lstFileFormats, ResourceLibrary.GetString("TtFileFormats"));
            Reports.SetToolTip(chkAnyFormat, ResourceLibrary.GetString("TtAnyFormat"));
            Reports.SetToolTip(chkFasterExcel, ResourceLibrary.GetString("TtFastExcel"));
            Reports.SetToolTip(chkExcelTags, ResourceLibrary.GetString("TtExcelTags"));
            Reports.SetToolTip(chkExcelRawMode, ResourceLibrary.GetString("TtExcelRawMode"));
            Reports.SetToolTip(optNoSynonymSupport, ResourceLibrary.GetString("TtNoSynonymSupport"));
            Reports.SetToolTip(optFullSynonymSupport, ResourceLibrary.GetString("TtFullSynonymSupport"));
            Reports.SetToolTip(optLanguageSynonymSupport, ResourceLibrary.GetString("TtLanguageSynonymSupport"));
            Reports.SetToolTip(txtSynonymColumn, ResourceLibrary.GetString("TtSynonymColumn"));
            Reports.SetToolTip(lblSynonymColumn, ResourceLibrary.GetString("TtSynonymColumn"));
            Reports.SetToolTip(chkRepeatSource, ResourceLibrary.GetString("TtRepeatSource"));
            Reports.SetToolTip(txtSeparator, ResourceLibrary.GetString("TtSeparator"));
            Reports.SetToolTip(lblSeparator, ResourceLibrary.GetString("TtSeparator"));
            Reports.SetToolTip(chkTermbaseTemplate, ResourceLibrary.GetString("TtTermbaseTemplate"));
            Reports.SetToolTip(txtTermbaseTemplate, ResourceLibrary.GetString("TtTermbaseTemplate"));
            Reports.SetToolTip(chkMergeFiles, ResourceLibrary.GetString("TtMergeFiles"));
            Reports.SetToolTip(lblMergeField, ResourceLibrary.GetString("TtMergeField"));
            Reports.SetToolTip(txtMergeField, ResourceLibrary.GetString("TtMergeField"));
            Reports.SetToolTip(chkMasterTermbase, ResourceLibrary.GetString("TtMasterTermbase"));
            Reports.SetToolTip(txtMasterTermbase, ResourceLibrary.GetString("TtMasterTermbase"));
            Reports.SetToolTip(cmdMasterTermbase, ResourceLibrary.GetString("TtMasterTermbase"));
            Reports.SetToolTip(chkMergeLanguages, ResourceLibrary.GetString("TtMergeLanguages"));
            Reports.SetToolTip(chkMergeSubLanguages, ResourceLibrary.GetString("TtMergeSubLanguages"));
            Reports.SetToolTip(chkMergeEntryNumber, ResourceLibrary.GetString("TtMergeEntryNumber"));

            // Uses the same "Settings" key that SaveWindow writes in the Closing handler.
            ApplicationSettings.Instance.RestoreWindowSize("Settings", this);

            // SettingsPage is stored as a string. "2" selects the third tab; an empty, null or
            // non-numeric value falls back to the first tab.
            tabsMain.SelectedIndex = int.TryParse(ApplicationSettings.Instance.SettingsPage, out int tab) ? tab : 0;
        }

        /// <summary>
        /// Runs after OK, after Cancel and on any other close. It stores the tab index as text (for
        /// example 1 becomes "1") in the in-memory settings.
        /// </summary>
        private void SettingsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ApplicationSettings.Instance.SaveWindow("Settings", this);
            ApplicationSettings.Instance.SettingsPage = tabsMain.SelectedIndex.ToString();
        }

        /// <summary>
        /// Each source is set to null before it is reassigned. Assigning the same instance again
        /// would not be seen as a change, so the bindings would keep showing old values after Load
        /// or Reset.
        /// </summary>
        private void SetContext()
        {
            tabsMain.DataContext = null;
            tabsMain.DataContext = ApplicationSettings.Instance;

            ctlFields.DataContext = null;
            ctlFields.DataContext = ApplicationSettings.Instance.FieldDefinitions;

            ctlFilter.DataContext = null;
            ctlFilter.DataContext = ApplicationSettings.Instance;

            gridAdvanced.ItemsSource = null;
            gridAdvanced.ItemsSource = ApplicationSettings.Instance.Advanced;
        }

        /// <summary>
        /// Lets the user drag the window by pressing the left button anywhere on its surface.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        #region Settings Files
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Loads the snapshot back into the singleton, then calls Save without a path so the
            // reverted values also replace whatever Load or Reset changed on disk.
            ApplicationSettings.Instance.Load(_tmpSettingsPath);
            ApplicationSettings.Instance.Save();
            File.Delete(_tmpSettingsPath);
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Bound edits are already in the singleton, so saving is all OK needs to do.
            ApplicationSettings.Instance.Save();
            File.Delete(_tmpSettingsPath);
            Close();
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            Forms.OpenFileDialog dlg = new Forms.OpenFileDialog();
            // Each filter entry is a description and a pattern separated by "|", and the entries
            // are joined with "|" as well.
            dlg.Filter = ResourceLibrary.GetString("SettingsFiles") + " (*.xml)|*.xml|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
            if (dlg.ShowDialog() == Forms.DialogResult.OK)
            {
                ApplicationSettings.Instance.Load(dlg.FileName);
            }
            // Rebinds even when the dialog is cancelled, which is harmless. A loaded file is only
            // persisted if OK is pressed later; Cancel reverts to the snapshot.
            SetContext();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Forms.SaveFileDialog dlg = new Forms.SaveFileDialog();
            dlg.Filter = ResourceLibrary.GetString("SettingsFiles") + " (*.xml)|*.xml|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
            if (dlg.ShowDialog() == Forms.DialogResult.OK)
            {
                // Exports the live settings to the chosen file and leaves the default settings
                // file untouched.
                ApplicationSettings.Instance.Save(dlg.FileName);
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Moves the saved settings file aside so that Init and Load run without it. File.Move
            // needs the file to exist and the ".tmp" name to be free.
            File.Move(ConversionSettings.SettingsFilePath, ConversionSettings.SettingsFilePath + ".tmp");
			ApplicationSettings.Instance.SelectedUiLanguage = null;
            ConversionSettings.Init();
            ApplicationSettings.Instance.Load();
            SetContext();
            // Removes any file that may have been written at that path in the meantime, then puts
            // the original back. The on-disk settings therefore stay as they were until OK saves
            // the reset values. File.Delete does nothing if no file is there.
            File.Delete(ConversionSettings.SettingsFilePath);
            File.Move(ConversionSettings.SettingsFilePath + ".tmp", ConversionSettings.SettingsFilePath);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Gives the error message a value if building the path throws before helpFile is
            // assigned.
            string helpFile = "<?>";
            try
            {
                // Looks for the help file in the directory of the executing assembly.
                helpFile = Path.Combine(Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "GlossaryConverter.chm");
                Process.Start(helpFile);
            }
            catch (Exception ex)
            {
                // Any failure, whether building the path or starting the process, is reported
                // together with the path that was tried.
                Reports.Exception(ex, string.Format(ResourceLibrary.GetString("ErrHelpFileNotFound"), helpFile));
            }

        }

        private void btnCheckNow_Click(object sender, RoutedEventArgs e)
        {
            // Check now for a newer version...
            if (!VersionChecker.CheckForUpdate())
            {
                // No newer version found...
                Toast toast = new Toast() { Jam = { Text = ResourceLibrary.GetString("NoNewVersion") }, Left = Left + Width + 10 };
                // Gets the button's offset inside the window. For a window at Top 100 with the
                // button 300 pixels down, the toast's Top becomes 400, level with the button.
                Point p = cmdCheckNow.TransformToAncestor(this).Transform(new Point(0, 0));
                toast.Top = Top + p.Y;
                toast.Show();
                // Pumps pending messages so the toast is drawn before Sleep blocks the UI thread
                // for two seconds.
                Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(2000);
                toast.Close();
            }
        }

        #endregion

        #region UI Language & File Formats

        private void lstUiLanguages_GotFocus(object sender, RoutedEventArgs e)
        {
            // Acts only when the list box itself takes focus, not one of its items. Focus then
            // moves to the selected item, so keyboard navigation starts from the current
            // selection.
            if (e.OriginalSource == lstUiLanguages)
            {
                // ContainerFromIndex gives null when nothing is selected (index -1) or the item's
                // container has not been generated, hence the null check.
                System.Windows.Controls.ListBoxItem item = lstUiLanguages.ItemContainerGenerator.ContainerFromIndex(lstUiLanguages.SelectedIndex) as System.Windows.Controls.ListBoxItem;
                if (item != null)
                    item.Focus();
            }
        }

        private void lstUiThemes_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same redirect of focus to the selected item as for the UI language list.
            if (e.OriginalSource == lstUiThemes)
            {
                System.Windows.Controls.ListBoxItem item = lstUiThemes.ItemContainerGenerator.ContainerFromIndex(lstUiThemes.SelectedIndex) as System.Windows.Controls.ListBoxItem;
                if (item != null)
                    item.Focus();
            }
        }

        private void lstFileFormats_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same redirect of focus to the selected item as for the UI language list.
            if (e.OriginalSource == lstFileFormats)
            {
                System.Windows.Controls.ListBoxItem item = lstFileFormats.ItemContainerGenerator.ContainerFromIndex(lstFileFormats.SelectedIndex) as System.Windows.Controls.ListBoxItem;
                if (item != null)
                    item.Focus();
            }
        }

        private void btnLoadTermbaseTemplate_Click(object sender, RoutedEventArgs e)
        {
            Forms.OpenFileDialog dlg = new Forms.OpenFileDialog();
            // The template filter accepts both .xdt and .sdltb files in one entry.
            dlg.Filter = ResourceLibrary.GetString("TermbaseTemplateFiles") + " (*.xdt;*.sdltb)|*.xdt;*.sdltb|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
            if (dlg.ShowDialog() == Forms.DialogResult.OK)
            {
                txtTermbaseTemplate.Text = dlg.FileName;
            }
        }

        private void SynonymNone_Checked(object sender, RoutedEventArgs e)
        {
            // With this option checked, none of the synonym column or separator inputs apply, so
            // all of them are disabled.
            lblSynonymColumn.IsEnabled = false;
            txtSynonymColumn.IsEnabled = false;
            chkRepeatSource.IsEnabled = false;
            lblSeparator.IsEnabled = false;
            txtSeparator.IsEnabled = false;
        }

        private void SynonymOneLine_Checked(object sender, RoutedEventArgs e)
        {
            // Only the separator applies here: lblSeparator and txtSeparator are enabled, and the
            // column and repeat-source controls are disabled.
            lblSynonymColumn.IsEnabled = false;
            txtSynonymColumn.IsEnabled = false;
            chkRepeatSource.IsEnabled = false;
            lblSeparator.IsEnabled = true;
            txtSeparator.IsEnabled = true;
        }

        private void SynonymMultiLine_Checked(object sender, RoutedEventArgs e)
        {
            // The reverse of the one-line case: the synonym column and repeat-source controls are
            // enabled, and the separator is disabled.
            lblSynonymColumn.IsEnabled = true;
            txtSynonymColumn.IsEnabled = true;
            chkRepeatSource.IsEnabled = true;
            lblSeparator.IsEnabled = false;
            txtSeparator.IsEnabled = false;
        }

        private void chkAnyFormat_Checked(object sender, RoutedEventArgs e)
        {
            // Reads IsChecked instead of assuming checked, so one handler covers either state. The
            // cast throws if IsChecked is null.
            if ((bool)chkAnyFormat.IsChecked)
            {
                lblOutputFormat.Content = ResourceLibrary.GetString("LabelOutputAnyFormat");
            }
            else
            {
                lblOutputFormat.Content = ResourceLibrary.GetString("LabelOutputFormat");
            }
        }

        #endregion

        #region Merging

        private void cmdBrowseMasterTermbase_Click(object sender, RoutedEventArgs e)
        {
            Forms.OpenFileDialog dlog = new Forms.OpenFileDialog();
            dlog.Multiselect = false;
            // CheckFileExists makes the dialog accept only a path that exists when it is chosen.
            dlog.CheckFileExists = true;
            // The "|" joins the termbase filter entries from IO.GetBrowseTermbaseFilter to the
            // all-files entry.
            dlog.Filter = IO.GetBrowseTermbaseFilter() + "|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
            if (dlog.ShowDialog() == Forms.DialogResult.OK)
            {
                txtMasterTermbase.Text = dlog.FileName;
            }
        }

        #endregion
    }
}
