/*
 * Converts one or more glossary files into a single output file, using each filter's reader and
 * the output filter's writer. Convert picks the output path, restarts the log, and reads the field
 * layout with a FieldReader. It then transcodes language codes for the output encoding, or ignores
 * a language for this run when there is no code for it, sorts the fields and initialises the
 * writer. LoopOverFiles then calls ConvertOneFile once per input. With MergeFiles on, entries are
 * collected in a DuplicateHandler keyed on the field chosen by GetMergeField and written only
 * after every file is read; otherwise each entry is written as soon as it is read. The counters in
 * the instance fields carry across the per-file calls and feed the progress events and the log
 * totals.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;

using Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;
using System.Windows.Forms;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Workflow
{
    /// <summary>
    /// The private methods depend on fields that Convert sets first (_merger, _doVerify, _verifier,
    /// _progressSteps), so LoopOverFiles and ConvertOneFile are only meaningful inside a Convert
    /// call.
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// Progress receives either the running entry counter or a value forwarded unchanged from a
        /// filter's own Progress event; ProgressDone receives a file count (inputPaths.Count for
        /// empty output, FileCounter otherwise).
        /// </summary>
        public delegate void ProgressHandler(int value);
        public delegate void ProgressDoneHandler(int value);
        public delegate void StartProgressHandler(string fileName);
        public delegate void InitProgressCountHandler(string filename, int max);

        /// <summary>
        /// Raised once per Convert, after InitProgressCount, with the formatted message naming the
        /// first input file.
        /// </summary>
        public event StartProgressHandler StartProgress;
        public event InitProgressCountHandler InitProgressCount;
        public event ProgressHandler Progress;
        public event ProgressDoneHandler ProgressDone;

        /// <summary>
        /// Created lazily on the first Convert with MergeFiles on and kept for later calls;
        /// LoopOverFiles brackets each use with Open and Close.
        /// </summary>
        private DuplicateHandler _duplicateHandler;
        /// <summary>
        /// Counts entries rejected by the content filter; it is reset only in Convert, so it
        /// accumulates over all files of one run.
        /// </summary>
        private int _filteredCounter;
        /// <summary>
        /// Starts at 1 and grows by one for every entry read, failed or not, so the number of
        /// entries seen is always this value minus one.
        /// </summary>
        private Int32 _progressCounter;
        /// <summary>
        /// Sum of the term counts of every entry read in this run, including filtered and failed
        /// entries that still hold an entry object.
        /// </summary>
        private Int32 _progressTerms;
        /// <summary>
        /// Divisor for raising Progress, set in Convert to about one hundredth of the expected
        /// maximum and never below 1, so the modulo in ConvertOneFile cannot divide by zero.
        /// </summary>
        private Int32 _progressSteps;
        /// <summary>
        /// Only created when _doVerify is true; every use is guarded by that flag.
        /// </summary>
        private FieldVerifier _verifier;
        private bool _doVerify;
        /// <summary>
        /// Reset at the start of each file and again before the merged output phase, so each logged
        /// duration covers only that phase; the total duration uses _totalProcessingStarted.
        /// </summary>
        private DateTime _processingStarted;
        private DateTime _totalProcessingStarted;
        /// <summary>
        /// Recreated on every Convert; ConvertOneFile uses it to translate languages when
        /// MergeLanguages is on.
        /// </summary>
        private Merger _merger;

        /// <summary>
        /// Message of the last handled entry error; it is not reset per file, so the first error of
        /// a file that repeats the previous message counts as a repeat.
        /// </summary>
        private String _errorMessage;
        /// <summary>
        /// Reset at the start of each file, so after Convert it holds the errors of the last
        /// converted file only.
        /// </summary>
        private Int32 _errorCounter;
        private Int32 _repeatedErrorCounter;

        /// <summary>
        /// Incremented only when ConvertOneFile runs to its end, and never reset here, so it keeps
        /// counting across Convert calls unless the caller resets it.
        /// </summary>
        public Int32 FileCounter { get; set; }

        /// <summary>
        /// inputFilters and inputPaths are paired by index, and inputPaths[0] names the log, the
        /// progress title and the default output. The method returns quietly when the user cancels
        /// or nothing can be converted, and rethrows a failure from the file loop after finalising
        /// the writer.
        /// </summary>
        public void Convert(List<IFilter> inputFilters, List<String> inputPaths, IFilter outputFilter)
        {
            // Holds the settings-level definitions switched to Ignore and Blocked for this run
            // because the output encoding has no code for them; the finally block clears their
            // Ignore flag again.
            List<FieldDefinition> temporaryLanguages = new List<FieldDefinition>();
            // Maps an output language code to the source field that was transcoded to it, only for
            // codes that LanguageFinder flagged as temporary; when two fields map to the same
            // code, the later one replaces the earlier.
            Dictionary<String, FieldDefinition> transcodedLanguageCodes = new Dictionary<String, FieldDefinition>();

            // Everything runs inside this try, so the temporary Ignore flags are cleared on every
            // early return and on every exception.
            try
            {
                // The merger deals with duplicate languages
                _merger = new Merger(false);

                // prepare merging if sensible
                if (ApplicationSettings.Instance.MergeFiles && _duplicateHandler == null)
                {
                    // Only created when none exists yet, so an earlier run's handler is reused.
                    _duplicateHandler = new DuplicateHandler();
                }

                // Determine output path. Null means cancel.
                String outputPath = GetOutputPath(inputPaths, outputFilter);
                // GetOutputPath returns null both when the user cancels and when it catches an
                // exception; both cases end the conversion here.
                if (outputPath == null)
                {
                    return;
                }

                // Initialize log file. Default is already initialized before.
                if (Log._path == null)
                {
                    // With no log yet, one is opened next to the first input so that the size
                    // check below has a file to look at.
                    Log.Init(inputPaths[0] + ".log");
                }
                // if previous log is empty, remove it
                if (File.Exists(Log._path) && new FileInfo(Log._path).Length < 5)
                {
                    // A log under 5 bytes is treated as empty and removed before logging switches
                    // to the output path; for example, a previous log holding only a line break (1
                    // or 2 bytes) is deleted.
                    File.Delete(Log._path);
                }

                // New log for this conversion
                Log.Init(outputPath + ".log");

                // Both timers start together; _processingStarted is later reset per file, while
                // _totalProcessingStarted stays for the final duration line.
                _processingStarted = DateTime.Now;
                _totalProcessingStarted = DateTime.Now;

                // 1. Determine fields to write and languages to transcode
                if (inputPaths.Count == 1)
                {
                    Log.Info(ResourceLibrary.GetString("main_in") + ": " + inputPaths[0], true);
                }
                else
                {
                    Log.Info(ResourceLibrary.GetString("main_in") + ": ", true);
                    foreach (string inputPath in inputPaths)
                    {
                        Log.Info("\t" + inputPath, true);
                    }
                }
                if (ApplicationSettings.Instance.UseContentFilter)
                {
                    Log.Info(ResourceLibrary.GetString("led_filter") + ": " + ApplicationSettings.Instance.ContentFilterText, true);
                }
                if (ApplicationSettings.Instance.ExcelHistorySupport)
                {
                    // The history note is logged only when the setting is on and at least one
                    // input filter, or the output filter, has a name starting with that prefix.
                    if (inputFilters.Any(f => f.Name.StartsWith("Excel")) || outputFilter.Name.StartsWith("Excel"))
                    {
                        Log.Info(ResourceLibrary.GetString("ExcelHistoryActive"), true);
                    }
                }
                Log.Info(ResourceLibrary.GetString("main_out") + ": " + outputPath, true);

                Log.Info("\n" + string.Format(ResourceLibrary.GetString("LogConvertStart"), _processingStarted), true);
                if (Reports.DebugMode)
                {
                    Log.Info(string.Format(ResourceLibrary.GetString("LogConvertEntry"), ""), true);
                }

                // The number of entries is unknown until the field analysis has finished, so
                // progress stays indeterminate until InitProgressCount sets a maximum.
                MainWindow.ProgressReporter.SetProgressIndeterminate(true);

                FieldReader fieldReader = new FieldReader();
                // Lets the analysis phase show which file it is reading before the conversion
                // itself starts.
                fieldReader.StartAnalysis += FieldReader_StartAnalysis;

                // A failed read is treated as a cancellation: Coordinator.Cancelled is set and
                // every input reader is finalised; the writer has not been initialised yet, so it
                // is left alone.
                if (!fieldReader.Read(inputFilters, inputPaths))
                {
                    Coordinator.Cancelled = true;
                    foreach (IFilter inputFilter in inputFilters)
                    {
                        inputFilter.Reader.Finalise();
                    }
                    return;
                }

                // With no field marked IsAvailableLanguage there is nothing to convert, and the
                // method returns here.
                if (!fieldReader.Fields.Exists(f => f.IsAvailableLanguage))
                {
                    return;
                }

                // Each language field falls into one of three cases: it has a target code and is
                // not ignored, so it is kept (and recorded when the code is temporary); it has no
                // target code and is not ignored, so it is ignored for this run and remembered; or
                // it is already ignored and is left untouched.
                foreach (FieldDefinition f in fieldReader.Fields.Where(fld => fld.FieldType == FieldDefinition.tFieldType.Language))
                {
                    bool temporaryLanguage;
                    // temporaryLanguage reports whether the returned code is a substitute, which
                    // is the only case listed in the warning below.
                    String targetLanguageCode = LanguageFinder.Transcode(f.LanguageCode, outputFilter.LanguageEncoding, out temporaryLanguage);
                    if (targetLanguageCode != null && !f.Ignore)
                    {
                        if (temporaryLanguage)
                        {
                            transcodedLanguageCodes[targetLanguageCode] = f;
                        }
                        continue;
                    }
                    if (targetLanguageCode == null && !f.Ignore)
                    {
                        f.Ignore = true;
                        // First throws when the settings hold no definition with this field's
                        // name, so every language field read must also exist in
                        // ApplicationSettings.Instance.FieldDefinitions.
                        FieldDefinition fd = ApplicationSettings.Instance.FieldDefinitions.First(definition => definition.Name == f.Name);
                        fd.Ignore = true;
                        fd.Blocked = true;
                        temporaryLanguages.Add(fd);
                    }
                }

                // not-so-nice: this is a marker for one message below to warn users about ditching fields
                String additionalMessageForLanguages = null;

                // One line per transcoded field, "Name (LanguageName -> EnglishName)", joined by
                // "\r\n"; two substitutions give two lines under the ReplacedTarget heading.
                if (transcodedLanguageCodes.Keys.Count > 0)
                {
                    String replacementMessage = "";
                    foreach (String languageCode in transcodedLanguageCodes.Keys)
                    {
                        FieldDefinition f = transcodedLanguageCodes[languageCode];
                        if (replacementMessage != "")
                        {
                            replacementMessage += "\r\n";
                        }
                        replacementMessage += f.Name + " (" + f.LanguageName + " -> " + LanguageFinder.GetInfo(languageCode).EnglishName + ")";
                    }
                    additionalMessageForLanguages = ResourceLibrary.GetString("ReplacedTarget") + "\r\n" + replacementMessage;
                }

                // Ignored languages are listed as "Name (LanguageName, LanguageCode)", and a blank
                // line separates them from the replacement section when both exist.
                if (temporaryLanguages.Count > 0)
                {
                    String ignoreMessage = "";
                    foreach (FieldDefinition f in temporaryLanguages)
                    {
                        if (ignoreMessage != "")
                        {
                            ignoreMessage += "\r\n";
                        }
                        ignoreMessage += f.Name + " (" + f.LanguageName + ", " + f.LanguageCode + ")";
                    }
                    if (additionalMessageForLanguages == null)
                    {
                        additionalMessageForLanguages = "";
                    }
                    else
                    {
                        additionalMessageForLanguages += "\r\n\r\n";
                    }
                    additionalMessageForLanguages += ResourceLibrary.GetString("UndefinedTarget") + "\r\n" + ignoreMessage;
                }

                // The combined message is shown as a dialog only outside command line mode, but it
                // is always written to the log.
                if (additionalMessageForLanguages != null)
                {
                    if (!ApplicationSettings.Instance.CommandLineMode)
                    {
                        Reports.Warning(additionalMessageForLanguages);
                    }
                    Log.Info(additionalMessageForLanguages, true);
                }

                // In merge mode, a null merge field means the user declined to pick one, so all
                // readers and the writer are finalised and nothing is converted.
                if (ApplicationSettings.Instance.MergeFiles && GetMergeField(fieldReader) == null)
                {
                    outputFilter.Writer.Finalise();
                    foreach (IFilter inputFilter in inputFilters)
                    {
                        inputFilter.Reader.Finalise();
                    }
                    return;
                }

                try
                {
                    // The first language field in read order is captured before sorting, so that
                    // one output filter can move it back to the top afterwards.
                    FieldDefinition topLanguage = fieldReader.Fields.First(f =>
                        f.FieldType == FieldDefinition.tFieldType.Language);

                    // Any other sort mode keeps the fields in the order the reader found them.
                    switch (ApplicationSettings.Instance.SortMode)
                    {
                        case tSortMode.Alphabet:
                            FieldDefinition.FieldDefinitionSorter sorter = new FieldDefinition.FieldDefinitionSorter();
                            fieldReader.Fields.Sort(sorter);
                            break;

                        case tSortMode.KnownFields:
                            EntrySorter.SortFields(fieldReader.Fields);
                            break;
                    }

                    if (outputFilter.Name == "Passolo Glossary")
                    {
                        EntrySorter.SetTopLanguage(fieldReader.Fields, topLanguage);
                    }

                    // The writer receives the field list after sorting, so its field order follows
                    // the chosen sort mode.
                    outputFilter.Writer.Initialise(outputPath, fieldReader.Fields, fieldReader.Attributes);
                    
                    // With EmptyOutput the writer is initialised and then finalised in the catch
                    // below, so the output file is created without any entries; ProgressDone is
                    // raised first with the input count.
                    if (ApplicationSettings.Instance.EmptyOutput)
                    {
                        if (ProgressDone != null)
                        {
                            ProgressDone(inputPaths.Count);
                        }

                        throw new NoFieldsException();
                    }

                    // Add a progress handler for filters that use multiple reads.
                    // They can get stuck otherwise.
                    outputFilter.Writer.Progress += FilterAdditionalProgress;
                }
                catch (NoFieldsException)
                {
                    // NoFieldsException and ConversionCancelledException from the sorting and
                    // initialising steps both end the run the same way: the writer and every
                    // reader are finalised before returning.
                    outputFilter.Writer.Finalise();
                    foreach (IFilter inputFilter in inputFilters)
                    {
                        inputFilter.Reader.Finalise();
                    }
                    return;
                }
                catch (ConversionCancelledException)
                {
                    outputFilter.Writer.Finalise();
                    foreach (IFilter inputFilter in inputFilters)
                    {
                        inputFilter.Reader.Finalise();
                    }
                    return;
                }

                // Cleared so that a verifier from an earlier Convert call is never reused.
                _verifier = null;
                // Verification only applies to GarletorTbWriter output that has at least one field
                // which is not a language.
                _doVerify = outputFilter.Writer is GarletorTbWriter && fieldReader.Fields.Any(f => ! (f.FieldType == FieldDefinition.tFieldType.Language));
                if (_doVerify)
                {
                    _verifier = new FieldVerifier(fieldReader.Fields);
                }

                // Do progress. Doesn't matter if we never reach the end of 100% because of duplicate merging. 
                Int32 progressMax = fieldReader.Entries + fieldReader.ProgressSteps + outputFilter.Writer.GetProgressSteps(fieldReader.Entries);

                // For example, 2500 entries plus 30 reader steps plus 470 writer steps give a
                // maximum of 3000 and a step of 30, so Progress fires at every 30th counter value;
                // a maximum of 57 gives 0, which is raised to 1, so every entry is reported.
                _progressSteps = progressMax / 100;
                if (_progressSteps == 0)
                {
                    _progressSteps = 1;
                }

                if (InitProgressCount != null)
                {
                    // The maximum is reported under the first input's file name even when several
                    // files are converted.
                    InitProgressCount(Path.GetFileName(inputPaths[0]), progressMax);
                }

                // The counters are reset here and not per file, so the log totals of later files
                // include the entries of earlier ones.
                _progressCounter = 1;
                _progressTerms = 0;
                _filteredCounter = 0;

                if (StartProgress != null)
                {
                    StartProgress(String.Format(ResourceLibrary.GetString("ConvertingFile"), Path.GetFileName(inputPaths[0])));
                }

                // 2. Do conversion and merge duplicates
                try
                {
                    // On any failure in the loop, the writer is finalised before the exception is
                    // passed on, so the output file is released.
                    LoopOverFiles(inputFilters, inputPaths, outputFilter, fieldReader);
                }
                catch (Exception ex)
                {
                    Log.Exception("Unknown error while looping files.", ex);
                    outputFilter.Writer.Finalise();
                    throw;
                }

                // 3. Terminate conversion
                MainWindow.ProgressReporter.SetProgressMessage(string.Format(ResourceLibrary.GetString("FinalisingFile"), Path.GetFileName(outputPath)));

                // Finalise runs while the writer's Progress handler is still attached, so progress
                // raised during finalising is still forwarded.
                outputFilter.Writer.Finalise();

                // No additional progress needed anymore
                outputFilter.Writer.Progress -= FilterAdditionalProgress;

                // The output is opened only when no entry errors were counted; since _errorCounter
                // is reset per file, this reflects the last converted file.
                if (ApplicationSettings.Instance.OpenOutput && !ApplicationSettings.Instance.CommandLineMode && _errorCounter == 0)
                {
                    // For .xdt output the sibling file with the .xml extension is opened instead.
                    if (outputPath.EndsWith(".xdt"))
                    {
                        Process.Start(IO.ChangeExtension(outputPath, "xml"));
                    }
                    else
                    {
                        Process.Start(outputPath);
                    }
                }


                // The warnings are written to the same .log path that Log.Init opened for this
                // output, and the user is told where to find them.
                if (_doVerify)
                {
                    Dictionary<String, List<String>> warnings = _verifier.Warnings();
                    if (warnings.Count > 0)
                    {
                        String logPath = outputPath + ".log";
                        _verifier.WriteWarnings(logPath, warnings);

                        Reports.Info(ResourceLibrary.GetString("WarningIrregularities") + "\r\n\r\n" + logPath);
                    }
                }

                // ProgressDone is not raised when the run was cancelled along the way.
                if (ProgressDone != null && !Coordinator.Cancelled)
                {
                    ProgressDone(FileCounter);
                }

                Log.Info("\n---------------------\n" + string.Format(ResourceLibrary.GetString("LogConvertDuration"), DateTime.Now - _totalProcessingStarted) + "\n", true);

            }
            finally
            {
                // remove temporary language fields again
                foreach (FieldDefinition f in temporaryLanguages)
                {
                    // Only the Ignore flag is restored; the Blocked flag set alongside it stays on
                    // the settings definitions.
                    f.Ignore = false;
                }
            }
        }


        /// <summary>
        /// The number of files is taken from inputFilters.Count, and inputPaths is indexed in step
        /// with it. In merge mode every file is first added to the duplicate handler, and the
        /// merged result is written in one pass afterwards.
        /// </summary>
        private void LoopOverFiles(List<IFilter> inputFilters, List<String> inputPaths, IFilter outputFilter, FieldReader fieldReader)
        {
            //
            // The actual conversion
            //

            // If merging, prepare the duplicate handler
            if (ApplicationSettings.Instance.MergeFiles)
            {
                // A merge setting that names a language code finds no field of that name and is
                // looked up in the FieldMap. GetMergeField has already made sure a matching field
                // or language code exists.
                FieldDefinition mergeField = fieldReader.Fields
                    .Where(f => f.FieldType == FieldDefinition.tFieldType.EntryField ||
                                f.FieldType == FieldDefinition.tFieldType.Language)
                    .ToList()
                    .FirstOrDefault(f => f.Name == ApplicationSettings.Instance.MergeField);

                if (mergeField == null)
                {
                    mergeField = fieldReader.FieldMap[ApplicationSettings.Instance.MergeField];
                }

                // Open is paired with the Close in the finally block below, which runs even when
                // the merged output fails.
                _duplicateHandler.Open(mergeField);

                // ConvertOneFile sets this flag again for each file, based on whether that file is
                // the master termbase.
                _duplicateHandler.MasterTermbase = false; // set it only once for a source
            }

            // Read every input file and write or merge it
            for (Int32 fileCounter = 0; fileCounter < inputFilters.Count; fileCounter++)
            {
                // Each call adds its file's entries to _progressCounter, _progressTerms and
                // _filteredCounter without resetting them.
                ConvertOneFile(inputFilters[fileCounter], outputFilter, inputPaths[fileCounter], fieldReader);
            }

            // Do the final part for merging: Loop in the result table and dump into the output
            if (ApplicationSettings.Instance.MergeFiles)
            {
                // Reset so that the duration logged for the merge covers only retrieving and
                // writing the merged entries.
                _processingStarted = DateTime.Now;

                // Retrieval must be started before the first GetNextEntry; a null entry means the
                // handler holds nothing more.
                _duplicateHandler.StartEntryRetrieval();
                GlossaryEntry entry = _duplicateHandler.GetNextEntry();
                // Starts at 1, so entryCounter minus one is the number of merged entries
                // processed.
                Int32 entryCounter = 1;
                Boolean ignoreFailedEntry = false;

                try
                {
                    // An entry that fails to write is logged and skipped, and retrieval goes on.
                    // The outer catch is left for a failure of the retrieval itself.
                    while (entry != null || ignoreFailedEntry)
                    {
                        // The inner catch skips only the entry that failed; the flag is cleared on
                        // each pass so it cannot keep the loop alive on its own.
                        ignoreFailedEntry = false;

                        try
                        {
                            // objects can be merged into multiple levels
                            Merger.FlattenEntryFields(entry);

                            // Fields are flattened here, after duplicates have been merged,
                            // because merging can nest entry fields on several levels.
                            outputFilter.Writer.Write(entry);
                        }
                        catch (Exception ex)
                        {
                            // The failed entry is logged with its position, and retrieval
                            // continues with the next entry.
                            Log.Entry(entry, entryCounter, ex, true, true);
                        }
                        entry = _duplicateHandler.GetNextEntry();

                        if (Reports.DebugMode)
                        {
                            Log.Info(string.Format(ResourceLibrary.GetString("LogConvertEntry"), entryCounter), true);
                        }

                        entryCounter++;
                    }
                }
                catch (Exception ex)
                {
                    // Reached when GetNextEntry or the debug logging throws, which ends the merged
                    // output; the last retrieved entry and its position are logged.
                    Log.Entry(entry, entryCounter, ex, true, true);
                    ignoreFailedEntry = true;
                }
                finally
                {
                    // For example, three files of 100 entries each, merged down to 260 entries,
                    // log a total of 300 and a merged count of 260.
                    _duplicateHandler.Close();
                    Log.Info("\n" + string.Format(ResourceLibrary.GetString("LogConvertFinished"), DateTime.Now)
                         + " (" + ResourceLibrary.GetString("main_merge") + ")", true);
                    Log.Info(string.Format(ResourceLibrary.GetString("LogConvertTotal"), _progressCounter - 1), true);
                    Log.Info(string.Format(ResourceLibrary.GetString("LogConvertMerged"), entryCounter - 1), true);
                    Log.Info(string.Format(ResourceLibrary.GetString("LogConvertDuration"), DateTime.Now - _processingStarted) + "\n", true);
                    Log.Info(string.Format(ResourceLibrary.GetString("LogConvertTerms"), _progressTerms), true);
                }
            }
        }


        /// <summary>
        /// Convert one file to output
        /// </summary>
        private void ConvertOneFile(IFilter inputFilter, IFilter outputFilter, String inputPath, FieldReader fieldReader)
        {
            // The duration logged at the end of this method covers this file only.
            _processingStarted = DateTime.Now;

            // if merging with master termbase, mark the file
            if (ApplicationSettings.Instance.MergeFiles)
            {
                // Both paths are resolved to full paths, so a relative master path still matches
                // the same file.
                String input = Path.GetFullPath(inputPath);
                String master = null;
                if (ApplicationSettings.Instance.UseMasterTermbase && !string.IsNullOrWhiteSpace(ApplicationSettings.Instance.MasterTermbase))
                {
                    master = Path.GetFullPath(ApplicationSettings.Instance.MasterTermbase);
                }
                // True only when UseMasterTermbase is on and the input equals the master path,
                // ignoring case under the current culture; a blank master setting leaves master
                // null, so Equals is false.
                _duplicateHandler.MasterTermbase = ApplicationSettings.Instance.UseMasterTermbase && input.Equals(master, StringComparison.CurrentCultureIgnoreCase);
            }

            String sourceName = Path.GetFileName(inputPath);
            // Detached again once the file is finished, so one reader never forwards progress into
            // a later file's conversion.
            inputFilter.Reader.Progress += FilterAdditionalProgress;

            MainWindow.ProgressReporter.SetProgressMessage(string.Format(ResourceLibrary.GetString("ConvertingFile"), sourceName));

            if (_doVerify)
            {
                // Later VerifyEntry calls are grouped under this file's name.
                _verifier.SetGroup(sourceName);
            }

            // Both error counters start from zero for each file, while _errorMessage is kept.
            _errorCounter = 0;
            _repeatedErrorCounter = 0;
            List<Token> entryFilter = null;

            try
            {
                // An invalid content filter raises VerifyException: it is reported with the filter
                // text, the reader is finalised and the file is skipped, and FileCounter is not
                // incremented.
                entryFilter = EntryFilter.PrepareFilter(fieldReader.Fields);
            }
            catch (VerifyException ex)
            {
                Reports.VerifyException(ex, ApplicationSettings.Instance.ContentFilterText);
                Log.Exception(ApplicationSettings.Instance.ContentFilterText, ex);
                inputFilter.Reader.Finalise();
                return;
            }

            GlossaryEntry glossaryEntry = null;
            Boolean ignoreFailedEntry;

            do
            {
                // Only HandleEntryException sets the flag to true, and that result decides whether
                // a failed entry still lets the loop continue.
                ignoreFailedEntry = false;

                try
                {
                    // Cleared before reading, so that when SafeRead throws, the error handler sees
                    // no entry from an earlier pass.
                    glossaryEntry = null;

                    // read
                    glossaryEntry = inputFilter.Reader.SafeRead();

                    // break skips the counter update at the bottom, so the end of the file is not
                    // counted as an entry.
                    if (glossaryEntry == null)
                    {
                        // no more entries
                        break;
                    }

                    // distill languages for bilingual output
                    if (ApplicationSettings.Instance.ForceBilingual)
                    {
                        foreach (GlossaryLanguage lang in glossaryEntry.Languages)
                        {
                            // Counts down from the last index to 1, so only the term at index 0
                            // survives; an entry with three terms in a language loses index 2,
                            // then index 1.
                            for (int counter = lang.Terms.Count - 1; counter > 0; counter--)
                            {
                                lang.Terms.RemoveAt(counter);
                            }
                        }
                    }

                    // An entry with no languages is counted but not written, and continue jumps
                    // straight to the loop condition, skipping the bottom increment and any
                    // Progress event.
                    if (glossaryEntry.Languages.Count == 0)
                    {
                        _progressCounter++;
                        continue;
                    }

                    // A filtered entry is logged with its position, counted once in
                    // _progressCounter and _filteredCounter, and its terms are added to
                    // _progressTerms before it is skipped.
                    if (!EntryFilter.Matches(glossaryEntry, entryFilter))
                    {
                        Log.Info(string.Format(ResourceLibrary.GetString("LogConvertSkipFiltered"), _progressCounter), true);
                        _progressCounter++;
                        _filteredCounter++;
                        foreach (GlossaryLanguage lang in glossaryEntry.Languages)
                        {
                            _progressTerms += lang.Terms.Count();
                        }
                        continue;
                    }

                    try
                    {
                        FieldReader.FixFieldNames(glossaryEntry);

                        if (_doVerify)
                        {
                            // Verification runs before the entry is stored or written, so its
                            // warnings cover every entry that passes the filter.
                            _verifier.VerifyEntry(glossaryEntry);
                        }

                        if (ApplicationSettings.Instance.MergeFiles)
                        {
                            // There are about 9 (nine) other glossary systems that do not have conventional languages.
                            // Let's not go this way until we know how many pass through here.
                            // Maybe a dictionary mapping for all those codes to dictionaries, with best codes ahead or modified.
                            // Something like "merge duplicate codes" preference.
                            if (ApplicationSettings.Instance.MergeLanguages)
                            {
                                // The entry's languages are translated against the FieldMap before
                                // storing, so duplicates can be matched across files that use
                                // different language fields.
                                _merger.TranslateLanguage(glossaryEntry, fieldReader.FieldMap);
                            }
                            // In merge mode the entry is only stored; LoopOverFiles writes it
                            // after every file has been read.
                            _duplicateHandler.AddEntry(glossaryEntry);
                        }
                        else
                        {
                            // objects can be merged into multiple levels. This is
                            // ok to do here in this situation in contrast to duplicate merge.
                            Merger.FlattenEntryFields(glossaryEntry);

                            // append_
                            outputFilter.Writer.Write(glossaryEntry);
                        }

                        // debugging output
                        if (Reports.DebugMode)
                        {
                            // Debug marks follow the counter: 160 logs "160", 170 logs "|", 175
                            // logs ",", and 171 logs ".".
                            if (_progressCounter % 80 == 0)
                            {
                                Log.Info(string.Format("{0}", _progressCounter), true);
                            }
                            else if (_progressCounter % 10 == 0)
                            {
                                Log.Info("|", false);
                            }
                            else if (_progressCounter % 5 == 0)
                            {
                                Log.Info(",", false);
                            }
                            else
                            {
                                Log.Info(".", false);
                            }
                        }
                    }
                    catch (MaxFieldsException ex)
                    {
                        // Nulling the entry with the flag false fails the loop condition, so the
                        // rest of the file is not read, and this entry's terms are not counted.
                        Log.Exception("", ex);
                        glossaryEntry = null;

                        // In practice also means that we abort on file corruption.
                        ignoreFailedEntry = false;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure while processing the entry is counted as a write
                        // error, and the handler decides whether to go on.
                        ignoreFailedEntry = HandleEntryException(ref glossaryEntry, ex, true);
                    }

                }
                catch (Exception ex)
                {
                    // for read errors, process anyway. Else we don't make progress.
                    ignoreFailedEntry = HandleEntryException(ref glossaryEntry, ex, false);
                }

                // progress
                _progressCounter++;

                // A failed entry kept by HandleEntryException still adds its terms; entries nulled
                // on abort add none.
                if (glossaryEntry != null)
                {
                    foreach (GlossaryLanguage lang in glossaryEntry.Languages)
                    {
                        _progressTerms += lang.Terms.Count();
                    }
                }

                // The loop then continues while an entry was read or a failed entry may be
                // skipped, and stops as soon as Coordinator.Cancelled is set.
                if (Progress != null && _progressCounter % _progressSteps == 0)
                {
                    Progress(_progressCounter);
                }
            }
            // readEntry == null on normal exit, readError on exception and continuing allowed, negation on cancel
            while ((glossaryEntry != null || ignoreFailedEntry) && !Coordinator.Cancelled);

            // Totals are cumulative across files except the error count; for example, a first file
            // of 100 entries with 5 errors and 10 filtered reports 85 successes, and a second file
            // of 50 entries with 2 errors reports 151 - 1 - 2 - 10 = 138.
            Log.Info("\n" + string.Format(ResourceLibrary.GetString("LogConvertTotal"), _progressCounter - 1), true);
            Log.Info(string.Format(ResourceLibrary.GetString("LogConvertTerms"), _progressTerms), true);
            Log.Info(string.Format(ResourceLibrary.GetString("LogConvertErrors"), _errorCounter), true);
            Log.Info(string.Format(ResourceLibrary.GetString("LogConvertSuccess"), _progressCounter - 1 - _errorCounter - _filteredCounter), true);
            Log.Info(string.Format(ResourceLibrary.GetString("LogConvertFiltered"), _filteredCounter), true);
            // The reader's own count of skipped entries is logged only when it is above zero.
            Int32 skippedEntries = inputFilter.Reader.GetSkippedEntryNumber();
            if (skippedEntries > 0)
            {
                Log.Info(string.Format(ResourceLibrary.GetString("LogConvertSkipped"), skippedEntries), true);
            }
            Log.Info("\n" + string.Format(ResourceLibrary.GetString("LogConvertFinished"), DateTime.Now), true);
            Log.Info(string.Format(ResourceLibrary.GetString("LogConvertDuration"), DateTime.Now - _processingStarted) + "\n", true);

            MainWindow.ProgressReporter.SetProgressMessage(string.Format(ResourceLibrary.GetString("FinalisingFile"), sourceName));

            // The reader is finalised before its progress handler is removed, so progress raised
            // during finalising is still forwarded.
            inputFilter.Reader.Finalise();

            inputFilter.Reader.Progress -= FilterAdditionalProgress;

            // Counts each file that ran to the end, including one stopped by an abort or a
            // cancellation.
            FileCounter++;
        }


        /// <summary>
        /// Returns whether the read loop may skip this entry and continue. Errors in a row with the
        /// same message count as repeats even when successful entries come between them; a
        /// different message restarts the count. Starting after a different message, the 22nd
        /// identical error raises the count to 21 and aborts the file.
        /// </summary>
        private bool HandleEntryException(ref GlossaryEntry entry, Exception ex, bool isWriteError)
        {
            _errorCounter++;
            if (_errorMessage == ex.Message)
            {
                _repeatedErrorCounter++;
            }
            else
            {
                _repeatedErrorCounter = 0;
                _errorMessage = ex.Message;
            }

            if (_repeatedErrorCounter > 20)
            {
                Log.Error(ResourceLibrary.GetString("ErrTooManyRepeatedErrors"));
                entry = null;

                // abort
                return false;
            }

            // The position logged is the counter before this entry's increment, matching the
            // numbers used for filtered entries.
            Log.Entry(entry, _progressCounter, ex, isWriteError, false);

            // Ignore this entry
            Boolean ignoreFailedEntry = true;

            // These exception types end the file: with a null entry and false returned, the loop
            // condition fails; any other error keeps the entry, so its terms are still counted.
            if (ex is OutOfMemoryException || ex is OleDbException || ex is COMException)
            {
                entry = null;
                ignoreFailedEntry = false;
            }

            return ignoreFailedEntry;

        }

        /// <summary>
        /// Attached to the writer for the whole run and to each reader for its file; the value is
        /// passed on unchanged.
        /// </summary>
        private void FilterAdditionalProgress(Int32 val)
        {
            if (Progress != null)
            {
                Progress(val);
            }
        }

        private void FieldReader_StartAnalysis(string fileName)
        {
            MainWindow.ProgressReporter.SetProgressMessage(string.Format(ResourceLibrary.GetString("AnalysingFile"), fileName));
        }


        /// <summary>
        /// Builds the default output path from the first input (or the master termbase when merging
        /// with one) and the writer's extension. It then avoids overwriting the source, marks
        /// merged output, moves the file to the output folder and handles an existing target.
        /// Returns null on cancel or on any exception.
        /// </summary>
        private String GetOutputPath(List<String> inputPaths, IFilter outputFilter)
        {
            // 1. Determine default name
            String path = inputPaths[0];
            
            if (ApplicationSettings.Instance.MergeFiles && ApplicationSettings.Instance.UseMasterTermbase
                && ! string.IsNullOrWhiteSpace(ApplicationSettings.Instance.MasterTermbase))
            {
                path = ApplicationSettings.Instance.MasterTermbase;
            }

            // For example, an input Glossary.csv with a writer extension of tbx gives Glossary.tbx
            // in the input's folder.
            String newPath = Path.GetFileNameWithoutExtension(path)
                                + "." + outputFilter.WriteType.Extension;

            newPath = Path.Combine(Path.GetDirectoryName(path), newPath);

            // True when the computed target is the source file itself.
            Boolean overWrite = newPath == path;

            // xdt is interesting: There is xml and xdt extension. We know that we don't write it when we detect xml.
            // Then why the heck does the save dialog not discard the overwrite test, but issues a warning?
            // Very wrong, and thus here this special handling.
            if (outputFilter.Writer is XdtWriter)
            {
                // For XdtWriter output, a source that is the .xml sibling of the target also
                // counts as an overwrite.
                String xmlPath = Path.GetFileNameWithoutExtension(path) + ".xml";
                xmlPath = Path.Combine(Path.GetDirectoryName(path), xmlPath);
                overWrite |= xmlPath == path;
            }

            // 2. Dialog to see if we have an unusual settings for our target file here
            if (overWrite && ! ApplicationSettings.Instance.ForceBilingual)
            {
                // For example, Glossary.csv converted with a csv writer becomes
                // Glossary.output.csv; with ForceBilingual the name is not changed.
                newPath = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar
                            + Path.GetFileNameWithoutExtension(path)
                            + ".output." + outputFilter.WriteType.Extension;
            }

            if (inputPaths.Count > 1)
            {
                // For example, Glossary.output.csv becomes Glossary.output_merged.csv when more
                // than one input is given.
                newPath = Path.Combine(Path.GetDirectoryName(newPath), Path.GetFileNameWithoutExtension(newPath) + "_merged" + Path.GetExtension(newPath));
            }

            try
            {
                // 3. Unless "same folder" is set, calculate the new folder. Really check if it exists.
                if (!ApplicationSettings.Instance.OutputSameFolder)
                {
                    // A null result, or one that GetFullPath changes (such as a relative folder),
                    // counts as invalid. The user is told, OutputSameFolder is saved as true for
                    // later runs, and the output stays in the source folder.
                    String changedPath = IO.ChangeLocation(newPath, ApplicationSettings.Instance.OutputFolder);

                    String fullPath = null;

                    if (changedPath != null)
                    {
                        fullPath = Path.GetFullPath(changedPath);
                    }

                    if (changedPath == null || fullPath != changedPath)
                    {
                        Reports.Info(String.Format(ResourceLibrary.GetString("WarningOutputFolderInvalid"), 
                                ApplicationSettings.Instance.OutputFolder));
                        ApplicationSettings.Instance.OutputSameFolder = true;
                        ApplicationSettings.Instance.Save();
                    }
                    else
                    {
                        newPath = changedPath;
                    }
                }

                // Now, overWrite means that source and target can't be the same - this is never intended.
                if (File.Exists(newPath) && ! ApplicationSettings.Instance.ForceBilingual)
                {
                    // With ForceBilingual an existing target is left in place and its path
                    // returned unchanged.
                    DialogResult answer = DialogResult.Yes;

                    // unless asking is enabled, overwrite the file without asking
                    if (ApplicationSettings.Instance.AskOverwrite)
                    {
                        answer = Reports.AskYesNoCancel(ResourceLibrary.GetString("ErrTargetFileExists") 
                                            + "\n" + newPath + "\n" + ResourceLibrary.GetString("AskOverwriteFile"), 
                                            ResourceLibrary.GetString("ErrFileExistsHeader"));
                    }
                    
                    switch(answer)
                    {
                        case DialogResult.Yes:
                            // Yes deletes the existing file before the writer creates it.
                            File.Delete(newPath);
                            break;

                        case DialogResult.No:
                            {
                                // The dialog opens in the target's folder, and its filter lists
                                // the target's extension first and all files second.
                                SaveFileDialog saveOut = new SaveFileDialog();
                                saveOut.InitialDirectory = Path.GetDirectoryName(newPath);
                                String ext = Path.GetExtension(newPath);
                                saveOut.Filter = ext + " " + ResourceLibrary.GetString("files") + " (*" + ext + ")|*" + ext
                                                + "|" + ResourceLibrary.GetString("AllFiles") + " (*.*)|*.*";

                                var uiItem = new UiHandlerItem("SaveFileDialog", saveOut, true);

                                // The dialog is shown through the main window's UI handler, and
                                // its result is read back from uiItem.Result.
                                MainWindow.Instance.ProcessUiItem(uiItem);

                                // Cancel stops the whole conversion; otherwise the chosen file is
                                // deleted if it exists, so the writer starts from an empty path.
                                if ((DialogResult)uiItem.Result == DialogResult.Cancel)
                                {
                                    Coordinator.Cancelled = true;
                                    newPath = null;
                                }
                                else
                                {
                                    newPath = saveOut.FileName;
                                    if (File.Exists(newPath))
                                    {
                                        File.Delete(newPath);
                                    }
                                }
                                break;
                            }

                        case DialogResult.Cancel:
                            // Setting Coordinator.Cancelled and returning null makes Convert stop
                            // before any file is read.
                            Coordinator.Cancelled = true;
                            newPath = null;
                            break;

                        // Any other dialog result keeps the computed path.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported and logged, and null is returned; Convert treats that
                // like a cancellation, although Coordinator.Cancelled is not set here.
                Reports.Exception(ex);
                Log.Exception("", ex);
                newPath = null;
            }

            return newPath;
        }

        private FieldDefinition GetMergeField(FieldReader fieldReader)
        {
            // With EmptyOutput no merging takes place, so a placeholder field is returned to let
            // Convert go on.
            if (ApplicationSettings.Instance.EmptyOutput)
            {
                return new FieldDefinition("EmptyOutput");
            }

            // List all relevant fields
            List<FieldDefinition> fields = fieldReader.Fields.Where(
                    f => f.FieldType == FieldDefinition.tFieldType.EntryField ||
                            f.FieldType == FieldDefinition.tFieldType.Language).ToList();
            // Keys are the names of entry and language fields plus every FieldMap code whose
            // definition has the same name; for example, a language field named German with a
            // FieldMap key de gives the keys German and de.
            Dictionary<String, FieldDefinition> mergeDict = new Dictionary<String, FieldDefinition>();
            foreach (FieldDefinition fd in fields)
            {
                mergeDict[fd.Name] = fd;

                // if there is a language there, map the language code, too
                foreach (String code in fieldReader.FieldMap.Keys)
                {
                    if (fieldReader.FieldMap[code].Name == fd.Name)
                    {
                        mergeDict[code] = fieldReader.FieldMap[code];
                    }
                }
            }

            // check if the setting is in the list (i.e. the fields are there)
            // check enough for null here
            String mergeName = ApplicationSettings.Instance.MergeField;
            FieldDefinition mergeField = null;
            // An empty setting, or one naming a field this input lacks, requires a new choice.
            if (String.IsNullOrWhiteSpace(mergeName) || ! mergeDict.Keys.Contains(mergeName))
            {
                // empty field
                if (ApplicationSettings.Instance.EmptyOutput)
                {
                    mergeField = fields.First(f => f.FieldType == FieldDefinition.tFieldType.Language);
                }
                else
                {
                    // invoke necessary modal dialogue
                    var uiItem = new UiHandlerItem("MergeFieldDialog", fields, true);

                    // The dialog receives the candidate fields, and a null result means the user
                    // declined to choose.
                    MainWindow.Instance.ProcessUiItem(uiItem);

                    if (uiItem.Result != null)
                    {
                        mergeField = (FieldDefinition)uiItem.Result;
                    }
                }

                if (mergeField == null)
                {
                    return null;
                }
                // The chosen name is saved, so later runs with the same fields skip the dialog.
                ApplicationSettings.Instance.MergeField = mergeField.Name;
                ApplicationSettings.Instance.Save();
            }
            else
            {
                // A key that is a language code returns its FieldMap definition rather than the
                // named field.
                mergeField = mergeDict[mergeName];
            }

            return mergeField;
        }
    }
}
