namespace RecommenderSystem.Algorithms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::RecommenderSystem.Infrastructure;

    /// <summary>
    /// Jaccard recommendation algorithm.
    /// </summary>
    public class Jaccard : RecommendationAlgorithm
    {
        public override string Name
        {
            get
            {
                return "Jaccard";
            }
        }

        public Jaccard(BinaryDataset ds)
        {
            m_iiStatistics = ds.ItemItemStatistics;
            m_cCachedItems = 20;
            m_dItemItemJaccard = new Dictionary<string, Dictionary<string, double>>();
            m_dsDataset = ds;
            m_cUsers = ds.Users.Count();
            computeJaccard();
        }

        /// <summary>
        /// Computing normalized Jaccard.
        /// </summary>
        private void computeJaccard()
        {
            Dictionary<string, Dictionary<string, double>> dJaccards =
                new Dictionary<string, Dictionary<string, double>>();
            
            int cCount = 0;

            // First computing the co-counts.
            Console.WriteLine("Computing conditional probabilities");

            foreach (string sItem in m_iiStatistics.Items)
            {
                if (!dJaccards.ContainsKey(sItem))
                    dJaccards[sItem] = new Dictionary<string, double>();

                foreach (KeyValuePair<string, int> kvp in m_iiStatistics.CoCounts(sItem))
                {
                    if (kvp.Value > 10)
                    {
                        double dJaccard = m_iiStatistics.Jaccard(sItem, kvp.Key);
                        if (!dJaccards.ContainsKey(kvp.Key))
                            dJaccards[kvp.Key] = new Dictionary<string, double>();

                        dJaccards[kvp.Key][sItem] = dJaccard;
                        dJaccards[sItem][kvp.Key] = dJaccard;
                    }
                }

                Console.Write("" + cCount + "       ");
                cCount++;
            }

            Dictionary<string, List<double>> dItemNormalizedJaccard = new Dictionary<string, List<double>>();
            
            cCount = 0;

            //Building item-item Jaccard.
            foreach (KeyValuePair<string, Dictionary<string, double>> kvp in dJaccards)
            {
                m_dItemItemJaccard[kvp.Key] = new Dictionary<string, double>();

                foreach (KeyValuePair<string, double> kvp2 in kvp.Value.OrderByDescending(x => x.Value))
                {
                    if (m_dItemItemJaccard[kvp.Key].Count == m_cCachedItems)
                    {
                        break;
                    }
                    m_dItemItemJaccard[kvp.Key][kvp2.Key] = kvp2.Value;

                    if (!dItemNormalizedJaccard.ContainsKey(kvp2.Key))
                        dItemNormalizedJaccard[kvp2.Key] = new List<double>();
                    dItemNormalizedJaccard[kvp2.Key].Add(kvp2.Value);
                }
                
                Console.Write("" + cCount + "       ");
                cCount++;
            }

            // Computing the norms of normalized Jaccard for items.
            m_dItemNorm = new Dictionary<string, double>();
            foreach (string sItemID in dItemNormalizedJaccard.Keys)
            {
                double dSquared = 0;
                foreach (double j in dItemNormalizedJaccard[sItemID])
                    dSquared += j * j;

                m_dItemNorm[sItemID] = Math.Sqrt(dSquared);
            }

            Console.Write("");
        }

        /// <summary>
        /// Recommend.
        /// </summary>
        /// <param name="u">User</param>
        /// <param name="cRecommendations">Number of recommendations</param>
        /// <returns>Recommended items</returns>
        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            Dictionary<string, double> dItemScore = new Dictionary<string, double>();
            foreach (BinaryItem item in u.Items)
            {
                if (m_dItemItemJaccard.ContainsKey(item.ID))
                {
                    foreach (KeyValuePair<string, double> kvp in m_dItemItemJaccard[item.ID])
                    {
                        if (!dItemScore.ContainsKey(kvp.Key))
                            dItemScore[kvp.Key] = 0;

                        //Simple unweighted addition.
                        dItemScore[kvp.Key] += kvp.Value;
                    }
                }
            }

            // Leaving out the items that the user already has.
            foreach (BinaryItem item in u.Items)
                dItemScore.Remove(item.ID);

            // Making the recommendation list.
            List<BinaryItem> lRecommendation = new List<BinaryItem>();

            foreach (KeyValuePair<string, double> kvp in 
                dItemScore.OrderByDescending(x => x.Value))
            {
                lRecommendation.Add(m_dsDataset.GetItem(kvp.Key));

                if (lRecommendation.Count == cRecommendations)
                {
                    // We have enough recommendations.
                    break;
                }
            }

            return lRecommendation;
        }

        /// <summary>
        /// Recommending to a user.
        /// </summary>
        /// <param name="sUID">User ID</param>
        /// <param name="cRecommendations">Number of recommendations requested</param>
        /// <returns>Recommendation items. Assumed to be ordered by their likelihood 
        /// of being relevant to the user.</returns>
        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            BinaryUser u = m_dsDataset.GetUser(sUID);
            return recommend(u, cRecommendations);
        }

        /// <summary>
        /// Dictionary for each item, the
        /// similarity with other items.
        /// 
        /// Cache each item with the most similar items.
        /// </summary>
        Dictionary<string, Dictionary<string, double>> m_dItemItemJaccard;

        /// <summary>
        /// Caching for each item the most
        /// co-occurring items.
        /// </summary>
        int m_cCachedItems = 20;

        /// <summary>
        /// Caching norm of item item Jaccard.
        /// </summary>
        private Dictionary<string, double> m_dItemNorm;

        /// <summary>
        /// Number of users.
        /// </summary>
        private int m_cUsers;

        /// <summary>
        /// Dataset.
        /// </summary>
        private BinaryDataset m_dsDataset;

        /// <summary>
        /// Item-item statistics.
        /// </summary>
        private ItemItemStatistics m_iiStatistics;
    }
}
