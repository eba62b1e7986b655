/*
 * Holds the glossary converter's options as one lazily created object and moves them between typed
 * properties and the ConversionSettings store. Load resets the store and reads it from a path. It
 * then copies each value into a property, falling back to a default, and builds the field list, UI
 * languages and themes, window restorers, filters and format maps in that order. Save and
 * GetSettings go the other way: they reset the store, write the field definitions and every
 * property back, and then either write to a path or return the store's text. Window restorers are
 * kept by name in a dictionary that both directions share, and separator strings are kept raw and
 * unescaped only when read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Garletor.FenlaTra.Tools.GlossaryConverter;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.GUI;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Properties;
using System.Windows.Controls;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers {
   /// <summary>
   /// InitSettings fills the properties from ConversionSettings and SaveSettings pushes them back.
   /// Between those two calls the properties can change without touching the store.
   /// </summary>
   public class ApplicationSettings {
        #region Singleton.

        /// <summary>
        /// Created on the first read of Instance and null until then.
        /// </summary>
        private static ApplicationSettings _instance;

        public static ApplicationSettings Instance {
            get {
                // The first access builds the object and runs Init, which loads the settings, so
                // the first read of Instance can throw whatever Load rethrows.
                if (_instance == null) {
                    _instance = new ApplicationSettings();
                    _instance.Init();
                    }
                return _instance;
                }
            }

        #endregion

        /// <summary>
        /// Appended directly to the LocalApplicationData folder path when themes are collected,
        /// which is why it begins with a backslash.
        /// </summary>
        public        static string            AppSettingsFolder = @"\GARLETOR OpenExchange\GlossaryConverter\";
        public static string            WildcardAll       = "*";

        public static string            EntryIdLabel      = "entry number";
        public static string            TermIdLabel       = "termId";

        /// <summary>
        /// Window restorers keyed by window name. InitWindows fills it from the store and
        /// SaveWindow adds to it; nothing here removes entries.
        /// </summary>
        private Dictionary<string, WindowRestorer> _windows;

        /// <summary>
        /// Leaves every collection null; they are only created by Init, which only Instance calls.
        /// </summary>
        public ApplicationSettings() {
            }

        private void Init() {
            // The guard makes Init run once per object, because _windows is set below and never
            // set back to null.
            if (_windows != null)
                return;

            // Copied once from App; Load does not refresh it.
            CommandLineMode = App.CommandLineMode;

            _windows    = new Dictionary<string, WindowRestorer>();
            UiLanguages = new List<CultureInfo>();
            UiThemes    = new List<string>();

            // The collections must exist before Load, because Load clears and refills them rather
            // than creating them.
            FieldDefinitions = new ObservableCollection<FieldDefinition>();
            FormatMaps       = new ObservableCollection<FormatMap>();
            AllFilters       = new List<IFilter>();
            OutputFilters    = new ObservableCollection<IFilter>();
            Advanced         = new List<Parameters>();

            // Startup loads with silent false, so filter verification is not silenced on the first
            // load.
            Load(false);
            }

        public void Load(bool silent = false) {
            Load(ConversionSettings.SettingsFilePath, silent);
            }

        /// <summary>
        /// Every step runs in a fixed order against the one shared ConversionSettings store, so
        /// each step sees the values left by the steps before it.
        /// </summary>
        public void Load(string path, bool silent = false) {
            try {
                Reports.Log("load in");
                // init file and settings
                ConversionSettings.Reset();
                // Reset before Init discards whatever the store held, including values pushed
                // there by an earlier SaveSettings or GetSettings.
                ConversionSettings.Init(path);
                Reports.Log("load settings");
                // Every plain option is read from the freshly loaded store before the UI, window,
                // filter and format map steps below run.
                InitSettings();

                Reports.Log("load fields");
                // fill the UI with what is recorded in the settings
                List<FieldDefinition> fields = ConversionSettings.GetAllFields();
                // Refilling the existing collection keeps the same instance, so anything bound to
                // FieldDefinitions sees the loaded fields.
                FieldDefinitions.Clear();
                foreach (FieldDefinition f in fields) {
                    FieldDefinitions.Add(f);
                    }

                Reports.Log("load advanced ");
                // GetAdvanced and GetAdvancedBool search this list, so after a load they return
                // null and false until entries are added.
                Advanced.Clear();

                Reports.Log("load UI");
                InitUiSettings();
                // The splash text is updated only when a splash exists, e.g. not when
                // App.SplashText is null.
                if (App.SplashText != null) App.SplashText.SetJam(ResourceLibrary.GetString("LoadingSplash"));
                Reports.Log("load windows");
                InitWindows();

                Reports.Log("load filters");
                // Filters are created from this object after InitSettings has set
                // DefaultOutputFilterName and the other options.
                FilterVerifier.CreateFilters(this);

                Reports.Log("load formatMaps");
                InitFormatMaps(ConversionSettings.CreateNew);

                // The silent flag of Load is only passed on here.
                FilterVerifier.VerifyFilters(silent);

                Reports.Log("load done");
                }
            catch (Exception ex) {
                // Only the message is logged before the same exception is rethrown. Properties
                // already assigned before the failure keep their new values.
                Reports.Log("crash while loading settings: " + ex.Message);
                throw;
                }
            }

        public void Save() {
            // Writes to the same path that the parameterless Load reads from.
            Save(ConversionSettings.SettingsFilePath);
            }

        private string GetAdvanced(string key) {
            // Linear, exact and case-sensitive search by key. If keys repeat the first match wins,
            // and a missing key gives null.
            Parameters parameter = Advanced.Find(p => p.key == key);
            if (parameter == null) {
                return null;
                }
            return parameter.value;
            }

        private bool GetAdvancedBool(string key) {
            // A missing key and text that bool.TryParse rejects both give false, e.g. "True" gives
            // true and "yes" gives false.
            bool ret = false;
            string s = GetAdvanced(key);
            if (s != null) {
                bool.TryParse(s, out ret);
                }
            return ret;
            }

        public void SetField(FieldDefinition field) {
            // only save into the settings; the UI will be regenerated just before we save any settings
            ConversionSettings.SetField(field);
            // The list only gains a field whose Name and FieldType pair is new, so a repeated
            // SetField does not duplicate UI entries.
            if (FieldDefinitions.Where(f => f.Name == field.Name && f.FieldType == field.FieldType).Count() == 0) {
                // just for the UI
                FieldDefinitions.Add(field);
                }
            }

        /// <summary>
        /// Reset empties the store first, so only fields still in FieldDefinitions are written; a
        /// field removed from the list does not survive a save.
        /// </summary>
        public void Save(string path) {
            // UI data -> settings; all others will drop
            ConversionSettings.Reset();
            foreach (FieldDefinition f in FieldDefinitions) {
                ConversionSettings.SetField(f);
                }

            SaveSettings();
            SaveWindows();
            // Format maps are pushed after the options and windows, and the whole store is then
            // written to path.
            FormatMap.SaveToSettings(FormatMaps);

            ConversionSettings.Save(path);
            }

        /// <summary>
        /// Does the same reset and push as Save, but without format maps and without a path. The
        /// shared store is left holding this rebuilt content afterwards.
        /// </summary>
        public string GetSettings() {
            // UI data -> settings; all others will drop
            ConversionSettings.Reset();
            foreach (FieldDefinition f in FieldDefinitions) {
                ConversionSettings.SetField(f);
                }
            SaveSettings();
            return ConversionSettings.GetSettings();
            }

        /// <summary>
        /// Creates the restorer the first time a name is used, stores the window's state, then
        /// pushes all options to the store through SaveSettings.
        /// </summary>
        public void SaveWindow(string name, Window window) {
            if (!_windows.ContainsKey(name)) {
                _windows.Add(name, new WindowRestorer());
                }
            _windows[name].Store(name, window);
            SaveSettings();
            }

        /// <summary>
        /// An unknown name falls back to centering the window on its owner; a known name gets its
        /// stored state through Retrieve.
        /// </summary>
        public void RestoreWindow(string name, Window window) {
            if (!_windows.ContainsKey(name)) {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                return;
                }
            _windows[name].Retrieve(window);
            }

        /// <summary>
        /// Unlike RestoreWindow, an unknown name leaves the window as it is.
        /// </summary>
        public void RestoreWindowPosition(string name, Window window) {
            if (!_windows.ContainsKey(name)) {
                return;
                }
            _windows[name].RetrievePosition(window);
            }

        /// <summary>
        /// Same rule as RestoreWindowPosition, applied to size only.
        /// </summary>
        public void RestoreWindowSize(string name, Window window) {
            if (!_windows.ContainsKey(name)) {
                return;
                }
            _windows[name].RetrieveSize(window);
            }
        private void InitFormatMaps(bool createNew) {
            // Assigns a new collection, so a reference taken from FormatMaps before a load still
            // points to the old one.
            FormatMaps = FormatMap.LoadFromSettings(createNew);
            }

        public bool         HideDialogs                     { get; set; }
        public bool         CommandLineMode                 { get; set; }
        public bool         AlwaysShowFieldsDialog          { get; set; }
        public bool         CheckForUpdates                 { get; set; }
        public bool         PlaySound                       { get; set; }
        /// <summary>
        /// Filled by InitUiSettings: en first, then one culture per matching file in the strings
        /// folder, sorted by English name.
        /// </summary>
        public List<CultureInfo> UiLanguages { get; private set; }
        public CultureInfo SelectedUiLanguage               { get; set; }

        /// <summary>
        /// Filled by InitUiSettings: the localized Default label first, then theme folder names in
        /// sorted order.
        /// </summary>
        public List<string> UiThemes { get; private set; }
        public string SelectedUiTheme                       { get; set; }

        // Dictionary<Type, IFilter> in a xaml-compatible format
        public List<IFilter> AllFilters                     { get; set; }
        public ObservableCollection<IFilter> OutputFilters  { get; private set; }
        public string       DefaultOutputFilterName         { get; set; }
        /// <summary>
        /// Setting a filter also sets DefaultOutputFilterName, which is the value SaveSettings
        /// stores. Setting null clears the filter but keeps the previous name, so that name is
        /// still saved.
        /// </summary>
        public IFilter      DefaultOutputFilter             { get { return _DefaultOutputFilter; }
                                                              set { _DefaultOutputFilter = value;
                                                                    if (value != null) DefaultOutputFilterName = value.Name; }
                                                            }
        private IFilter _DefaultOutputFilter;

        public ObservableCollection<FormatMap>  
                            FormatMaps                      { get; set; }
        public bool         SkipReorgTermbase               { get; set; }
        public bool         UseTermbaseTemplate             { get; set; }
        public string       TermbaseTemplate                { get; set; }
        public bool         ExcelHistorySupport             { get; set; }
        public bool         TbxHistorySupport               { get; set; }
        public bool         PerformanceMode                 { get; set; }
        public bool         AllowRedundantFields            { get; set; }
        public bool         PlainExcelMode                  { get; set; }
        public bool         ExcelTags                       { get; set; }
        public bool         CollapseExcelFields             { get; set; }
        public bool         UseRawMode                      { get; set; }
        public bool         DetectWebLinks                  { get; set; }
        public tExcelSynonymSupport             
                            ExcelSynonymSupport             { get; set; }
        public tMultiFieldMode                  
                            MultiFieldMode                  { get; set; }
        public string       SynonymColumn                   { get; set; }
        public bool         SynonymRepeat                   { get; set; }
        public bool         MergeFiles                      { get; set; }
        public bool         UseMasterTermbase               { get; set; }
        public string       MasterTermbase                  { get; set; }
        public string       MergeField                      { get; set; }
        public bool         MergeLanguages                  { get; set; }
        public bool         MergeSubLanguages               { get; set; }
        public bool         ExportEntryNumber               { get; set; }
        public string       SettingsPage                    { get; set; }
        public bool         EmptyOutput                     { get; set; }
        public string       ContentFilterText               { get; set; }
        public bool         UseContentFilter                { get; set; }
        public bool         RegexContentFilter              { get; set; }
        /// <summary>
        /// The setter discards its value, so changes go through SynonymSeparatorRaw, which is the
        /// value saved. The getter runs Descape on every read, e.g. a raw \t reads as a tab.
        /// </summary>
        public string       SynonymSeparator                { get { return Descape(SynonymSeparatorRaw); }
                                                              set { return; } }
        /// <summary>
        /// Same pattern as SynonymSeparator, over PicklistSeparatorRaw.
        /// </summary>
        public string       PicklistSeparator               { get { return Descape(PicklistSeparatorRaw); }
                                                              set { return; } }
        /// <summary>
        /// Same pattern as SynonymSeparator, over MultiFieldSeparatorRaw.
        /// </summary>
        public string       MultiFieldSeparator             { get { return Descape(MultiFieldSeparatorRaw); }
                                                              set { return; } }
        /// <summary>
        /// The raw forms keep escape sequences as typed. InitSettings defaults them to |, comma and
        /// ~.
        /// </summary>
        public string       SynonymSeparatorRaw             { get; set; }
        public string       PicklistSeparatorRaw            { get; set; }
        public string       MultiFieldSeparatorRaw          { get; set; }

        public bool         TbxXcsSupport                   { get; set; }
        public bool         TbxXcsAsk                       { get; set; }
        public bool         TbxV2Basic                      { get; set; }
        public string       TbxDialect                      { get; set; }
        // this does not make sense in the UI but there'll be a lot of refactoring needed if I want to do this better...
        public bool         TbxIsCore                       { get { return TbxDialect == "Core"; } set { if (value) TbxDialect = "Core"; } }
        /// <summary>
        /// As with TbxIsCore, only assigning true changes TbxDialect, here to Min, and false is
        /// ignored. The three flags therefore act as one choice over the dialect string, e.g.
        /// setting TbxIsMin true makes TbxIsCore and TbxIsBasic read false.
        /// </summary>
        public bool         TbxIsMin                        { get { return TbxDialect == "Min";  } set { if (value) TbxDialect = "Min"; } }
        public bool         TbxIsBasic                      { get { return TbxDialect == "Basic";} set { if (value) TbxDialect = "Basic"; } }

        public bool         TbxResolveNote                  { get; set; }
        public bool         TbxUseMappingFile               { get; set; }
        public string       TbxMappingFile                  { get; set; }
        public tTbx3Mode    Tbx3Mode                        { get; set; }

        public bool         IgnoreUnknownFields             { get; set; }
        public bool         CreateEmptyFields               { get; set; }
        public bool         WriteDocType                    { get; set; }
        public bool         VerifyXml                       { get; set; }
        public bool         SkipVerify                      { get; set; }
        public string       CreationUser                    { get; set; }
        public string       TbCopyright                     { get; set; }
        public string       TbDescription                   { get; set; }

        public string       BilingualSourceLanguage         { get; set; }
        public string       BilingualTargetLanguage         { get; set; }
        public bool         ForceBilingual                  { get; set; }
        public bool         ForceBilingualHeader            { get; set; }

        public bool         OutputChangeFolder              { get; set; }
        /// <summary>
        /// An inverse view of OutputChangeFolder; reading and writing it both go to that one flag.
        /// </summary>
        public bool         OutputSameFolder                { get { return !OutputChangeFolder; } 
                                                              set { OutputChangeFolder = !value; } }
        public string       OutputFolder                    { get; set; }
        /// <summary>
        /// An inverse of AskOverwrite, which holds the value. The store keeps it under the
        /// silent-overwrite key, so true in the store means no prompt.
        /// </summary>
        public bool         SilentOverwrite                 { get { return !AskOverwrite; } 
                                                              set { AskOverwrite = !value; } }
        public bool         AskOverwrite                    { get; set; }
        public bool         OpenOutput                      { get; set; }

        public bool         UseLibreOffice                  { get; set; }
        public bool         UseFenlatra                    { get; set; }
        public bool         UseStudio                       { get; set; }

        public tSortMode    SortMode                        { get; set; }

        public bool         ResolveXmlEntities              { get; set; }
        /// <summary>
        /// InitSettings defaults it to 20 when the store has no value.
        /// </summary>
        public int          SdltmWaitMinutes                { get; set; }

        public bool         ExportTradosTmx                 { get; set; }
        /// <summary>
        /// A plain key/value list searched by GetAdvanced; Load empties it on every load.
        /// </summary>
        public List<Parameters> Advanced                    { get; set; }

        public bool         RemoveEmptyColumns              { get; set; }

        /// <summary>
        /// The UI copy of the field definitions. Save and GetSettings rebuild the store's fields
        /// from this list alone.
        /// </summary>
        public ObservableCollection<FieldDefinition> FieldDefinitions { get; private set; }
        #region help functions

        Regex _reHex = new Regex(@"\\[xX][0-9a-fA-F]{2}");             // 2 hexadecimal digits: single character, non ASCII encoding or control
        Regex _reUni = new Regex(@"\\[uU][0-9a-fA-F]{4}");             // 4 hexadecimal digits: unicode character

        private string Descape(string val) {
            // resolve onto a string suitable for string operations
            val = val.Trim();
            // Only the letter escapes n and t are known; other backslash pairs such as \r stay as
            // typed. A raw \n becomes CR LF, not a bare line feed.
            val = val.Replace("\\n",   "\r\n");
            val = val.Replace("\\t",   "\t");

            // unlimited amount of escaped characters
            //   \u200E	     4 hexadecimal digits: portable single UCS char
            //   \xE3        2 hexadecimal digits: single character
            foreach (Match m in _reUni.Matches(val)) {
                // The match list is taken before the loop. Each Replace swaps every copy of that
                // escape, so a repeated sequence is fully replaced on its first match and later
                // matches for it change nothing.
                val = DescapeNumber(val, m);
                }
            foreach (Match m in _reHex.Matches(val)) {
                val = DescapeNumber(val, m);
                }
            return val;
            }

        private string DescapeNumber(string val, Match match) {
            string number = new string((char)int.Parse(match.Value.Substring(2), System.Globalization.NumberStyles.HexNumber), 1);
            // Replace swaps every occurrence of the same escape text, not only the one at the
            // match position.
            val = val.Replace(match.Value, number);
            return val;
            }


        #endregion

        #region Initial read and store of the options

        private void InitSettings() {
            // Each option is read with the default used when the store has no value. Boolean
            // defaults are passed as text.
            HideDialogs                 = ConversionSettings.GetBoolSetting(ConversionSettings.XpathHideDialogs, "false");

            AlwaysShowFieldsDialog      = ConversionSettings.GetBoolSetting(ConversionSettings.XpathAlwaysShowFieldsDialog, "false");
            CheckForUpdates             = ConversionSettings.GetBoolSetting(ConversionSettings.XpathCheckForUpdates, "true");
            PlaySound                   = ConversionSettings.GetBoolSetting(ConversionSettings.XpathPlaySound, "false");

            SkipReorgTermbase           = ConversionSettings.GetBoolSetting(ConversionSettings.XpathSkipReorgTermbase, "false");
            UseTermbaseTemplate         = ConversionSettings.GetBoolSetting(ConversionSettings.XpathUseTermbaseTemplate, "false");
            TermbaseTemplate            = ConversionSettings.GetSetting(ConversionSettings.XpathTermbaseTemplate, "");

            PerformanceMode             = ConversionSettings.GetBoolSetting(ConversionSettings.XpathPerformanceMode, "false");
            AllowRedundantFields        = ConversionSettings.GetBoolSetting(ConversionSettings.XpathAllowRedundantFields, "false");
            PlainExcelMode              = ConversionSettings.GetBoolSetting(ConversionSettings.XpathPlainExcelMode, "false");
            ExcelHistorySupport         = ConversionSettings.GetBoolSetting(ConversionSettings.XpathExcelHistory, "false");
            ExcelTags                   = ConversionSettings.GetBoolSetting(ConversionSettings.XpathExcelTags, "true");
            CollapseExcelFields         = ConversionSettings.GetBoolSetting(ConversionSettings.XpathCollapseExcelFields, "true");
            UseRawMode                  = ConversionSettings.GetBoolSetting(ConversionSettings.XpathRawMode, "false");
            DetectWebLinks              = ConversionSettings.GetBoolSetting(ConversionSettings.XpathDetectWebLinks, "true");

            MasterTermbase              = ConversionSettings.GetSetting(ConversionSettings.XpathMasterTermbase, "");
            UseMasterTermbase           = ConversionSettings.GetBoolSetting(ConversionSettings.XpathUseMasterTermbase, "false");
            
            MergeFiles                  = ConversionSettings.GetBoolSetting(ConversionSettings.XpathMergeFiles,    "false");
            MergeField                  = ConversionSettings.GetSetting(ConversionSettings.XpathMergeField, "");
            MergeLanguages              = ConversionSettings.GetBoolSetting(ConversionSettings.XpathMergeLanguages,"false");
            MergeSubLanguages           = ConversionSettings.GetBoolSetting(ConversionSettings.XpathMergeSubLanguages, "false");
            ExportEntryNumber           = ConversionSettings.GetBoolSetting(ConversionSettings.XpathMergeEntryNumber, "false");
            // The first read is a fallback: if the export key is absent, the merge key's value is
            // used, e.g. merge key true and no export key gives true. SaveSettings writes only the
            // export key.
            ExportEntryNumber           = ConversionSettings.GetBoolSetting(ConversionSettings.XpathExportEntryNumber, ExportEntryNumber.ToString());

            EmptyOutput                 = ConversionSettings.GetBoolSetting(ConversionSettings.XpathEmptyOutput, "false");
            IgnoreUnknownFields         = ConversionSettings.GetBoolSetting(ConversionSettings.XpathIgnoreUnknownFields, "false");
            CreateEmptyFields           = ConversionSettings.GetBoolSetting(ConversionSettings.XpathCreateEmptyFields, "false");
            WriteDocType                = ConversionSettings.GetBoolSetting(ConversionSettings.XpathWriteDocType, "true");
            VerifyXml                   = ConversionSettings.GetBoolSetting(ConversionSettings.XpathVerifyXml, "true");
            SkipVerify                  = ConversionSettings.GetBoolSetting(ConversionSettings.XpathSkipVerify, "false");
            SettingsPage                = ConversionSettings.GetSetting(ConversionSettings.XpathSettingsPage, "");
            CreationUser                = ConversionSettings.GetSetting(ConversionSettings.XpathCreationUser, "glossaryconverter");
            TbCopyright                 = ConversionSettings.GetSetting(ConversionSettings.XpathTbCopyright, "");
            TbDescription               = ConversionSettings.GetSetting(ConversionSettings.XpathTbDescription, "");
            
            UseContentFilter            = ConversionSettings.GetBoolSetting(ConversionSettings.XpathUseContentFilter, "false");
            RegexContentFilter          = ConversionSettings.GetBoolSetting(ConversionSettings.XpathRegexContentFilter, "false");
            ContentFilterText           = ConversionSettings.GetSetting(ConversionSettings.XpathContentFilterText, "");

            
            TbxV2Basic                  = ConversionSettings.GetBoolSetting(ConversionSettings.XpathTbxV2Basic, "false");
            TbxXcsSupport               = ConversionSettings.GetBoolSetting(ConversionSettings.XpathTbxXcsSupport, "false");
            TbxXcsAsk                   = ConversionSettings.GetBoolSetting(ConversionSettings.XpathTbxXcsAsk, "false");
            // Defaults to Core, which makes TbxIsCore true.
            TbxDialect                  = ConversionSettings.GetSetting(ConversionSettings.XpathTbxDialect, "Core");
            TbxResolveNote              = ConversionSettings.GetBoolSetting(ConversionSettings.XpathTbxResolveNote, "true");
            TbxUseMappingFile           = ConversionSettings.GetBoolSetting(ConversionSettings.XpathTbxUseMappingFile, "false");
            TbxMappingFile              = ConversionSettings.GetSetting(ConversionSettings.XpathTbxMappingFile, "");
            // The enum text is kept as a string here and parsed in the try blocks at the end of
            // the method.
            string tbx3mode             = ConversionSettings.GetSetting(ConversionSettings.XpathTbx3Mode, tTbx3Mode.Pragmatic.ToString());
            TbxHistorySupport           = ConversionSettings.GetBoolSetting(ConversionSettings.XpathTbxHistory, "false");
            
            BilingualSourceLanguage     = ConversionSettings.GetSetting(ConversionSettings.XpathBilingualSourceLanguage, "");
            BilingualTargetLanguage     = ConversionSettings.GetSetting(ConversionSettings.XpathBilingualTargetLanguage, "");
            ForceBilingual              = ConversionSettings.GetBoolSetting(ConversionSettings.XpathForceBilingual, "false");
            ForceBilingualHeader        = ConversionSettings.GetBoolSetting(ConversionSettings.XpathForceBilingualHeader, "false");

            string  excelSynonymsSupport= ConversionSettings.GetSetting(ConversionSettings.XpathSynonymsSupport, tExcelSynonymSupport.OneLine.ToString());
            string  multiFieldMode      = ConversionSettings.GetSetting(ConversionSettings.XpathMultiFieldMode, tMultiFieldMode.MultipleFields.ToString());
            //added due to version conflicts
            if (multiFieldMode == "None")
                multiFieldMode = "FirstOnly";
            // A stored None has already been rewritten to FirstOnly above, so it loads as that
            // mode.
            tMultiFieldMode mfMode = tMultiFieldMode.MultipleFields;
            Enum.TryParse(multiFieldMode, out mfMode);
            MultiFieldMode          = mfMode; 

            SynonymColumn               = ConversionSettings.GetSetting(ConversionSettings.XpathSynonymsColumn, "");
            SynonymRepeat               = ConversionSettings.GetBoolSetting(ConversionSettings.XpathSynonymsRepeat, "false");


            OutputChangeFolder          = ConversionSettings.GetBoolSetting(ConversionSettings.XpathOutputChangeFolder, "false");
            OutputFolder                = ConversionSettings.GetSetting(ConversionSettings.XpathOutputFolder, "");
            // Applied through the SilentOverwrite setter, which stores the opposite value in
            // AskOverwrite.
            SilentOverwrite             = ConversionSettings.GetBoolSetting(ConversionSettings.XpathSilentOverwrite, "false");
            OpenOutput                  = ConversionSettings.GetBoolSetting(ConversionSettings.XpathOpenOutput, "false");

            UseLibreOffice              = ConversionSettings.GetBoolSetting(ConversionSettings.XpathUseLibreOffice, "false");
            UseFenlatra                = ConversionSettings.GetBoolSetting(ConversionSettings.XpathUseFenlatra, "true");
            UseStudio                   = ConversionSettings.GetBoolSetting(ConversionSettings.XpathUseStudio, "true");

            string  sortMode            = ConversionSettings.GetSetting(ConversionSettings.XpathSortMode, tSortMode.Source.ToString());

            ResolveXmlEntities          = ConversionSettings.GetBoolSetting(ConversionSettings.XpathResolveXmlEntities, "false");
            SdltmWaitMinutes            = ConversionSettings.GetInt32Setting(ConversionSettings.XpathSdltmWaitMinutes, 20);

            ExportTradosTmx             = ConversionSettings.GetBoolSetting(ConversionSettings.XpathExportTradosTmx, "false");

            // Kept in raw form; the unescaping happens in the separator getters on each read.
            SynonymSeparatorRaw         = ConversionSettings.GetSetting(ConversionSettings.XpathSynonymsSeparator, "|");
            PicklistSeparatorRaw        = ConversionSettings.GetSetting(ConversionSettings.XpathPicklistSeparator, ",");
            MultiFieldSeparatorRaw      = ConversionSettings.GetSetting(ConversionSettings.XpathMultiFieldSeparator, "~");

            RemoveEmptyColumns          = ConversionSettings.GetBoolSetting(ConversionSettings.XpathRemoveEmptyColumns, "false");
            // Falls back to FilterVerifier.Fallback when no default filter name is stored.
            DefaultOutputFilterName     = ConversionSettings.GetSetting(ConversionSettings.XpathDefaultOutputFilter, FilterVerifier.Fallback);

            try {
                Tbx3Mode                 = (tTbx3Mode)Enum.Parse(typeof(tTbx3Mode), tbx3mode);
                }
            catch {
                Tbx3Mode                 = tTbx3Mode.Pragmatic;
                }
            try {
                // Same fallback rule as Tbx3Mode, with OneLine as the default.
                ExcelSynonymSupport      = (tExcelSynonymSupport)Enum.Parse(typeof(tExcelSynonymSupport), excelSynonymsSupport);
                }
            catch {
                ExcelSynonymSupport      = tExcelSynonymSupport.OneLine;
                }
            try {
                // Same fallback rule as Tbx3Mode, with Source as the default.
                SortMode                 = (tSortMode)Enum.Parse(typeof(tSortMode), sortMode);
                }
            catch {
                SortMode                 = tSortMode.Source;
                }
            }

        public void InitUiSettings() {
            // The strings folder is looked for beside the executable.
            string  currentPath      = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            // Without a strings folder, or when running from a path containing QTAgent, English is
            // selected and nothing else below runs.
            if (currentPath.Contains(@"QTAgent") || !System.IO.Directory.Exists(currentPath + @"\strings")) {
                // if we are running through UTConverter there will not be a locales folder and we will always want to use the English values
                SelectedUiLanguage = CultureInfo.GetCultureInfo("en");
                // Returning here leaves UiLanguages and UiThemes as they were, which is empty on
                // the first load, and skips theme selection.
                return;
                }

            CultureInfo defaultLang  = CultureInfo.InstalledUICulture;
            // The stored locale defaults to the name of the installed UI culture, e.g. de-DE. It
            // is compared with the file names below, ignoring case.
            string currentLang       = ConversionSettings.GetSetting(ConversionSettings.XpathUiLocale, defaultLang.Name);
            UiLanguages.Clear();
            foreach (string file in System.IO.Directory.GetFiles(currentPath + @"\strings", "*.txt")) {
                // en.txt is skipped because en is put at the front after sorting.
                if (file.EndsWith(@"en.txt"))
                    continue;
                // Only names such as de or pt-BR are accepted; de_DE, DE or pt-br are skipped.
                if (System.Text.RegularExpressions.Regex.IsMatch(System.IO.Path.GetFileNameWithoutExtension(file), @"^[a-z]{2}$") || // language only and...
                    System.Text.RegularExpressions.Regex.IsMatch(System.IO.Path.GetFileNameWithoutExtension(file), @"^[a-z]{2}-[A-Z]{2}$")) { // ... lg and country
                    string culture   = System.IO.Path.GetFileNameWithoutExtension(file);
                    CultureInfo info = CultureInfo.GetCultureInfo(culture);
                    UiLanguages.Add(info);
                    // The comparison is on the whole name, ignoring case, so a stored pt-br
                    // selects the pt-BR file.
                    if (String.Equals(currentLang, culture, StringComparison.OrdinalIgnoreCase)) {
                        SelectedUiLanguage = info;
                        }
                    }
                }
             
            // Sorting runs before en is inserted, so en stays first whatever its English name
            // would sort to.
            UiLanguages.Sort(new CultureSorter());
            UiLanguages.Insert(0, CultureInfo.GetCultureInfo("en"));    // add 'en' as first in the ordered list

            // If no file matched the stored locale, en at index 0 is chosen, e.g. a stored fr-CA
            // with only fr.txt present selects en.
            if (SelectedUiLanguage == null) {
                SelectedUiLanguage = UiLanguages[0];
                }

            UiThemes.Clear();
            // Themes are collected beside the running executable first, then in the per-user
            // folder. Names already listed are not added again.
            currentPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\";
            CollectThemes(currentPath);
            // get themes in AppData too and remove duplicates
            currentPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + AppSettingsFolder;
            CollectThemes(currentPath);
            // The list is sorted first; the localized Default label is then put at index 0 so it
            // stays first.
            UiThemes.Sort();
            UiThemes.Insert(0, ResourceLibrary.GetString("Default"));

            // Falls back to the literal name Default when no folder matched the stored theme.
            if (SelectedUiTheme == null) {
                SelectedUiTheme = "Default";
                }
            }

        /// <summary>
        /// Each subfolder of Themes counts as a theme named after the folder. Contains skips names
        /// already listed with a case-sensitive check, while the stored theme is matched ignoring
        /// case.
        /// </summary>
        private void CollectThemes(string basePath) {
            string themesPath    = basePath + @"\Themes\";
            // With no stored theme the default is null, and String.Equals never matches any folder
            // name, so SelectedUiTheme is not set here.
            string currentTheme  = ConversionSettings.GetSetting(ConversionSettings.XpathUiTheme, null);
            if (System.IO.Directory.Exists(themesPath)) {
                foreach (string di in System.IO.Directory.GetDirectories(themesPath)) {
                    string themeName  = System.IO.Path.GetFileName(di);
                    if (!UiThemes.Contains(themeName)) {
                        UiThemes.Add(themeName);
                        if (String.Equals(currentTheme, themeName, StringComparison.OrdinalIgnoreCase)) {
                            SelectedUiTheme = themeName;
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Each window name listed in the store gets a restorer that loads its own values.
        /// </summary>
        private void InitWindows() {
            foreach (string name in ConversionSettings.GetSubitems(ConversionSettings.XpathWindows)) {
                WindowRestorer wr = new WindowRestorer { Name = name };
                wr.Load();
                // Indexer assignment replaces a restorer of the same name on reload instead of
                // throwing, as Add would. Restorers whose names are no longer in the store stay in
                // the dictionary.
                _windows[name] = wr;
                }
            }

        private void SaveWindows() {
            // Each restorer writes its own stored state to the store.
            foreach (WindowRestorer wr in _windows.Values) {
                wr.Save();
                }
            }

        private void SaveSettings() {
            // Pushes the window restorers and then every option to the store, under the same keys
            // InitSettings reads.
            SaveWindows();

            ConversionSettings.AddBoolSetting(ConversionSettings.XpathHideDialogs, HideDialogs);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathAlwaysShowFieldsDialog, AlwaysShowFieldsDialog);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathCheckForUpdates, CheckForUpdates);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathPlaySound, PlaySound);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathPerformanceMode, PerformanceMode);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathAllowRedundantFields, AllowRedundantFields);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathPlainExcelMode, PlainExcelMode);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathExcelHistory, ExcelHistorySupport);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathExcelTags, ExcelTags);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathCollapseExcelFields, CollapseExcelFields);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathRawMode, UseRawMode);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathDetectWebLinks, DetectWebLinks);

            ConversionSettings.AddBoolSetting(ConversionSettings.XpathMergeFiles, MergeFiles);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathSkipReorgTermbase, SkipReorgTermbase);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathUseTermbaseTemplate, UseTermbaseTemplate);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathUseMasterTermbase, UseMasterTermbase);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathMergeLanguages, MergeLanguages);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathMergeSubLanguages, MergeSubLanguages);
            // Only the export key is written, so the merge-entry-number key that InitSettings
            // reads as a fallback is not refreshed.
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathExportEntryNumber, ExportEntryNumber);

            ConversionSettings.AddSetting(ConversionSettings.XpathMasterTermbase, MasterTermbase);
            ConversionSettings.AddSetting(ConversionSettings.XpathMergeField, MergeField);
            ConversionSettings.AddSetting(ConversionSettings.XpathTermbaseTemplate, TermbaseTemplate);
            ConversionSettings.AddSetting(ConversionSettings.XpathSynonymsSupport, ExcelSynonymSupport.ToString());
            ConversionSettings.AddSetting(ConversionSettings.XpathMultiFieldMode, MultiFieldMode.ToString());

            ConversionSettings.AddSetting(ConversionSettings.XpathSynonymsColumn, SynonymColumn);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathSynonymsRepeat, SynonymRepeat);

            ConversionSettings.AddSetting(ConversionSettings.XpathDefaultOutputFilter, DefaultOutputFilterName);

            // Needs SelectedUiLanguage to be set; InitUiSettings sets it on both of its paths, so
            // this holds after any Load.
            ConversionSettings.AddSetting(ConversionSettings.XpathUiLocale, SelectedUiLanguage.Name);
            ConversionSettings.AddSetting(ConversionSettings.XpathUiTheme, SelectedUiTheme);

            ConversionSettings.AddSetting(ConversionSettings.XpathSettingsPage, SettingsPage);

            ConversionSettings.AddBoolSetting(ConversionSettings.XpathEmptyOutput, EmptyOutput);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathIgnoreUnknownFields, IgnoreUnknownFields);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathCreateEmptyFields, CreateEmptyFields);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathWriteDocType, WriteDocType);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathVerifyXml, VerifyXml);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathSkipVerify, SkipVerify);
            ConversionSettings.AddSetting(ConversionSettings.XpathCreationUser, CreationUser);
            ConversionSettings.AddSetting(ConversionSettings.XpathTbCopyright, TbCopyright);
            ConversionSettings.AddSetting(ConversionSettings.XpathTbDescription, TbDescription);
            
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathUseContentFilter, UseContentFilter);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathRegexContentFilter, RegexContentFilter);
            ConversionSettings.AddSetting(ConversionSettings.XpathContentFilterText, ContentFilterText);

            ConversionSettings.AddBoolSetting(ConversionSettings.XpathTbxXcsSupport, TbxXcsSupport);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathTbxXcsAsk, TbxXcsAsk);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathTbxV2Basic, TbxV2Basic);
            ConversionSettings.AddSetting(ConversionSettings.XpathTbxDialect, TbxDialect);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathTbxResolveNote, TbxResolveNote);
            ConversionSettings.AddSetting(ConversionSettings.XpathTbxMappingFile, TbxMappingFile);
            // Enum options are stored by member name, which is the form the Enum.Parse calls in
            // InitSettings accept.
            ConversionSettings.AddSetting(ConversionSettings.XpathTbx3Mode, Tbx3Mode.ToString());
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathTbxUseMappingFile, TbxUseMappingFile);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathTbxHistory, TbxHistorySupport);

            ConversionSettings.AddSetting(ConversionSettings.XpathBilingualSourceLanguage, BilingualSourceLanguage);
            ConversionSettings.AddSetting(ConversionSettings.XpathBilingualTargetLanguage, BilingualTargetLanguage);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathForceBilingual, ForceBilingual);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathForceBilingualHeader, ForceBilingualHeader);
            
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathOutputChangeFolder, OutputChangeFolder);
            ConversionSettings.AddSetting(ConversionSettings.XpathOutputFolder, OutputFolder);
            // Written through the inverse of AskOverwrite, matching how InitSettings applies this
            // key.
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathSilentOverwrite, SilentOverwrite);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathOpenOutput, OpenOutput);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathUseLibreOffice, UseLibreOffice);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathUseFenlatra, UseFenlatra);
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathUseStudio, UseStudio);

            ConversionSettings.AddSetting(ConversionSettings.XpathSortMode, SortMode.ToString());

            ConversionSettings.AddBoolSetting(ConversionSettings.XpathResolveXmlEntities, ResolveXmlEntities);

            ConversionSettings.AddInt32Setting(ConversionSettings.XpathSdltmWaitMinutes, SdltmWaitMinutes);
                                                                         
            ConversionSettings.AddBoolSetting(ConversionSettings.XpathExportTradosTmx, ExportTradosTmx);

            ConversionSettings.AddBoolSetting(ConversionSettings.XpathRemoveEmptyColumns, RemoveEmptyColumns);

            // Separators are stored in their raw, escaped form, so a value like \t round-trips as
            // typed rather than as a tab character.
            ConversionSettings.AddSetting(ConversionSettings.XpathSynonymsSeparator, SynonymSeparatorRaw);
            ConversionSettings.AddSetting(ConversionSettings.XpathPicklistSeparator, PicklistSeparatorRaw);
            ConversionSettings.AddSetting(ConversionSettings.XpathMultiFieldSeparator, MultiFieldSeparatorRaw);
            }

        #endregion

        /// <summary>
        /// Orders cultures by English display name using the current culture's string comparison,
        /// e.g. German before Japanese.
        /// </summary>
        private class CultureSorter : IComparer<CultureInfo> {
            public int Compare(CultureInfo x, CultureInfo y) {
                return x.EnglishName.CompareTo(y.EnglishName);
                }
            }

        /// <summary>
        /// A key/value pair in the Advanced list; GetAdvanced matches key exactly and returns
        /// value.
        /// </summary>
        public class Parameters {
            public string key   { get; set; }
            public string value { get; set; }
            }
    }
}
