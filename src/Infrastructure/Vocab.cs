/*
 * Gives values dense integer indices 0, 1, 2 and so on in the order they are first seen, and maps
 * indices back to values. Looking up a value that is not yet present adds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Infrastructure
{
    public class Vocab<TItem>
    {
        private Dictionary<TItem, int> mpitem2index;
        private List<TItem> rgitem;

        public Vocab()
        {
            rgitem = new List<TItem>();
            mpitem2index = new Dictionary<TItem, int>();
        }

        /// <summary>
        /// Looking up "a", then "b", then "a" returns 0, 1, 0 and leaves Count at 2.
        /// </summary>
        public int this[TItem item]
        {
            get
            {
                int index = -1;
                if (mpitem2index.TryGetValue(item, out index))
                    return index;
                index = rgitem.Count;
                rgitem.Add(item);
                mpitem2index[item] = index;
                return index;
            }
        }

        public int Count
        {
            get { return rgitem.Count; }
        }

        public IEnumerable<TItem> Keys
        {
            get { return rgitem; }
        }

        public TItem this[int index]
        {
            get { return rgitem[index]; }
        }

        /// <summary>
        /// Unlike the value indexer, this does not add the value; it scans the list linearly
        /// instead of using the dictionary.
        /// </summary>
        public bool ContainsKey(TItem i)
        {
            return rgitem.Contains(i);
        }
    }
}
