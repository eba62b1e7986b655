using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Lets the user choose the content type of fields, and the values of a picklist (one per
    /// line).
    /// </summary>
    public partial class ContentTypeWindow : Window
    {
        private readonly Dictionary<FieldDefinition.tFieldContent, RadioButton> _options;
        private FieldDefinition.tFieldContent _contentType = FieldDefinition.tFieldContent.Unknown;

        public ContentTypeWindow()
        {
            InitializeComponent();
            ResourceLibrary.Localise(WinTitleFieldContent);
            ResourceLibrary.Localise(LabelPicklistValues);
            ResourceLibrary.Localise(btnOk);
            ResourceLibrary.Localise(btnCancel);
            Background = (SolidColorBrush)Resources["WindowBackgroundBrush"];

            _options = new Dictionary<FieldDefinition.tFieldContent, RadioButton>
            {
                { FieldDefinition.tFieldContent.Text, optText },
                { FieldDefinition.tFieldContent.Picklist, optPicklist },
                { FieldDefinition.tFieldContent.Number, optNumber },
                { FieldDefinition.tFieldContent.Date, optDate },
                { FieldDefinition.tFieldContent.Bool, optBool },
                { FieldDefinition.tFieldContent.Media, optMedia }
            };
            foreach (RadioButton option in _options.Values)
            {
                ResourceLibrary.Localise(option);
            }

            // The caller fills PicklistValues after construction, so the box is filled on showing.
            Loaded += (sender, e) => txtPicklist.Text = PicklistValues == null ? "" : string.Join(Environment.NewLine, PicklistValues);
        }

        /// <summary>
        /// Unknown until the caller sets it; setting a type checks its option.
        /// </summary>
        public FieldDefinition.tFieldContent ContentType
        {
            get { return _contentType; }
            set
            {
                _contentType = value;
                RadioButton option;
                if (_options.TryGetValue(value, out option))
                {
                    option.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// After OK, the values typed for a picklist, or null for any other type, so that the
        /// fields keep their values.
        /// </summary>
        public List<string> PicklistValues { get; set; } = new List<string>();

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var chosen = _options.FirstOrDefault(o => o.Value.IsChecked == true);
            // Without a choice the dialog stays open.
            if (chosen.Value == null)
            {
                return;
            }
            _contentType = chosen.Key;
            PicklistValues = _contentType != FieldDefinition.tFieldContent.Picklist ? null :
                txtPicklist.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => v.Trim()).Where(v => v.Length > 0).Distinct().ToList();
            DialogResult = true;
        }
    }
}
