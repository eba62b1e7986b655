/*
 * Holds source-to-target filter pairs and stores them in the conversion settings under numbered
 * Map nodes. LoadFromSettings either builds one default pair or reads one pair through Load for
 * each settings subitem. SaveToSettings writes the pairs through Save. Both count the index down
 * from the number of maps, so the order survives a save and reload. FormatMapTargetComparer treats
 * two maps as equal when their targets match, whatever their sources.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    public class FormatMapTargetComparer : IEqualityComparer<FormatMap>
    {
        public bool Equals(FormatMap x, FormatMap y)
        {
            return string.Equals(x.Target, y.Target);
        }

        public int GetHashCode(FormatMap obj)
        {
            return obj.Target.GetHashCode();
        }
    }

    public class FormatMap
    {
        public FormatMap(string source, string target)
        {
            Source = source;
            Target = target;
        }

        /// <summary>
        /// Parses the ToString form: "A &gt; B" gives Source A and Target B. Text after a second
        /// '&gt;' is ignored, and a label without '&gt;' throws IndexOutOfRangeException.
        /// </summary>
        public FormatMap(string label)
        {
            string[] parts = label.Split('>');
            Source = parts[0].Trim();
            Target = parts[1].Trim();
        }

        public string Source { get; set; }

        public string Target { get; set; }

        public override string ToString()
        {
            return Source + " > " + Target;
        }

        public static ObservableCollection<FormatMap> LoadFromSettings(bool createNew)
        {
            if (createNew)
            {
                return CreateDefaultMap();
            }
            ObservableCollection<FormatMap> maps = new ObservableCollection<FormatMap>();
            // Example: with three subitems, the maps are read as Map3, Map2, then Map1, matching
            // the order SaveToSettings wrote them.
            int count = ConversionSettings.GetSubitems(ConversionSettings.XpathFormatMaps).Count;
            foreach (string map in ConversionSettings.GetSubitems(ConversionSettings.XpathFormatMaps))
            {
                Load(count, out string source, out string target);
                maps.Add(new FormatMap(source, target));
                count--;
            }
            return maps;
        }

        /// <summary>
        /// Defaults to Excel 2007 input; output is XDT unless FenlaTra is enabled and a termbase
        /// output filter exists.
        /// </summary>
        public static ObservableCollection<FormatMap> CreateDefaultMap()
        {
            string target = new XdtFilter().Name;
            if (ApplicationSettings.Instance.UseFenlatra)
            {
                // Filters are matched by the Name of a fresh instance, so the termbase target is
                // chosen only when such a filter is registered among the output filters.
                IFilter existing = ApplicationSettings.Instance.OutputFilters.FirstOrDefault(f => f.Name == new TermbaseFilter().Name);
                if (existing != null)
                {
                    target = new TermbaseFilter().Name;
                }
            }
            return new ObservableCollection<FormatMap>
            {
                new FormatMap (new Excel2007Filter().Name, target)
            };
        }

        public static void SaveToSettings(ObservableCollection<FormatMap> maps)
        {
            // The first map goes to the highest index, e.g. Map2 then Map1 for two maps, and Load
            // reads them back in that same order.
            int count = maps.Count;
            foreach (FormatMap map in maps)
            {
                Save(count, map.Source, map.Target);
                count--;
            }
        }

        public static void Load(int index, out string source, out string target)
        {
            // Values missing from the settings come back as the null default.
            string path = ConversionSettings.XpathFormatMaps + "/Map" + index + "/";
            source = ConversionSettings.GetSetting(path + "Source", null);
            target = ConversionSettings.GetSetting(path + "Target", null);
        }

        public static void Save(int index, string source, string target)
        {
            string path = ConversionSettings.XpathFormatMaps + "/Map" + index + "/";
            ConversionSettings.AddSetting(path + "Source", source);
            ConversionSettings.AddSetting(path + "Target", target);
        }
    }
}
