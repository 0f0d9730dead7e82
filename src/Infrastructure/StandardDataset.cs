using System;
using System.Linq;
using System.Collections.Generic;

namespace RecommenderSystem.Infrastructure
{
    /// <summary>
    /// This class defines a set of users and items, that have an associated ratings dataset. This class is used
    /// to test different recommendation algorithms.
    /// </summary>
    public class StandardDataset : Dataset<double>
    {
        /// <summary>
        /// Users participating in the Dataset.
        /// </summary>
        private Dictionary<string, StandardUser> m_dUsers;

        /// <summary>
        /// Items participating in the Dataset.
        /// </summary>
        private Dictionary<string, StandardItem> m_dItems;

        /// <summary>
        /// Starts at +infinity and -infinity, so before any rating is added getMinRating returns
        /// +infinity and getMaxRating returns -infinity.
        /// </summary>
        private double m_dMinRating;
        private double m_dMaxRating;

        /// <summary>
        /// Built on first access and cached from then on. Later additions do not rebuild it.
        /// </summary>
        private ItemItemStatistics m_iiStatistics;

        /// <summary>
        /// Initializes a new Dataset instance
        /// </summary>
        public StandardDataset()
        {
            m_dUsers = new Dictionary<string, StandardUser>();
            m_dItems = new Dictionary<string, StandardItem>();
            m_dMinRating = double.PositiveInfinity;
            m_dMaxRating = double.NegativeInfinity;
            m_iiStatistics = null;
        }

        /// <summary>
        /// Gets user with specified ID
        /// </summary>
        /// <param name="sUID">User ID</param>
        /// <returns>User with ID sUID</returns>
        public override User<double> getUser(string sUID)
        {
            return m_dUsers[sUID];
        }

        /// <summary>
        /// Gets item with specified ID
        /// </summary>
        /// <param name="sIID">Item ID</param>
        /// <returns>Item with ID sIID</returns>
        public override Item<double> getItem(string sIID)
        {
            return m_dItems[sIID];
        }

        /// <summary>
        /// Retrieves rating of item with ID sIID by user with ID sUID
        /// </summary>
        /// <param name="sUID">User ID</param>
        /// <param name="sIID">Item ID</param>
        /// <returns>rating of item with ID sIID by user with ID sUID</returns>
        public override double getRating(string sUID, string sIID)
        {
            // Throws KeyNotFoundException if either ID is unknown, and returns 0 when both exist
            // but the user has not rated the item.
            return (m_dUsers[sUID]).getRating(m_dItems[sIID]);
        }

        public override IEnumerable<User<double>> Users
        {
            get
            {
                foreach (StandardUser u in m_dUsers.Values)
                {
                    yield return u;
                }
            }
        }

        public override IEnumerable<Item<double>> Items
        {
            get
            {
                foreach (StandardItem i in m_dItems.Values)
                {
                    yield return i;
                }
            }
        }

        /// <summary>
        /// Adds a rating for item i by user u
        /// </summary>
        /// <param name="sUID">The user ID</param>
        /// <param name="sIID">The item ID</param>
        /// <param name="r">The rating</param>
        public override void addUserItemRating(string sUID, string sIID, double r)
        {
            // Users and items are created on their first rating, so the dataset never holds an
            // entry without at least one rating.
            if (!m_dUsers.ContainsKey(sUID)) m_dUsers[sUID] = new StandardUser(sUID);
            StandardUser u = m_dUsers[sUID];
            if (!m_dItems.ContainsKey(sIID)) m_dItems[sIID] = new StandardItem(sIID);
            StandardItem i = m_dItems[sIID];

            // Both sides are updated, so user-to-item and item-to-user lookups stay in step.
            u.addItemRating(i, r);
            i.addUserRating(u, r);

            // Min and max only widen. A re-rating that lowers a previous maximum leaves the old
            // maximum in place.
            if (r > m_dMaxRating) m_dMaxRating = r;
            if (r < m_dMinRating) m_dMinRating = r;
        }

        /// <summary>
        /// Picks a random user from the dataset. Useful for selecting users to be used for testing.
        /// </summary>
        /// <returns>a random user from the Dataset</returns>
        public override User<double> pickRandomUser()
        {
            // Uniform choice over users, with O(n) cost through ElementAt.
            return m_dUsers.Values.ElementAt(RandomGenerator.nextInt(m_dUsers.Count));
        }

        /// <summary>
        /// Returns a histogram of ratings given by a user
        /// </summary>
        /// <param name="sUID">The user to return the histogram for</param>
        /// <returns>A dictionary mapping ratings to number of occurrences in the user's history of ratings</returns>
        public override Dictionary<double, int> getRatingHistogram(string sUID)
        {
            StandardUser u = (StandardUser)getUser(sUID);
            Dictionary<double, int> dHistogram = new Dictionary<double, int>();
            double dRating = 0;

            foreach (StandardItem i in u.Items)
            {
                dRating = u.getRating(i);
                // Keys are exact double values, so 3.0 and 2.9999 are counted in separate buckets.
                if (!dHistogram.ContainsKey(dRating)) dHistogram[dRating] = 0;
                dHistogram[dRating]++;
            }

            return dHistogram;
        }

        /// <summary>
        /// Returns maximum rating given on this dataset
        /// </summary>
        /// <returns>maximum rating given on this dataset</returns>
        public Double getMaxRating()
        {
            return m_dMaxRating;
        }

        /// <summary>
        /// Returns minimum rating given on this dataset
        /// </summary>
        /// <returns>minimum rating given on this dataset</returns>
        public Double getMinRating()
        {
            return m_dMinRating;
        }

        public override User<double> createEmptyUser()
        {
            // Every empty user gets the same empty ID, so any two of them compare equal under
            // Equals.
            return new StandardUser("");
        }

        public override ItemItemStatistics ItemItemStatistics
        {
            get
            {
                // Created lazily. This check is not thread-safe.
                if (m_iiStatistics == null)
                {
                    // ItemItemStatistics reads a Dataset, so it is built from one that holds the same ratings.
                    Dataset ds = new Dataset();
                    foreach (StandardUser u in m_dUsers.Values)
                        foreach (StandardItem i in u.Items)
                            ds.AddUserItemRating(u.ID, i.ID, u.getRating(i));
                    m_iiStatistics = new ItemItemStatistics(ds);
                }
                return m_iiStatistics;
            }
        }
    }
}
