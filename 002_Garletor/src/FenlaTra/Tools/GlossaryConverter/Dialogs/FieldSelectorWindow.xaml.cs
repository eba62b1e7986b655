using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    ///     Dialog to select fields to use
    /// </summary>
    public partial class FieldSelectorWindow
    {
        private readonly string _currentSettingsPath;

        /// <summary>
        ///     Temp path to store application settings when this dialog opened, in case we cancel the dialog
        /// </summary>
        private readonly string _tmpSettingsPath;

        private FieldDialogSettings _settings;

        /// <summary>
        ///     Constructor
        /// </summary>
        public FieldSelectorWindow()
        {
            InitializeComponent();
            ResourceLibrary.Localise(btnOk);
            ResourceLibrary.Localise(CancelButton);
            ResourceLibrary.Localise(WinTitleFieldSelector);
            Background = (System.Windows.Media.SolidColorBrush)base.Resources["WindowBackgroundBrush"];
            DataContextChanged += FieldSelectorWindow_DataContextChanged;
            ctlFields.ChangeOkStatus += ctlFields_ChangeOkStatus;
            ctlFields.DisplayEditButtons = false;
            // The settings file path is kept so both OK and Cancel can put it back as it was when
            // the dialog opened.
            _currentSettingsPath = ConversionSettings.SettingsFilePath;
            // A snapshot of the settings is saved to a temp file on opening, so Cancel can reload
            // it and undo whatever the field control changed while the dialog was open.
            _tmpSettingsPath = Path.GetTempFileName();
            ApplicationSettings.Instance.Save(_tmpSettingsPath);
        }

        /// <summary>
        ///     Settings used and returned by the dialog
        /// </summary>
        public FieldDialogSettings FieldSettings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
                // The control gets the same instance, not a copy, so edits made in the control
                // show up in _settings.
                ctlFields.FieldSettings = _settings;
                // Setting DataContext fires DataContextChanged, which passes the definitions on to
                // ctlFields.
                DataContext = _settings.Definitions;
            }
        }

        /// <summary>
        ///     Checks that language fields are defined, and any field types are explicitly defined.  If not, warns the user with
        ///     a yes/no dlg box.
        /// </summary>
        /// <param name="closeAndCancel">
        ///     Set to True if the dialog should be closed and marked as cancelled
        /// </param>
        /// <returns>
        ///     True/False if the dialog can continue (or undefined fields can be ignored)
        /// </returns>
        private bool ConfirmCloseDialog(ref bool closeAndCancel)
        {
            bool userWantsToContinue = true;
            // closeAndCancel is false on every path except when the user accepts the
            // missing-language warning.
            closeAndCancel = false;
            //check language fields
            if (!_settings.HasDefinedLanguage)
            {
                // The language warning appears only when no field at all could serve as a
                // language. If the user answers Yes, the dialog closes as cancelled and the
                // field-type check is skipped.
                if (!_settings.AllFields.Exists((FieldDefinition field) => field.IsAvailableLanguage))
                {
                    userWantsToContinue = Reports.AskYesNo(ResourceLibrary.GetString("UndefinedLanguageMessage"), ResourceLibrary.GetString("UndefinedLanguageTitle")) == System.Windows.Forms.DialogResult.Yes;
                    if (userWantsToContinue) closeAndCancel = true;
                    return userWantsToContinue;
                }

            }
            //check for undefined field types
            List<FieldDefinition> undefinedFields = _settings.Definitions.FindAll((FieldDefinition field) => !field.IsDefined && !field.Ignore);
            if (undefinedFields.Count > 0)
            {
                userWantsToContinue = Reports.AskYesNo(ResourceLibrary.GetString("UndefinedFieldTypeMessage"), ResourceLibrary.GetString("UndefinedFieldTypeTitle")) == System.Windows.Forms.DialogResult.Yes;
                if (userWantsToContinue)
                {
                    foreach (FieldDefinition fieldDefinition in undefinedFields)
                    {
                        // Only fields still Undefined are given EntryField. Every field in the
                        // list is then set to Ignore, so accepting the warning drops all undefined
                        // fields from the conversion.
                        if (fieldDefinition.FieldType == FieldDefinition.tFieldType.Undefined)
                        {
                            fieldDefinition.FieldType = FieldDefinition.tFieldType.EntryField;
                        }
                        fieldDefinition.Ignore = true;
                    }
                }
            }
            // Answering No to either prompt returns false and the dialog stays open.
            return userWantsToContinue;
        }

        /// <summary>
        ///     Disable OK button until all fields are defined
        /// </summary>
        private void ctlFields_ChangeOkStatus(bool status)
        {
            btnOk.IsEnabled = status;
        }

        /// <summary>
        ///     Pass through datacontext changed
        /// </summary>
        private void FieldSelectorWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ctlFields.DataContext = DataContext;
        }

        /// <summary>
        ///     Allow draggin of window, since it has no frame
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        /// <summary>
        ///     Cancel the dialog and restore settings changes
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs args)
        {
            DialogResult = false;
            // The snapshot is reloaded and written to the normal settings file. This must happen
            // before the temp file is deleted.
            ApplicationSettings.Instance.Load(_tmpSettingsPath, false);
            ApplicationSettings.Instance.Save();
            File.Delete(_tmpSettingsPath);
            // Definitions is set to null on the shared FieldDialogSettings, so the caller sees no
            // field definitions after a cancel.
            FieldSettings.Definitions = null;
            ConversionSettings.SettingsFilePath = _currentSettingsPath;
            Close();
        }

        /// <summary>
        ///     Merge any changed field definitions and save
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs args)
        {
            // This receives closeAndCancel. It is set to true only when the user accepts closing
            // without a defined language.
            bool userWantsToContinue = false;
            if (ConfirmCloseDialog(ref userWantsToContinue))
            {
                //add any new fields to the list from the file, and save, return OK
                DialogResult = !userWantsToContinue;
                // Saved definitions are merged with this dialog's definitions. The list is rebuilt
                // in place, not replaced, so the FieldDefinitions instance stays the same.
                var newFieldDefinitions = FieldReader.MergeFields(ApplicationSettings.Instance.FieldDefinitions.ToList(),
                    _settings.Definitions);
                ApplicationSettings.Instance.FieldDefinitions.Clear();
                foreach (var currentFieldDefinition in newFieldDefinitions)
                    ApplicationSettings.Instance.FieldDefinitions.Add(currentFieldDefinition);
                ApplicationSettings.Instance.Save();
                // The snapshot is no longer needed once the merged settings are saved.
                File.Delete(_tmpSettingsPath);
                ConversionSettings.SettingsFilePath = _currentSettingsPath;
                Close();
            }
        }
    }
}
