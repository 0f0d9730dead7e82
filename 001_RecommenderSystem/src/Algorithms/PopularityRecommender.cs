/*
 * Recommends the items owned by the most users. The constructor buckets items by how many users do
 * not own them, so the SortedDictionary's ascending key order runs from most to least popular.
 * Both recommend overloads walk the buckets in that order, skip items the user already owns and
 * stop once enough have been collected. The string overload shuffles items within a bucket, while
 * the BinaryUser overload keeps their insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class PopularityRecommender : RecommendationAlgorithm
    {
        private BinaryDataset m_dsDataset;
        private SortedDictionary<double, List<BinaryItem>> m_dPopularity;

        public override string Name
        {
            get { return "Popularity"; }
        }

        public PopularityRecommender(BinaryDataset ds)
        {
            this.m_dsDataset = ds;
            double dNOT_P = 0.0;
            double dC = this.m_dsDataset.Users.Count();

            m_dPopularity = new SortedDictionary<double, List<BinaryItem>>();

            foreach(BinaryItem i in this.m_dsDataset.Items)
            {
                // The key is the number of users who do not own the item. Example: with 1000
                // users, an item with 900 owners gets key 100, which sorts before an item with 500
                // owners (key 500).
                dNOT_P = dC - i.Users.Count();

                // Items with equal owner counts share one bucket.
                if (!m_dPopularity.ContainsKey(dNOT_P))
                    m_dPopularity[dNOT_P] = new List<BinaryItem>();

                m_dPopularity[dNOT_P].Add(i);
            }
        }

        public override List<BinaryItem> recommend(String sUID, int cRecommendations)
        {
            BinaryUser x = m_dsDataset.GetUser(sUID);
            List<BinaryItem> exists = new List<BinaryItem>();
            List<BinaryItem> recommendations = new List<BinaryItem>();
            foreach (BinaryItem item in x.Items)
                exists.Add(item);

            foreach (var kv in this.m_dPopularity)
            {
                // Items that are equally popular come in a random order drawn from
                // RandomGenerator, so repeated calls can return different items when there are
                // ties.
                foreach (BinaryItem i in kv.Value.OrderBy(y => RandomGenerator.nextDouble()))
                {
                    if (!exists.Contains(i))
                        recommendations.Add(i);
                    // Checked after every candidate, owned or not; if all buckets run out first,
                    // the shorter list is returned.
                    if(recommendations.Count == cRecommendations)
                    {
                        return recommendations;
                    }
                }
            }
            return recommendations;
        }

        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            List<BinaryItem> exists = new List<BinaryItem>();
            List<BinaryItem> recommendations = new List<BinaryItem>();
            foreach (BinaryItem item in u.Items)
                exists.Add(item);

            foreach(var kv in this.m_dPopularity)
            {
                // Within a bucket, items come in the order the constructor added them, so the
                // result is repeatable.
                foreach(BinaryItem i in kv.Value)
                {
                    if (!exists.Contains(i))
                        recommendations.Add(i);
                    if (recommendations.Count == cRecommendations)
                        return recommendations;
                }
            }
            return recommendations;
        }
    }
}
