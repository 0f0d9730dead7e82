using RecommenderSystem.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Algorithms
{
    /// <summary>
    /// Simple Class that predict probability that user wants to buy item i by computing:
    /// P(item J was bought| user bought item i) for all highly supported rules
    /// </summary>
    public class ConditionalProbability : RecommendationAlgorithm
    {
        #region fields

        private int m_cCachedItems;
        private int m_cUsers;
        private Dictionary<string, Dictionary<string, double>> m_dItemItemCP;
        private BinaryDataset m_dsDataset;

        private ItemItemStatistics m_iiStatistics;

        #endregion fields

        public override string Name
        {
            get { return "CP"; }
        }

        /// <summary>
        /// constructor: create new CP matrix
        /// </summary>
        /// <param name="ds"></param>
        public ConditionalProbability(BinaryDataset ds)
        {
            m_iiStatistics = ds.ItemItemStatistics;
            m_cCachedItems = 20;

            m_dItemItemCP = new Dictionary<string, Dictionary<string, double>>();

            m_dsDataset = ds;
            m_cUsers = ds.Users.Count();

            computeCPs();
        }

        private void computeCPs()
        {
            // Symmetric (optional) - but leads to better results.
            // For every item i and every highly supported co-Item j, generate two entries:
            // one for P(j|i) and one for P(i|j), so that the table becomes symmetric
            Dictionary<string, Dictionary<string, double>> symCP = new Dictionary<string, Dictionary<string, double>>();
            int progress = 0;
            Console.WriteLine("Computing conditional probabilities");
            // for every item i in the item-table...
            foreach (string sItem in m_iiStatistics.Items)
            {
                if (!symCP.ContainsKey(sItem)) symCP[sItem] = new Dictionary<string, double>();
                {
                    // for every item j that was bought together with item i
                    foreach (KeyValuePair<string, int> kvp in m_iiStatistics.CoCounts(sItem))
                    {
                        if (kvp.Value > 10)
                        {
                            symCP[sItem][kvp.Key] = m_iiStatistics.ProbAGivenB(kvp.Key, sItem);

                            if (!symCP.ContainsKey(kvp.Key)) symCP[kvp.Key] = new Dictionary<string, double>();
                            {
                                symCP[kvp.Key][sItem] = m_iiStatistics.ProbAGivenB(sItem, kvp.Key);
                            }
                        }
                    }
                }
                Console.Write("" + progress + "       ");
                progress++;
            }

            //take only the highly supported itemsets
            progress = 0;
            foreach (KeyValuePair<string, Dictionary<string, double>> kvpItems in symCP)
            {
                m_dItemItemCP[kvpItems.Key] = new Dictionary<string, double>();

                // sort all entries in the conditional table and discretize the table to only contain the cached items
                foreach (KeyValuePair<string, double> kvpItem in kvpItems.Value.OrderByDescending(x => x.Value))
                {
                    if (m_dItemItemCP[kvpItems.Key].Count == m_cCachedItems) break;
                    m_dItemItemCP[kvpItems.Key][kvpItem.Key] = kvpItem.Value;
                }
                Console.Write("" + progress + "       ");
                progress++;
            }
            Console.Write("");
        }

        /// <summary>
        /// Implements recommendation
        /// </summary>
        /// <param name="u">the user for which to make the recommendation</param>
        /// <param name="cRecommendations">number of recommendations</param>
        /// <returns>a list of recommended items</returns>
        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            // result dictionary
            Dictionary<string, double> simItems = new Dictionary<string, double>();

            // for every item that the user already bought...
            foreach (BinaryItem itemA in u.Items)
            {
                // ... and if it is in the table of rules...
                if (m_dItemItemCP.ContainsKey(itemA.ID))
                {
                    // ... add every entry k from row A to the result dictionary's entry k
                    foreach (KeyValuePair<string, double> kvpSimItem in m_dItemItemCP[itemA.ID])
                    {
                        if (!simItems.ContainsKey(kvpSimItem.Key)) simItems[kvpSimItem.Key] = 0;
                        simItems[kvpSimItem.Key] += kvpSimItem.Value;
                    }
                }
            }

            // remove all items that the user already has
            foreach (BinaryItem items_bought in u.Items)
            {
                simItems.Remove(items_bought.ID);
            }
            // transform the recommendations into an ordered list of items and return that result
            List<BinaryItem> lRecommendations = new List<BinaryItem>();
            foreach (KeyValuePair<string, double> kvpSimItem in simItems.OrderByDescending(x => x.Value))
            {
                lRecommendations.Add(m_dsDataset.GetItem(kvpSimItem.Key));
                if (lRecommendations.Count == cRecommendations) break;
            }
            return lRecommendations;
        }

        /// <summary>
        /// Implements recommendation
        /// </summary>
        /// <param name="sUID">the user for which to make the recommendation</param>
        /// <param name="cRecommendations">number of recommendations</param>
        /// <returns>a list of recommended items</returns>
        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            BinaryUser u = m_dsDataset.GetUser(sUID);
            return recommend(u, cRecommendations);
        }
    }
}
