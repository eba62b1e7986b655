/*
 * Looks up UI strings by id and writes them into WPF elements. Strings come from
 * Strings\<locale>.txt beside the assembly and go into two maps: an English master map loaded
 * once, and a localised map reloaded on each SetUiLocale call. GetString checks the localised map,
 * then the master map, and otherwise returns the id wrapped in {{ }}. The two-argument GetString
 * turns that placeholder into a caller default, and the Localise overloads write the result into
 * the property that fits the element type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Garletor.FenlaTra.Tools.GlossaryConverter
{
    class ResourceLibrary
    {
        private static Dictionary<string, string> _localisedResources = new Dictionary<string, string>();
        private static Dictionary<string, string> _masterResources = null;
        /// <summary>
        /// Declared after _localisedResources on purpose: CreateInstance calls SetUiLocale, which
        /// clears that map, so reordering the fields would leave it null during that call.
        /// </summary>
        private static ResourceManager _rm = CreateInstance();
        
        public static void Localise(FrameworkElement uiElement)
        {
            Localise(uiElement, null);
        }

        public static void Localise(FrameworkElement uiElement, string defaultVal)
        {
            var text = GetString(uiElement.Uid, defaultVal);
            
            if (text == null)
            {
                return;
            }

            // Window is tested before ContentControl because a Window is a ContentControl;
            // reversing the order would set its Content instead of its Title.
            if (uiElement is Window)
            {
                (uiElement as Window).Title = text;
            }
            else if (uiElement is TreeViewItem)
            {
                (uiElement as TreeViewItem).Header = text;
            }
            else if (uiElement is ContentControl)
            {
                (uiElement as ContentControl).Content = text;
            }
            else if (uiElement is TextBlock)
            {
                (uiElement as TextBlock).Text = text;
            }
            else if (uiElement is TextBox)
            {
                (uiElement as TextBox).Text = text;
            }
            else  if (uiElement is AccessText)
            {
                (uiElement as AccessText).Text = text;
            }
            else
            {
                MessageBox.Show("Missing localise type in uiElement " + uiElement.Uid);
            }
        }

        /// <summary>
        /// Handles GridViewColumn and Run, which are not FrameworkElements, so the uid is passed in
        /// rather than read from Uid.
        /// </summary>
        public static void Localise(object uiElement, string uid, string defaultVal)
        {
            var tu = GetString(uid, defaultVal);

            if (tu == null)
            {
                return;
            } 
            
            if (uiElement is System.Windows.Controls.GridViewColumn)
            {
                (uiElement as System.Windows.Controls.GridViewColumn).Header = tu;
            }
            else if (uiElement is Run)
            {
                (uiElement as Run).Text = tu;
            }
            else
            {
                MessageBox.Show("Missing localise type in uid " + uid);
            }
        }

        public static string GetString(string uid, string defaultVal)
        {
            // An empty uid gives the marker "@uid@" without a lookup; an unknown id gives
            // defaultVal, which may be null, and Localise then leaves the element unchanged.
            if (uid == "")
            {
                return "@uid@";
            }

            var tu = GetString(uid);
            if (tu.StartsWith("{{"))
            {
                tu = defaultVal ?? null;
            }

            return tu;
        }

        public static string GetString(string resourceId)
        {
            // find in cache
            if (_localisedResources.ContainsKey(resourceId))
            {
                // Localised text wins: a key in both files returns the localised value, a key only
                // in en.txt returns the English one, and an unknown key such as "Save" returns
                // "{{Save}}".
                return _localisedResources[resourceId];
            }

            if (_masterResources.ContainsKey(resourceId))
            {
                return _masterResources[resourceId];
            }

            return "{{" + resourceId + "}}";
        }

        /// <summary>
        /// Reads from the embedded ResourceManager instead of the text files, with the same {{id}}
        /// placeholder for missing entries; recreating _rm also reloads both string maps.
        /// </summary>
        public static string GetStringOld(string resourceId)
        {
            if (_rm == null)
            {
                _rm = CreateInstance();
            }
            var text = _rm.GetString(resourceId);
            if (text == null)
            {
                text = "{{" + resourceId + "}}";
            }

            return text;
        }

        protected static ResourceManager CreateInstance()
        {   
            SetUiLocale();
            return new ResourceManager("Garletor.FenlaTra.Tools.GlossaryConverter.Resources.Resources", Assembly.GetAssembly(typeof(ResourceLibrary)));
        }

        public static string SetUiLocale()    
        {
            // The English master map loads only once; later calls reload just the localised map
            // for the current setting.
            if (_masterResources == null)
            {
                _masterResources = new Dictionary<string, string>();
                LoadResources("en", _masterResources);
            }
            _localisedResources.Clear();
            
            var uiLocale = ConversionSettings.GetSetting(ConversionSettings.XpathUiLocale, null);
            if (string.IsNullOrEmpty(uiLocale))
            {
                uiLocale = "en";
            }

            // An invalid locale is reported and leaves the just-cleared localised map empty, so
            // every lookup falls back to English.
            try
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(uiLocale);
                LoadResources(uiLocale, _localisedResources);
            }
            catch (Exception ex)
            {
                Reports.SettingsException(ex, "ErrSettingsUiLocale");
            }

            if (MainWindow.Instance != null)
            {
                MainWindow.Instance.RefreshStrings();
            }

            return null;
        }

        protected static void LoadResources(string locale, Dictionary<string,string> resourceMap)
        {
            string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A missing file is logged and the map is left as it is, which is empty for a
            // localised map that was just cleared.
            var filePath = basePath + "\\Strings\\" + locale + ".txt";

            if (!File.Exists(filePath))
            {
                Log.Error("Missing resource: " + filePath);
                return;
            }

            ExcelReadCoreText reader = new ExcelReadCoreText();
            var rowNum = 0;
            var lineNum = 0;
            reader.Open(filePath);
            var row = reader.GetRow();
            // Reading stops at end of file or at the first empty row; column 0 is the id and
            // column 1 the text.
            while (row != null && row.Count > 0)
            {
                try
                {
                    // For a duplicate id the first value is kept, and the warning gives the
                    // approximate line.
                    if (resourceMap.Keys.Contains(row[0]))
                    {
                        Reports.Warning(string.Format(
                            "Error in strings for {0}, near line {1}: duplicate entry {2}",
                            locale, lineNum, row[0]));
                    }
                    else
                    {
                        resourceMap.Add(row[0], row[1]);
                    }
                    // lineNum counts physical lines, not rows, so the reported position follows the
                    // file. A text with two '\n' adds 3.
                    var newlines = row[1].Split(new[] {'\n'}).Length;
                    row.Clear();
                    row = reader.GetRow();
                    rowNum++;
                    lineNum += newlines;
                }
                catch (Exception ex)
                {
                    // An error on any row is logged and ends reading by setting row to null;
                    // entries added before it stay in the map.
                    Log.Exception(
                        string.Format("Error in strings for {0}, near line {1}: ",
                            locale, lineNum), ex);
                    row = null;
                }
            }
            reader.Close();
        }
	}
}
