using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for TbxV3FieldDialog.xaml
    /// </summary>
    public partial class TbxV3FieldDialog : Window
    {
        private tDialect _dialect;

        private TbxV3Mapper _mapper;

        private string _mapPath;

        private string _topic = "MappingDialog";

        public TbxV3FieldDialog(string mapPath, tDialect dialect)
        {
            _dialect = dialect;
            _mapPath = mapPath;

            this.InitializeComponent();

            lblLevelEntry.Text = ResourceLibrary.GetString("Entry");
            lblLevelIndex.Text = ResourceLibrary.GetString("Index");
            lblLevelTerm.Text = ResourceLibrary.GetString("Text");
            TexCommentInputToTbx.Text = ResourceLibrary.GetString("CommentInputToTbx");
            TexCommentTbxToInput.Text = ResourceLibrary.GetString("CommentTbxToInput");

            LabelSourceField.Content = ResourceLibrary.GetString("LabelSourceField"); // "Source Field"
            LabelEntryIdField.Content = ResourceLibrary.GetString("LabelEntryIdField");
            LabelTermIdField.Content = ResourceLibrary.GetString("LabelTermIdField");
            lblTbxField.Content = ResourceLibrary.GetString("LabelTbxField");
            lblTbxNodeNameLabel.Content = ResourceLibrary.GetString("LabelTbxNodeName");
            lblTbxPermitted.Content = ResourceLibrary.GetString("LabelPermittedFieldLevels");
            LabelValueMapping.Content = ResourceLibrary.GetString("LabelValueMapping");
            btnHelp.Content = ResourceLibrary.GetString("ButtonHelp");
            btnOk.Content = ResourceLibrary.GetString("ButtonSave");
            btnCancel.Content = ResourceLibrary.GetString("ButtonCancel");

            // Set the background color of the full window
            this.Background = (SolidColorBrush)this.Resources["WindowBackgroundBrush"];

            // get the list of fields

            _mapper = new TbxV3Mapper(dialect);
            // The mapper is loaded before DataContext is set, so the bindings on lstSources (Maps,
            // CurrentSource) see the loaded maps on first layout.
            _mapper.Init(mapPath);

            this.DataContext = _mapper;

            if (_mapper.Sources != null && _mapper.Sources.Count > 0)
            {
                lstSources.SelectedIndex = 0;
                // The selection is taken from Maps, not Sources, because lstSources is bound to
                // Maps; Sources is only used here as the emptiness check.
                _mapper.CurrentSource = _mapper.Maps[0];
            }

            // At construction tbxTarget has no ItemsSource yet, so this normally does nothing; the
            // picklist is attached later in TbxTypes_SelectionChanged.
            if (tbxTarget.Items.Count > 0)
            {
                tbxTarget.SelectedIndex = 0;
            }

            this.Background = (SolidColorBrush)this.Resources["WindowBackgroundBrush"];
            this.KeyDown += new KeyEventHandler(Window_KeyDown);

            lblDialect.Content = dialect.ToString();
            switch(dialect)
            {
                case tDialect.Basic:
                    imgDialectBasic.Visibility = Visibility.Visible;
                   break;
                case tDialect.Min:
                    imgDialectMin.Visibility = Visibility.Visible;
                    break;
                case tDialect.Core:
                    imgDialectCore.Visibility = Visibility.Visible;
                    // The Core dialect never shows value mapping; LstSources_SelectionChanged and
                    // TbxTypes_SelectionChanged repeat this rule because they set the border again.
                    borderValueMap.Visibility = Visibility.Hidden;
                    break;
            }

            Reports.SetToolTip(this.btnToolTip, ResourceLibrary.GetString("TtBtnToolTip"), 0);
            Reports.SetToolTip(this.btnHelp, ResourceLibrary.GetString("TtBtnHelp"), 2000);
            Reports.SetToolTip(this.btnAddSource, ResourceLibrary.GetString("btnAddSource"), 2000);
            Reports.SetToolTip(this.btnRemoveSource, ResourceLibrary.GetString("btnRemoveSource"), 2000);
            Reports.SetToolTip(this.lstSources, ResourceLibrary.GetString("lstSources"), 2000);
            Reports.SetToolTip(this.txtEntryIdField, ResourceLibrary.GetString("txtEntryIdField"), 2000);
            Reports.SetToolTip(this.txtTermIdField, ResourceLibrary.GetString("txtTermIdField"), 2000);
            Reports.SetToolTip(this.TbxTypes, ResourceLibrary.GetString("TbxTypes"), 2000);
            Reports.SetToolTip(this.fieldSource, ResourceLibrary.GetString("fieldSource"), 2000);
            Reports.SetToolTip(this.tbxTarget, ResourceLibrary.GetString("tbxTarget"), 2000);
            Reports.SetToolTip(this.tbxSource, ResourceLibrary.GetString("tbxSource"), 2000);
            Reports.SetToolTip(this.lblTbxNodeNameLabel, ResourceLibrary.GetString("tbxInternalInfo"), 2000);
            Reports.SetToolTip(this.lblTbxNodeName, ResourceLibrary.GetString("tbxInternalInfo"), 2000);
            Reports.SetToolTip(this.lblTbxPermitted, ResourceLibrary.GetString("tbxInternalInfo"), 2000);
            Reports.SetToolTip(this.lblLevelEntry, ResourceLibrary.GetString("tbxInternalInfo"), 2000);
            Reports.SetToolTip(this.lblLevelIndex, ResourceLibrary.GetString("tbxInternalInfo"), 2000);
            Reports.SetToolTip(this.lblLevelTerm, ResourceLibrary.GetString("tbxInternalInfo"), 2000);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Man.ShowHelp(_topic);
            }
        }

        /// <summary>
        /// fires when a different field is selected in the source field list. Refreshes the list of mappings for this new source.
        /// The new mapping will then still have to be selected in TbxTypes_SelectionChanged()
        /// </summary>
        private void Source_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           // when a source field is selected, this sets which fields would be possible targets
            if (this._mapper.CurrentSource == null) return;

            // initialise the available mappings from the field type, but keep 
            // previously selected targets
            if (_mapper.CurrentSource.PotentialMaps.Count == 0)
            {
                // PotentialMaps is filled only once per source, so targets chosen earlier stay
                // when the user returns to that source.
                _mapper.InitMap(_mapper.CurrentSource);
            }

            TbxTypes.ItemsSource = this._mapper.PotentialTargets;

            // displays the mapping in the UI
            TbxTypes.SelectedItem = _mapper.CurrentTarget;
            // Setting SelectedItem alone may not match, because PotentialTargets can hold
            // different instances; matching on Type finds the equivalent entry.
            if (_mapper.CurrentTarget != null)
            {
                for (int i = 0; i < _mapper.PotentialTargets.Count; i++)
                {
                    if (_mapper.PotentialTargets[i].Type == _mapper.CurrentTarget.Type)
                    {
                        TbxTypes.SelectedIndex = i;
                        // This early return skips the visibility update at the end; that is left
                        // to TbxTypes_SelectionChanged, which fires on the index change.
                        return;
                    }
                }
            }
            TbxTypes.SelectedIndex = 0;

            // hide if no valid targets
            borderValueMap.Visibility = TbxTypes.Items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
		}


        /// <summary>
        /// fires when a different target is selected in the target field
        /// </summary>
        private void TbxTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // fires at startup, before the event lists are initialised
            if (e.AddedItems.Count == 0) return;

            // This assumes a TbxV3MapField is selected; AddedItems being non-empty is the only
            // guard.
            TbxV3MapField field = (sender as ListBox).SelectedItem as TbxV3MapField;

            // hide if no valid targets
            if (_dialect == tDialect.Core || field.Picklist.Count == 0)
            {
                borderValueMap.Visibility = Visibility.Hidden;
            }
            else
            {
                borderValueMap.Visibility = Visibility.Visible;
            }
            tbxTarget.ItemsSource = field.Picklist;
            tbxSource.ItemsSource = field.Picklist;
            // Selecting the first picklist value fires TbxTarget_SelectionChanged, which fills
            // fieldSource with that value's mappings.
            tbxTarget.SelectedIndex = 0;

            lblTbxNodeName.Content = field.Target;
            // An empty Levels list means no restriction, so all three level labels are shown.
            lblLevelEntry.Visibility = (field.Levels.Count == 0 || field.Levels.Contains(FieldDefinition.tFieldType.EntryField)) ? Visibility.Visible : Visibility.Collapsed;
            lblLevelIndex.Visibility = (field.Levels.Count == 0 || field.Levels.Contains(FieldDefinition.tFieldType.IndexField)) ? Visibility.Visible : Visibility.Collapsed;
            lblLevelTerm.Visibility = (field.Levels.Count == 0 || field.Levels.Contains(FieldDefinition.tFieldType.TermField)) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// fires when a tbx target value (the top left pair) is changed, i.e. a new one is selected.
        /// </summary>
        private void TbxTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection, the source grid is cleared so it cannot keep editing the mappings
            // of the previous target value.
            if (e.AddedItems.Count == 0)
            {
                fieldSource.ItemsSource = null;
                return;
            }

            // select the first target from the selected pair in tbx and display the field source values
            fieldSource.ItemsSource = ((sender as DataGrid).SelectedItem as PickListItem).MappingToPicklist;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            TbxV3MapWriter w = new TbxV3MapWriter();
            // The mapping is written only on Save; Cancel and closing the window lose all edits
            // made in this dialog.
            w.SaveFile(this._mapper, this._mapPath);

            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            Man.ShowHelp(_topic);
        }

        private void BtnToolTip_Click(object sender, RoutedEventArgs e)
        {
            // The help cursor is the only record of whether tooltip mode is on, so the button
            // toggles on it.
            if (this.Cursor == Cursors.Help)
            {
                btnToolTip.Background = (SolidColorBrush)this.Resources["ControlBackgroundBrush"];
                this.Cursor = null;
                Reports.DeActivateToolTips();
            }
            else
            {
                btnToolTip.Background = (SolidColorBrush)this.Resources["LightBaseColourBrush"];
                this.Cursor = Cursors.Help;
                Reports.ActivateToolTips();
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void TbxTarget_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // this also fires for the empty new row

            if (e.EditAction == DataGridEditAction.Cancel)
            {
                // user cancelled editing
                return;
            }

            // Duplicate checks cover every source map with the same selected target type, not only
            // the current source.
            string type = (TbxTypes.SelectedItem as TbxV3MapField).Type;
            string current = ((e.EditingElement as TextBox).Text);

            // check whether new name is already in use

            foreach (TbxV3Map m in (this.DataContext as TbxV3Mapper).Maps)
            {
                if (m.SelectedMap.Type == type) // we only check for the same selected TBX field
                {
                    foreach (PickListItem i in m.SelectedMap.Picklist)
                    {
                        foreach (StringWrapper s in i.MappingToPicklist)
                        {
                            // The edited row itself is skipped by reference, so re-confirming an
                            // unchanged value is not reported as a duplicate. The error shows the
                            // target value that already uses the text.
                            if (s.S == current && !ReferenceEquals(s, e.Row.Item))
                            {
                                Reports.Error(ResourceLibrary.GetString("WarningMappingUsedAlreadyFor") + i.Value);
                                // Cancelling keeps the cell in edit mode, so the user has to
                                // change or abandon the duplicate text.
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                }
            }
        }

        private void LstSources_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // when a source field is selected, this sets which fields would be possible targets
            if (this._mapper.CurrentSource == null) return;

            // initialise the available mappings from the field type, but keep 
            // previously selected targets
            if (_mapper.CurrentSource.PotentialMaps.Count == 0)
            {
                _mapper.InitMap(_mapper.CurrentSource);
            }

            TbxTypes.ItemsSource = this._mapper.PotentialTargets;

            // displays the mapping in the UI
            TbxTypes.SelectedItem = _mapper.CurrentTarget;
            if (_mapper.CurrentTarget != null)
            {
                for (int i = 0; i < _mapper.PotentialTargets.Count; i++)
                {
                    // Searches through all targets of this source and looks if a corresponding
                    // current target exists
                    if (_mapper.PotentialTargets[i].Type == _mapper.CurrentTarget.Type)
                    {
                        TbxTypes.SelectedIndex = i;
                        return;
                    }
                }
            }
            TbxTypes.SelectedIndex = 0;

            // hide if no valid targets
            borderValueMap.Visibility = (_dialect == tDialect.Core || (TbxTypes.Items.Count == 0)) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BtnAddSource_Click(object sender, RoutedEventArgs e)
        {
            // initialise window 
            AddFieldsWindow addFields = new AddFieldsWindow();
            addFields.WindowStartupLocation = WindowStartupLocation.Manual;

            // aligns upper window border with the middle of the button and letf window border with the left button border
            Point buttonPosition = (sender as Button).PointToScreen(new Point(0, 0));
            // The popup's top edge sits at the vertical middle of the button and its left edge at
            // the button's left edge, in screen coordinates.
            addFields.Top = buttonPosition.Y + (sender as Button).ActualHeight / 2;
            addFields.Left = buttonPosition.X;

            // show dialog
            bool madeChanges = false;
            if (addFields.ShowDialog() == true)
            {
                foreach (string s in addFields.Fields)
                {
                    // Every name is attempted; the result is true if at least one was new.
                    madeChanges |= this.AddSource(s);
                }
            }

            // make changes visible
            if (madeChanges)
            {
                // Hack from http://stackoverflow.com/questions/661561/how-do-i-update-the-gui-from-another-thread:
                // force redraw of the full form by first setting the datacontext to null and afterwards to mapper
                this.DataContext = null; // does not redraw the two lists. 
                // Resetting DataContext rebinds the lists so the added sources show up.
                this.DataContext = this._mapper;
            }
        }

        /// <summary>
        /// Add a fields and a maping
        /// </summary>
        /// <param name="name"></param>
        /// <returns>true if fields were added</returns>
        private bool AddSource(string name)
        {
            // Source names are unique; an existing name is ignored and reports false.
            if (_mapper.Sources.Find((s) => { return (s.S == name); }) != null)
            {
                return false;
            }

            // add source
            _mapper.Sources.Add(new StringWrapper(name));

            // add map
            TbxV3Map map = new TbxV3Map();
            map.NativeField = name;
            // The map gets its potential targets before it is added, so selecting it never shows
            // an uninitialised map.
            _mapper.InitMap(map);
            _mapper.Maps.Add(map);

            // The new source becomes the current one, so after the rebind it is the selected item.
            _mapper.CurrentSource = map;
            return true;
        }

        private void BtnRemoveSource_Click(object sender, RoutedEventArgs e)
        {
            if (_mapper.CurrentSource == null) return;

            // remove source
            int i = lstSources.SelectedIndex;
            _mapper.Sources.Remove(_mapper.Sources.Find((s) => { return (s.S == _mapper.CurrentSource.NativeField); }));

            // remove map
            _mapper.Maps.Remove(_mapper.CurrentSource);

            // adjust selection source and map
            if (i >= _mapper.Maps.Count) i--;
            _mapper.CurrentSource = (i >= 0) ? _mapper.Maps[i] : null;

            // Hack from http://stackoverflow.com/questions/661561/how-do-i-update-the-gui-from-another-thread:
            // force redraw of the full form by first setting the datacontext to null and afterwards to mapper
            this.DataContext = null; // does not redraw the two lists. 
            this.DataContext = _mapper;
        }
    }
}
