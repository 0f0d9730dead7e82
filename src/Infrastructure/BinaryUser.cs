/*
 * Represents a user with the items they observed, kept in insertion order and, for timed
 * observations, also keyed by timestamp; the ID alone drives equality, hashing and ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Infrastructure
{
    public class BinaryUser : Identifiable, IComparable
    {
        private List<BinaryItem> m_lItems;
        /// <summary>
        /// Holds only items added with a timestamp; untimed items appear in Items but not in
        /// ItemsByTime.
        /// </summary>
        private SortedDictionary<DateTime, BinaryItem> m_dItems;

        public BinaryUser(string sID) : base (sID)
        {
            m_lItems = new List<BinaryItem>();
            m_dItems = new SortedDictionary<DateTime, BinaryItem>();
        }

        public void AddItem(BinaryItem i)
        {
            m_lItems.Add(i);
        }

        public void AddItem(BinaryItem i, DateTime dt)
        {
            m_lItems.Add(i);
            // A colliding timestamp is pushed forward one second at a time until it is free, so
            // every timed item is kept: three items at 10:00:00 end up at 10:00:00, 10:00:01 and
            // 10:00:02.
            while (m_dItems.ContainsKey(dt))
                dt += new TimeSpan(0, 0, 1);
            m_dItems[dt] = i;
        }



        public IEnumerable<BinaryItem> Items
        {
            get
            {
                return m_lItems;
            }
        }


        public IEnumerable<KeyValuePair<DateTime, BinaryItem>> ItemsByTime
        {
            get
            {
                return m_dItems;
            }
        }

        public BinaryItem PickRandomItem()
        {
            // Throws when the user has no items, because index 0 of an empty list is out of range.
            return m_lItems[RandomGenerator.nextInt(m_lItems.Count)];
        }

        public override string ToString()
        {
            return "U" + this.ID;
        }

        public override bool Equals(object obj)
        {
            if (obj is BinaryUser)
                return (((BinaryUser)obj).ID == this.ID);
            return false;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            // Orders users by ID; any other object compares as equal.
            if (obj is BinaryUser)
                return this.ID.CompareTo(((BinaryUser)obj).ID);
            return 0;
        }
    }
}
