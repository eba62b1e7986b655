using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Input;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for MergeFieldWindow.xaml
    /// </summary>
    public partial class MergeFieldWindow : Window
    {
        // The field chosen by the user.
        public FieldDefinition SelectedField
        {
            // Null when Cancel was pressed, and also when OK was pressed with nothing selected.
            get;
            set;
        }

        /// <summary>
        /// Creates the window for the merge field lookup.
        /// </summary>
        public MergeFieldWindow(List<FieldDefinition> fields)
        {
            InitializeComponent();
            
            // Localise stuff. 
            ResourceLibrary.Localise(LabelMergeFieldHeader);
            ResourceLibrary.Localise(btnOk);
            ResourceLibrary.Localise(btnCancel);
            // WinTitleAddNewFields is the window's own name, so this localises the window itself.
            ResourceLibrary.Localise(WinTitleAddNewFields);

            // Colours
            this.Background = (SolidColorBrush) this.Resources["WindowBackgroundBrush"];

            // Fill fields
            foreach (FieldDefinition field in fields)
            {
                // Items are the definitions themselves, so the list shows whatever their ToString
                // returns and SelectedItem can be cast back.
                lstFields.Items.Add(field);
            }

            // Allow help.
            this.KeyDown += new KeyEventHandler(Window_KeyDown);
        }

        /// <summary>
        /// Allow F1 help to be opened on this dialog.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                Man.ShowHelp("Merging1");
        }

        /// <summary>
        /// Drags window when left mouse button held down.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, hence the check.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Cancel button clicked.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult already closes a modal window; Close only matters when the
            // window was not shown with ShowDialog.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// OK button clicked.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // No check for a selection: OK with nothing picked returns true with a null field, so
            // callers must test for null.
            SelectedField = (FieldDefinition)lstFields.SelectedItem;
            DialogResult = true;
            Close();
        }
    }
}
