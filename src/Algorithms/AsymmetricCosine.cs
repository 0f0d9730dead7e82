using RecommenderSystem.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Algorithms
{
    /// <summary>
    /// Recommends the items closest to the user's items by asymmetric cosine, where alpha weighs
    /// the popularity of the item against that of its co-item
    /// </summary>
    public class AsymmetricCosine : RecommendationAlgorithm
    {
        #region fields

        private int m_cCachedItems;
        private Dictionary<string, Dictionary<string, double>> m_dItemItemCosine;
        private BinaryDataset m_dsDataset;

        #endregion fields

        public override string Name
        {
            get { return "AsymmetricCosine"; }
        }

        public AsymmetricCosine(BinaryDataset ds, double dAlpha)
        {
            m_cCachedItems = 20;

            m_dItemItemCosine = new Dictionary<string, Dictionary<string, double>>();

            m_dsDataset = ds;

            computeCosines(ds.ItemItemStatistics, dAlpha);
        }

        private void computeCosines(ItemItemStatistics iiStatistics, double dAlpha)
        {
            // For every item i and every highly supported co-item j, the row of i holds cos(i, j)
            // and the row of j holds cos(j, i)
            Dictionary<string, Dictionary<string, double>> dCosines = new Dictionary<string, Dictionary<string, double>>();
            Console.WriteLine("Computing asymmetric cosines");
            foreach (string sItem in iiStatistics.Items)
            {
                if (!dCosines.ContainsKey(sItem)) dCosines[sItem] = new Dictionary<string, double>();

                foreach (KeyValuePair<string, int> kvp in iiStatistics.CoCounts(sItem))
                {
                    if (kvp.Value > 10)
                    {
                        if (!dCosines.ContainsKey(kvp.Key)) dCosines[kvp.Key] = new Dictionary<string, double>();
                        dCosines[sItem][kvp.Key] = iiStatistics.AsymetricCosine(sItem, kvp.Key, dAlpha);
                        dCosines[kvp.Key][sItem] = iiStatistics.AsymetricCosine(kvp.Key, sItem, dAlpha);
                    }
                }
            }

            // keep only the cached items with the highest cosines in every row
            foreach (KeyValuePair<string, Dictionary<string, double>> kvpItems in dCosines)
                m_dItemItemCosine[kvpItems.Key] = kvpItems.Value.OrderByDescending(x => x.Value).Take(m_cCachedItems).ToDictionary(x => x.Key, x => x.Value);
        }

        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            // add the rows of all items that the user bought
            Dictionary<string, double> dItemScore = new Dictionary<string, double>();
            foreach (BinaryItem item in u.Items)
            {
                if (!m_dItemItemCosine.ContainsKey(item.ID)) continue;
                foreach (KeyValuePair<string, double> kvp in m_dItemItemCosine[item.ID])
                    dItemScore[kvp.Key] = (dItemScore.ContainsKey(kvp.Key) ? dItemScore[kvp.Key] : 0) + kvp.Value;
            }

            // leave out the items that the user already has
            foreach (BinaryItem item in u.Items)
                dItemScore.Remove(item.ID);

            return dItemScore.OrderByDescending(x => x.Value).Take(cRecommendations).Select(x => m_dsDataset.GetItem(x.Key)).ToList();
        }

        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            return recommend(m_dsDataset.GetUser(sUID), cRecommendations);
        }
    }
}
