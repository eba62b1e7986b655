/*
 * Describes one candidate TBX mapping for a field: target element, TBX type, reference, picklist,
 * allowed levels and the converted value.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
   class TbxV3MapField
   {
       public TbxV3MapField() {
           Picklist = new List<PickListItem>();
           Levels = new List<FieldDefinition.tFieldType>();
       }

       /// <summary>
       /// Picklist items are copied one by one and Levels goes into a new list, so a clone can
       /// change them without touching the source; Value is not copied and starts as null.
       /// </summary>
       public TbxV3MapField(TbxV3MapField other)
       {
           Target = other.Target;
           Type = other.Type;
           Reference = other.Reference;

           Picklist = new List<PickListItem>();
           foreach (PickListItem item in other.Picklist)
           {
               Picklist.Add(new PickListItem(item));
           }

           Levels = new List<FieldDefinition.tFieldType>(other.Levels);
       }

       public string Target { get; set; }

       public string Type { get; set; }

       public string Reference { get; set; }

       public List<PickListItem> Picklist { get; set; }

       public List<FieldDefinition.tFieldType> Levels { get; set; }

       public string Value { get; set; }

       public override string ToString()
       {
           return Type;
       }
   }
}
