using System;
using System.Collections.ObjectModel;

namespace RendaTro
{
    /// <summary>
    /// An observable collection that inserts each added item in sort order, after any equal
    /// items. Replacing an item by index keeps its position.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T> where T : IComparable<T>
    {
        protected override void InsertItem(int index, T item)
        {
            // Binary search for the first item that sorts after the new one.
            int low = 0;
            int high = Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (this[middle].CompareTo(item) > 0)
                {
                    high = middle;
                }
                else
                {
                    low = middle + 1;
                }
            }
            base.InsertItem(low, item);
        }
    }
}
