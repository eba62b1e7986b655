using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Settings page for the advanced key/value parameters, edited in a grid.
    /// </summary>
    public partial class AdvancedControl : UserControl
    {
        public AdvancedControl()
        {
            InitializeComponent();
            gridAdvanced.SetToolTip(ResourceLibrary.GetString("TtAdvancedFeatures"));
        }
    }
}
