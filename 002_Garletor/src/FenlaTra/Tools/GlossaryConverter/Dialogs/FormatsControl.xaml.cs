/*
 * A WPF control for editing the application settings' list of format pairs, each mapping an input
 * format name to an output format name. The two combo boxes choose a pair, and every change
 * re-runs ShouldAddPair to enable Add and show the add warning. Add removes an existing pair with
 * the same source before appending the new one. Picking a list entry loads its pair back into the
 * combos, and Delete removes the selected pairs by source name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    ///    Interaction logic for FormatsControl.xaml
    /// </summary>
    public partial class FormatsControl
    {
        #region private instances

        /// <summary>
        /// Edits to FormatMaps act directly on the shared singleton's collection, not on a copy
        /// owned by this control.
        /// </summary>
        private readonly ApplicationSettings _as = ApplicationSettings.Instance; //makes typing easier for Application Settings.

        #endregion

        public FormatsControl()
        {
            InitializeComponent();

            // Localise labels.
            ResourceLibrary.Localise(LabelDefaultOutput);
            ResourceLibrary.Localise(LabelCustomFormats);
            //labels:
            ResourceLibrary.Localise(LabelFromThis);
            ResourceLibrary.Localise(LabelToThis);
            //buttons:
            ResourceLibrary.Localise(cmdAdd);
            ResourceLibrary.Localise(cmdDelete);
            ResourceLibrary.Localise(lblAddWarning);

            // Set tooltips.
            Reports.SetToolTip(cmbDefaultFormat, ResourceLibrary.GetString("TtDefaultOutputFormat"), 2000);
            Reports.SetToolTip(cmbSourceFormat, ResourceLibrary.GetString("TtInputFormat"), 2000);
            Reports.SetToolTip(cmbTargetFormat, ResourceLibrary.GetString("TtOutputFormat"), 2000);
            Reports.SetToolTip(cmdAdd, ResourceLibrary.GetString("TtAddFormatPair"), 2000);
            Reports.SetToolTip(cmdDelete, ResourceLibrary.GetString("TtDeleteFormatPair"), 2000);
            Reports.SetToolTip(lstFormatPair, ResourceLibrary.GetString("TtFormatPairList"), 2000);
        }

        /// <summary>
        /// Returns false when either combo has no selection, or when the first pair with the chosen
        /// source already has the chosen target. With pairs holding A→B, choosing A and B gives
        /// false, while A and C gives true, and Add then replaces A→B.
        /// </summary>
        private bool ShouldAddPair()
        {
            if (cmbSourceFormat.SelectedItem == null || cmbTargetFormat.SelectedItem == null)
                return false;

            string from = (cmbSourceFormat.SelectedItem as Interfaces.IFilter).Name;
            string to = (cmbTargetFormat.SelectedItem as Interfaces.IFilter).Name;

            //if we already have exactly this pair, there is nothing to add
            if ((_as.FormatMaps.Any(m => m.Source == @from))
                 && (_as.FormatMaps.First(m => m.Source == from).Target == to))
                return false;
            else
                return true;
        }

        private void cmdAdd_Click(object sender, RoutedEventArgs e)
        {
            //check if the From already exists:
            if (_as.FormatMaps.Any(m => m.Source == (cmbSourceFormat.SelectedItem as Interfaces.IFilter).Name))
            {
                FormatMap toRemove =
                    _as.FormatMaps.First(m => m.Source == (cmbSourceFormat.SelectedItem as Interfaces.IFilter).Name);
                _as.FormatMaps.Remove(toRemove);
            }
            _as.FormatMaps.Add(new FormatMap((cmbSourceFormat.SelectedItem as Interfaces.IFilter).Name,
                                             (cmbTargetFormat.SelectedItem as Interfaces.IFilter).Name));
            // Re-checks the button with the new pair in place; ShouldAddPair now finds it and
            // returns false, which disables Add.
            cmbTargetFormat_SelectionChanged(null, null);
        }

        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list first, because removing pairs from the bound
            // collection can change SelectedItems during the loop.
            foreach (FormatMap m in lstFormatPair.SelectedItems.Cast<FormatMap>().ToList())
            {
                // Pairs are matched by source name, so the first pair with that source is removed
                // even if it is a different object.
                FormatMap toRemove = _as.FormatMaps.First(d => d.Source == m.Source);
                _as.FormatMaps.Remove(toRemove);
            }
        }

        private void cmbTargetFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmdAdd.IsEnabled = ShouldAddPair();
            lblAddWarning.Visibility = cmdAdd.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private void cmbSourceFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both combos feed the same check, so the source handler reuses the target handler;
            // the null arguments are never read.
            cmbTargetFormat_SelectionChanged(null, null);
        }

        private void lstFormatPair_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmdDelete.IsEnabled = lstFormatPair.SelectedItem != null;
            //if one of our formatpairs is selected, we colour in our two comboboxes:
            if (lstFormatPair.SelectedItem != null)
            {
                FormatMap m = lstFormatPair.SelectedItem as FormatMap;
                // Both names are looked up in the source combo's items, and those items are
                // assigned to each combo. Setting SelectedItem raises the combos' selection
                // handlers, which then disable Add because the loaded pair already exists.
                foreach (Interfaces.IFilter item in cmbSourceFormat.Items)
                {
                    if (item.Name == m.Source)
                        cmbSourceFormat.SelectedItem = item;
                    if (item.Name == m.Target)
                        cmbTargetFormat.SelectedItem = item;
                }
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            XamlHelper.GatherHotkeys(this);
        }
    }

    /// <summary>
    /// A one-way converter: ConvertBack always throws, so it only suits bindings that never write
    /// back.
    /// </summary>
    public class StringBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Gives false for null or empty strings and true otherwise; a value that is not a
            // string fails the cast.
            return (!string.IsNullOrEmpty((string) value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
