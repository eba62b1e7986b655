using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RepairFenlaTra
{
    /// <summary>
    /// Joins the steps: the product list comes from InfoCollector, [Start] runs the Cleaner off the
    /// UI thread, and every step writes to the report box.
    /// </summary>
    public partial class MainForm : Form
    {
        RichTextBoxReport _report;
        InfoCollector _collector;
        Cleaner _cleaner;

        public MainForm()
        {
            InitializeComponent();
            helpTextBox.Text = Constants.Helptext;
            _report = new RichTextBoxReport(reportRichTextBox);
            _collector = new InfoCollector(_report);
            _cleaner = new Cleaner(_report);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                List<InstallationInfo> installations = _collector.GetInstallations();
                productComboBox.Items.AddRange(installations.ToArray());
                // The help text prefers the latest version, so that one is chosen first.
                productComboBox.SelectedItem = installations.OrderBy(i => new Version(i.Version.FileMajorPart, i.Version.FileMinorPart, i.Version.FileBuildPart, i.Version.FilePrivatePart)).LastOrDefault();
            }
            catch (Exception ex)
            {
                _report.Exception(ex);
            }
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            InstallationInfo selected = productComboBox.SelectedItem as InstallationInfo;
            startButton.Enabled = false;
            // RichTextBoxReport brings each line back to the UI thread with Invoke.
            Task.Run(() =>
            {
                try
                {
                    if (selected != null)
                    {
                        _cleaner.CopyFiles(selected);
                    }
                    else
                    {
                        _report.Warning("No product chosen, no files copied.");
                    }
                    _cleaner.CleanSettingsFiles(_collector.GetBrokenSettingsFiles());
                    _report.Info("\nDone.");
                }
                catch (Exception ex)
                {
                    _report.Exception(ex);
                }
                BeginInvoke(new Action(() => startButton.Enabled = true));
            });
        }

        private void clipboardButton_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(reportRichTextBox.Text);
        }
    }
}
