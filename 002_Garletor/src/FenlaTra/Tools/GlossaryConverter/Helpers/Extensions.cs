using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Sorts in place by the items' own order (filters compare by name), moving items rather
        /// than rebuilding, so bound lists keep their selection.
        /// </summary>
        public static void Sort<T>(ObservableCollection<T> collection) where T : IComparable
        {
            List<T> sorted = new List<T>(collection);
            sorted.Sort((x, y) => x.CompareTo(y));
            for (int i = 0; i < sorted.Count; i++)
            {
                collection.Move(collection.IndexOf(sorted[i]), i);
            }
        }
    }
}
