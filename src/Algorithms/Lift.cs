/*
 * Recommends items by lift, which is how much more often two items are held together than chance
 * predicts. The constructor reads the dataset's item-item statistics and builds a table for each
 * item. Each table holds up to 20 partner items with the highest lift, keeping only partners held
 * by more than 100 users and lifts above 1.5. Each recommend call then gives every candidate item
 * the largest lift it has with any item the user holds. It removes the user's own items and
 * returns the rest from the highest lift down. computeLifts1 builds a similar table by walking
 * each item's users directly, with only the 1.5 threshold.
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
        /// Maximum number of partner items kept per item; the constructor sets it to 20.
        /// </summary>
        int m_cCachedItems;
        int m_cUsers;
        /// <summary>
        /// Item ID mapped to partner item ID and lift. It is filled during construction and only
        /// read by recommend.
        /// </summary>
        Dictionary<string, Dictionary<string, double>> m_dItemItemLift;
        BinaryDataset m_dsDataset;
        ItemItemStatistics m_iiStatistics;

        public Lift(BinaryDataset ds)
        {
            m_iiStatistics = ds.ItemItemStatistics;
            m_cCachedItems = 20;
            m_dItemItemLift = new Dictionary<string, Dictionary<string, double>>();
            m_dsDataset = ds;
            // Total number of users, the N in the lift formula.
            m_cUsers = m_dsDataset.Users.Count();

            // This must run last, because it reads m_iiStatistics, m_cUsers and m_cCachedItems set
            // above.
            computeLifts();
        }

        /// <summary>
        /// Lift is N times the joint count over the product of the single counts. For example, 1000
        /// users, 50 holding A, 40 holding B and 10 holding both give 1000*10/(50*40) = 5. A value
        /// of 1 means the items co-occur exactly as often as chance. With doubles, a zero single
        /// count yields Infinity or NaN instead of throwing.
        /// </summary>
        private double computeLift(double cItem1, double cItem2, double cBoth, double cUsers)
        {
            return cUsers * cBoth / (cItem1 * cItem2);
        }

        /// <summary>
        /// The log-count distance is (log max - log both) / (log N - log min). For example, counts
        /// 100 and 50, joint 25 and N 1000 give ln4/ln20 ≈ 0.463. It is 0 when the joint count
        /// equals the larger count.
        /// </summary>
        private double computeNGD(double cItem1, double cItem2, double cBoth, double cUsers)
        {
            double cMaximum = cItem1;
            double cMinimum = cItem2;
            if(cItem2 > cItem1)
            {
                cMaximum = cItem2;
                cMinimum = cItem1;
            }
            double cNGD = (Math.Log(cMaximum) - Math.Log(cBoth)) / (Math.Log(cUsers) - Math.Log(cMinimum));
            return cNGD;
        }

        private void computeLifts()
        {
            // A symmetric working table of every pair that passes the filter, before it is cut to
            // the top entries per item.
            var dSimilarity = new Dictionary<string, Dictionary<string, double>>();
            double cSim = 0;
            int cCounter = 0;
            foreach(var kp in m_iiStatistics.ItemCounts)
            {
                // Every item in ItemCounts gets an entry, so an item with no qualifying partner
                // ends up with an empty table.
                if (!dSimilarity.ContainsKey(kp.Key)) dSimilarity[kp.Key] = new Dictionary<string, double>();

                foreach (var kp2 in m_iiStatistics.CoCounts(kp.Key))
                {
                    if (!dSimilarity.ContainsKey(kp2.Key)) dSimilarity[kp2.Key] = new Dictionary<string, double>();

                    // kp2.Value is passed as the joint count. Lift is symmetric in the two single
                    // counts, so the same value serves both directions.
                    cSim = computeLift(kp.Value, m_iiStatistics.ItemCounts[kp2.Key], kp2.Value, m_cUsers);
                    // Only the partner's count is tested. Because both directions are written
                    // below, a pair is stored as soon as it passes from either side it is visited
                    // from.
                    if (m_iiStatistics.ItemCounts[kp2.Key] > 100 && cSim > 1.5)
                    {
                        dSimilarity[kp.Key][kp2.Key] = cSim;
                        dSimilarity[kp2.Key][kp.Key] = cSim;
                    }
                }
                // Progress output: the counters are written back to back with no separator.
                Console.Write("" + cCounter);
                cCounter++;
            }

            cCounter = 0;

            SortedDictionary<double, string> dSimilaritySorted = new SortedDictionary<double, string>();

            // The keys are parsed as integers only to fix the visiting order, so any item ID that
            // is not an integer string makes int.Parse throw.
            foreach (var kp in dSimilarity.OrderBy(x => int.Parse(x.Key)))
            {
                m_dItemItemLift[kp.Key] = new Dictionary<string, double>();

                foreach (var kp2 in kp.Value.OrderByDescending(x => x.Value))
                {
                    // The check happens before adding, and entries come highest first, so each
                    // item keeps at most its 20 strongest lifts.
                    if (m_dItemItemLift[kp.Key].Count == m_cCachedItems) break;
                    
                    m_dItemItemLift[kp.Key][kp2.Key] = kp2.Value;

                    if(kp2.Value > 5)
                    {
                        cSim = kp2.Value;
                        // SortedDictionary keys must be unique, so an equal lift is lowered by
                        // 0.000001 until free. For example, two pairs at 6.0 are stored under 6.0
                        // and 5.999999. Each pair arrives from both of its items, so its second
                        // arrival is always nudged.
                        while (dSimilaritySorted.ContainsKey(cSim))
                            cSim -= 0.000001;
                        dSimilaritySorted[cSim] = kp.Key + "," + kp2.Key;
                    }
                }

                Console.Write("" + cCounter);
                cCounter++;
            }
        }
        
        /// <summary>
        /// Counts co-occurrences directly by visiting, for each item, every item held by each of
        /// its users. For each item, it keeps the top 20 partners whose lift exceeds 1.5.
        /// </summary>
        private void computeLifts1()
        {
            Dictionary<BinaryItem, int> cUsers;
            Dictionary<BinaryItem, double> dSimilarity;
            double cUsersTotal = m_dsDataset.Users.Count();
            int cCounter = 0, cUsersItem, cUsersItem2;
            double cSimilarity = 0;
            foreach (var itemMain in m_dsDataset.Items)
            {
                cCounter++;
                cUsers = new Dictionary<BinaryItem, int>();

                // Compute the cUsers counts
                cUsersItem = itemMain.Users.Count();

                foreach (var user in itemMain.Users)
                {
                    foreach (var itemSub in user.Items)
                    {
                        if (itemSub == itemMain) continue;

                        cUsersItem2 = itemSub.Users.Count();

                        if (!cUsers.ContainsKey(itemSub)) cUsers[itemSub] = 0;

                        // After this loop, cUsers[itemSub] is the number of users holding both
                        // itemMain and itemSub.
                        cUsers[itemSub]++;
                    }
                }

                // Compute the overlaps
                dSimilarity = new Dictionary<BinaryItem, double>();
                foreach (var kp in cUsers)
                {
                    cUsersItem2 = kp.Key.Users.Count();

                    // This is the same formula as computeLift; cUsersTotal is a double, so the
                    // division is done in floating point.
                    cSimilarity = cUsersTotal * kp.Value / (cUsersItem * cUsersItem2);

                    if (cSimilarity > 1.5)
                        dSimilarity[kp.Key] = cSimilarity;

                }
                m_dItemItemLift[itemMain.ID] = new Dictionary<string, double>();

                foreach (var kp in dSimilarity.OrderByDescending(x=>x.Value))
                {
                    if (kp.Value <= 1) break;
                    
                    if (m_dItemItemLift[itemMain.ID].Count == m_cCachedItems) break;

                    m_dItemItemLift[itemMain.ID][kp.Key.ID] = kp.Value;
                }

                Console.Write("" + cCounter);
            }
        }

        /// <summary>
        /// The user's score for a candidate is its highest lift with any held item, not the sum.
        /// For example, if held item A lists C at 3 and held item B lists C at 4.5, C scores 4.5.
        /// Items missing from m_dItemItemLift add nothing.
        /// </summary>
        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            Dictionary<string, double> dItemLift = new Dictionary<string, double>();

            foreach (var itemMain in u.Items)
            {
                if (m_dItemItemLift.ContainsKey(itemMain.ID))
                {
                    foreach (var kp in m_dItemItemLift[itemMain.ID])
                    {
                        // Starting at 0 is enough, because every stored lift is above 1.5 and so
                        // always replaces it.
                        if (!dItemLift.ContainsKey(kp.Key)) dItemLift[kp.Key] = 0;
                        if (kp.Value > dItemLift[kp.Key])
                            dItemLift[kp.Key] = kp.Value;
                    }
                }
            }
            // remove all items that the user already has
            foreach (var itemOwned in u.Items)
                dItemLift.Remove(itemOwned.ID);
            List<BinaryItem> lRecommendations = new List<BinaryItem>();
            foreach (var kp in dItemLift.OrderByDescending(x => x.Value))
            {
                // The counter is decremented per added item. A request of 0 returns an empty list,
                // while a negative request never reaches 0 and returns every candidate.
                if (cRecommendations == 0) break;
                
                // Candidates are tracked by ID and mapped back to dataset items only when they are
                // emitted.
                lRecommendations.Add(m_dsDataset.GetItem(kp.Key));

                cRecommendations--;
            }
            return lRecommendations;
        }
        /// <summary>
        /// Same scoring as recommend(BinaryUser, int), run on the user that GetUser returns for the
        /// ID.
        /// </summary>
        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            BinaryUser u = m_dsDataset.GetUser(sUID);
            Dictionary<string, double> dItemLift = new Dictionary<string, double>();

            foreach (var itemMain in u.Items)
            {
                if (m_dItemItemLift.ContainsKey(itemMain.ID))
                {
                    foreach (var kp in m_dItemItemLift[itemMain.ID])
                    {
                        if (!dItemLift.ContainsKey(kp.Key)) dItemLift[kp.Key] = 0;
                        if (kp.Value > dItemLift[kp.Key])
                            dItemLift[kp.Key] = kp.Value;
                    }
                }
            }
            // remove all items that the user already has
            foreach (var itemOwned in u.Items)
                dItemLift.Remove(itemOwned.ID);
            List<BinaryItem> lRecommendations = new List<BinaryItem>();
            foreach (var kp in dItemLift.OrderByDescending(x => x.Value))
            {
                if (cRecommendations == 0) break;

                lRecommendations.Add(m_dsDataset.GetItem(kp.Key));

                cRecommendations--;
            }
            return lRecommendations;
        }

        public override string Name
        {
            get
            {
                return "Lift";
            }
        }
    }
}
