/*
 * Writes a mapper's entry-id and term-id field names, then the selected mapping of each field, as
 * a tab-indented tbxMap XML document with one element per line. SaveFile opens the writer held in
 * _writer and is the only method that does. SaveParameter, SaveMap and the picklist and level
 * helpers all write through that writer, so the public helpers only work while SaveFile has it
 * open.
 */
using System.Collections.Generic;
using System.IO;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
  /// <summary>
  /// Writes the chosen field mappings of a TbxV3Mapper to a small XML mapping file. Values are
  /// written with XML escaping.
  /// </summary>
  class TbxV3MapWriter
  {
    /// <summary>
    /// Shared by every Save method; assigned in SaveFile and closed at the end of it.
    /// </summary>
    StreamWriter _writer;

    public void SaveFile(TbxV3Mapper mapper, string path)
    {
      List<TbxV3Map> maps = mapper.Maps;
      // This StreamWriter constructor creates the file or overwrites an existing one at path.
      _writer = new StreamWriter(path);

      _writer.WriteLine("<tbxMap>");

      SaveParameter("EntryId", mapper.EntryIdField);
      SaveParameter("TermId", mapper.TermIdField);

      foreach (TbxV3Map m in maps)
      {
        SaveMap(m);
      }
      _writer.WriteLine("</tbxMap>");
      _writer.Close();
    }

    void SaveParameter(string key, string value)
    {
      // A null or empty id field name writes no parameter element for that key.
      if (string.IsNullOrEmpty(value))
        return;

      _writer.WriteLine("\t<parameter>");
      _writer.WriteLine("\t\t<key>" + key + "</key>");
      _writer.WriteLine("\t\t<value>" + ImportFileCreator.EscapeXml(value) + "</value>");
      _writer.WriteLine("\t</parameter>");
    }

    void SaveMap(TbxV3Map map)
    {
      // Fields with no chosen mapping are left out of the file entirely.
      if (map.SelectedMap == null)
        return;

      _writer.WriteLine("\t<field>");
      _writer.WriteLine("\t\t<source>" + ImportFileCreator.EscapeXml(map.NativeField) + "</source>");
      _writer.WriteLine("\t\t<target>" + ImportFileCreator.EscapeXml(map.SelectedMap.Target) + "</target>");
      // Type is written through its default string form, without the escaping applied to the
      // string values.
      _writer.WriteLine("\t\t<type>" + map.SelectedMap.Type + "</type>");
      SavePicklist(map.SelectedMap.Picklist);
      SaveLevels(map.SelectedMap.Levels);
      _writer.WriteLine("\t</field>");
    }
    public void SavePicklist(List<PickListItem> list)
    {
      // The list must not be null; an empty list writes no picklist element.
      if (list.Count == 0)
        return;

      _writer.WriteLine("\t\t<picklist>");
      foreach (PickListItem item in list)
      {
        SavePicklistItem(item);
      }
      _writer.WriteLine("\t\t</picklist>");
    }
    public void SaveLevels(List<FieldDefinition.tFieldType> list)
    {
      if (list.Count == 0)
        return;

      _writer.WriteLine("\t\t<levels>");
      foreach (FieldDefinition.tFieldType type in list)
      {
        // Every level not matched below, including EntryField, is written as Entry; IndexField
        // gives Index and TermField gives Term.
        string typeName = "Entry";
        switch (type)
        {
          case FieldDefinition.tFieldType.IndexField:
            typeName = "Index";
            break;
          case FieldDefinition.tFieldType.TermField:
            typeName = "Term";
            break;
          default:
            break;
        }
        _writer.WriteLine("\t\t\t<value>" + typeName + "</value>");
      }
      _writer.WriteLine("\t\t</levels>");
    }
    public void SavePicklistItem(PickListItem item)
    {
      _writer.WriteLine("\t\t\t<pickItem>");
      _writer.WriteLine("\t\t\t\t<value>" + ImportFileCreator.EscapeXml(item.Value) + "</value>");
      _writer.WriteLine("\t\t\t\t<mappingFromPicklist>" + ImportFileCreator.EscapeXml(item.MappingFromPicklist) + "</mappingFromPicklist>");
      // Value and mappingFromPicklist are written even when empty, but mappingToPicklist only
      // appears when it has items.
      if (item.MappingToPicklist.Count > 0)
      {
        _writer.WriteLine("\t\t\t\t<mappingToPicklist>");
        foreach (StringWrapper s in item.MappingToPicklist)
        {
          _writer.WriteLine("\t\t\t\t\t<value>" + ImportFileCreator.EscapeXml(s.S) + "</value>");
        }
        _writer.WriteLine("\t\t\t\t</mappingToPicklist>");
      }
      _writer.WriteLine("\t\t\t</pickItem>");
    }
  }
}
