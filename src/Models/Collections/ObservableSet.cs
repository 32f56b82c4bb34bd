using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace POST.Models.Collections
{
    /// <summary>
    /// A bindable list holding one item per id. SetItems brings it to a new list's order while
    /// keeping the instances it already holds.
    /// </summary>
    public class ObservableSet<TKey, TItem> : ObservableCollection<TItem> where TItem : IUniqueIndexable<TKey>
    {
        /// <summary>
        /// A held item of the same type takes over the new item's data; one of another type is
        /// replaced. Duplicate ids after the first are skipped.
        /// </summary>
        public void SetItems(IList<TItem> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            var position = 0;
            var seen = new HashSet<TKey>();
            foreach (var item in items)
            {
                if (!seen.Add(item.Id)) continue;
                var index = position;
                while (index < Count && !EqualityComparer<TKey>.Default.Equals(this[index].Id, item.Id)) index++;
                if (index == Count)
                {
                    InsertItem(position, item);
                }
                else
                {
                    if (index != position) MoveItem(index, position);
                    if (this[position].GetType() == item.GetType()) this[position].UpdateWith(item);
                    else SetItem(position, item);
                }
                position++;
            }
            while (Count > position) RemoveItem(Count - 1);
        }
    }
}
