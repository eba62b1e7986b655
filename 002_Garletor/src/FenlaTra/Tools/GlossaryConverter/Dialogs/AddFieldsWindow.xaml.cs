using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Asks for the names of new fields, one per line.
    /// </summary>
    public partial class AddFieldsWindow : Window
    {
        public AddFieldsWindow()
        {
            InitializeComponent();
            ResourceLibrary.Localise(WinTitleAddNewFields);
            ResourceLibrary.Localise(LabelAddFields);
            ResourceLibrary.Localise(btnOk);
            ResourceLibrary.Localise(btnCancel);
            Background = (SolidColorBrush)Resources["WindowBackgroundBrush"];
            Loaded += (sender, e) => txtFields.Focus();
        }

        /// <summary>
        /// The names typed, trimmed, without empty lines and repeats, in the order typed.
        /// </summary>
        public IEnumerable<string> Fields
        {
            get
            {
                return txtFields.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(f => f.Trim()).Where(f => f.Length > 0).Distinct().ToList();
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
