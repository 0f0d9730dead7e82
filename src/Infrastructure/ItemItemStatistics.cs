/*
 * Counts how many users have each item and how many users have both items of each pair, taking
 * either a Dataset or a BinaryDataset as the source. The counting runs once, in the constructor.
 * Only items with enough users take part: more than 5 for a Dataset, more than 20 for a
 * BinaryDataset. Each pair count is stored once, under the item whose ID sorts first, and
 * GetCoCount orders its arguments the same way. ProbAGivenB, Jaccard, AsymetricCosine and lift are
 * all ratios of these counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Infrastructure
{
    public class ItemItemStatistics
    {
        private Dictionary<string, int>                      m_dItemCounts;
        /// <summary>
        /// The outer key is the smaller ID of a pair and the inner key the larger; a user with
        /// items c, a and b adds 1 to [a][b], [a][c] and [b][c].
        /// </summary>
        private Dictionary<string, Dictionary<string, int>>  m_dCoCounts;

        private Dataset                 m_dsDataset;
        private BinaryDataset           m_dsBinaryDataset;

        /// <summary>
        /// Counts all users of the source, including those whose items are all filtered out; lift
        /// uses it as the population size.
        /// </summary>
        private int                     m_cUsers;

        public Dictionary<string, int> ItemCounts
        {
            get { return m_dItemCounts; }
        }
        public ItemItemStatistics(Dataset ds)
        {
            m_dCoCounts             = new Dictionary<string, Dictionary<string, int>>();
            m_dItemCounts           = new Dictionary<string, int>();

            m_dsDataset = ds;
            m_cUsers = ds.Users.Count();
            computeStatistics();
        }

        public ItemItemStatistics(BinaryDataset ds)
        {
            m_dCoCounts = new Dictionary<string, Dictionary<string, int>>();
            m_dItemCounts = new Dictionary<string, int>();
            m_dsBinaryDataset = ds;
            m_cUsers = ds.Users.Count();
            // m_dsDataset is not assigned in this constructor, so the binary computation is the
            // one that runs.
            if (m_dsDataset != null) computeStatistics();
            else if (m_dsBinaryDataset != null) computeBinaryStatistics();
        }

        private void computeStatistics()
        {
            List<string> lItems = null;

            int p = 0;
            int j = 0;
            int x = 0;

            System.Console.WriteLine("Computing co-counts");

            foreach (User u in m_dsDataset.Users)
            {
                lItems = new List<string>();
                foreach(Item l in u.Items)
                {
                    // Items with at most 5 users are skipped, so they get neither an item count
                    // nor any pair counts.
                    if (l.Users.Count() > 5) lItems.Add(l.ID);
                }
                // Sorting puts the smaller ID of each pair first, matching the order GetCoCount
                // uses for lookups.
                lItems.Sort();

                for (p = 0; p < lItems.Count; p++)
                {
                    if (!m_dCoCounts.ContainsKey(lItems[p]))
                    {
                        m_dCoCounts[lItems[p]] = new Dictionary<string, int>();
                        m_dItemCounts[lItems[p]] = 0;
                    }
                    m_dItemCounts[lItems[p]]++;
                    for (j = p + 1; j < lItems.Count; j++)
                    {
                        if (!m_dCoCounts[lItems[p]].ContainsKey(lItems[j]))
                            m_dCoCounts[lItems[p]][lItems[j]] = 0;
                        m_dCoCounts[lItems[p]][lItems[j]]++;
                    }
                }
                // Writes the running user index to the console as progress, with no separator
                // between numbers.
                System.Console.Write("" + x);
                x++;
            }


        }


        private void computeBinaryStatistics()
        {
            List<string> lItems = null;

            int p = 0;
            int j = 0;
            int x = 0;

            System.Console.WriteLine("Computing co-counts");

            foreach (BinaryUser u in m_dsBinaryDataset.Users)
            {
                lItems = new List<string>();
                foreach (BinaryItem l in u.Items)
                {
                    // Here the threshold is more than 20 users.
                    if (l.Users.Count() > 20) lItems.Add(l.ID);
                }
                lItems.Sort();

                for (p = 0; p < lItems.Count; p++)
                {
                    if (!m_dCoCounts.ContainsKey(lItems[p]))
                    {
                        m_dCoCounts[lItems[p]] = new Dictionary<string, int>();
                        m_dItemCounts[lItems[p]] = 0;
                    }
                    m_dItemCounts[lItems[p]]++;
                    for (j = p + 1; j < lItems.Count; j++)
                    {
                        if (!m_dCoCounts[lItems[p]].ContainsKey(lItems[j]))
                            m_dCoCounts[lItems[p]][lItems[j]] = 0;
                        m_dCoCounts[lItems[p]][lItems[j]]++;
                    }
                }
                System.Console.Write("" + x);
                x++;
            }

        
        }




        public int GetCoCount(Item i1, Item i2)
        {
            return GetCoCount(i1.ID, i2.ID);
        }


        public int GetCoCount(string sI1, string sI2)
        {
            // Both argument orders reach the same entry; equal IDs take the else branch and find
            // nothing, since an item is never paired with itself, so they return 0.
            if (sI1.CompareTo(sI2) < 0)
            {
                if (m_dCoCounts.ContainsKey(sI1))
                {
                    if (m_dCoCounts[sI1].ContainsKey(sI2))
                        return m_dCoCounts[sI1][sI2];
                }
            }
            else
            {
                if (m_dCoCounts.ContainsKey(sI2))
                {
                    if (m_dCoCounts[sI2].ContainsKey(sI1))
                        return m_dCoCounts[sI2][sI1];
                }
            }


            // Pairs that involve a filtered-out item, or that were never seen together, count as
            // 0.
            return 0;
        }


        public double ProbAGivenB(Item iItem, Item iGiven)
        {
            return ProbAGivenB(iItem.ID, iGiven.ID);
        }

        public double ProbAGivenB(string sItem, string sGiven)
        {
            int cTogether = GetCoCount(sItem, sGiven);
            double dProb = 0.0;

            if (cTogether > 0)
                dProb = cTogether / (1.0 * m_dItemCounts[sGiven]);


            if (dProb > 1) Console.Write("*");

            return dProb;
        }

        public double Jaccard(string sItem1, string sItem2)
        {
            double dCoCount = GetCoCount(sItem1, sItem2);
            // Intersection over union of the two user sets: counts 4 and 6 with 2 shared give 2 /
            // (4 + 6 - 2) = 0.25. Throws KeyNotFoundException for an item that was filtered out.
            return dCoCount / (m_dItemCounts[sItem1] + m_dItemCounts[sItem2] - dCoCount);
        }

        public double AsymetricCosine(string sItem1, string sItem2, double dAlpha)
        {
            double dCoCount = GetCoCount(sItem1, sItem2);
            // dAlpha shifts weight between the two item counts; 0.5 gives ordinary cosine, so
            // counts 4 and 9 with 3 shared give 3 / (2 * 3) = 0.5.
            return dCoCount /
                (Math.Pow(m_dItemCounts[sItem1], 2 * dAlpha) * Math.Pow(m_dItemCounts[sItem2], 2 * (1.0 - dAlpha)));
        }


        public double lift(Item i1, Item i2)
        {
            string sItem = i1.ID;
            string sGiven = i2.ID;
            int cTogether = GetCoCount(i1, i2);

            // Observed co-occurrence over what independence would predict: 100 users, counts 10
            // and 20 and 4 shared give 100 * 4 / 200 = 2. A pair never seen together returns 1.0,
            // the independence value.
            if (cTogether > 0)
                return m_cUsers * cTogether / (1.0 * m_dItemCounts[sItem] * m_dItemCounts[sGiven]);
            else
                return 1.0;
        }


        public IEnumerable<KeyValuePair<string, int>> CoCounts(string sItem)
        {
            // Lists only the partners whose ID sorts after sItem, and throws for an item without
            // an entry.
            return m_dCoCounts[sItem];
        }

        public IEnumerable<string> Items
        {
            get
            {
                // Lists the items that passed the user-count filter.
                return m_dCoCounts.Keys;
            }
        }
    }
}
