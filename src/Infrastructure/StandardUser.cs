using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Infrastructure
{
    /// <summary>
    /// A user with Double item ratings.
    /// </summary>
    public class StandardUser : User<double>
    {
        /// <summary>
        /// Maps items to ratings given by this user.
        /// </summary>
        private Dictionary<StandardItem, double> m_dItemRatings;

        /// <summary>
        /// Running total of all ratings ever added, kept so getMeanRating need not walk the
        /// dictionary.
        /// </summary>
        private double dSumRatings;

        /// <summary>
        /// Takes care of instantiating the internal data structure.
        /// </summary>
        /// <param name="sID">The ID of this user</param>
        public StandardUser(string sID) : base(sID) {
            m_dItemRatings = new Dictionary<StandardItem,double>();
            dSumRatings = 0;
        }

        /// <summary>
        /// Gets value of user property sProperty. Not supported by this user type.
        /// </summary>
        /// <param name="sProperty">Name of user property</param>
        /// <returns>value of user property sProperty</returns>
        public override string valueOf(string sProperty)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets this user's rating for item i.
        /// </summary>
        /// <param name="i">item to get rating for</param>
        /// <returns>user's rating for item i</returns>
        public override double getRating(Item<double> i)
        {
            // An unrated item reads as 0, so a real rating of 0 and no rating look the same to
            // callers. Items of any type other than StandardItem throw InvalidCastException.
            if (m_dItemRatings.ContainsKey((StandardItem)i)) return m_dItemRatings[(StandardItem)i];
            else return 0;
        }

        /// <summary>
        /// Assigns a rating to item i.
        /// </summary>
        /// <param name="i">item to rate</param>
        /// <param name="r">rating to assign</param>
        public override void addItemRating(Item<double> i, double r)
        {
            // Re-rating an item replaces the stored value, so the old rating leaves the sum.
            if (m_dItemRatings.ContainsKey((StandardItem)i)) dSumRatings -= m_dItemRatings[(StandardItem)i];
            m_dItemRatings[(StandardItem)i] = r;
            dSumRatings += r;
        }

        /// <summary>
        /// Removes a rating to item i.
        /// </summary>
        /// <param name="i">item to remove the rating of</param>
        public void removeItemRating(StandardItem i)
        {
            // Throws KeyNotFoundException when the item was never rated. The rating is read before
            // removal so it can be taken off the sum.
            double dRating = m_dItemRatings[i];
            dSumRatings -= dRating;
            m_dItemRatings.Remove(i);
        }

        /// <summary>
        /// Returns enumerator of all items this user has rated.
        /// </summary>
        public override IEnumerable<Item<double>> Items
        {
            get
            {
                foreach (StandardItem i in m_dItemRatings.Keys)
                {
                    yield return i;
                }
            }
        }

        /// <summary>
        /// Returns mean rating.
        /// </summary>
        public override double getMeanRating()
        {
            // With no ratings the division is 0/0 and returns NaN.
            return (dSumRatings / m_dItemRatings.Count);
        }

        /// <summary>
        /// Picks a random item rated by this user.
        /// This function is useful for performing an all-but-one evaluation in which on item is randomly held back
        /// for testing and doesn't participate in the recommendation process.
        /// </summary>
        /// <returns>random item rated by this user</returns>
        public override Item<double> pickRandomItem()
        {
            // Throws ArgumentOutOfRangeException when the user has rated nothing, provided
            // nextInt(0) returns 0.
            return m_dItemRatings.Keys.ElementAt(RandomGenerator.nextInt(m_dItemRatings.Count));
        }

        /// <summary>
        /// Returns a string representing this user.
        /// </summary>
        /// <returns>a string representing this user</returns>
        public override string ToString()
        {
            string sRep = "U" + ID + "[";
            // Example output for user 7 with item 3 rated 4.5: "U7[I3=4.5 ]". Repeated string
            // concatenation grows quadratically with the number of ratings.
            foreach (var pair in m_dItemRatings) sRep += "I" + pair.Key.ID + "=" + pair.Value + " ";
            sRep += "]";
            return sRep;
        }

        /// <summary>
        /// The copy keeps this user's ID, so Equals treats it as equal to the original. The
        /// original is left unchanged.
        /// </summary>
        public override User<double> split(int cHiddenItems, Dictionary<Item<double>, double> dHiddenItems)
        {
            //Make a full copy
            StandardUser u = new StandardUser(ID);
            // Ratings are copied first and hidden ones are taken only from the copy.
            int iIndex = 0;
            StandardItem i = null;

            foreach (var pair in m_dItemRatings) u.addItemRating(pair.Key, pair.Value);
            
            //Pick random hidden ones
            while (dHiddenItems.Count < cHiddenItems)
            {
                // Stops only when dHiddenItems reaches cHiddenItems entries. Entries already in
                // the dictionary count toward that total, so a caller should pass an empty
                // dictionary. If cHiddenItems exceeds the number of rated items, the copy
                // eventually empties and the next pick throws.
                iIndex = RandomGenerator.nextInt(u.m_dItemRatings.Count);
                i = u.m_dItemRatings.Keys.ElementAt(iIndex);

                dHiddenItems[i] = u.m_dItemRatings[i];
                u.removeItemRating(i);
            }

            return u;
        }

        /// <summary>
        /// Equality depends on the ID alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is StandardUser && ((StandardUser)obj).ID == ID;
        }
    }
}
