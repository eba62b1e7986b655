/*
 * Writes glossary entries into a termbase by way of a generated XML import file. Initialise
 * creates the termbase, either from the field list or from a template, and then creates an import
 * definition file and an ImportFileCreator. Write hands each entry to that creator. Finalise
 * closes the import file, runs the import under a ProgressMonitor and deletes the temporary files.
 * GetProgressSteps has to run before Finalise, because the entry count it stores sizes the
 * progress range.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class TermbaseWriter : WriterBase
    {
        string _importDefinitionFilePath = ConversionSettings.TempPath("GeneratedImportDefinition.xdi");
        /// <summary>
        /// Set only by GetProgressSteps; if that is never called it stays 0 and MonitoredImport
        /// gets a smaller range.
        /// </summary>
        int _entryNumber;

        string _importFilePath = ConversionSettings.TempPath("GeneratedImportFile.xml");
        /// <summary>
        /// Null means the termbase layout is built from the incoming fields instead of a template.
        /// </summary>
        string _templateFilePath;

        TermbaseHandler _termbaseHandler;
        ImportFileCreator _importFileCreator;

        public TermbaseWriter(string template)
        {
            _templateFilePath = template;
        }

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);

            _termbaseHandler = new TermbaseHandler();
            _termbaseHandler.Initialise();

            if (_templateFilePath == null)
                _termbaseHandler.CreateTermbase(outputPath, fields);
            else
            {
                // The template fixes the termbase layout, so only incoming fields the template
                // also has go on to the import file creator.
                fields = VerifyFields(fields);
                _termbaseHandler.CreateTermbase(outputPath, _templateFilePath);
            }

            _termbaseHandler.CreateImportDefinitionFile(_importDefinitionFilePath, _importFilePath);

            _importFileCreator = new ImportFileCreator();
            _importFileCreator.Initialise(_importDefinitionFilePath, _importFilePath, fields);
        }

        public override void Finalise()
        {
            // The null checks let Finalise run after a failed Initialise. Clearing both fields
            // afterwards means a second call skips the import.
            if (_importFileCreator != null)
            {
                _importFileCreator.Finalise();

                var logFilePath = ConversionSettings.TempPath("GeneratedImportFile.xml.import.log");
                MonitoredImport(_termbaseHandler, _importDefinitionFilePath, logFilePath, _entryNumber, new Interfaces.ProgressHandler(PassOnProgressValue));

                // MonitoredImport has already deleted the log and definition files; only the
                // import file is left.
                File.Delete(_importFilePath);
            }

            if (_termbaseHandler != null)
                _termbaseHandler.Finalise();

            _importFileCreator = null;
            _termbaseHandler = null;

            // This runs after the import too, so a cancelled conversion leaves no termbase at the
            // output path.
            if (Coordinator.Cancelled)
                File.Delete(_outputPath);
        }

        public static void MonitoredImport(TermbaseHandler termbaseHandler, string importDefinitionFilePath, string logFilePath, int entryNumber, Interfaces.ProgressHandler progressHandler)
        {
            // Max exceeds the GetProgressSteps total by entryNumber: 10 entries give 10 + 1090 +
            // 850 = 1950, against 1940 reported steps.
            ProgressMonitor progressMonitor = new ProgressMonitor
            {
                FileModeOffset = entryNumber,
                Max = entryNumber + 1090 + entryNumber * 85,
                FilePath = logFilePath
            };

            // The handler is attached only for the duration of the import and detached afterwards.
            ProgressMonitor.SetProgressValueHandler setValueFunction = new ProgressMonitor.SetProgressValueHandler(progressHandler.Invoke);
            progressMonitor.SetProgressValue += setValueFunction;

            progressMonitor.StartMonitoring();
            termbaseHandler.ImportFile(importDefinitionFilePath);
            progressMonitor.StopMonitoring();

            progressMonitor.SetProgressValue -= setValueFunction;
            File.Delete(logFilePath);
            File.Delete(importDefinitionFilePath);
        }

        public override void Write(GlossaryEntry entry)
        {
            _importFileCreator.ProcessEntry(entry);
        }

        public override int GetProgressSteps(int entryNumber)
        {
            _entryNumber = entryNumber;
            // Example: 10 entries give 1090 + 10 × 85 = 1940 steps.
            return 1090 + entryNumber * 85;
        }

        private List<FieldDefinition> VerifyFields(List<FieldDefinition> dataFields)
        {
            // Get the field used in the template
            string templatePath = _templateFilePath;
            var reader = new GarletorTbReader();
            var termbaseFields = reader.GetFieldsFromTemplate(templatePath);
            // Keeps, in their original order, the data fields that the template's field list
            // contains by its equality check.
            var verified = dataFields.FindAll(f => termbaseFields.Contains(f));

            // Verify that there is at least one language (there is no way to ignore/map languages as easily).
            if (verified.Find(f => f.FieldType == FieldDefinition.tFieldType.Language) == null)
            {
                string message = ResourceLibrary.GetString("ErrorTemplateNoLanguages");
                throw new NoFieldsException();
            }

            // Warn the user if any fields were skipped.
            if (!ApplicationSettings.Instance.HideDialogs && verified.Count < dataFields.Count)
            {
                // Build message.
                System.Text.StringBuilder message = new System.Text.StringBuilder();
                message.Append(ResourceLibrary.GetString("WarningTemplateSkipFields") + "\n");
                // Except yields the dropped fields, with each one listed once.
                var skipped = dataFields.Except(verified);
                foreach (var field in skipped)
                    message.Append("\n" + field.Name);
                message.Append("\n\n" + ResourceLibrary.GetString("AskContinueConversion"));

                // Show to the user asking if we should continue.
                if (Reports.AskYesNo(message.ToString(), ResourceLibrary.GetString("TitleDataLoss")) == DialogResult.No)
                    throw new NoFieldsException();
            }

            return verified;
        }
    }
}
