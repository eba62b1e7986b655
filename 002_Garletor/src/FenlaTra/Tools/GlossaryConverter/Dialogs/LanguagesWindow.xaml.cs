using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages.Model;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Lets the user choose the language of a language field. The language the field name stands
    /// for, if any, is preselected.
    /// </summary>
    public partial class LanguagesWindow : Window
    {
        /// <summary>
        /// A language as the list shows it: its culture code and English name.
        /// </summary>
        public class LanguageItem
        {
            public string LanguageCode { get; set; }
            public string Name { get; set; }
        }

        public LanguageItem SelectedLanguage { get; private set; }

        public LanguagesWindow(string fieldName)
        {
            InitializeComponent();
            ResourceLibrary.Localise(WinTitleAvailableLanguages);
            ResourceLibrary.Localise(btnOk);
            ResourceLibrary.Localise(btnCancel);
            Background = (SolidColorBrush)Resources["WindowBackgroundBrush"];
            txtFieldName.Text = fieldName;

            List<LanguageItem> languages = CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(c => c.Name != "")
                .Select(c => new LanguageItem { LanguageCode = c.Name, Name = c.EnglishName })
                .OrderBy(l => l.Name).ToList();
            lstLanguages.ItemsSource = languages;

            // Field names are often the language itself ("German", "de-DE", "DEU"), which the
            // language finder knows; otherwise the first name starting with the field name.
            LanguageInfo info = LanguageFinder.GetInfo(fieldName);
            lstLanguages.SelectedItem =
                languages.FirstOrDefault(l => info != null && string.Equals(l.LanguageCode, info.LanguageCode, StringComparison.OrdinalIgnoreCase)) ??
                languages.FirstOrDefault(l => !string.IsNullOrEmpty(fieldName) && l.Name.StartsWith(fieldName, StringComparison.OrdinalIgnoreCase));

            Loaded += (sender, e) =>
            {
                if (lstLanguages.SelectedItem != null)
                {
                    lstLanguages.ScrollIntoView(lstLanguages.SelectedItem);
                }
                lstLanguages.Focus();
            };
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectedLanguage = lstLanguages.SelectedItem as LanguageItem;
            // Without a selection the dialog stays open.
            if (SelectedLanguage != null)
            {
                DialogResult = true;
            }
        }

        private void lstLanguages_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnOk_Click(sender, e);
        }
    }
}
