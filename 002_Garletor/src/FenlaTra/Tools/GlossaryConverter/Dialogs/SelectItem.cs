using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Input = System.Windows.Input;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectItem.xaml
    /// </summary>
    public partial class SelectItem : Window
    {
        /// <summary>
        /// Matched against the items only on Loaded, after the list has been filled.
        /// </summary>
        private string _initialSelection; // selection as given by dialog creator

        public string SelectedItem; // selection after the user had chosen

        public int SelectedIndex;

        private string _helpTopic = "Introduction";

        /// <summary>
        /// itemNames should be sorted case-insensitively, because FindNearestItem walks prefix
        /// groups in order.
        /// </summary>
        public SelectItem(List<string> itemNames, string initialSelection, string title = null, string description = null, string helpTopic = null)
        {
            this.InitializeComponent();
            
            if (title != null)
            {
                this.WinTitleSelectItem.Uid = title;
            }
            if (description != null)
            {
                this.TextLabelSelectDescription.Uid = description;
            }
            if (helpTopic != null)
            {
                this._helpTopic = helpTopic;
            }
            ResourceLibrary.Localise(this.WinTitleSelectItem);
            ResourceLibrary.Localise(this.TextLabelSelectDescription);
            ResourceLibrary.Localise(this.ButtonOk);
            ResourceLibrary.Localise(this.CancelButton);

            // Set the background color of the full window
            this.Background = (System.Windows.Media.SolidColorBrush)this.Resources["WindowBackgroundBrush"];

            this._initialSelection = initialSelection;
            this.SelectedItem = null;
            this.SelectedIndex = -1;
            foreach (string item in itemNames)
            {
                ListViewItem lvi = new ListViewItem();
                lvi.Content = item;
                this.lstItems.Items.Add(lvi);
            }

            // restore last window position and size
            ApplicationSettings.Instance.RestoreWindow(title, this);

            //the triggers
            this.Loaded += SelectItem_Loaded;
            this.KeyDown += Window_KeyDown;

            if (title != null)
            {
                this.Closing += SelectItem_Closing;
            }
        }

        private void SelectItem_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // save window state and position              
            ApplicationSettings.Instance.SaveWindow(this.WinTitleSelectItem.Uid, this);
        }

        private void Window_KeyDown(object sender, Input.KeyEventArgs e)
        {
            if (e.Key == Input.Key.F1)
            {
                Man.ShowHelp(this._helpTopic);
            }
        }

        private void SelectItem_Loaded(object sender, RoutedEventArgs e)
        {
            lstItems.Focus();

            int i = FindNearestItem(_initialSelection);
            lstItems.SelectedIndex = i;
            // If itemNames is empty, index 0 does not exist and this throws.
            lstItems.ScrollIntoView(lstItems.Items[i]);
            // The container exists only after ScrollIntoView has realised it; with virtualisation
            // it may be null until then.
            ListViewItem lvi = (ListViewItem)lstItems.ItemContainerGenerator.ContainerFromIndex(i);

            XamlHelper.AddTruncationTip(lstItems);

            // Set Focus on item   
            lvi.Focus();
        }

        private void Window_MouseDown(object sender, Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == Input.MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // catches "OK" events from lstItems, regardless of whether they come from a double click or the OK button
            this.DialogResult = true;
            // A click on empty space with no selection fails here, because SelectedItem is null.
            this.SelectedItem = (string)(lstItems.SelectedItem as ListViewItem).Content;
            this.SelectedIndex = lstItems.SelectedIndex;
            this.Close();
        }

        private void lstItems_MouseLeftButtonUp(object sender, Input.MouseButtonEventArgs e)
        {
            // A single left click on the list confirms at once, so a double click never reaches
            // its own handler.
            this.btnOk_Click(null, null);
            e.Handled = true;
        }

        private void lstItems_MouseDoubleClick(object sender, Input.MouseButtonEventArgs e)
        {   // is caught by lstItems_MouseLeftButtonUp
        }

        // iterates over all items and returns the first index which leads to a smaller item
        // except if its an exact match. 
        // Exact match == same string (case-insensitive) means same length as well (prefixed items are != same)
        private int FindNearestItem(string pattern)
        {
            int j = 0; // length of the prefix matched so far
            int i = 0; // index of the current item

            while (i < lstItems.Items.Count)
            {
                // skip the items of the current group that sort before the pattern
                while (Match(i, pattern, j) && Smaller(i, pattern, j + 1) && i < lstItems.Items.Count - 1)
                    i++;

                if (!Match(i, pattern, j + 1))
                    break;

                j++; // new, smaller group found
            }

            // Without an exact match the preceding item is chosen, the nearest one that sorts
            // before the pattern; index 0 never goes negative.
            if (this.Match(i, pattern, pattern.Length) || i == 0)
            {
                return i;
            }
            else
                return i - 1;
        }

        private bool Match(int listPos, string pattern, int length)
        {
            string s = (this.lstItems.Items[listPos] as ListViewItem).Content.ToString();

            // A length past both strings ends the comparison as no match, so j cannot grow without
            // bound.
            if (length > pattern.Length && length > s.Length) return false;

            return (String.Compare(s, 0, pattern, 0, length, true) == 0);
        }

        private bool Smaller(int listPos, string pattern, int length)
        {
            string s = (this.lstItems.Items[listPos] as ListViewItem).Content.ToString();

            if (length > pattern.Length && length > s.Length) return false;

            // allows for all shorter strings to be selected also. This is useful when no exact match is available.
            if (length > pattern.Length) return true;

            return (String.Compare(s, 0, pattern, 0, length, true) < 0);
        }
    }
}
