/*
 * Builds and maintains the application's list of glossary filters, and repairs saved settings that
 * name a filter which is not loaded. CreateFilters finds every concrete FilterBase subclass by
 * reflection and skips those whose external application is unavailable. It sorts the rest and
 * copies the ones with a write type into the output list. Both lists are the collections held by
 * ApplicationSettings, so they are filled in place. VerifyFilters replaces an unknown default
 * output filter or format map target with a fallback, saves the settings and reports the renames.
 * InitFilters must run first, because every other method reads the static fields it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;

using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class FilterVerifier
    {

        /// <summary>
        /// Settings object captured by CreateFilters; UseFilter and the verify steps read and write
        /// through it.
        /// </summary>
        static ApplicationSettings _as;
        static List<string> _possibleFilters;
        /// <summary>
        /// Same list instance as ApplicationSettings.AllFilters, so adding or removing here changes
        /// the settings directly.
        /// </summary>
        static List<IFilter> _allFilters;
        /// <summary>
        /// Same collection as ApplicationSettings.OutputFilters; as an observable collection it
        /// raises change notifications for every add, remove and clear.
        /// </summary>
        static ObservableCollection<IFilter> _outputFilters;

        static string _fallbackAll = "Excel 2007 Workbook";
        static string _fallbackTb = "FenlaTra xdt + xml";
        /// <summary>
        /// Exposes the general fallback filter name; the termbase-specific fallback is used only
        /// inside VerifyFilter.
        /// </summary>
        public static string Fallback
        {
            get
            {
                return _fallbackAll;
            }
        }

        #region Core Functions

        /// <summary>
        /// Scans only the executing assembly and returns short class names rather than full names,
        /// so two filter classes with the same name in different namespaces would appear under one
        /// name; the base type itself and abstract classes are excluded.
        /// </summary>
        private static List<string> GetAllFilterNames(Type baseType)
        {
            return Assembly.GetExecutingAssembly().GetTypes()
                .Where(baseType.IsAssignableFrom)
                .Where(t => baseType != t && !t.IsAbstract)
                .ToList().Select(t => t.Name).ToList();
        }

        /// <summary>
        /// Looks the class up by short name and takes the first match, so an unknown name makes
        /// First throw InvalidOperationException; the type needs a public parameterless
        /// constructor, and the as cast yields null if the type does not implement IFilter.
        /// </summary>
        private static IFilter CreateFilterFromName(string className)
        {
            return Activator.CreateInstance(Assembly.GetExecutingAssembly().GetTypes().First(t => t.Name == className)) as IFilter;
        }

        #endregion

        #region Verification

        /// <summary>
        /// Order matters: the filter lists must exist before the default output and the format maps
        /// can be checked against them.
        /// </summary>
        public static void InitFilters(ApplicationSettings applicationSettings)
        {
            CreateFilters(applicationSettings);
            VerifyFilters();
        }

        /// <summary>
        /// The changedFilter is switched on/off
        /// If it is off, it is not added to anything
        /// If it is on, but not in AllFilters it is added to AllFilters
        /// </summary>
        /// <param name="changedFilter"></param>
        public static void UpdateFilters(string changedFilter)
        {
            // Matches on the class name, for example "SdltmFilter", not on the display Name that
            // VerifyFilter compares.
            IFilter filter = _allFilters.Find(delegate(IFilter f) { return f.GetType().Name == changedFilter; });
            if (UseFilter(changedFilter))
            {
                // An enabled filter that is already loaded is left as it is; a new instance is
                // created only when its application reports installed, and it is appended to both
                // lists after the sorted ones, of which VerifyFilters re-sorts only AllFilters.
                if (filter == null)
                    if (IsFilterInstalled(changedFilter))
                    {
                        IFilter newFilter = CreateFilterFromName(changedFilter);
                        _allFilters.Add(newFilter);
                        _outputFilters.Add(newFilter);
                    }
            }
            else
            {
                // Disabling removes the instance from both lists, so settings that pointed at it
                // are redirected by the VerifyFilters call below.
                if (filter != null)
                {
                    _allFilters.Remove(filter);
                    _outputFilters.Remove(filter);
                }
            }
            VerifyFilters();
        }

        /// <summary>
        /// Checks AppInstalled, whereas CreateFilters checks AppAvailable; any filter without an
        /// external application counts as installed.
        /// </summary>
        private static bool IsFilterInstalled(string filterName)
        {
            switch (filterName)
            {
                case "LibreOfficeFilter":
                    return LibreOfficeFactory.AppInstalled;
                case "SdltmFilter":
                    return StudioFactory.AppInstalled;
                case "TermbaseFilter":
                    return FenlaTraFactory.AppInstalled;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Maps the three application-backed filters to their switches in the settings; every other
        /// filter is always enabled.
        /// </summary>
        private static bool UseFilter(string filterName)
        {

            switch (filterName)
            {
                case "LibreOfficeFilter":
                    return _as.UseLibreOffice;
                case "SdltmFilter":
                    return _as.UseStudio;
                case "TermbaseFilter":
                    return _as.UseFenlatra;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Construct the IFilter objects of all available filters.
        /// </summary>
        /// <param name="applicationSettings"></param>
        public static void CreateFilters(ApplicationSettings applicationSettings)
        {
            _possibleFilters = GetAllFilterNames(typeof(FilterBase));
            _as = applicationSettings;
            _allFilters = _as.AllFilters;
            _outputFilters = _as.OutputFilters;

            // Clearing the shared settings collections makes repeated calls rebuild from scratch
            // instead of appending duplicates.
            _allFilters.Clear();
            _outputFilters.Clear();
            foreach (string fi in _possibleFilters)
            {
                switch (fi)
                {
                    case "SdltmFilter":
                        // continue moves to the next name so the filter is not added when its
                        // application is unavailable; break only leaves the switch.
                        if (!StudioFactory.AppAvailable) continue;
                        _allFilters.Add(new SdltmFilter());
                        break;
                    case "TermbaseFilter":
                        if (!FenlaTraFactory.AppAvailable) continue;
                        _allFilters.Add(new TermbaseFilter());
                        break;
                    case "LibreOfficeFilter":
                        if (!LibreOfficeFactory.AppAvailable) continue;
                        _allFilters.Add(new LibreOfficeFilter());
                        break;
                    default:
                        _allFilters.Add(CreateFilterFromName(fi));
                        break;
                }
            }

            // Sorting before the output list is built means output filters appear in the same
            // IFilterSorter order.
            _as.AllFilters.Sort(new IFilterSorter());
            // Only filters with a WriteType are taken as output formats.
            List<IFilter> outFilters = _allFilters.FindAll(delegate(IFilter f) { return (f.WriteType != null); });
            foreach (IFilter filter in outFilters)
            {
                _outputFilters.Add(filter);
            }

        }

        /// <summary>
        /// changes maps each replaced name to its substitute; with silent set the repairs are still
        /// saved, but no warning or log entry is produced.
        /// </summary>
        public static void VerifyFilters(bool silent = false)
        {
            Dictionary<string, string> changes = new Dictionary<string, string>();
            VerifyDefaultOutput(changes);
            VerifyFormatMaps(changes);

            _as.AllFilters.Sort(new IFilterSorter());
            // Settings are only saved when at least one name was actually replaced.
            if (changes.Count > 0)
            {
                // Save the settings because there are things that have changed
                ApplicationSettings.Instance.Save();
                // If we only want to save the correct settings, we're done
                if (!silent)
                {
                    // Both lists are joined in the dictionary's enumeration order, so the nth bad
                    // name in the message pairs with the nth substitute.
                    string badlist = String.Join(",", changes.Keys.ToList());
                    string goodlist = String.Join(",", changes.Values.ToList());
                    Reports.Warning(String.Format(ResourceLibrary.GetString("WarningFormatChanged"), badlist, goodlist));
                    Log.Error(String.Format(ResourceLibrary.GetString("WarningFormatChanged"), badlist, goodlist));
                }
            }
        }

        /// <summary>
        /// When the saved default name is unknown, both the name and the resolved filter object are
        /// updated; when it is known, only the object is refreshed.
        /// </summary>
        private static void VerifyDefaultOutput(Dictionary<string, string> changes)
        {
            IFilter verifiedFilter;
            if (!VerifyFilter(_as.DefaultOutputFilterName, out verifiedFilter))
            {
                changes[_as.DefaultOutputFilterName] = verifiedFilter.Name;
                _as.DefaultOutputFilterName = verifiedFilter.Name;
            }
            _as.DefaultOutputFilter = verifiedFilter;
        }

        /// <summary>
        /// Format maps are changed in place; a target name replaced twice keeps a single entry in
        /// changes, holding the last substitute.
        /// </summary>
        private static void VerifyFormatMaps(Dictionary<string, string> changes)
        {
            foreach (FormatMap fm in _as.FormatMaps)
            {
                IFilter verifiedFormat;
                if (!VerifyFilter(fm.Target, out verifiedFormat))
                {
                    changes[fm.Target] = verifiedFormat.Name;
                    fm.Target = verifiedFormat.Name;
                }
            }
        }

        /// <summary>
        /// Returns true when the named filter exists. Otherwise it picks a substitute and returns
        /// false. The termbase format falls back to FenlaTra xdt + xml, and everything else to the
        /// Excel workbook.
        /// </summary>
        private static bool VerifyFilter(string original, out IFilter verified)
        {
            // A name found among the loaded filters is accepted unchanged and nothing is reported.
            verified = _allFilters.Find(delegate(IFilter f) { return f.Name == original; });
            if (verified != null) return true;
            // "FenlaTra Termbase" goes to the xdt + xml filter only when FenlaTra is unavailable;
            // if FenlaTra is available but the filter is still missing, it falls through to the
            // Excel fallback at the end.
            if (original == "FenlaTra Termbase" && !FenlaTraFactory.AppAvailable)
            {
                verified = _allFilters.Find(delegate(IFilter f) { return f.Name == _fallbackTb; });
                return false;
            }
            if (original == "GARLETOR Translation Memory" && !StudioFactory.AppAvailable)
            {
                verified = _allFilters.Find(delegate(IFilter f) { return f.Name == _fallbackAll; });
                return false;
            }
            if (original == "Open/Libre Office Workbook" && !LibreOfficeFactory.AppAvailable)
            {
                verified = _allFilters.Find(delegate(IFilter f) { return f.Name == _fallbackAll; });
                return false;
            }
            // Any other unknown name, for example that of a filter UpdateFilters just removed,
            // resolves to the Excel workbook filter.
            verified = _allFilters.Find(delegate(IFilter f) { return f.Name == _fallbackAll; });
            return false;
        }
        #endregion
    }
}
