using System;
using System.Collections.Generic;

namespace RecommenderSystem.Infrastructure
{
    /// <summary>
    /// An item with Double ratings.
    /// </summary>
    public class StandardItem : Item<double>
    {
        /// <summary>
        /// Keyed by user, so a second rating by the same user replaces the first instead of adding
        /// another entry.
        /// </summary>
        private Dictionary<User<double>, double> m_dUserRatings;

        public StandardItem(String sId) : base(sId) {
            m_dUserRatings = new Dictionary<User<double>, double>();
        }

        /// <summary>
        /// Gets value of item property sProperty. Not supported by this item type.
        /// </summary>
        /// <param name="sProperty">Name of item property</param>
        /// <returns>value of item property sProperty</returns>
        public override string valueOf(string sProperty)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets this item's rating by user u. Not supported by this item type.
        /// </summary>
        /// <param name="u">user to get rating for</param>
        /// <returns>this item's rating by user u</returns>
        public override double getRating(User<double> u)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Assigns a rating by user u.
        /// </summary>
        /// <param name="u">user to rate this item</param>
        /// <param name="r">rating given by user u</param>
        public override void addUserRating(User<double> u, double r)
        {
            // Overwrites any earlier rating by u, so each user appears at most once in Users.
            m_dUserRatings[u] = r;
        }

        /// <summary>
        /// Returns enumerator of all of this item's users.
        /// </summary>
        public override IEnumerable<User<double>> Users
        {
            get
            {
                // Every key is cast to StandardUser, so rating this item with any other
                // User<double> makes enumeration throw InvalidCastException.
                foreach (StandardUser u in m_dUserRatings.Keys)
                {
                    yield return u;
                }
            }
        }
    }
}
