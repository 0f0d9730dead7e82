/*
 * Recommends the most widely held items. The constructor groups items in a SortedDictionary by how
 * many users do not hold them, so ascending keys put the most-held items first. Both recommend
 * overloads walk these groups in order, skip the user's own items, and stop once the requested
 * count is reached. The ID overload shuffles each group with RandomGenerator on every call. The
 * BinaryUser overload keeps the order in which items were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class PopularityRecommender : RecommendationAlgorithm
    {
        BinaryDataset m_dsDataset;
        /// <summary>
        /// The key is the number of users who do not hold the item. Items with the same count share
        /// one list.
        /// </summary>
        SortedDictionary<double, List<BinaryItem>> m_dPopularity;
        public override string Name
        {
            get { return "Popularity"; }
        }
        public PopularityRecommender(BinaryDataset ds)
        {
            m_dsDataset = ds;
            double cPop = 0;
            double cUsers = m_dsDataset.Users.Count();
            m_dPopularity = new SortedDictionary<double, List<BinaryItem>>();

            // rank items inversely by their popularity
            foreach(BinaryItem i in m_dsDataset.Items)
            {
                // For example, with 1000 users, an item held by 900 gets key 100 and is offered
                // before an item held by 300, which gets key 700.
                cPop = cUsers - i.Users.Count();
                if (!m_dPopularity.ContainsKey(cPop))
                    m_dPopularity[cPop] = new List<BinaryItem>();

                m_dPopularity[cPop].Add(i);
            }
        }

        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            BinaryUser u = m_dsDataset.GetUser(sUID);
            List<BinaryItem> lSeen = new List<BinaryItem>();
            List<BinaryItem> lRecommend = new List<BinaryItem>();

            foreach (var i in u.Items)
                lSeen.Add(i);

            foreach (var kp in m_dPopularity)
            {
                // shuffling equally ranked items to omit position bias
                foreach (var i in kp.Value.OrderBy(x => RandomGenerator.nextDouble()))
                {
                    if (!lSeen.Contains(i))
                        lRecommend.Add(i);

                    // The check runs after each item, so the method returns as soon as enough
                    // unseen items are collected.
                    if (lRecommend.Count == cRecommendations)
                        return lRecommend;
                }
            }

            return lRecommend;
        }

        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            List<BinaryItem> lSeen = new List<BinaryItem>();
            List<BinaryItem> lRecommend = new List<BinaryItem>();

            foreach (var i in u.Items)
                lSeen.Add(i);

            foreach(var kp in m_dPopularity)
            {
                // Items with the same popularity come out in the order they were added from
                // m_dsDataset.Items.
                foreach(var i in kp.Value )
                {
                    if (!lSeen.Contains(i))
                        lRecommend.Add(i);

                    if (lRecommend.Count == cRecommendations)
                        return lRecommend;
                }
            }

            return lRecommend;
        }
    }
}
