/*
 * Code-behind for a WPF options panel with checkboxes, synonym radio options, separator text boxes
 * and a multi-field mode combo box. The constructor localises the visible texts, fills the combo
 * box with four entries and attaches the same tooltip text to each input and its label. The four
 * Checked handlers each set the enabled state of the same five synonym-related controls, so only
 * the inputs that belong to the chosen option can be edited. A double-click on the panel hands the
 * whole control to XamlHelper.GatherHotkeys.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
	/// <summary>
	/// Interaction logic for SpreadsheetControl.xaml
	/// </summary>
	public partial class SpreadsheetControl : UserControl
	{
		public SpreadsheetControl()
		{
			// This must run before anything else in the constructor, because it creates the named
			// controls used below; touching them earlier would hit null fields.
			this.InitializeComponent();

			// Labels
			ResourceLibrary.Localise(this.AccLabelExcelHistory);
			ResourceLibrary.Localise(this.AccLabelExcelTags);
			ResourceLibrary.Localise(this.AccLabelCollapseExcelFields);
			ResourceLibrary.Localise(this.AccLabelRemoveEmptyColums);
			ResourceLibrary.Localise(this.chkRepeatSource);
			ResourceLibrary.Localise(this.lblMultiFieldSeparator);
			ResourceLibrary.Localise(this.lblMultiFieldMode);
			ResourceLibrary.Localise(this.lblSeparator);
			ResourceLibrary.Localise(this.lblSynonymColumn);

			// Synonyms
			ResourceLibrary.Localise(this.optNoSynonymSupport);
			ResourceLibrary.Localise(this.optFullSynonymSupport);
			ResourceLibrary.Localise(this.optLanguageSynonymSupport);
			ResourceLibrary.Localise(this.optColumnSynonymSupport);
			// The group box header is assigned directly from a string key rather than passed to
			// Localise like the other controls.
			grpExcelSynonymSupport.Header = ResourceLibrary.GetString("ExcelSynonymSupport");

			// Combo box
			cmbMultiFieldMode.Items.Add(ResourceLibrary.GetString("optFirstOnly"));
			cmbMultiFieldMode.Items.Add(ResourceLibrary.GetString("optMultipleTerms"));
			cmbMultiFieldMode.Items.Add(ResourceLibrary.GetString("optMultipleFields"));
			cmbMultiFieldMode.Items.Add(ResourceLibrary.GetString("optMergeValues"));
			cmbMultiFieldMode.SelectedIndex = 1;
			
			// Tooltips
			Reports.SetToolTip(this.chkExcelHistory, ResourceLibrary.GetString("TtExcelHistory"), 2000);
			Reports.SetToolTip(this.chkExcelTags, ResourceLibrary.GetString("TtExcelTags"), 2000);
			Reports.SetToolTip(this.chkExcelCollapseFields, ResourceLibrary.GetString("TtCollapseExcelFields"), 2000);
			Reports.SetToolTip(this.optNoSynonymSupport, ResourceLibrary.GetString("TtNoSynonymSupport"), 2000);
			Reports.SetToolTip(this.optFullSynonymSupport, ResourceLibrary.GetString("TtFullSynonymSupport"), 2000);
			Reports.SetToolTip(this.optColumnSynonymSupport, ResourceLibrary.GetString("TtColumnSynonymSupport"), 2000);
			Reports.SetToolTip(this.optLanguageSynonymSupport, ResourceLibrary.GetString("TtLanguageSynonymSupport"), 2000);
			Reports.SetToolTip(this.txtSynonymColumn, ResourceLibrary.GetString("TtSynonymColumn"), 2000);
			Reports.SetToolTip(this.lblSynonymColumn, ResourceLibrary.GetString("TtSynonymColumn"), 2000);
			Reports.SetToolTip(this.chkRepeatSource, ResourceLibrary.GetString("TtRepeatSource"), 2000);
			Reports.SetToolTip(this.txtSeparator, ResourceLibrary.GetString("TtSeparator"), 2000);
			Reports.SetToolTip(this.lblSeparator, ResourceLibrary.GetString("TtSeparator"), 2000);
			Reports.SetToolTip(this.txtMultiFieldSeparator, ResourceLibrary.GetString("TtMultiFieldSeparator"), 2000);
			Reports.SetToolTip(this.lblMultiFieldSeparator, ResourceLibrary.GetString("TtMultiFieldSeparator"), 2000);
			Reports.SetToolTip(this.cmbMultiFieldMode, ResourceLibrary.GetString("TtMultiFieldMode"), 2000);
			Reports.SetToolTip(this.lblMultiFieldMode, ResourceLibrary.GetString("TtMultiFieldMode"), 2000);
			Reports.SetToolTip(this.chkRemoveEmptyColumns, ResourceLibrary.GetString("TtRemoveEmptyColumns"), 2000);
		}

		/// <summary>
		/// Called when the no synonym option is checked
		/// </summary>
		private void SynonymNone_Checked(object sender, RoutedEventArgs e)
		{
			// Every handler sets all five controls explicitly, so the result never depends on
			// which option was checked before. Here every synonym input is disabled.
			this.lblSynonymColumn.IsEnabled = false;
			this.txtSynonymColumn.IsEnabled = false;
			this.chkRepeatSource.IsEnabled = false;
			this.lblSeparator.IsEnabled = false;
			this.txtSeparator.IsEnabled = false;
		}

		/// <summary>
		/// Called when the single line synonym option is checked
		/// </summary>
		private void SynonymOneLine_Checked(object sender, RoutedEventArgs e)
		{
			// Only the separator label and text box stay editable in this mode.
			this.lblSynonymColumn.IsEnabled = false;
			this.txtSynonymColumn.IsEnabled = false;
			this.chkRepeatSource.IsEnabled = false;
			this.lblSeparator.IsEnabled = true;
			this.txtSeparator.IsEnabled = true;
		}

		/// <summary>
		/// Called when the multi line synonym option is checked
		/// </summary>
		private void SynonymMultiLine_Checked(object sender, RoutedEventArgs e)
		{
			// This is the only handler that enables the synonym column label and text box. The
			// separator is disabled here.
			this.lblSynonymColumn.IsEnabled = true;
			this.txtSynonymColumn.IsEnabled = true;
			this.chkRepeatSource.IsEnabled = true;
			this.lblSeparator.IsEnabled = false;
			this.txtSeparator.IsEnabled = false;
		}

		/// <summary>
		/// Called when the multi column synonym option is checked
		/// </summary>
		private void SynonymMultiColumn_Checked(object sender, RoutedEventArgs e)
		{
			// The repeat-source checkbox stays enabled, as in the handler above, but the column
			// and separator inputs are disabled.
			this.lblSynonymColumn.IsEnabled = false;
			this.txtSynonymColumn.IsEnabled = false;
			this.chkRepeatSource.IsEnabled = true;
			this.lblSeparator.IsEnabled = false;
			this.txtSeparator.IsEnabled = false;
		}

		/// <summary>
		/// Called when the user control is double clicked
		/// </summary>
		private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The whole control is passed in, not the element that was clicked.
			XamlHelper.GatherHotkeys(this);
		}
	}
}
