/*
 * Picks the column used for synonym handling and returns both its name and its position in the
 * full field list. A column already saved in the settings is reused without asking. Otherwise the
 * user picks from the language and entry fields, and a real choice is saved for later runs.
 */
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Properties;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{    
    internal class SyncLanguageHandler
    {
        /// <summary>
        /// Name of the chosen column. SelectedIndex is its position in the fields list passed in,
        /// or -1 if the name is not found there.
        /// </summary>
        public string SelectedColumn = null;
        public int SelectedIndex = -1;

        public SyncLanguageHandler(List<FieldDefinition> fields)
        {
            var list = new List<string>();
            foreach (FieldDefinition f in fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language || f.FieldType == FieldDefinition.tFieldType.EntryField))
            {
                // When Excel history support is on, history columns are left out of the
                // candidates.
                if (!ApplicationSettings.Instance.ExcelHistorySupport || !ExcelHistory.IsHistory(f.Name))
                {
                    list.Add(f.Name);
                }
            }

            if (list.Contains(ApplicationSettings.Instance.SynonymColumn))
            {
                SelectedColumn = ApplicationSettings.Instance.SynonymColumn;
                // This index is into the full field list, whose positions are the row cells the
                // caller (ExcelReader) indexes.
                SelectedIndex = fields.FindIndex(f => f.Name == ApplicationSettings.Instance.SynonymColumn);
            }
            else
            {
                var item = new UiHandlerItem("SelectItemDialog", list, true);
                // The first candidate is the dialog's default, followed by three resource keys for
                // the dialog's texts. At least one candidate must exist here.
                item.Stuff.Add(list[0]);
                item.Stuff.Add("TitleAvailableLanguages");
                item.Stuff.Add("LabelChooseSyncLanguage");
                item.Stuff.Add("SynonymHandling");
                MainWindow.Instance.ProcessUiItem(item);
                SelectedColumn = (string)item.Result;
                SelectedIndex = fields.FindIndex(f => f.Name == SelectedColumn);
    
                // A null dialog result falls back to the first candidate, and this fallback is not
                // saved in the settings.
                if (SelectedColumn == null)
                {
                    SelectedColumn = list[0].ToString();
                    SelectedIndex = fields.FindIndex(f => f.Name == SelectedColumn);
                }
                else
                {
                    // Saving the choice lets later runs find it in the candidate list and skip the
                    // dialog.
                    ApplicationSettings.Instance.SynonymColumn = SelectedColumn;
                }
            }
        }
    }
}
