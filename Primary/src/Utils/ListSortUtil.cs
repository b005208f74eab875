using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Primary.Utils
{
    /// <summary>
    /// Sorts a bound ObservableCollection in place, so the view keeps the same collection.
    /// </summary>
    public class ListSortUtil
    {
        public static void Sort<T>(ObservableCollection<T> collection, Comparison<T> comparison)
        {
            var sorted = new List<T>(collection);
            sorted.Sort(comparison);
            for (int i = 0; i < sorted.Count; i++)
            {
                int from = collection.IndexOf(sorted[i]);
                if (from != i)
                    collection.Move(from, i);
            }
        }
    }
}
