using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Lets the user choose the level of fields: language, entry, index, term or sub field.
    /// </summary>
    public partial class FieldTypeWindow : Window
    {
        private readonly Dictionary<FieldDefinition.tFieldType, RadioButton> _options;
        private FieldDefinition.tFieldType _fieldType = FieldDefinition.tFieldType.Unknown;

        public FieldTypeWindow()
        {
            InitializeComponent();
            ResourceLibrary.Localise(WinTitleFieldType);
            ResourceLibrary.Localise(btnOk);
            ResourceLibrary.Localise(btnCancel);
            Background = (SolidColorBrush)Resources["WindowBackgroundBrush"];

            _options = new Dictionary<FieldDefinition.tFieldType, RadioButton>
            {
                { FieldDefinition.tFieldType.Language, optLanguage },
                { FieldDefinition.tFieldType.EntryField, optEntry },
                { FieldDefinition.tFieldType.IndexField, optIndex },
                { FieldDefinition.tFieldType.TermField, optTerm },
                { FieldDefinition.tFieldType.SubField, optSubField }
            };
            foreach (RadioButton option in _options.Values)
            {
                ResourceLibrary.Localise(option);
            }
        }

        /// <summary>
        /// Offers no level below the entry (index, term, sub field), for fields that cannot sit
        /// there.
        /// </summary>
        public bool EntryOnly
        {
            get { return !optIndex.IsEnabled; }
            set { optIndex.IsEnabled = optTerm.IsEnabled = optSubField.IsEnabled = !value; }
        }

        /// <summary>
        /// Unknown until the caller sets it; setting a type checks its option.
        /// </summary>
        public FieldDefinition.tFieldType FieldType
        {
            get { return _fieldType; }
            set
            {
                _fieldType = value;
                RadioButton option;
                if (_options.TryGetValue(value, out option))
                {
                    option.IsChecked = true;
                }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var chosen = _options.FirstOrDefault(o => o.Value.IsChecked == true && o.Value.IsEnabled);
            // Without an allowed choice the dialog stays open.
            if (chosen.Value == null)
            {
                return;
            }
            _fieldType = chosen.Key;
            DialogResult = true;
        }
    }
}
