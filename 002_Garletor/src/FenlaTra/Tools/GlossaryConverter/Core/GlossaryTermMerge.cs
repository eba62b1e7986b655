using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    public partial class GlossaryTerm
    {
        /// <summary>
        /// Appends other to this term for a one-line spreadsheet cell: the texts and each term
        /// field's values are joined with the synonym separator, one slot per term (the reader
        /// splits them again by position); several values of one field in a term are joined
        /// with the multi-field separator. Term histories go to the history columns.
        /// </summary>
        public void Merge(GlossaryTerm other, bool first)
        {
            string separator = ApplicationSettings.Instance.SynonymSeparator;
            Text = first ? other.Text : Text + separator + other.Text;
            foreach (GlossaryField field in Fields.Where(f => !ExcelHistory.IsHistory(f.Name)))
            {
                var found = other.Fields.FindAll(f => f.Name == field.Name);
                string value = string.Join(ApplicationSettings.Instance.MultiFieldSeparator, found.Select(f => f.Value));
                field.Value = first ? value : field.Value + separator + value;
                field.Fields.AddRange(found.SelectMany(f => f.Fields));
            }
            ExcelHistory.AddHistoryContent(other.History, Fields);
        }
    }
}
