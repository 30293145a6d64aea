// Stand-in for the C5 collections library: HashedArrayList (an indexed list that refuses an item equal
// to one it holds) and HashSet, with the members the game calls.
using System;
using System.Collections.ObjectModel;
using SCG = System.Collections.Generic;

namespace C5
{
    public class HashedArrayList<T> : Collection<T>
    {
        readonly SCG.HashSet<T> set = new SCG.HashSet<T>();

        /// <summary>
        /// On an empty list this throws the indexer's ArgumentOutOfRangeException, where C5 throws
        /// its NoSuchItemException.
        /// </summary>
        public T Last { get { return this[Count - 1]; } }

        public new bool Add(T item)
        {
            int count = Count;
            base.Add(item);
            return Count > count;
        }

        public bool Find(Func<T, bool> predicate, out T item)
        {
            int index = FindIndex(predicate);
            item = index < 0 ? default(T) : this[index];
            return index >= 0;
        }

        public int FindIndex(Func<T, bool> predicate)
        {
            for (int i = 0; i < Count; i++)
                if (predicate(this[i])) return i;
            return -1;
        }

        protected override void InsertItem(int index, T item)
        {
            if (set.Add(item)) base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            if (set.Contains(item) && !Equals(this[index], item)) return;
            set.Remove(this[index]);
            set.Add(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            set.Remove(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            set.Clear();
            base.ClearItems();
        }
    }

    public class HashSet<T> : SCG.HashSet<T>
    {
    }
}
