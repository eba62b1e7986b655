using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    /// <summary>
    /// What the field dialog ("FieldDialog" UI item) is given: the fields of the input to define,
    /// all fields of the input in column order, and the input's filter. The dialog edits
    /// Definitions; Cancel sets it to null.
    /// </summary>
    public class FieldDialogSettings
    {
        public FieldDialogSettings(IFilter filter, List<FieldDefinition> allFields, IEnumerable<FieldDefinition> definitions)
        {
            Filter = filter;
            AllFields = allFields;
            Definitions = new FieldDefinitionCollection(definitions);
        }

        public IFilter Filter { get; }

        public List<FieldDefinition> AllFields { get; }

        public FieldDefinitionCollection Definitions { get; set; }

        /// <summary>
        /// A language with code and name is among the definitions.
        /// </summary>
        public bool HasDefinedLanguage
        {
            get { return Definitions != null && Definitions.Any(f => f.IsAvailableLanguage && !f.IsIncompleteLanguage); }
        }
    }

    /// <summary>
    /// The field list of the field dialog: observable for the field grid, searchable like a List.
    /// </summary>
    public class FieldDefinitionCollection : ObservableCollection<FieldDefinition>
    {
        public FieldDefinitionCollection(IEnumerable<FieldDefinition> fields) : base(fields)
        {
        }

        public List<FieldDefinition> FindAll(Predicate<FieldDefinition> match)
        {
            return this.Where(f => match(f)).ToList();
        }
    }
}
