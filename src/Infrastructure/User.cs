/*
 * Represents a user as a map from items to ratings plus a running sum of those ratings.
 * AddItemRating and RemoveItemRating keep the sum in step with the map, so GetMeanRating needs no
 * loop. Split copies the user and moves randomly chosen ratings into a caller's dictionary,
 * leaving this user unchanged. Equality and hashing depend only on the ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Infrastructure
{
    public class User : Identifiable
    {
        #region fields


        private Dictionary<Item, double> m_dItemRatings;
        /// <summary>
        /// Always equal to the sum of the values in m_dItemRatings.
        /// </summary>
        private double dSumRatings;
        #endregion

      



        #region constructors 

        public User(string sID) : base (sID)
        {
            m_dItemRatings = new Dictionary<Item, double>();
            dSumRatings = 0f;
        }

        #endregion



        #region public methods


        /// <summary>
        /// An unrated item and a stored rating of 0 give the same result.
        /// </summary>
        public double GetRating(Item i)
        {
            if (m_dItemRatings.ContainsKey(i))
                return m_dItemRatings[i];
            else
                return 0;
        }

        public void AddItemRating(Item i, double r)
        {
            // The old rating is subtracted before the new one is added: with a sum of 9 that
            // includes a 4 for this item, re-rating it as 2 leaves 9 - 4 + 2 = 7.
            double oldRating;
            if (m_dItemRatings.TryGetValue(i, out oldRating))
                dSumRatings = dSumRatings - oldRating;
            m_dItemRatings[i] = r;
            dSumRatings = dSumRatings + r;
            
        }

        /// <summary>
        /// Throws KeyNotFoundException if this user has not rated the item.
        /// </summary>
        public void RemoveItemRating(Item i)
        {
            double rating = m_dItemRatings[i];
            dSumRatings = dSumRatings - rating;
            m_dItemRatings.Remove(i);
        }

        public IEnumerable<Item> Items
        {
            get
            {
                foreach (var i in m_dItemRatings.Keys)
                    yield return i;
            }
        }


        /// <summary>
        /// Returns 3 when there are no ratings; otherwise the sum divided by the count, for example
        /// ratings 4 and 5 give 4.5.
        /// </summary>
        public double GetMeanRating()
        {

            if (m_dItemRatings.Count > 0)
                return dSumRatings / m_dItemRatings.Count;

            return 3;
        }

      

        public Item PickRandomItem()
        {
            return m_dItemRatings.Keys.ElementAt<Item>(RandomGenerator.nextInt(m_dItemRatings.Count));


        }
        public override string ToString()
        {
            return "U" + ID;
        }

        /// <summary>
        /// Hides ratings until dHiddenItems holds cHiddenItems entries, counting any entries it
        /// already held; with 5 ratings, cHiddenItems 2 and an empty dictionary, the returned user
        /// has 3 ratings and the dictionary has 2.
        /// </summary>
        public User Split(int cHiddenItems, Dictionary<Item,double> dHiddenItems)
        {
            var u = new User(ID);

            // Simple but not very efficient
            int index = 0;
            Item item = null;
            foreach (var kv in m_dItemRatings)
                u.AddItemRating(kv.Key, kv.Value);
     

            while (dHiddenItems.Count < cHiddenItems)
            {
                // Each chosen item is removed from the copy, so it cannot be drawn again.
                index = RandomGenerator.nextInt(u.m_dItemRatings.Count);
                item = u.m_dItemRatings.Keys.ElementAt<Item>(index);
                dHiddenItems[item] = u.m_dItemRatings[item];
                u.RemoveItemRating(item);
            }
            return u;
        }



        public override bool Equals(Object obj)
        {
            if (obj is User)
                return (obj as User).ID == this.ID;
            return false;
        }
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
        #endregion
    }
}
