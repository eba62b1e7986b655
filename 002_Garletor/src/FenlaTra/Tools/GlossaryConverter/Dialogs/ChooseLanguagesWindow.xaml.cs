/*
 * Lets the user pick a source and a target language from the given field definitions plus a
 * trailing wildcard entry, with both lists showing the same items in the same order.
 * VerifyDefaults preselects both lists from the saved bilingual settings and fills Source and
 * Target. OK overwrites Source and Target with the current choices. The OK button stays enabled
 * only for two different items or two wildcards. The window size is restored on creation and saved
 * on closing under the key ChooseLanguage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
	/// <summary>
	/// Interaction logic for ChooseLanguagesWindow.xaml
	/// </summary>
	public partial class ChooseLanguagesWindow : Window
	{
		/// <summary>
		/// Kept so VerifyDefault can match the saved language names against the definitions.
		/// </summary>
		private List<FieldDefinition> _languages;
		private IEnumerable<string> _languageNames;
		public string Source { get; private set; }
		public string Target { get; private set; }

		public ChooseLanguagesWindow(IEnumerable<FieldDefinition> languages)
		{
			InitializeComponent();
			ResourceLibrary.Localise(TexLabelSelectLanguageHeader);
			ResourceLibrary.Localise(LabelSourceLanguage);
			ResourceLibrary.Localise(LabelTargetLanguage);
			ResourceLibrary.Localise(btnOk);
			ResourceLibrary.Localise(btnCancel);
			ResourceLibrary.Localise(WinTitleSelectLanguages);
			Background = (System.Windows.Media.SolidColorBrush)Resources["WindowBackgroundBrush"];

			ApplicationSettings.Instance.RestoreWindowSize( "ChooseLanguage", this );
			_languages = languages.ToList<FieldDefinition>();
			_languageNames = languages.Select(delegate(FieldDefinition fielddef){return fielddef.Name;});
			// The wildcard goes last, so the item at index i in either list is the name of the
			// i-th definition.
			_languageNames = _languageNames.Append(ApplicationSettings.WildcardAll);
			lstSource.ItemsSource = _languageNames;
			lstTarget.ItemsSource = _languageNames;

			KeyDown += new KeyEventHandler(Window_KeyDown);
			Closing += new System.ComponentModel.CancelEventHandler( ChooseLanguagesWindow_Closing );
		}

		private void ChooseLanguagesWindow_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			ApplicationSettings.Instance.SaveWindow( "ChooseLanguage", this );
		}

		public bool VerifyDefaults()
		{
			var sourcevalid = VerifyDefault(lstSource, ApplicationSettings.Instance.BilingualSourceLanguage);
			// If the saved target has no match, the target falls back to index 1 when the source
			// is at index 0, and to index 0 otherwise, so the two selections differ.
			var targetvalid = VerifyDefault(lstTarget, ApplicationSettings.Instance.BilingualTargetLanguage);

			// select target language if its selection is invalid
			if (!targetvalid)
				lstTarget.SelectedIndex = lstSource.SelectedIndex == 0 ? 1 : 0;

			// initialise with values, in case the dialog's OK button is never pressed (due to errors in UI)
			Source = lstSource.SelectedItem.ToString();
			Target = lstTarget.SelectedItem.ToString();

			return sourcevalid && targetvalid;
		}

		public bool VerifyDefault(System.Windows.Controls.ListBox list, string defValue)
		{
			// With no match, the first list item is selected and false is returned; otherwise the
			// match is selected by its name.
			FieldDefinition found = LanguageFinder.FindBestMatch(defValue, _languages);
			if (found == null)
			{
				list.SelectedIndex = 0;
				return false;
			}
			list.SelectedItem = found.Name;
			return true;
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.Key == Key.F1))
				Man.ShowHelp("FileTypeSupport");
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// Retrieve the property values of the Dialog.
			Source = lstSource.SelectedItem.ToString();
			Target = lstTarget.SelectedItem.ToString();
			// Close the Dialog (Dialog Result true).
			DialogResult = true;
			Close();
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
				this.DragMove();
		}

		private void ListBox_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
		{
			// && binds tighter than ||, so both lists need a selection and then either different
			// indexes or the wildcard in both; English in both lists disables OK, while the
			// wildcard in both enables it.
			btnOk.IsEnabled = lstSource.SelectedIndex != -1 && lstTarget.SelectedIndex != -1
				&& ( lstSource.SelectedIndex != lstTarget.SelectedIndex 
				|| lstSource.SelectedItem.ToString() == ApplicationSettings.WildcardAll 
				&& lstTarget.SelectedItem.ToString() == ApplicationSettings.WildcardAll
				);
		}
	}
}
