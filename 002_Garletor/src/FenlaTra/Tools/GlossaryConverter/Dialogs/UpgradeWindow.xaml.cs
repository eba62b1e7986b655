using System;
using System.Windows;
using System.Windows.Media;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Controls
{
    /// <summary>
    /// Tells of a newer version with the text of the version file. OK installs it; Cancel keeps
    /// the running version.
    /// </summary>
    public partial class UpgradeWindow : Window
    {
        public UpgradeWindow(string info)
        {
            InitializeComponent();
            ResourceLibrary.Localise(WinTitleUpgrade);
            ResourceLibrary.Localise(TexLabelUpgrade);
            ResourceLibrary.Localise(ButtonOk);
            ResourceLibrary.Localise(CancelButton);
            Background = (SolidColorBrush)Resources["WindowBackgroundBrush"];
            txtInfo.Text = info;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            try
            {
                Upgrader.Install();
            }
            catch (Exception ex)
            {
                Reports.Exception(ex);
            }
        }
    }
}
