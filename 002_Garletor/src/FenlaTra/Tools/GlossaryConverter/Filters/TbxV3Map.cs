/*
 * TbxV3Map ties a native field name to its candidate TBX mappings and the one selected;
 * PickListItem holds a picklist value, the native text it maps from and the texts that map to it.
 */
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class TbxV3Map
    {
        public TbxV3Map()
        {
            PotentialMaps = new List<TbxV3MapField>();
        }

        public string NativeField { get; set; }
        public TbxV3MapField SelectedMap;
        public List<TbxV3MapField> PotentialMaps;
    }

    public class PickListItem
    {
        public PickListItem()
        {
            MappingToPicklist = new List<StringWrapper>();
        }

        /// <summary>
        /// The copy gets its own list but shares the StringWrapper objects, so editing S shows in
        /// both.
        /// </summary>
        public PickListItem(PickListItem other)
        {
            Value = other.Value;
            MappingFromPicklist = other.MappingFromPicklist;
            MappingToPicklist = new List<StringWrapper>(other.MappingToPicklist);
        }

        public string Value { get; set; }

        public string MappingFromPicklist { get; set; }

        public List<StringWrapper> MappingToPicklist { get; set; }
    }
}
