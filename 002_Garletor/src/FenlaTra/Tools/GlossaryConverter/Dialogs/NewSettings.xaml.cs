/*
 * Settings dialog that edits the shared ApplicationSettings.Instance through a tree of pages,
 * where each tree item keeps its page control in Tag and shows it only while selected. On open,
 * the settings are written to a temp file as a snapshot. OK saves the settings and deletes the
 * snapshot. Cancel writes a second dump and compares its text with the snapshot, asking before it
 * reloads the snapshot. If the UI language or theme changed, OK shows a restart prompt whose
 * answer is exposed through RestartScheduled. The selected page's type name chooses the help topic
 * and is stored in SettingsPage on close.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
	public partial class NewSettings
	{
		/// <summary>
		/// Help topic passed to Man.ShowHelp; it keeps this value until a page with a known type is
		/// selected.
		/// </summary>
		private string _topic = "GeneralSettings";
		/// <summary>
		/// Snapshot taken at construction; Cancel compares against it and reloads it.
		/// </summary>
		private string _tmpSettingsPath;
		/// <summary>
		/// Second dump written on Cancel by the same Save method, so a plain text comparison with
		/// the snapshot shows whether anything was edited.
		/// </summary>
		private string _tmpCurrentSettingsPath;
		/// <summary>
		/// Captured at open so OK can tell whether a restart is needed.
		/// </summary>
		private string _oldLanguage;
		private string _oldTheme;

		public bool RestartScheduled { get; set; }

		public NewSettings()
		{
			InitializeComponent();

			KeyDown += SettingsWindow_KeyDown;
			Closing += SettingsWindow_Closing;
			ItemsTree.SelectedItemChanged += ItemsTree_SelectedItemChanged;
			Background = (System.Windows.Media.Brush)Resources["WindowBackgroundBrush"];
			SetContext();

			_oldLanguage = ApplicationSettings.Instance.SelectedUiLanguage.TwoLetterISOLanguageName;
			_oldTheme = ApplicationSettings.Instance.SelectedUiTheme;
			// GetTempFileName creates an empty file with a unique name; the Save below fills it,
			// and ".current" is appended for the comparison dump.
			_tmpSettingsPath = Path.GetTempFileName();
			_tmpCurrentSettingsPath = _tmpSettingsPath + ".current";
			ApplicationSettings.Instance.Save(_tmpSettingsPath);

			Reports.SetToolTip(btnToolTip, ResourceLibrary.GetString("TtBtnToolTip"));
			Reports.SetToolTip(btnHelp, ResourceLibrary.GetString("TtBtnHelp"));

			ApplicationSettings.Instance.RestoreWindowSize("Settings", this);
			InitTree();
		}

		private void ItemsTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			var item = e.NewValue as TreeViewItem;
			if (item == null)
				return;
			
			// Maps the page control's type name to its help topic; a name not listed leaves the
			// previous topic in place.
			switch (item.Tag.GetType().Name)
			{
				case "FormatsControl":
					_topic = "Formats";
					break;
				case "SpreadsheetControl":
					_topic = "Spreadsheet";
					break;
				case "FieldsControlEx":
					_topic = "Fields1";
					break;
				case "UiControl":
					_topic = "UserInterface";
					break;
				case "MergingControl":
					_topic = "Merging1";
					break;
				case "ContentFilterControl":
					_topic = "Filters1";
					break;
				case "TbxControl":
					_topic = "TBXV3";
					break;
				case "AdvancedControl":
					_topic = "AdvancedSettings";
					break;
				case "TermbaseControl":
					_topic = "Termbase";
					break;
			}
		}

		private void InitTree()
		{
			var formats = MakeItem(ResourceLibrary.GetString("TabFormats"), ctlFormats);
			formats.Items.Add(MakeItem(ResourceLibrary.GetString("TabSpreadsheet"), ctlSpreadsheet));
			formats.Items.Add(MakeItem("TBX", ctlTbx));
			formats.Items.Add(MakeItem(ResourceLibrary.GetString("TabTermbase"), ctlTermbase));
			formats.IsExpanded = true;
			ItemsTree.Items.Add(formats);

			ItemsTree.Items.Add(MakeItem(ResourceLibrary.GetString("TabFields"), ctlFieldsEx));
			ItemsTree.Items.Add(MakeItem(ResourceLibrary.GetString("TabFilter"), ctlFilter));
			ItemsTree.Items.Add(MakeItem(ResourceLibrary.GetString("TabMerging"), ctlMerging));
			ItemsTree.Items.Add(MakeItem(ResourceLibrary.GetString("TabUiLanguage"), ctlUi));
			ItemsTree.Items.Add(MakeItem(ResourceLibrary.GetString("TabAdvanced"), ctlAdvanced));

			(ItemsTree.Items[0] as TreeViewItem).IsSelected = true;
			for (var i = 0; i < ItemsTree.Items.Count; i++)
			{
				var item = ItemsTree.Items[i] as TreeViewItem;
				if (item.Tag.GetType().Name == ApplicationSettings.Instance.SettingsPage)
				{
					item.IsSelected = true;
					return;
				}
			}
		}

		/// <summary>
		/// Setting DataContext to null first makes the bindings refresh even when the same instance
		/// is assigned again, for example after Load has changed its values. The Advanced page
		/// binds to the Advanced sub-object instead.
		/// </summary>
		private void SetContext()
		{
			ctlFilter.DataContext = null;
			ctlFilter.DataContext = ApplicationSettings.Instance;

			ctlFieldsEx.DataContext = null;
			ctlFieldsEx.DataContext = ApplicationSettings.Instance;

			ctlFormats.DataContext = null;
			ctlFormats.DataContext = ApplicationSettings.Instance;

			ctlMerging.DataContext = null;
			ctlMerging.DataContext = ApplicationSettings.Instance;

			ctlTbx.DataContext = null;
			ctlTbx.DataContext = ApplicationSettings.Instance;

			ctlSpreadsheet.DataContext = null;
			ctlSpreadsheet.DataContext = ApplicationSettings.Instance;

			ctlTermbase.DataContext = null;
			ctlTermbase.DataContext = ApplicationSettings.Instance;

			ctlUi.DataContext = null;
			ctlUi.DataContext = ApplicationSettings.Instance;

			ctlAdvanced.DataContext = null;
			ctlAdvanced.DataContext = ApplicationSettings.Instance.Advanced;
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
				return;

			DragMove();
		}

		/// <summary>
		/// Runs on every close path, including OK, Cancel and restart, so window size and last page
		/// are always recorded.
		/// </summary>
		private void SettingsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ApplicationSettings.Instance.SaveWindow("Settings", this);

			var item = ItemsTree.SelectedItem as TreeViewItem;
			if (item != null)
				ApplicationSettings.Instance.SettingsPage = item.Tag.GetType().Name;
		}

		#region Bottom bar ---------------------------------------------------------

		/// <summary>
		/// Persists the edited settings. Example: opened with "en", now "de", so the restart prompt
		/// appears and the window stays open until it is answered.
		/// </summary>
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			ApplicationSettings.Instance.Save();
			File.Delete(_tmpSettingsPath);

			var theme = ApplicationSettings.Instance.SelectedUiTheme;
			var selLang = ApplicationSettings.Instance.SelectedUiLanguage;
			var lang = selLang.TwoLetterISOLanguageName;
			if (_oldLanguage != lang || _oldTheme != theme)
				borderRestart.Visibility = Visibility.Visible;
			else
				Close();
		}

		/// <summary>
		/// With SkipVerify set, or no difference from the snapshot, it closes without asking.
		/// Otherwise the unsaved-changes prompt is shown.
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			ApplicationSettings.Instance.Save(_tmpCurrentSettingsPath);
			var currentSt = File.ReadAllText(_tmpCurrentSettingsPath);
			var oldSt = File.ReadAllText(_tmpSettingsPath);

			if (currentSt == oldSt || ApplicationSettings.Instance.SkipVerify)
				RestoreAndCloseCloseSettings();
			else
				borderUnsaved.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Confirms discarding the edits.
		/// </summary>
		private void btnYes_Click(object sender, RoutedEventArgs e)
		{
			borderUnsaved.Visibility = Visibility.Collapsed;
			RestoreAndCloseCloseSettings();
		}

		/// <summary>
		/// Keeps the dialog open with the edits intact.
		/// </summary>
		private void btnNo_Click(object sender, RoutedEventArgs e)
		{
			borderUnsaved.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Sets RestartScheduled before closing so it can be read after the dialog ends.
		/// </summary>
		private void btnRestartYes_Click(object sender, RoutedEventArgs e)
		{
			borderRestart.Visibility = Visibility.Collapsed;
			RestartScheduled = true;
			Close();
		}

		private void btnRestartNo_Click(object sender, RoutedEventArgs e)
		{
			borderRestart.Visibility = Visibility.Collapsed;
			Close();
		}

		/// <summary>
		/// Reloads the snapshot and saves it as the current settings, undoing every edit, including
		/// Load and Reset, then removes both temp files.
		/// </summary>
		private void RestoreAndCloseCloseSettings()
		{
			ApplicationSettings.Instance.Load(_tmpSettingsPath);
			ApplicationSettings.Instance.Save();
			File.Delete(_tmpSettingsPath);
			File.Delete(_tmpCurrentSettingsPath);
			Close();
		}
		
		#endregion

		private void btnLoad_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.Filter = ResourceLibrary.GetString("SettingsFiles") + " (*.gcsettingsxml)|*.gcsettingsxml|" +
				ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				ApplicationSettings.Instance.Load(dlg.FileName);

			// Rebinds the pages whether or not a file was chosen.
			SetContext();
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new System.Windows.Forms.SaveFileDialog();
			dlg.Filter = ResourceLibrary.GetString("SettingsFiles") + " (*.gcsettingsxml)|*.gcsettingsxml|" +
				ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				ApplicationSettings.Instance.Save(dlg.FileName);
		}

		/// <summary>
		/// Moves the settings file aside so ConversionSettings.Init and Load run without it, with
		/// the UI language cleared first. The file is then put back. The reloaded values stay in
		/// memory until OK saves them or Cancel restores the snapshot.
		/// </summary>
		private void btnReset_Click(object sender, RoutedEventArgs e)
		{
			File.Move(ConversionSettings.SettingsFilePath, ConversionSettings.SettingsFilePath + ".tmp");
			ApplicationSettings.Instance.SelectedUiLanguage = null;
			ConversionSettings.Init();
			ApplicationSettings.Instance.Load();
			SetContext();
			File.Delete(ConversionSettings.SettingsFilePath);
			File.Move(ConversionSettings.SettingsFilePath + ".tmp", ConversionSettings.SettingsFilePath);
		}

		private void SettingsWindow_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F1)
				Man.ShowHelp(_topic);

			// Escape takes the same path as Cancel, including the unsaved-changes prompt.
			if (e.Key == Key.Escape)
				btnCancel_Click(null, null);
		}

		private void btnHelp_Click(object sender, RoutedEventArgs e)
		{
			Man.ShowHelp(_topic);
		}

		private void btnToolTip_Click(object sender, RoutedEventArgs e)
		{
			// The Help cursor doubles as the on/off state of tooltip mode.
			if (Cursor == Cursors.Help)
			{
				btnToolTip.Background = (System.Windows.Media.Brush)Resources["ControlBackgroundBrush"];
				Cursor = null;
				Reports.DeActivateToolTips();
			}
			else
			{
				btnToolTip.Background = (System.Windows.Media.Brush)Resources["LightBaseColourBrush"];
				Cursor = Cursors.Help;
				Reports.ActivateToolTips();
			}
		}

		/// <summary>
		/// Tag holds the page control, so selecting an item shows its page.
		/// </summary>
		private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
		{
			((e.Source as TreeViewItem).Tag as UserControl).Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Collapsing the previous page keeps only one page visible at a time.
		/// </summary>
		private void TreeViewItem_Unselected(object sender, RoutedEventArgs e)
		{
			((e.Source as TreeViewItem).Tag as UserControl).Visibility = Visibility.Collapsed;
		}

		private TreeViewItem MakeItem(string name, Object ctl)
		{
			var item = new TreeViewItem { Header = name, Tag = ctl };
			item.Selected += TreeViewItem_Selected;
			item.Unselected += TreeViewItem_Unselected;
			return item;
		}
	}
}
