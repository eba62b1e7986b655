using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using static Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.XamlHelper;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Settings page for bilingual output: one file per language pair, its header, and the
    /// languages used without asking.
    /// </summary>
    public partial class BilingualOptionsControl : UserControl
    {
        public BilingualOptionsControl()
        {
            InitializeComponent();
            chkForceBilingual.Localise();
            chkForceBilingualHeader.Localise();
            LabelSourceLanguage.Localise();
            LabelTargetLanguage.Localise();
        }

        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GatherHotkeys(this);
        }
    }
}
