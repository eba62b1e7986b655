// Stands in for the Studio TM API's TM data types (Garletor.LanguagePlatform.TranslationMemory):
// field definitions, translation units with their field values, and import settings.
using System;
using System.Collections.Generic;
using Garletor.LanguagePlatform.Core;

namespace Garletor.LanguagePlatform.TranslationMemory
{
    [Flags]
    public enum FuzzyIndexes
    {
        SourceWordBased = 1,
        SourceCharacterBased = 2,
        TargetWordBased = 4,
        TargetCharacterBased = 8
    }

    public enum FieldValueType
    {
        Unknown,
        SingleString,
        MultipleString,
        DateTime,
        SinglePicklist,
        MultiplePicklist,
        Integer
    }

    public class FieldDefinition
    {
        public FieldDefinition(string name, FieldValueType valueType)
        {
            Name = name;
            ValueType = valueType;
        }

        public string Name { get; }
        public FieldValueType ValueType { get; }
        public List<string> PicklistItems { get; } = new List<string>();
    }

    public class TranslationUnit
    {
        public TranslationUnit(Segment sourceSegment, Segment targetSegment)
        {
            SourceSegment = sourceSegment;
            TargetSegment = targetSegment;
        }

        public Segment SourceSegment { get; }
        public Segment TargetSegment { get; }

        /// <summary>
        /// Field name and value; a field with several values (multiple picklist or string) has one
        /// pair per value.
        /// </summary>
        public List<KeyValuePair<string, string>> FieldValues { get; } = new List<KeyValuePair<string, string>>();
    }

    public class ImportSettings
    {
        public enum NewFieldsOption
        {
            Ignore,
            AddToSetup
        }

        /// <summary>
        /// What happens to values of fields the TM does not define: dropped, or the field is added.
        /// </summary>
        public NewFieldsOption NewFields { get; set; } = NewFieldsOption.Ignore;
    }
}
