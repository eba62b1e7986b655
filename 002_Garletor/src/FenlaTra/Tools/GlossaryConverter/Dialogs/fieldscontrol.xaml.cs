/*
 * Lets the user edit a list of field definitions that arrives through the DataContext. For each
 * field the user can set a level, a language, a content type or the ignore flag, and can also add,
 * delete and reorder fields. Toolbar clicks, right-clicks on columns 1 to 3 and Alt+Up/Down all
 * lead into shared helpers that change the selected rows and then call SetButtonStatus.
 * SetButtonStatus works out which buttons are enabled from the selection and the FieldSettings
 * filter, and raises ChangeOkStatus so the host can enable its OK button. On unload the bound
 * collection is reordered in place.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    public partial class FieldsControl : UserControl
    {
        /// <summary>
        /// SetButtonStatus raises this only after the control is loaded and FieldSettings is set;
        /// the argument says whether the current field setup can be accepted.
        /// </summary>
        public delegate void ChangeOkStatusHandler(bool status);
        public event ChangeOkStatusHandler ChangeOkStatus;

        /// <summary>
        /// AddField sets this flag. ItemContainerGenerator_StatusChanged clears it once the newly
        /// inserted first row has a container that can be selected and focused.
        /// </summary>
        private bool _itemAdded;
        private FieldDialogSettings _fieldSettings;

		/// <summary>
		/// Assigning settings re-evaluates the buttons at once, but SetButtonStatus does nothing
		/// until the control is loaded.
		/// </summary>
		public FieldDialogSettings FieldSettings
        {
            get { return _fieldSettings; }
            set 
            {
                _fieldSettings = value;
                SetButtonStatus();
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the edit panel keeps its layout space while invisible.
        /// </summary>
        public bool DisplayEditButtons
        {
            set
            {
                if (value)
                    panelModify.Visibility = Visibility.Visible;
                else
                    panelModify.Visibility = Visibility.Hidden;
            }
        }

		public FieldsControl()
		{
			this.InitializeComponent();

            // Localisation
            ResourceLibrary.Localise(this.GriHeaderName, "HeaderName", "Name");
            ResourceLibrary.Localise(this.GriHeaderFieldType, "HeaderFieldType", "Field Type");
            ResourceLibrary.Localise(this.GriHeaderFieldContent, "HeaderFieldContent", "Content");
            ResourceLibrary.Localise(this.GriHeaderLanguage, "HeaderLanguage", "Language");
            ResourceLibrary.Localise(this.TexField);
            ResourceLibrary.Localise(this.buttonLanguage);
            ResourceLibrary.Localise(this.buttonEntryLevel);
            ResourceLibrary.Localise(this.buttonIndexLevel);
            ResourceLibrary.Localise(this.buttonTermLevel);
            ResourceLibrary.Localise(this.buttonSubFieldLevel);
            ResourceLibrary.Localise(this.buttonIgnore);
            ResourceLibrary.Localise(this.buttonContentType);
            ResourceLibrary.Localise(this.buttonAdd);
            ResourceLibrary.Localise(this.buttonDelete);

            // DataContextChanged binds the collection to the list. Loaded makes the first button
            // evaluation that SetButtonStatus skips before load. Unloaded reorders the collection.
            DataContextChanged += FieldsControl_DataContextChanged;
            Loaded += FieldsControl_Loaded;
            Unloaded += FieldsControl_Unloaded;
            _itemAdded = false;

            // Set tooltips
            Reports.SetToolTip(this.buttonEntryLevel, ResourceLibrary.GetString("TtFieldEditEntryLevel"), 2000);
            Reports.SetToolTip(this.buttonIndexLevel, ResourceLibrary.GetString("TtFieldEditLanguageLevel"), 2000);
            Reports.SetToolTip(this.buttonTermLevel, ResourceLibrary.GetString("TtFieldEditTermLevel"), 2000);
            Reports.SetToolTip(this.buttonSubFieldLevel, ResourceLibrary.GetString("TtFieldEditSubFieldLevel"), 2000);
            Reports.SetToolTip(this.buttonLanguage, ResourceLibrary.GetString("TtFieldEditLanguage"), 2000);
            Reports.SetToolTip(this.buttonAdd, ResourceLibrary.GetString("TtFieldEditAddNew"), 2000);
            Reports.SetToolTip(this.buttonDelete, ResourceLibrary.GetString("TtFieldEditDelete"), 2000);
            Reports.SetToolTip(this.buttonIgnore, ResourceLibrary.GetString("TtFieldEditIgnore"), 2000);
            Reports.SetToolTip(this.buttonContentType, ResourceLibrary.GetString("TtFieldContentType"), 2000);
            Reports.SetToolTip(this.buttonUp, ResourceLibrary.GetString("TtFieldSortUp"), 2000);
            Reports.SetToolTip(this.buttonDown, ResourceLibrary.GetString("TtFieldSortDown"), 2000);
            
            // A freshly added row can only be selected and focused after its ListViewItem exists,
            // so this handler waits for the generator.
            lstFields.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        #region Event Handlers

        /// <summary>
        /// Reorders the bound collection when the control unloads. It keeps the same
        /// ObservableCollection instance, so anyone holding it sees the new order.
        /// </summary>
        void FieldsControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            var dataSource = DataContext as ObservableCollection<FieldDefinition>;
            if (dataSource == null)
                return;

            // In alphabet mode the collection is sorted first, then undefined fields go ahead of
            // defined ones. Otherwise the order is undefined fields, then defined Language fields,
            // then other defined fields, each group keeping its current relative order. For
            // example, [A defined Term, B undefined, C defined Language] becomes [B, C, A].
            var result = new List<FieldDefinition>();
            if (ApplicationSettings.Instance.SortMode == tSortMode.Alphabet)
            {
                EntrySorter.Sort(DataContext as ObservableCollection<FieldDefinition>, new FieldDefinition.FieldDefinitionSorter());
                result.AddRange(dataSource.Where(f => !f.IsDefined));
                result.AddRange(dataSource.Where(f => f.IsDefined));
            }
            else
            {
                result.AddRange(dataSource.Where(f => !f.IsDefined));
                result.AddRange(dataSource.Where(f => f.IsDefined && f.FieldType == FieldDefinition.tFieldType.Language));
                result.AddRange(dataSource.Where(f => f.IsDefined && f.FieldType != FieldDefinition.tFieldType.Language));
            }

            // Clearing and refilling the collection, rather than assigning a new one, keeps
            // existing references to it valid.
            dataSource.Clear();
            foreach (var f in result)
                dataSource.Add(f);
        }

        private void FieldsControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetButtonStatus();
        }

        private void lstFields_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetButtonStatus();
        }

        /// <summary>
        /// Only an enumerable DataContext becomes the ItemsSource; any other value leaves the
        /// previous source in place. The first row is selected so the buttons have something to act
        /// on.
        /// </summary>
        void FieldsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null && DataContext is IEnumerable)
                lstFields.ItemsSource = (IEnumerable)DataContext;
			AdjustColumnWidths();
            if (lstFields.Items.Count > 0)
                lstFields.SelectedIndex = 0;
        }

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AddFieldsWindow();
            dialog.Owner = Window.GetWindow(this);
			ScreenHelper.PositionWindowRelativeToButton(this, dialog, buttonAdd);
			// A cancelled or closed dialog yields false or null, and both skip the insertion.
			// Widths and buttons are refreshed once, after all names are added.
			if (dialog.ShowDialog().GetValueOrDefault())
            {
                foreach (var name in dialog.Fields)
                {
                    var ds = (ObservableCollection<FieldDefinition>)lstFields.ItemsSource;
                    AddField(name, ds);
                }
            	
				AdjustColumnWidths();
				SetButtonStatus();
			}
        }

		/// <summary>
		/// Skips a name that already appears as many times as the four-element level array has
		/// entries. Otherwise it inserts a new Unknown-type row at index 0 and sets _itemAdded, so
		/// the generator handler selects and focuses that row.
		/// </summary>
		private void AddField(string name, ObservableCollection<FieldDefinition> data)
		{
            var fieldTypes = new FieldDefinition.tFieldType[] {
                FieldDefinition.tFieldType.EntryField, 
                FieldDefinition.tFieldType.IndexField, 
                FieldDefinition.tFieldType.TermField, 
                FieldDefinition.tFieldType.SubField 
            };

            if (data.Where(f => f.Name == name).ToList().Count == fieldTypes.Length)
                return;

            _itemAdded = true;
            data.Insert(0, new FieldDefinition(name, FieldDefinition.tFieldType.Unknown));
		}

		/// <summary>
		/// Inserting an item does not create its ListViewItem straight away, so selection and focus
		/// wait until the generator reports ContainersGenerated. The flag limits this to the
		/// generation that follows an AddField call.
		/// </summary>
		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			var generator = (ItemContainerGenerator)sender;
            if (_itemAdded && generator.Status == GeneratorStatus.ContainersGenerated && lstFields.Items.Count > 0)
            {
                lstFields.SelectedIndex = 0;
                ((ListViewItem)lstFields.ItemContainerGenerator.ContainerFromIndex(0)).Focus();
                _itemAdded = false;
            }
		}

        /// <summary>
        /// Removes the selected items from the last to the first, looking up each one by its
        /// current list index. selectionStart therefore ends as the position the first selected
        /// item had when it was removed. That row is selected again, or the row before it if the
        /// position fell off the end. With five rows and only the last selected, selectionStart is
        /// 4, the list shrinks to 4 rows, and row 3 is selected and focused.
        /// </summary>
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            var selectionStart = 0;
            var ds = (ObservableCollection<FieldDefinition>)lstFields.ItemsSource;
            for (var i = lstFields.SelectedItems.Count - 1; i >= 0; i--)
            {
                selectionStart = lstFields.Items.IndexOf(lstFields.SelectedItems[i]);
                ds.RemoveAt(selectionStart);
            }

            // An emptied list has no row to select or focus, so the method stops here.
            if (lstFields.Items.Count == 0)
                return;

			var resultIndex = selectionStart;
			if (selectionStart >= lstFields.Items.Count)
                resultIndex = selectionStart - 1;

			AdjustColumnWidths();
            SetButtonStatus();
            lstFields.SelectedIndex = resultIndex;
            ((ListViewItem)lstFields.ItemContainerGenerator.ContainerFromIndex(resultIndex)).Focus();
        }

        /// <summary>
        /// The four level buttons share UpdateFieldType, which applies the level to every selected
        /// row.
        /// </summary>
        private void buttonEntryLevel_Click(object sender, RoutedEventArgs e)
        {
            UpdateFieldType(FieldDefinition.tFieldType.EntryField);
        }

        private void buttonIndexLevel_Click(object sender, RoutedEventArgs e)
        {
            UpdateFieldType(FieldDefinition.tFieldType.IndexField);
        }

        private void buttonTermLevel_Click(object sender, RoutedEventArgs e)
        {
            UpdateFieldType(FieldDefinition.tFieldType.TermField);
        }

        private void buttonSubFieldLevel_Click(object sender, RoutedEventArgs e)
        {
            UpdateFieldType(FieldDefinition.tFieldType.SubField);
        }

        private void buttonLanguage_Click(object sender, RoutedEventArgs e)
        {
            if (lstFields.SelectedItems.Count == 0)
                return;

            // The dialog is opened with the first selected field's name, but the chosen language
            // is copied to every selected field. Only after that does UpdateFieldType turn the
            // fields into Language fields.
            var dlg = new LanguagesWindow((lstFields.SelectedItem as FieldDefinition).Name);
            ScreenHelper.PositionWindowRelativeToButton(this, dlg, buttonLanguage);
            dlg.ShowDialog();
            // Both HasValue and a true result are required, so a cancelled or closed dialog leaves
            // the fields unchanged.
            if (dlg.DialogResult.HasValue)
            {
                if (dlg.DialogResult.GetValueOrDefault())
                {
                    foreach (FieldDefinition item in lstFields.SelectedItems)
                    {
                        item.LanguageCode = dlg.SelectedLanguage.LanguageCode;
						item.LanguageName = dlg.SelectedLanguage.Name;
                    }
					AdjustColumnWidths();
					UpdateFieldType(FieldDefinition.tFieldType.Language);
                }
            }
        }

		private void buttonIgnore_Click(object sender, RoutedEventArgs e)
		{
            if (lstFields.SelectedItems.Count == 0)
                return;

			// Toggles the selection as a group. If any selected field is not ignored, all of them
			// become ignored; only when all are already ignored are they all un-ignored. A
			// selection of one ignored and one not-ignored field ends with both ignored.
			var ignore = false;
			foreach (FieldDefinition item in lstFields.SelectedItems)
				if (!item.Ignore)
				{
					ignore = true;
					break;
				}

            foreach (FieldDefinition item in lstFields.SelectedItems)
                item.Ignore = ignore;
			
            SetButtonStatus();
        }

        private void buttonContentType_Click(object sender, RoutedEventArgs e)
        {
            if (lstFields.SelectedItems.Count == 0)
                return;

            var dlg = new ContentTypeWindow();
            dlg.Owner = Window.GetWindow(this);
			ScreenHelper.PositionWindowRelativeToButton(this, dlg, buttonContentType);

            // Pre-fills the dialog from the selected non-Language fields. While the dialog still
            // holds Unknown it takes a field's content, and a later field with a different content
            // switches it to Text. Picklist values from all selected picklist fields are merged
            // without duplicates through Union.
            bool process = false;
            foreach (var item in lstFields.SelectedItems.Cast<FieldDefinition>())
            {
                if (item.FieldType != FieldDefinition.tFieldType.Language)
                {
                    process = true;
                    if (dlg.ContentType == FieldDefinition.tFieldContent.Unknown)
                        dlg.ContentType = item.FieldContent;
                    else if (dlg.ContentType != item.FieldContent)
                        dlg.ContentType = FieldDefinition.tFieldContent.Text;

                    if (item.FieldContent == FieldDefinition.tFieldContent.Picklist)
                    {
                        var p = dlg.PicklistValues.Union(item.PicklistValues).ToList();
                        dlg.PicklistValues.Clear();
                        dlg.PicklistValues.AddRange(p);
                    }
                }
            }
            
            // If the selection holds only Language fields, the dialog never opens.
            if (!process)
                return;
                
            if (dlg.ShowDialog() == false)
                return;

            // The chosen content is written back to non-Language fields only, and their picklists
            // are replaced by the dialog's list.
            foreach (var field in lstFields.SelectedItems.Cast<FieldDefinition>())
            {
                if (field.FieldType != FieldDefinition.tFieldType.Language)
                {
                    field.FieldContent = dlg.ContentType;
                    if (dlg.PicklistValues != null)
                    {
                        field.PicklistValues.Clear();
                        field.PicklistValues.AddRange(dlg.PicklistValues);
                    }
                }
            }
            SetButtonStatus();
        	AdjustColumnWidths();
            // Moving to the row after the last selected one lets the user assign content one row
            // after another.
            MoveSelectionDown();
        }

		#endregion

		#region Switch the Field Type, Field Content, Language by clicking on the right columns. 

		/// <summary>
		/// Right-clicking a selected row in column 1, 2 or 3 (counted from zero) opens the matching
		/// editor. GetClickedColumn returns -1 in every other case, which matches no branch.
		/// </summary>
		private void lstFields_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
            switch(GetClickedColumn(e))
            {
                case 1: HandleFieldTypeChange(); break;
                case 2: HandleFieldContentChange(); break;
                case 3: HandleLanguageChange(); break;
            }			
		}
		
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            XamlHelper.GatherHotkeys(this);
        }

        private void lstFields_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports arrow keys in SystemKey rather than Key, so Alt+Down
            // and Alt+Up are matched there. The enabled state of the move buttons gates both keys,
            // so they are inactive in alphabet mode or with fewer than two rows.
            if (buttonDown.IsEnabled && e.SystemKey == Key.Down)
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    MoveFieldDown();
                    return;
                }
            }

            if (buttonUp.IsEnabled && e.SystemKey == Key.Up)
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    MoveFieldUp();
            }
        }

        private void buttonUp_Click(object sender, RoutedEventArgs e)
        {
            MoveFieldUp();
        }

        private void buttonDown_Click(object sender, RoutedEventArgs e)
        {
            MoveFieldDown();
        }
		#endregion

        #region Private Helper Methods
        /// <summary>
        /// Works on ApplicationSettings.Instance.FieldDefinitions as well as on the selected rows.
        /// </summary>
        private void UpdateFieldType(FieldDefinition.tFieldType type)
        {
            if (lstFields.SelectedItems.Count == 0)
                return;

            var removedItems = new List<FieldDefinition>();
            var fieldsSource = ApplicationSettings.Instance.FieldDefinitions;
            foreach (FieldDefinition field in lstFields.SelectedItems)
            {
                // We don't want a field with multiple field types. 
                var fields = fieldsSource.Where(f => f.Name == field.Name && f.FieldType == type
                    && !removedItems.Any(r => ReferenceEquals(r, f))).ToList();
                if (fields != null && fieldsSource.Any(f => f.Name == field.Name && f.FieldType == FieldDefinition.tFieldType.Unknown))
                    removedItems.AddRange(fields);

                // Every selected row gets the new type. When the type is not Language, the
                // language name and code are cleared, and Language or Unknown content becomes
                // Text.
                field.FieldType = type;
                if (type != FieldDefinition.tFieldType.Language)
                {
                    field.LanguageName = field.LanguageCode = null;
                    if (field.FieldContent == FieldDefinition.tFieldContent.Language || field.FieldContent == FieldDefinition.tFieldContent.Unknown)
                        field.FieldContent = FieldDefinition.tFieldContent.Text;
                }
            }

            // Each collected row is found by reference rather than by name, so only that exact
            // object is removed even when other rows share its name and type.
            foreach (var item in removedItems)
            {
                var index = 0;
                // The collected row itself is removed.
                for (; index < fieldsSource.Count; index++)
                    if (ReferenceEquals(fieldsSource[index], item))
                        break;

                fieldsSource.RemoveAt(index);
            }

            // Widths, buttons and selection are refreshed afterwards, and moving down puts the
            // next row ready for classification.
            AdjustColumnWidths();
            SetButtonStatus();
            MoveSelectionDown();
        }

        /// <summary>
        /// Finds the highest list index among the selected rows, then makes the row after it the
        /// only selection, focusing it and scrolling to it. With rows 2 and 4 of six selected, row
        /// 5 becomes the sole selection. When the highest selected row is the last one, the
        /// selection stays as it is.
        /// </summary>
        private void MoveSelectionDown()
        {
        	var selectionStart = 0;
            for (var i = 0; i < lstFields.SelectedItems.Count; i++)
			{
            	var item = lstFields.SelectedItems[i];
            	var lvi = (ListViewItem)lstFields.ItemContainerGenerator.ContainerFromItem(item);
                var index = lstFields.ItemContainerGenerator.IndexFromContainer(lvi);
                if (index > selectionStart)
                    selectionStart = index;
			}

            if (selectionStart < lstFields.Items.Count - 1)
            {
                lstFields.UnselectAll();
                var lvi = (ListViewItem)lstFields.ItemContainerGenerator.ContainerFromItem(lstFields.Items[selectionStart + 1]);
                lvi.IsSelected = true;
                lvi.Focus();
                lstFields.ScrollIntoView(lvi);
            }
        }

        /// <summary>
        /// A GridViewColumn with NaN width sizes to its content only on the first layout. Setting
        /// it to its actual width and then back to NaN makes it measure its content again, so
        /// columns grow or shrink after rows change.
        /// </summary>
        private void AdjustColumnWidths()
        {
            foreach (var column in gridFields.Columns)
            {
                if (double.IsNaN(column.Width))
                    column.Width = column.ActualWidth;
                column.Width = double.NaN;
            }
        }

        private void SetButtonStatus()
        {
            // Before load there is nothing to evaluate; the Loaded handler makes the first real
            // call.
            if (!IsLoaded)
                return;

            // With no rows, every row-level button is off. Up and down need at least two rows and
            // a sort mode other than alphabet, in line with the alphabet sort applied on unload.
            var items = lstFields.Items.Count != 0;
            buttonEntryLevel.IsEnabled = items;
            buttonIndexLevel.IsEnabled = items;
            buttonTermLevel.IsEnabled = items;
            buttonSubFieldLevel.IsEnabled = items;
            buttonLanguage.IsEnabled = items;
            buttonIgnore.IsEnabled = items;
            buttonDelete.IsEnabled = items;
            buttonUp.IsEnabled = buttonDown.IsEnabled = ApplicationSettings.Instance.SortMode != tSortMode.Alphabet && lstFields.Items.Count > 1;
            
            if (!items)
                return;

            var hasLanguage = false;
            var hasField = false;
            var hasDisplayed = false;
            var hasFieldNoUnkown = false;
            var hasNotAddableTermField = false;
            // Scans the selection. hasLanguage marks a Language row, hasField marks a non-ignored
            // level row, hasFieldNoUnkown marks a row of type Unknown, and hasNotAddableTermField
            // marks any row that CanBeTermField rejects.
            foreach (FieldDefinition field in lstFields.SelectedItems)
            {
                switch(field.FieldType)
                {
                    case FieldDefinition.tFieldType.Language: hasLanguage = true; break;
                    case FieldDefinition.tFieldType.EntryField:
                    case FieldDefinition.tFieldType.IndexField:
                    case FieldDefinition.tFieldType.TermField:
                    case FieldDefinition.tFieldType.SubField: if (!field.Ignore) hasField = true; break;
                    case FieldDefinition.tFieldType.Unknown: hasFieldNoUnkown = true; break;
                }
                hasNotAddableTermField |= !CanBeTermField(field);
            }
            // The content type button needs at least one non-ignored level row; Language or
            // Unknown rows alone leave it off.
            buttonContentType.IsEnabled = hasField;

            // Without settings there is no filter to consult. Only the ignore button is adjusted:
            // it is off whenever an Unknown row is selected.
            if (FieldSettings == null)
            {
                buttonIgnore.IsEnabled = !hasFieldNoUnkown;
                return;
            }

            // hasDisplayed looks at every row in the list, not just the selection. Any non-ignored
            // row with Unknown type, Unknown content or an incomplete language sets it.
            foreach (FieldDefinition field in lstFields.Items)
            {
                var item = (ListViewItem)lstFields.ItemContainerGenerator.ContainerFromItem(field);
                if (!field.Ignore)
                {
                    if (field.FieldType == FieldDefinition.tFieldType.Unknown ||
                        field.FieldContent == FieldDefinition.tFieldContent.Unknown ||
                        field.IsIncompleteLanguage)
                        hasDisplayed = true;
                }
            }

            // canLevelUp is true when no non-ignored level row is selected or the filter does not
            // know fields. The language button also needs either no selected Language row or a
            // filter that does not know languages. The level buttons accept a selected Language
            // row only when the filter knows neither languages nor fields.
            bool canLevelUp = !hasField || !FieldSettings.Filter.KnowsFields;
            buttonLanguage.IsEnabled = canLevelUp && (!hasLanguage || !FieldSettings.Filter.KnowsLanguages);
			buttonEntryLevel.IsEnabled = buttonIndexLevel.IsEnabled = buttonTermLevel.IsEnabled = buttonSubFieldLevel.IsEnabled = canLevelUp && (!hasLanguage || !FieldSettings.Filter.KnowsLanguages && !FieldSettings.Filter.KnowsFields);
            // The index, term and sub-field buttons are then reassigned from the term-field check
            // alone, so only the entry button keeps the result of the line above.
            buttonIndexLevel.IsEnabled = buttonTermLevel.IsEnabled = buttonSubFieldLevel.IsEnabled = !hasNotAddableTermField;

            // If we can't handle unknown fields, or if some of the fields haven't been defined, don't allow the user to select any field for deletion
            buttonIgnore.IsEnabled = FieldSettings.Filter.CanHandleUnknownFields || !hasFieldNoUnkown;

            // Enable or disable the OK button
            if (ChangeOkStatus != null)
                ChangeOkStatus(FieldSettings.Filter.CanHandleUnknownFields || !hasDisplayed);
        }

        /// <summary>
        /// Without settings, or outside a tabular format, any field qualifies. In a tabular format
        /// a field qualifies only if its TabPosition is at or after the index of the first Language
        /// entry in AllFields. With that entry at index 2, tab position 1 fails and tab position 3
        /// passes. If AllFields has no Language entry, no field qualifies.
        /// </summary>
        private bool CanBeTermField(FieldDefinition field)
        {
            if (FieldSettings == null)
                return true;
            if (!FieldSettings.Filter.TabularFormat)
                return true;
            for (var index = 0; index < FieldSettings.AllFields.Count; index++)
            {
                if (FieldSettings.AllFields[index].FieldType == FieldDefinition.tFieldType.Language)
                    return field.TabPosition >= index;
            }
            return false;
        }

        /// <summary>
        /// Pre-sets the dialog's type from the selection: it takes a row's type while the dialog
        /// holds Unknown, and a later differing type switches it to TermField. EntryOnly mirrors
        /// whether the index button is disabled. The chosen type is applied by calling the matching
        /// button handler with null arguments, which those handlers do not read; Unknown matches no
        /// case.
        /// </summary>
        private void HandleFieldTypeChange()
		{
			var dlg = new FieldTypeWindow();
			dlg.EntryOnly = !buttonIndexLevel.IsEnabled;
			dlg.FieldType = FieldDefinition.tFieldType.Unknown;
			dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dlg.Owner = Window.GetWindow(this);
			
			foreach (FieldDefinition item in lstFields.SelectedItems)
            {
				if (dlg.FieldType == FieldDefinition.tFieldType.Unknown)
					dlg.FieldType = item.FieldType;
				else if (dlg.FieldType != item.FieldType)
					dlg.FieldType = FieldDefinition.tFieldType.TermField;
			}

            if (dlg.ShowDialog() == false)
            	return;

			switch(dlg.FieldType)
			{
				case FieldDefinition.tFieldType.Language: buttonLanguage_Click(null, null); break;
				case FieldDefinition.tFieldType.EntryField: buttonEntryLevel_Click(null, null); break;
				case FieldDefinition.tFieldType.IndexField: buttonIndexLevel_Click(null, null); break;
				case FieldDefinition.tFieldType.TermField: buttonTermLevel_Click(null, null); break;
				case FieldDefinition.tFieldType.SubField: buttonSubFieldLevel_Click(null, null); break;
			}
		}
		
		private void HandleFieldContentChange()
		{
			buttonContentType_Click(null, null);
		}
		
		private void HandleLanguageChange()
		{
			buttonLanguage_Click(null, null);
		}

		/// <summary>
		/// Walks up the visual tree from the clicked element to its ListViewItem, and returns -1 if
		/// there is none or the row is not selected. The column is found by adding up ActualWidth
		/// from left to right until the sum passes the click's X offset within the list. With
		/// widths 100, 80, 80 and 80, X = 150 passes 100 and stops at 180, giving index 1. Only
		/// indexes 1 to 3 are returned.
		/// </summary>
		private int GetClickedColumn(MouseButtonEventArgs e)
        {
            DependencyObject source = (DependencyObject)e.OriginalSource;
            while (source != null && !(source is ListViewItem))
                source = VisualTreeHelper.GetParent(source);

            if (source == null)
                return -1;

            var field = (FieldDefinition)lstFields.ItemContainerGenerator.ItemFromContainer(source);
            var selectedFields = lstFields.SelectedItems.Cast<FieldDefinition>().ToList();
            if (field == null || selectedFields == null || !selectedFields.Contains(field))
                return -1;

			// Get the actual column
            var columnPosition = e.GetPosition(lstFields).X;
            int index = 0;
            var actualWidth = 0.0;
            foreach (GridViewColumn column in gridFields.Columns)
            {
                actualWidth += column.ActualWidth;
                if (columnPosition < actualWidth)
                    break;
                index++;
            }

			// Check whether we are within the bounds of the correct columns
			if (index < 1 || index > 3)
				return -1;
			return index;
        }

        /// <summary>
        /// Moves the single SelectedIndex row one place up, and the top row wraps to the bottom.
        /// newIndex is computed before removal: with three rows and row 0 selected it is 2. After
        /// RemoveAt the list holds two rows, so the row is appended rather than inserted and ends
        /// at index 2.
        /// </summary>
        private void MoveFieldUp()
        {
            var DataSource = (ObservableCollection<FieldDefinition>)lstFields.ItemsSource;

            var selectedIndex = lstFields.SelectedIndex;
            if (selectedIndex == -1)
                return;

            var selected = lstFields.SelectedItem;
            var newIndex = selectedIndex - 1;
            if (selectedIndex == 0)
                newIndex = lstFields.Items.Count - 1;

            DataSource.RemoveAt(selectedIndex);
            if (newIndex < lstFields.Items.Count)
            {
                DataSource.Insert(newIndex, selected as FieldDefinition);
            }
            else
            {
                DataSource.Add(selected as FieldDefinition);
            }
            lstFields.SelectedIndex = newIndex;
            lstFields.ScrollIntoView(selected);
        }

        /// <summary>
        /// Moves the single SelectedIndex row one place down, and the last row wraps to the top.
        /// Inserting at selectedIndex + 1 after removal works because removal shifted later rows
        /// back by one. From [A, B, C] with A selected, the result is [B, A, C]. With C selected,
        /// newIndex is 0 and C goes to the front.
        /// </summary>
        private void MoveFieldDown()
        {
            var DataSource = (ObservableCollection<FieldDefinition>)lstFields.ItemsSource;
            
            var selectedIndex = lstFields.SelectedIndex;
            if (selectedIndex == -1)
                return;

            var selected = lstFields.SelectedItem;
            var newIndex = selectedIndex + 1;
            if (selectedIndex == lstFields.Items.Count - 1)
                newIndex = 0;

            DataSource.RemoveAt(selectedIndex);
            DataSource.Insert(newIndex, selected as FieldDefinition);
            lstFields.ScrollIntoView(selected);
            lstFields.SelectedIndex = newIndex;
        }

        #endregion
	}
}
