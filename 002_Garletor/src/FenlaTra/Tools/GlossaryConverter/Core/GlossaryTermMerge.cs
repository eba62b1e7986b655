using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core
{
    public partial class GlossaryTerm
    {
        private int _slot;

        /// <summary>
        /// Appends other to this term for a one-line spreadsheet cell: the texts and each term
        /// field's values are joined with the synonym separator, one slot per term up to the last
        /// value (the reader splits them again by position); several values of one field in a
        /// term are joined with the multi-field separator. Term histories go to the history columns.
        /// </summary>
        public void Merge(GlossaryTerm other, bool first)
        {
            string separator = ApplicationSettings.Instance.SynonymSeparator;
            _slot = first ? 0 : _slot + 1;
            Text = first ? other.Text : Text + separator + other.Text;
            foreach (GlossaryField field in Fields.Where(f => !ExcelHistory.IsHistory(f.Name)))
            {
                var found = other.Fields.FindAll(f => f.Name == field.Name);
                string value = string.Join(ApplicationSettings.Instance.MultiFieldSeparator, found.Select(f => f.Value));
                // Empty slots are written only ahead of a value, so a field no term has stays empty.
                string before = first ? "" : field.Value;
                int written = before.Split(new[] { separator }, System.StringSplitOptions.None).Length - 1;
                if (first || value != "")
                    field.Value = before + string.Concat(Enumerable.Repeat(separator, _slot - written)) + value;
                field.Fields.AddRange(found.SelectMany(f => f.Fields));
            }
            ExcelHistory.AddHistoryContent(other.History, Fields);
        }
    }
}
