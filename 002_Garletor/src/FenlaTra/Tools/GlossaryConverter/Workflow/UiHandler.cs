/*
 * Performs UI work requested through UiHandlerItem objects. The item's Id selects a dialog,
 * message box or settings action, and its Stuff list carries positional arguments. The outcome is
 * written back to Result. Dialogs get the main window as owner only once it is loaded. The casts
 * assume each argument has the expected type at the expected index.
 */
using System;
using System.Windows;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Workflow
{
  class UiHandler
  {
    public void ProcessItem(UiHandlerItem item)
    {
      // Ids are matched exactly; an unknown Id does nothing and leaves Result unchanged.
      switch (item.Id)
      {
        case "FieldDialog":
          FieldSelectorWindow fieldSelector = new FieldSelectorWindow();
          fieldSelector.FieldSettings = (FieldDialogSettings)item.Stuff[0];
          if (MainWindow.Instance.IsLoaded)
            fieldSelector.Owner = MainWindow.Instance;
          fieldSelector.WindowStartupLocation = WindowStartupLocation.CenterOwner;
          // Result is the nullable bool from ShowDialog.
          item.Result = fieldSelector.ShowDialog();
          break;

        case "SelectItemDialog":
          // Stuff[0] can be any sequence, shown through ToString; Stuff[1] may be any object,
          // while Stuff[2] to Stuff[4] must be strings.
          var enumerable = item.Stuff[0] as IEnumerable;
          var list = new List<string>();
          foreach (var obj in enumerable)
          {
            list.Add(obj.ToString());
          }

          var selector = new SelectItem(
            list, 
            item.Stuff[1].ToString(), 
            (string)item.Stuff[2], (string)item.Stuff[3], (string)item.Stuff[4]);
          if (MainWindow.Instance.IsLoaded)
            selector.Owner = MainWindow.Instance;
          selector.WindowStartupLocation = WindowStartupLocation.Manual;
          var dialogResult = selector.ShowDialog();
          // Result is the selected item, or null when the dialog was not confirmed.
          if (dialogResult.Value)
          {
            item.Result = selector.SelectedItem;
          }
          else
          {
            item.Result = null;
          }
          break;

        case "Exception":
          string message = "";
          // The extra message in Stuff[1] is optional and defaults to empty.
          if (item.Stuff.Count > 1)
            message = (string)item.Stuff[1];
          Reports._Exception(item.Stuff[0] as Exception, message);
          break;

        case "VerifyException":
          VerifyException exception = (VerifyException)item.Stuff[0];
          ContentFilterError ed = new ContentFilterError((string)item.Stuff[1], exception);
          ed.ShowDialog();
          break;

        case "SaveFileDialog":
          SaveFileDialog saveFileDialog = (SaveFileDialog)item.Stuff[0];
          // Result is the WinForms DialogResult; the chosen file name stays on the dialog object
          // the caller passed in.
          item.Result = saveFileDialog.ShowDialog();
          break;

        case "MessageBox":
          // All four arguments are optional by position, defaulting to empty text, empty caption,
          // an OK button and an information icon. Example: Stuff {"Done", "Title"} shows an OK box
          // with the information icon.
          string text = "";
          if (item.Stuff.Count > 0)
            text = (string)item.Stuff[0];
          string caption = "";
          if (item.Stuff.Count > 1)
            caption = (string)item.Stuff[1];
          MessageBoxButtons buttons = MessageBoxButtons.OK;
          if (item.Stuff.Count > 2)
            buttons = (MessageBoxButtons)item.Stuff[2];
          MessageBoxIcon icon = MessageBoxIcon.Information;
          if (item.Stuff.Count > 3)
            icon = (MessageBoxIcon)item.Stuff[3];
          // The box is shown without an owner window, which the ServiceNotification option
          // requires; Result is the clicked button's DialogResult.
          item.Result = System.Windows.Forms.MessageBox.Show(null, text, caption, buttons, icon, MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.ServiceNotification);
          break;

        case "ReloadSettings":
          ApplicationSettings.Instance.Load(false);
          break;

        case "AddFields":
          // Each FieldDefinition in Stuff[0] is passed to SetField in list order.
          foreach (var field in item.Stuff[0] as List<FieldDefinition>)
          {
            ApplicationSettings.Instance.SetField(field);
          }
          break;

        case "MergeFieldDialog":
          MergeFieldWindow win = new MergeFieldWindow((List<FieldDefinition>)item.Stuff[0]);
          if (MainWindow.Instance.IsLoaded)
            win.Owner = MainWindow.Instance;
          win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
          var result = win.ShowDialog();
          // GetValueOrDefault treats a null dialog result as cancel.
          if (result.GetValueOrDefault())
          {
            item.Result = win.SelectedField;
          }
          else
          {
            item.Result = null;
          }
          break;

        case "SyncLanguageDialog":
          // A null Stuff[1] is passed on as an empty string.
          SyncLanguageWindow sync = new SyncLanguageWindow((List<FieldDefinition>)item.Stuff[0], (string)item.Stuff[1] ?? "");
          if (MainWindow.Instance.IsLoaded)
            sync.Owner = MainWindow.Instance;
          sync.WindowStartupLocation = WindowStartupLocation.CenterOwner;
          // The caller takes the index of the chosen column; null, on cancel or with nothing
          // chosen, ends the conversion.
          if (sync.ShowDialog().GetValueOrDefault() && sync.SelectedField >= 0)
          {
            item.Result = sync.SelectedField;
          }
          else
          {
            item.Result = null;
          }
          break;

        case "ChooseLanguageWindow":
          ChooseLanguagesWindow choose = new ChooseLanguagesWindow((List<FieldDefinition>)item.Stuff[0]);
          // When VerifyDefaults succeeds, the dialog is skipped and the current choice is returned
          // at once. In both paths Result is source and target joined by a tab, and null means
          // cancel.
          if (choose.VerifyDefaults())
          {
            item.Result = choose.Source + "\t" + choose.Target;
            break;
          }

          if (MainWindow.Instance.IsLoaded)
            choose.Owner = MainWindow.Instance;
          choose.WindowStartupLocation = WindowStartupLocation.CenterOwner;
          result = choose.ShowDialog();
          if (result.GetValueOrDefault())
          {
            item.Result = choose.Source + "\t" + choose.Target;
          }
          else
          {
            item.Result = null;
          }
          break;
      }
    }
  }

  /// <summary>
  /// Carries one UI request: an Id naming the action, positional arguments in Stuff and the answer
  /// in Result. Stuff is created by the constructor and only its contents change.
  /// </summary>
  public class UiHandlerItem
  {
    public bool Wait { get; set; }
    public string Id { get; set; }
    public object Result { get; set; }
    public List<object> Stuff { get; private set; }

    public UiHandlerItem(string id)
    {
      Id = id;
      Stuff = new List<object>();
    }

    public UiHandlerItem(string id, object stuff) : this(id)
    {
      Stuff.Add(stuff);
    }

    public UiHandlerItem(string id, object stuff, bool wait) : this(id, stuff)
    {
      Wait = true;
    }
  }
}
