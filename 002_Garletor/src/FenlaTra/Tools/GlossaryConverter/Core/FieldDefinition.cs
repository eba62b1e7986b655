using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// Definition of one field or language column: its level, content type and, for languages,
    /// the language code and name. Kept plain (settable properties, parameterless constructor) so
    /// the settings and the .gct JSON can store it; the field grid is told of changes.
    /// </summary>
    public class FieldDefinition : INotifyPropertyChanged
    {
        public enum tFieldType
        {
            Language,
            EntryField,
            IndexField,
            TermField,
            SubField,
            ImageIF,
            Unknown,
            Undefined
        }

        public enum tFieldContent
        {
            Text,
            Picklist,
            Number,
            Date,
            Bool,
            Media,
            Language,
            Unknown
        }

        /// <summary>
        /// Alphabetic order by name.
        /// </summary>
        public class FieldDefinitionSorter : IComparer<FieldDefinition>
        {
            public int Compare(FieldDefinition x, FieldDefinition y)
            {
                return x.Name.CompareTo(y.Name);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _name;
        private tFieldType _fieldType = tFieldType.Unknown;
        private tFieldContent _fieldContent = tFieldContent.Text;
        private string _languageName;

        public FieldDefinition()
        {
        }

        /// <summary>
        /// Name only: the level stays Unknown until resolved. Content is Text unless given;
        /// readers that cannot tell set Unknown themselves.
        /// </summary>
        public FieldDefinition(string name)
        {
            _name = name;
        }

        public FieldDefinition(string name, tFieldType type) : this(name, type, tFieldContent.Text)
        {
        }

        public FieldDefinition(string name, tFieldType type, tFieldContent content)
        {
            _name = name;
            _fieldType = type;
            _fieldContent = content;
        }

        public FieldDefinition(FieldDefinition other)
        {
            Set(other);
            TabPosition = other.TabPosition;
            SubFields.AddRange(other.SubFields.Select(f => new FieldDefinition(f)));
        }

        public string Name { get { return _name; } set { _name = value; Changed(nameof(Name)); } }
        public tFieldType FieldType { get { return _fieldType; } set { _fieldType = value; Changed(nameof(FieldType)); } }
        public tFieldContent FieldContent { get { return _fieldContent; } set { _fieldContent = value; Changed(nameof(FieldContent)); } }
        public string LanguageName { get { return _languageName; } set { _languageName = value; Changed(nameof(LanguageName)); } }
        public string LanguageCode { get; set; }
        /// <summary>
        /// Dropped from the conversion.
        /// </summary>
        public bool Ignore { get; set; }
        /// <summary>
        /// A language the output cannot encode; bilingual writers do not offer it.
        /// </summary>
        public bool Blocked { get; set; }
        /// <summary>
        /// Column index in a tabular source.
        /// </summary>
        public int TabPosition { get; set; }
        public List<string> PicklistValues { get; set; } = new List<string>();
        public List<FieldDefinition> SubFields { get; set; } = new List<FieldDefinition>();

        public bool IsDefined
        {
            get { return FieldType != tFieldType.Unknown && FieldType != tFieldType.Undefined; }
        }

        /// <summary>
        /// A language field that can be used in the conversion.
        /// </summary>
        public bool IsAvailableLanguage
        {
            get { return FieldType == tFieldType.Language && !Ignore; }
        }

        /// <summary>
        /// A language field that still lacks its language code or name.
        /// </summary>
        public bool IsIncompleteLanguage
        {
            get { return FieldType == tFieldType.Language && (string.IsNullOrEmpty(LanguageCode) || string.IsNullOrEmpty(LanguageName)); }
        }

        /// <summary>
        /// The level as a word, e.g. "Entry" for an entry field.
        /// </summary>
        public string FieldTypeName
        {
            get
            {
                switch (FieldType)
                {
                    case tFieldType.EntryField: return "Entry";
                    case tFieldType.IndexField: return "Index";
                    case tFieldType.TermField: return "Term";
                    default: return FieldType.ToString();
                }
            }
        }

        /// <summary>
        /// Same field: same name at the same level.
        /// </summary>
        public bool Equivalent(FieldDefinition other)
        {
            return other != null && Name == other.Name && FieldType == other.FieldType;
        }

        /// <summary>
        /// Takes over the definition of other; the column position and sub-fields stay.
        /// </summary>
        public void Set(FieldDefinition other)
        {
            Name = other.Name;
            FieldType = other.FieldType;
            FieldContent = other.FieldContent;
            LanguageCode = other.LanguageCode;
            LanguageName = other.LanguageName;
            Ignore = other.Ignore;
            Blocked = other.Blocked;
            PicklistValues = new List<string>(other.PicklistValues);
        }

        public override string ToString() => Name;

        private void Changed(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
