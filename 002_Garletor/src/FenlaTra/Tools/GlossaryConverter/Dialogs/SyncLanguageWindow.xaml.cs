using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for SyncLanguageWindow.xaml
    /// </summary>
    public partial class SyncLanguageWindow : Window
    {
        private string _initialSelection;

        private List<FieldDefinition> _fields;
        public int SelectedField;

        public SyncLanguageWindow(List<FieldDefinition> fields, string initialSelection)
        {
            InitializeComponent();
            ResourceLibrary.Localise(TexLabelChooseSyncLanguage);
            ResourceLibrary.Localise(ButtonOk);
            ResourceLibrary.Localise(CancelButton);
            ResourceLibrary.Localise(WinTitleAvailableLanguages);

            Background = (System.Windows.Media.Brush)Resources["WindowBackgroundBrush"];

            _initialSelection = initialSelection;
            _fields = fields;

            // -1 stays the result when the dialog is cancelled or OK is pressed with nothing
            // selected.
            SelectedField = -1;

            // Only language and entry columns are offered; other column types never appear in the
            // list.
            foreach (FieldDefinition fd in fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language || f.FieldType == FieldDefinition.tFieldType.EntryField))
            {
                // With Excel history support on, history columns are left out so this list agrees
                // with the column selection.
                if (ApplicationSettings.Instance.ExcelHistorySupport && ExcelHistory.IsHistory(fd.Name)) // Sync Language list consistent with column selection for Excel History Support. Remove columns not related to History format
                    continue;

                ListViewItem lvi = new ListViewItem();
                lvi.Content = fd.Name;
                // The field is kept in Tag so OK can map the chosen row back to its position in
                // the full field list.
                lvi.Tag = fd;

                lstLanguages.Items.Add(lvi);
            }

            Loaded += SyncLanguageWindow_Loaded;
            KeyDown += Window_KeyDown;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Man.ShowHelp("Synonymsinmultilineformat");
            }
        }

        /// <summary>
        /// Returns the index of the synchronization column in headers, asking the user only when
        /// the remembered name is not found.
        /// </summary>
        public static int GetSyncColumn(List<FieldDefinition> headers)
        {
            string synonymColumn = ApplicationSettings.Instance.SynonymColumn;
            if (string.IsNullOrWhiteSpace(synonymColumn))
            {
                // With no remembered column, the first language column is used; this assumes
                // headers contains at least one.
                synonymColumn = headers.Find(f => f.FieldType == Core.FieldDefinition.tFieldType.Language).Name;
            }

            int synonymColumnIdx = headers.FindIndex(f => synonymColumn.Equals(f.Name, StringComparison.CurrentCultureIgnoreCase));

            if (synonymColumnIdx == -1)
            {
                // The UI handler receives the remembered name as the preselection and puts the
                // chosen index in Result, or null on cancel.
                UiHandlerItem ui = new UiHandlerItem("SyncLanguageDialog", headers, true);
                ui.Stuff.Add(ApplicationSettings.Instance.SynonymColumn);
                MainWindow.Instance.ProcessUiItem(ui);
                if (ui.Result == null)
                {
                    throw new ConversionCancelledException();
                }

                synonymColumnIdx = (int)ui.Result;

                // The name is saved rather than the index, so later sheets with a different column
                // order still find the column.
                ApplicationSettings.Instance.SynonymColumn = headers[synonymColumnIdx].Name;
                ApplicationSettings.Instance.Save();
            }


            return synonymColumnIdx;
        }


        private void SyncLanguageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            lstLanguages.Focus();
            // Selects the item that best fits the remembered name, so the user usually only has to
            // confirm it.
            int idx = FindNearestItem(_initialSelection);
            lstLanguages.SelectedIndex = idx;
            lstLanguages.ScrollIntoView(lstLanguages.Items[idx]);
            ((ListViewItem)lstLanguages.ItemContainerGenerator.ContainerFromIndex(idx)).Focus();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            if (lstLanguages.SelectedItem != null)
            {
                // Matches by name against the full, unfiltered field list, so SelectedField
                // indexes _fields rather than the list view.
                for (int i = 0; i < _fields.Count; i++)
                {
                    if (_fields[i].Name == ((FieldDefinition)((ListViewItem)lstLanguages.SelectedItem).Tag).Name)
                    {
                        SelectedField = i;
                        break;
                    }
                }
            }

            Close();
        }

        private void lstLanguages_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click confirms the item under the mouse the same way OK does.
            btnOk_Click(null, null);
        }

        /// <summary>
        /// Returns the position of the nearest list item that matches the pattern.
        /// The pattern is a string and the strings in the list are matched from left to right.
        /// The progress of the approach can be described best with a binary number that has the length of the pattern.
        /// This number is called approach . Zeros at the left side of the number are irrelevant.
        /// A zero at any other position means that the left substring left is smaller than the pattern.
        /// A one at any position means that the left substring is equal to the corresponding substring of the pattern.
        /// 1010 means that the first, and the third character are the same as in the pattern and the second, and the
        /// fourth character is smaller.
        /// Binary meanings in this number are preserved in the substring to the left, but not necessarily in following substrings.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns></returns>
        private int FindNearestItem(string pattern)
        {
            // Walks the list once, extending the matched prefix one character at a time; assumes
            // the items are sorted case-insensitively, since it only ever moves forward.
            int approach = 0;
            int listPos = 0;
            while (listPos < lstLanguages.Items.Count)
            {
                // Skips items that share the current prefix but sort below the pattern at the next
                // character, stopping on the last item so the index stays valid.
                while (listPos < lstLanguages.Items.Count - 1 && Match(listPos, pattern, approach) && Smaller(listPos, pattern, approach + 1))
                    listPos++;
                // If the current item does not share one more character with the pattern, no later
                // item can either, so the search ends here.
                if (!Match(listPos, pattern, approach + 1))
                    break;
                approach++;
            }
            // Without a full match, the item before the stopping point is taken as the nearest
            // one; index 0 is kept since there is nothing before it.
            if (!Match(listPos, pattern, pattern.Length) && listPos != 0)
                return listPos - 1;
            return listPos;
        }

        /// <summary>
        /// Does the forparts of the two substrings equal each other?
        /// </summary>
        /// <returns>true if the substrings are equal</returns>
        private bool Match(int listPos, string pattern, int length)
        {
            string s = (lstLanguages.Items[listPos] as ListViewItem).Content.ToString();
            // Both strings are shorter than the requested length, so a prefix of that length
            // cannot match.
            if (length > pattern.Length && length > s.Length)
                return false;

            // Case-insensitive comparison of the first length characters, so "english" matches
            // "English".
            return (string.Compare(s, 0, pattern, 0, length, true) == 0);
        }

        /// <summary>
        /// Is the left string smaller than the pattern?
        /// </summary>
        /// <returns>true if the strings are smaller</returns>
        private bool Smaller(int listPos, string pattern, int length)
        {
            string s = (lstLanguages.Items[listPos] as ListViewItem).Content.ToString();
            if (length > pattern.Length && length > s.Length)
                return false;

            // The item is longer than the pattern and their common part was already matched, so it
            // counts as smaller and the search moves past it.
            if (length > pattern.Length)
                return true;

            return (string.Compare(s, 0, pattern, 0, length, true) < 0);
        }
    }
}
