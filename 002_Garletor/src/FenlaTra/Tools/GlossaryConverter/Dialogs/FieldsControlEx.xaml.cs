/*
 * Binds the field-definition editor to the settings: each time this control's data context
 * changes, the inner ctlFields control gets that ApplicationSettings object's FieldDefinitions, or
 * null once the context is cleared; the constructor also puts the picklist-separator tooltip on
 * both the text box and its label.
 */
using System.Windows;
using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for FieldsControlEx.xaml
    /// </summary>
    public partial class FieldsControlEx : UserControl
    {
        public FieldsControlEx()
        {
            InitializeComponent();
            DataContextChanged += AdvancedControl_DataContextChanged;
            Reports.SetToolTip(txtPicklistSeparator, ResourceLibrary.GetString("TtPicklistSeparator"), 2000);
            Reports.SetToolTip(lblPicklistSeparator, ResourceLibrary.GetString("TtPicklistSeparator"), 2000);
        }

        private void AdvancedControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
            {
                ctlFields.DataContext = null;
                return;
            }
            // A non-null context of any other type makes the as-cast yield null and this line
            // throw.
            ctlFields.DataContext = (DataContext as ApplicationSettings).FieldDefinitions;
        }
    }
}
