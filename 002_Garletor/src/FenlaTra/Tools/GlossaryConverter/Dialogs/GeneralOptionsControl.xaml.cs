using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using static Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.XamlHelper;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Settings page for all output formats: empty output, empty fields, the order of the fields,
    /// the user name written into history and the picklist separator.
    /// </summary>
    public partial class GeneralOptionsControl : UserControl
    {
        public GeneralOptionsControl()
        {
            InitializeComponent();
            chkEmptyOutput.Localise();
            chkCreateEmptyFields.Localise();
            lblSortMode.Localise();
            optSortSource.Localise();
            optSortAlphabet.Localise();
            optSortKnownFields.Localise();
            lblCreationUser.Localise();
            lblPicklistSeparator.Localise();
            txtPicklistSeparator.SetToolTip(ResourceLibrary.GetString("TtPicklistSeparator"));
        }

        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GatherHotkeys(this);
        }
    }
}
