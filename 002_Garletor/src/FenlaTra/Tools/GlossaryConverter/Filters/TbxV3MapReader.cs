/*
 * Parses a TBX v3 map document into TbxV3Map objects, one per field element under the tbxMap root,
 * each with a single candidate mapping that is also selected. Parameter elements become key and
 * value pairs in AuxillaryParameters, which LoadXml replaces on every call, so it reflects only
 * the document loaded last. Child elements are looked up by name with XPath, and a missing child
 * reads as null or as an empty list.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
   class TbxV3MapReader
   {
       public Dictionary<string, string> AuxillaryParameters;

       public List<TbxV3Map> LoadFile(string path)
       {
           // A missing file is created with an empty tbxMap root, so loading it yields no maps and
           // no parameters.
           if (!File.Exists(path))
           {
               File.WriteAllLines(path, new string[] { "<tbxMap>", "</tbxMap>" });
           }

           return LoadXml(File.ReadAllText(path));
       }

       public List<TbxV3Map> LoadXml(string xmlText)
       {
           List<TbxV3Map> result = new List<TbxV3Map>();
           AuxillaryParameters = new Dictionary<string, string>();

           XmlDocument document = new XmlDocument();
           // With no resolver, external DTDs and entities referenced by the text are not fetched.
           document.XmlResolver = null;
           document.LoadXml(xmlText);

           foreach (XmlNode parameterNode in document.SelectNodes("tbxMap/parameter"))
           {
               AddAuxillaryParameter(parameterNode);
           }

           foreach (XmlNode fieldNode in document.SelectNodes("tbxMap/field"))
           {
               result.Add(LoadMap(fieldNode));
           }

           return result;
       }

       void AddAuxillaryParameter(XmlNode node)
       {
           string key = GetNode(node, "key");
           string value = GetNode(node, "value");
           // Dictionary.Add throws on a duplicate key, and on a null key when the parameter lacks
           // a key element.
           AuxillaryParameters.Add(key, value);
       }

       TbxV3Map LoadMap(XmlNode node)
       {
           TbxV3Map map = new TbxV3Map();

           string source = GetNode(node, "source");
           // A field without a source element is stored under the native name "*".
           if (source == null)
               source = "*";
           string target = GetNode(node, "target");
           string type = GetNode(node, "type");
           List<string> levels = GetList(node, "levels");

           map.NativeField = source;

           TbxV3MapField mapField = new TbxV3MapField();
           mapField.Target = target;
           if (type != null)
               mapField.Type = type;

           // A missing levels element gives an empty list and so no level restriction.
           if (levels != null)
           {
               foreach (string level in levels)
               {
                   // Each child's text is matched exactly, and any text other than Term, Index or
                   // Entry is skipped; for example, children Term and Entry give [TermField,
                   // EntryField].
                   switch (level)
                   {
                       case "Term":
                           mapField.Levels.Add(FieldDefinition.tFieldType.TermField);
                           break;
                       case "Index":
                           mapField.Levels.Add(FieldDefinition.tFieldType.IndexField);
                           break;
                       case "Entry":
                           mapField.Levels.Add(FieldDefinition.tFieldType.EntryField);
                           break;
                   }
               }
           }

           mapField.Picklist = GetPickList(node);

           map.PotentialMaps.Add(mapField);
           // The single candidate becomes the selection; TbxV3Mapper.InitMap later checks it
           // against the dialect.
           map.SelectedMap = map.PotentialMaps[0];
           return map;
       }

       List<PickListItem> GetPickList(XmlNode root)
       {
           List<PickListItem> picklist = new List<PickListItem>();

           XmlNode node = root.SelectSingleNode("picklist");
           // No picklist element, or an element with no pickItem children, gives an empty list.
           if (node == null)
               return picklist;

           XmlNodeList pickItemNodes = node.SelectNodes("pickItem");
           if (pickItemNodes == null || pickItemNodes.Count == 0)
               return picklist;

           foreach (XmlNode pickItemNode in pickItemNodes)
           {
               picklist.Add(GetPickListItem(pickItemNode));
           }

           return picklist;
       }

       PickListItem GetPickListItem (XmlNode root)
       {
           // Missing value or mappingFromPicklist elements leave those properties null; a missing
           // mappingToPicklist gives an empty list.
           return new PickListItem
           {
               Value = GetNode (root, "value"),
               MappingFromPicklist = GetNode(root, "mappingFromPicklist"),
               MappingToPicklist = GetWrapperList(root, "mappingToPicklist")
           };
       }

       string GetNode(XmlNode root, string name)
       {
           XmlNode node = root.SelectSingleNode(name);
           if (node == null)
               return null;

           // InnerText joins the text of all descendants.
           return node.InnerText;
       }

       List<string> GetList(XmlNode root, string name)
       {
           List<string> result = new List<string>();

           XmlNode node = root.SelectSingleNode(name);
           if (node == null)
               return result;

           // Every child node is taken whatever its element name, giving one string per child.
           foreach (XmlNode child in node.ChildNodes)
           {
               result.Add(child.InnerText);
           }

           return result;
       }

       List<StringWrapper> GetWrapperList(XmlNode root, string name)
       {
           List<StringWrapper> result = new List<StringWrapper>();

           XmlNode node = root.SelectSingleNode(name);
           if (node == null)
               return result;

           foreach (XmlNode child in node.ChildNodes)
           {
               result.Add(new StringWrapper(child.InnerText));
           }

           return result;
       }
   }
}
