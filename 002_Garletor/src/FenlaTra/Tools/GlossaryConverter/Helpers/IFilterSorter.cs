/*
 * Orders filters by Name using the culture-sensitive string comparison.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    class IFilterSorter : IComparer<IFilter>
    {
        public int Compare(IFilter x, IFilter y)
        {
            return x.Name.CompareTo(y.Name);
        }
    }
}
