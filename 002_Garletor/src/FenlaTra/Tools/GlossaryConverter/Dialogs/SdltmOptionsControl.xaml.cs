using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using static Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.XamlHelper;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Settings page for translation memories: how long to wait for Studio, and TMX for Trados.
    /// </summary>
    public partial class SdltmOptionsControl : UserControl
    {
        public SdltmOptionsControl()
        {
            InitializeComponent();
            lblSdltmWaitMinutes.Localise();
            chkExportTradosTmx.Localise();
        }

        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GatherHotkeys(this);
        }
    }
}
