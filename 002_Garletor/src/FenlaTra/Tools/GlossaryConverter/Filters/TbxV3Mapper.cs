/*
 * Maps glossary fields to TBX v3 data categories and back, using a dialect's map templates and an
 * optional user map file. The constructor loads the dialect twice: _dialectMap stays as the
 * reference, and _defaultMap is renamed so each native field equals its TBX type. Init loads the
 * user file or falls back to _defaultMap, reconciles every map with the dialect and creates the
 * TypeMapper that conversions use. Evaluate turns a field into a cloned TbxV3MapField with
 * converted content, or into a note when levels or picklists reject it. ReverseMapName and
 * TranslateContentFromTbx undo the mapping on read.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class TbxV3Mapper
    {
        /// <summary>
        /// The reference types are a fixed set of five TBX type names, compared exactly.
        /// </summary>
        public static bool IsReference(string field)
        {
            return (new string[] {"xGraphic", "crossReference", "externalCrossReference", "relatedConcept", "relatedTerm"}).Contains(field);
        }

        public string TermIdField { get; set; }

        public string EntryIdField { get; set; }

        public TbxV3Map CurrentSource { get; set; }

        public List<StringWrapper> Sources { get; private set; }

        public List<TbxV3Map> Maps { get; private set; }

        public TypeMapper TypeMapper { get; set; }

        /// <summary>
        /// Both properties look up the first map whose NativeField matches CurrentSource.
        /// CurrentSource must be set and must match a map, or the lookup is null and access throws.
        /// Setting CurrentTarget to null is ignored.
        /// </summary>
        public List<TbxV3MapField> PotentialTargets { get { return Maps.Find(m => m.NativeField == CurrentSource.NativeField).PotentialMaps; } }
        public TbxV3MapField CurrentTarget { get => Maps.Find(m => m.NativeField == CurrentSource.NativeField).SelectedMap;
                                              set { if (value != null) Maps.Find(m => m.NativeField == CurrentSource.NativeField).SelectedMap = value; } }

        TbxV3MapReader _loader;

        List<TbxV3Map> _dialectMap;
        List<TbxV3Map> _defaultMap;

        public TbxV3Mapper(tDialect dialect)
        {
            _loader = new TbxV3MapReader();
            Maps = new List<TbxV3Map>();

            _dialectMap = LoadDialect(dialect);
            // A second load gives separate objects, so the renaming below leaves _dialectMap
            // untouched.
            _defaultMap = LoadDialect(dialect);

            foreach (TbxV3Map map in _defaultMap)
                map.NativeField = map.SelectedMap.Type;
        }

        public List<TbxV3Map> LoadDialect(tDialect dialect)
        {
            List<TbxV3Map> maps = null;
            // Core is always loaded; Min adds the Min resource, and Basic adds both Min and Basic.
            maps = _loader.LoadXml(TbxV3Constants.GetDialectResource(tDialect.Core));
            if (dialect == tDialect.Min || dialect == tDialect.Basic)
            {
                maps.AddRange(_loader.LoadXml(TbxV3Constants.GetDialectResource(tDialect.Min)));
            }

            if (dialect == tDialect.Basic)
            {
                maps.AddRange(_loader.LoadXml(TbxV3Constants.GetDialectResource(tDialect.Basic)));
            }

            // Sorted by selected TBX type with culture-sensitive string comparison.
            maps.Sort(new MapComparer());

            return maps;
        }

        public void Init(string path)
        {
            // Without a file, Maps is the _defaultMap list itself, so InitMap below changes those
            // objects, and AuxillaryParameters then come from the last resource read in the
            // constructor.
            if (File.Exists(path))
                Maps = _loader.LoadFile(path);
            else
                Maps = _defaultMap;

            foreach (TbxV3Map map in Maps)
                InitMap(map);

            TypeMapper = new TypeMapper();
            TypeMapper.Load("TBXXCSV02");

            // Sources lists each map's native field in map order.
            Sources = new List<StringWrapper>(Maps.Select(m => new StringWrapper(m.NativeField)));

            // The id field names come from the EntryId and TermId parameters, or else from the
            // ApplicationSettings labels.
            if (_loader.AuxillaryParameters.ContainsKey("EntryId"))
                EntryIdField = _loader.AuxillaryParameters["EntryId"];
            else
                EntryIdField = ApplicationSettings.EntryIdLabel;

            if (_loader.AuxillaryParameters.ContainsKey("TermId"))
                TermIdField = _loader.AuxillaryParameters["TermId"];
            else
                TermIdField = ApplicationSettings.TermIdLabel;
        }

        public string GetGrp(string name)
        {
            return TypeMapper.GetGrp(name);
        }

        public string FieldToTbxType(string fieldName)
        {
            // When a map exists, its selected TBX type replaces the native name before TypeMapper
            // looks it up; otherwise the name is passed on as it is.
            TbxV3Map map = Maps.Find(m => m.NativeField == fieldName);
            if (map != null)
            {
                TbxV3MapField tbx = new TbxV3MapField(map.SelectedMap);
                fieldName = tbx.Type;
            }

            return TypeMapper.GetType(fieldName);
        }

        public void ReverseMapName(ref string fieldName)
        {
            // The first map whose selected type equals fieldName supplies its native name; with no
            // match, fieldName is left unchanged.
            foreach (TbxV3Map map in Maps)
            {
                if (map.SelectedMap != null && map.SelectedMap.Type == fieldName)
                {
                    fieldName = map.NativeField;
                    break;
                }
            }
        }

        public void TranslateContentFromTbx(string fieldName, ref string content)
        {
            foreach (TbxV3Map map in Maps)
            {
                // Only the first map with this selected type is considered. The content changes
                // only if its picklist has an item with exactly this value and a non-blank
                // MappingFromPicklist.
                if (map.SelectedMap != null && map.SelectedMap.Type == fieldName )
                {
                    if (map.SelectedMap.Picklist.Count == 0)
                        break;

                    string localCopy = content;
                    var picklistItem = map.SelectedMap.Picklist.Find(p => p.Value == localCopy);
                    if (picklistItem == null)
                        break;

                    if (!string.IsNullOrWhiteSpace(picklistItem.MappingFromPicklist))
                        content = picklistItem.MappingFromPicklist;

                    break;
                }
            }
        }

        /// <summary>
        /// silent suppresses only the log messages; the returned field is the same either way.
        /// </summary>
        public TbxV3MapField Evaluate(GlossaryField field, FieldDefinition.tFieldType level, bool silent = false)
        {
            // find the correct mapping exist
            TbxV3Map map = Maps.Find(m => m.NativeField == field.Name);
            // A field without a map or a selection becomes a note. A field named note keeps its
            // raw value, with null turned into an empty string.
            if (map == null || map.SelectedMap == null)
            {
                string note = TbxTools.SteamrollField(field.Name, field.Value);
                if (field.Name == "note")
                    note = field.Value ?? "";


               return new TbxV3MapField { Target = "note", Value = note };
            }

            // we don't wanna screw up the template, so we have to clone the element
            TbxV3MapField tfield = new TbxV3MapField(Maps.Find(m => m.NativeField == field.Name).SelectedMap);

            // translate field content and store it to tfield
            tfield.Value = TranslateContentToTbx(field.Value, tfield);

            // check the target level restriction!
            if (tfield.Levels.Count > 0 && !tfield.Levels.Contains(level) && level != FieldDefinition.tFieldType.SubField)
            {
                // An empty Levels list allows every level, and SubField is exempt. A rejected
                // field is logged with a list such as "TermField, EntryField" and becomes a note
                // with no type.
                string levels = "";
                foreach (var rule in tfield.Levels)
                {
                    if (levels != "")
                        levels += ", ";
                    levels += rule.ToString();
                }

                if (!silent)
                    Log.Error(string.Format("Field {0} can't be used on level {1}, restricted to {2}", field.Name, level, levels));

                SteamrollField(field, tfield);
                tfield.Target = "note";
                tfield.Type = null;
                return tfield;
            }

            // check the picklist restrictions
            if (tfield.Picklist.Count == 0 || tfield.Picklist.Any(p => p.Value == tfield.Value))
                return tfield;

            // The value passes when the picklist is empty or the translated value equals an item's
            // Value; otherwise the field becomes a note with no type.
            SteamrollField(field, tfield);
            tfield.Target = "note";
            tfield.Type = null;
            if (!silent)
                Log.Error("Field value " + tfield.Value + " not valid for field " + field.Name + " (mapped to TBX field " + tfield.Target + ")");

            return tfield;
        }

        // we have cloned the template from the dialect, so we have to select the item on the potential maps
        public void InitMap (TbxV3Map map)
        {
            // get rid of invalid maps
            for (int i = map.PotentialMaps.Count - 1; i >= 0; --i)
            {
                TbxV3MapField potential = map.PotentialMaps[i];

                // A candidate is kept only if its type appears among the candidates of some
                // dialect map; a selection removed this way is cleared below.
                bool foundPotential = false;
                foreach (TbxV3Map d in _dialectMap)
                {
                    foreach (TbxV3MapField dfield in d.PotentialMaps)
                    {
                        if (dfield.Type == potential.Type)
                        {
                            foundPotential = true;
                            break;
                        }
                    }
                }

                if (!foundPotential)
                    map.PotentialMaps.RemoveAt(i);
            }

            if (!map.PotentialMaps.Contains(map.SelectedMap))
                map.SelectedMap = null;

            // Dialect types the map lacks are added as candidates. For a type it has, the pick
            // list is refreshed from the template; the current selection is kept, or the first
            // matching candidate is selected when there is none.
            foreach (TbxV3Map mapTemplate in _dialectMap)
            {
                TbxV3MapField mapped = map.PotentialMaps.Find(m => m.Type == mapTemplate.SelectedMap.Type);
                if (mapped == null)
                {
                    map.PotentialMaps.Add(new TbxV3MapField(mapTemplate.SelectedMap));
                    continue;
                }

                // For a user map with candidate A selected and a dialect with types A and B, A
                // keeps its selection and gets a refreshed picklist, while a clone of B is added.
                InitField(mapped, mapTemplate.SelectedMap);
                if (map.SelectedMap == null || map.SelectedMap.Type == mapped.Type)
                    map.SelectedMap = mapped;
            }
            // Candidates end up sorted by Type.
            map.PotentialMaps.Sort(new MapFieldComparer());
        }

        void SteamrollField(GlossaryField field, TbxV3MapField tfield)
        {
            tfield.Value = TbxTools.SteamrollField(field.Name, tfield.Value);
        }

        /// <summary>
        /// Rebuilds field's picklist from a clone of the template. Items found only in field are
        /// dropped, items found only in the template keep the template's mappings, and items in
        /// both take field's mappings.
        /// </summary>
        void InitField(TbxV3MapField field, TbxV3MapField template)
        {
            TbxV3MapField result = new TbxV3MapField(template);

            foreach (PickListItem templateItem in template.Picklist)
            {
                PickListItem found = null;
                if (field.Picklist != null)
                    found = field.Picklist.Find(p => p.Value == templateItem.Value);

                if (found == null)
                    continue;

                // This is never null, because result was cloned from template and holds the same
                // values; with duplicate values, the first match is used.
                PickListItem item = result.Picklist.Find(p => p.Value == templateItem.Value);

                item.MappingFromPicklist = found.MappingFromPicklist;
                item.MappingToPicklist = new List<StringWrapper>(found.MappingToPicklist);
            }

            field.Picklist = result.Picklist;
        }

        string TranslateContentToTbx(string content, TbxV3MapField definedField)
        {
            // Reference fields store the derived link in definedField.Reference and return the
            // text part, which is why Evaluate works on a clone.
            if (definedField.Target == "ref" || definedField.Target == "xref" )
            {
                string target = TypeMapper.GetRefTarget(content);
                if (IsReference(definedField.Type) && definedField.Target == "xref" && !target.StartsWith("http://") && !target.StartsWith("https://"))
                    target = TypeMapper.RefPrefix + target;

                definedField.Reference = target;
                return TypeMapper.GetRefContent(content);
            }

            if (definedField.Picklist.Count == 0)
                return content;

            // An exact match in any item's MappingToPicklist wins first, then the first item
            // listing "*", and otherwise the content is kept. With items preferred ("pref", "p")
            // and admitted ("*"), "p" gives preferred and "xyz" gives admitted.
            foreach (PickListItem item in definedField.Picklist)
            {
                List<StringWrapper> mapping = item.MappingToPicklist;
                foreach (StringWrapper wrap in mapping)
                {
                    if (wrap.S == content)
                        return item.Value;
                }
            }

            foreach (PickListItem item in definedField.Picklist)
            {
                List<StringWrapper> mapping = item.MappingToPicklist;
                foreach (StringWrapper wrap in mapping)
                {
                    if (wrap.S == "*")
                        return item.Value;
                }
            }

            return content;
        }


        /// <summary>
        /// Orders maps by the Type of their selection.
        /// </summary>
        class MapComparer : IComparer<TbxV3Map>
        {
            public int Compare(TbxV3Map x, TbxV3Map y)
            {
                return x.SelectedMap.Type.CompareTo(y.SelectedMap.Type);
            }
        }

        /// <summary>
        /// Orders candidates by Type.
        /// </summary>
        class MapFieldComparer : IComparer<TbxV3MapField>
        {
            public int Compare(TbxV3MapField x, TbxV3MapField y)
            {
                return x.Type.CompareTo(y.Type);
            }
        }
    }
}
