/*
 * Recommends items to a binary user from item-to-item lift scores that are computed once, in the
 * constructor. The constructor reads the dataset's item counts and co-occurrence counts, then
 * calls computeLifts to build m_dItemItemLift. For each item, that table keeps up to 20 partner
 * items whose lift is above 1.5, stored in both directions. Both recommend overloads score each
 * candidate by its highest lift against any item the user already has. They then drop the user's
 * own items and return the top-scoring candidates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class Lift : RecommendationAlgorithm
    {
        /// <summary>
        /// Cap on how many partners each item keeps in m_dItemItemLift; set to 20 in the
        /// constructor.
        /// </summary>
        private int m_cCachedItems;
        private int m_cUsers;
        /// <summary>
        /// Maps an item ID to a dictionary of partner item ID to lift. Filled by computeLifts and
        /// read by both recommend overloads.
        /// </summary>
        private Dictionary<string, Dictionary<string, double>> m_dItemItemLift;
        private BinaryDataset m_dsDataset;
        private ItemItemStatistics m_iiStatistics;

        public Lift(BinaryDataset ds)
        {
            m_iiStatistics = ds.ItemItemStatistics;

            m_cCachedItems = 20;
            m_dItemItemLift = new Dictionary<string, Dictionary<string, double>>();
            m_dsDataset = ds;
            // User count N in the lift formula; it must be set before computeLifts runs below.
            m_cUsers = ds.Users.Count();

            computeLifts();
        }

        public override string Name
        {
            get { return "Lift"; }
        }

        /// <summary>
        /// Lift = N * both / (count1 * count2), the ratio of the observed co-occurrence to what
        /// independence would give. Example: N = 1000, counts 200 and 150, and 60 users with both
        /// give 1000 * 60 / 30000 = 2.0. Because the arithmetic is in double, a zero count in the
        /// denominator yields infinity or NaN rather than an exception.
        /// </summary>
        private double computeLift(double cItem1, double cItem2, double cBoth, double cUsers)
        {
            return (cUsers * cBoth) / (cItem1 * cItem2);
        }

        private double computeNGD(double cItem1, double cItem2, double cBoth, double cUsers)
        {
            double x = cItem1;
            double y = cItem2;

            if(cItem2 > cItem1)
            {
                x = cItem2;
                y = cItem1;
            }

            double dNGD = (Math.Log(x) - Math.Log(cBoth)) / (Math.Log(cUsers) - Math.Log(y));
            return dNGD;
        }

        private void computeLifts()
        {
            // The first pass collects every qualifying pair in both directions, before any
            // trimming to the cap.
            Dictionary<string, Dictionary<string, double>> dTempItemLifts = new Dictionary<string, Dictionary<string, double>>();
            double dLift = 0.0;
            int c = 0;
            
            foreach(var kv in m_iiStatistics.ItemCounts)
            {
                // Each item gets an entry even when it has no qualifying partners, so the second
                // pass gives it an empty list.
                if (!dTempItemLifts.ContainsKey(kv.Key))
                    dTempItemLifts[kv.Key] = new Dictionary<string, double>();

                foreach (var kv2 in m_iiStatistics.CoCounts(kv.Key))
                {
                    if (!dTempItemLifts.ContainsKey(kv2.Key))
                        dTempItemLifts[kv2.Key] = new Dictionary<string, double>();

                    dLift = computeLift(kv.Value, m_iiStatistics.ItemCounts[kv2.Key], kv2.Value, m_cUsers);
                    // A pair is kept only if the partner item has more than 100 users and the lift
                    // is above 1.5; the count check applies to the partner, not to the outer item.
                    // Writing both directions puts a pair seen from either side into both lists.
                    if (m_iiStatistics.ItemCounts[kv2.Key] > 100 && dLift > 1.5)
                    {
                        dTempItemLifts[kv.Key][kv2.Key] = dLift;
                        dTempItemLifts[kv2.Key][kv.Key] = dLift;
                    }
                }

                // Progress counter written to the console, one number per item.
                Console.Write("" +c);
                c++;
            }

            c = 0;
            SortedDictionary<double, string> litooops = new SortedDictionary<double, string>();
            // Items are processed in numeric ID order; int.Parse throws FormatException for any
            // key that is not an integer string.
            foreach (var kv in dTempItemLifts.OrderBy(x => int.Parse(x.Key)))
            {
                this.m_dItemItemLift[kv.Key] = new Dictionary<string, double>();
                // Partners are taken by descending lift, and copying stops at m_cCachedItems, so
                // each item keeps its 20 strongest partners.
                foreach (var kv2 in kv.Value.OrderByDescending(x => x.Value))
                {
                    if (this.m_dItemItemLift[kv.Key].Count == this.m_cCachedItems)
                        break;
                    m_dItemItemLift[kv.Key][kv2.Key] = kv2.Value;
                    if (kv2.Value > 5)
                    {
                        dLift = kv2.Value;
                        while (litooops.ContainsKey(dLift))
                            dLift -= 0.000001;
                        litooops[dLift] = kv.Key + "," + kv2.Key;
                    }
                }

                Console.Write("" + c);
                c++;
            }
        }

        private void computeLifts1()
        {
            Dictionary<BinaryItem, int> hT = null;
            Dictionary<BinaryItem, double> hQ = null;

            double c = m_dsDataset.Users.Count();

            int c1 = 0;
            int c2 = 0;
            int cb = 0;

            double dL = 0.0;

            foreach(BinaryItem I1 in m_dsDataset.Items)
            {
                c1++;
                hT = new Dictionary<BinaryItem, int>();

                c2 = I1.Users.Count();

                foreach(BinaryUser U1 in I1.Users)
                {
                    foreach(BinaryItem I2 in U1.Items)
                    {
                        if (I2 == I1)
                            continue;

                        cb = I2.Users.Count();

                        if (!hT.ContainsKey(I2))
                            hT[I2] = 0;

                        hT[I2]++;
                    }
                }

                hQ = new Dictionary<BinaryItem, double>();
                foreach(var kv in hT)
                {
                    cb = kv.Key.Users.Count();
                    dL = c * kv.Value / (c2 * cb);
                    if (dL > 1.5)
                        hQ[kv.Key] = dL;
                }

                m_dItemItemLift[I1.ID] = new Dictionary<string, double>();
                foreach(var kv in hQ.OrderByDescending(x => x.Value))
                {
                    if(kv.Value <= 1 || m_dItemItemLift[I1.ID].Count == m_cCachedItems)
                    {
                        break;
                    }

                    m_dItemItemLift[I1.ID][kv.Key.ID] = kv.Value;
                }

                Console.Write("" + c1);
            }
        }

        /// <summary>
        /// Scores each candidate by the largest lift it has with any item the user owns, not by the
        /// sum. Example: the user owns A and B, A lists C at 2.0 and B lists C at 3.1, so C scores
        /// 3.1. Starting each score at 0 works because every stored lift is above 1.5.
        /// </summary>
        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            Dictionary<string, double> best_all = new Dictionary<string, double>();

            foreach (BinaryItem i in u.Items)
            {
                if (m_dItemItemLift.ContainsKey(i.ID))
                {
                    foreach (var kv in m_dItemItemLift[i.ID])
                    {
                        if (!best_all.ContainsKey(kv.Key))
                            best_all[kv.Key] = 0;

                        if (kv.Value > best_all[kv.Key])
                            best_all[kv.Key] = kv.Value;
                    }
                }
            }

            // remove all items that the user already has
            foreach (BinaryItem i in u.Items)
                best_all.Remove(i.ID);

            List<BinaryItem> iLifts = new List<BinaryItem>();

            // Highest score first. A request for zero returns an empty list, and when there are
            // fewer candidates than requested, all of them are returned.
            foreach (var kv in best_all.OrderByDescending(x => x.Value))
            {
                if (cRecommendations == 0)
                    break;

                // GetItem maps the string ID back to the dataset's item object.
                iLifts.Add(m_dsDataset.GetItem(kv.Key));
                cRecommendations--;
            }
            return iLifts;
        }

        /// <summary>
        /// Same scoring as the BinaryUser overload, after looking the user up by ID with GetUser.
        /// </summary>
        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            BinaryUser u = m_dsDataset.GetUser(sUID);

            Dictionary<string, double> best_all = new Dictionary<string, double>();

            foreach (BinaryItem i in u.Items)
            {
                if (m_dItemItemLift.ContainsKey(i.ID))
                {
                    foreach(var kv in m_dItemItemLift[i.ID])
                    {
                        if (!best_all.ContainsKey(kv.Key))
                            best_all[kv.Key] = 0;

                        if (kv.Value > best_all[kv.Key])
                            best_all[kv.Key] = kv.Value;
                    }
                }
            }

            // remove all items that the user already has
            foreach (BinaryItem i in u.Items)
                best_all.Remove(i.ID);

            List<BinaryItem> iLifts = new List<BinaryItem>();

            foreach (var kv in best_all.OrderByDescending(x => x.Value))
            {
                if (cRecommendations == 0)
                    break;

                iLifts.Add(m_dsDataset.GetItem(kv.Key));
                cRecommendations--;
            }
            return iLifts;
        }
    }
}
