/*
 * Builds user-user Jaccard similarity for a binary dataset. computeStatistics fills a square short
 * matrix of shared-item counts, indexed through m_dUserIndexes, and records in m_dUserPairs the
 * pairs whose shared count reaches 20% of both users' item counts. computeNeighborhoods turns
 * those pairs into symmetric similarity maps and trims each to its top entries, which
 * GetNeighborhood then returns. The constructor must run computeStatistics first, because
 * computeNeighborhoods reads all three fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    class JaccardSimilarity : SimilarityMetric
    {
        public JaccardSimilarity(BinaryDataset ds)
        {
            computeStatistics(ds);
            computeNeighborhoods(ds, 100);
        }

        /* Naive implementation */
        private void computeNeighborhoods(BinaryDataset ds, int cNeighbors)
        {
            // Only users that were recorded as the first user of some qualifying pair are visited
            // here; their partners get entries through the symmetric writes below.
            foreach (int uIndex1 in m_dUserPairs.Keys)
            {
                BinaryUser u = m_dUserIndexes[uIndex1];
                if (!m_dNeighborhood.ContainsKey(u.ID)) m_dNeighborhood[u.ID] = new Dictionary<BinaryUser, double>();
                foreach (int uIndex2 in m_dUserPairs[uIndex1])
                {
                    if (uIndex1 == uIndex2) continue;
                    // A pair with no shared qualifying item has similarity zero, so it is skipped
                    // before any division is done.
                    if (m_aCoCounts[uIndex1][uIndex2] <= 0) continue;
                    BinaryUser u2 = m_dUserIndexes[uIndex2];
                    // Shared count over union size: with 6 shared items and users holding 10 and
                    // 14 items, the result is 6 / (10 + 14 - 6) = 0.333.
                    double jaccard = ComputeSimilarity(u, u2);
                    if (jaccard < 0.1) continue;

                    // The partner's map is created here so the mirrored write below cannot hit a
                    // missing key.
                    if (!m_dNeighborhood.ContainsKey(u2.ID)) m_dNeighborhood[u2.ID] = new Dictionary<BinaryUser, double>();

                    m_dNeighborhood[u.ID][u2] = jaccard;
                    m_dNeighborhood[u2.ID][u] = jaccard;
                }
            }
            // The keys are copied first, because assigning m_dNeighborhood[sUser] while
            // enumerating its Keys would invalidate the enumerator.
            List<string> lUsers = new List<string>(m_dNeighborhood.Keys);
            foreach (string sUser in lUsers)
            {
                int cCurrent = 0;
                Dictionary<BinaryUser, double> dNewCandidates = new Dictionary<BinaryUser, double>();

                // Candidates are taken in descending similarity and counting stops at cNeighbors
                // (100 from the constructor), so the best ones are kept.
                foreach (KeyValuePair<BinaryUser, double> kvp in
                    m_dNeighborhood[sUser].OrderByDescending(x => x.Value))
                {
                    dNewCandidates[kvp.Key] = kvp.Value;
                    cCurrent++;

                    if (cCurrent == cNeighbors)
                    {
                        break;
                    }
                }

                m_dNeighborhood[sUser] = dNewCandidates;
            }
        }

        private void computeStatistics(BinaryDataset ds)
        {
            m_dUserIndexes = new Vocab<BinaryUser>();
            m_dUserPairs = new Dictionary<int, HashSet<int>>();

            int cUsers = ds.Users.Count();
            // The matrix holds cUsers × cUsers shorts, so 10,000 users need 100 million cells,
            // about 200 MB.
            m_aCoCounts = new short[cUsers][];
            int c = 0;
            for (int i = 0; i < cUsers; i++)
                m_aCoCounts[i] = new short[cUsers];

            Console.WriteLine("Computing user-user Jaccard");
            // Filling co-counts.
            foreach (BinaryItem item in ds.Items)
            {
                // Items with fewer than 20 users add nothing to any co-count, and so nothing to
                // any similarity.
                if (item.Users.Count() < 20)
                {
                    // Skipping items that cover too few users.
                    continue;
                }

                List<BinaryUser> lUsers = new List<BinaryUser>(item.Users);
                for (int i = 0; i < lUsers.Count; i++)
                {
                    int cI = m_dUserIndexes[lUsers[i]];
                    // Starting j at i + 1 counts each unordered pair once per item and never pairs
                    // a user with itself.
                    for (int j = i + 1; j < lUsers.Count; j++)
                    {
                        int cJ = m_dUserIndexes[lUsers[j]];
                        m_aCoCounts[cI][cJ]++;
                        // The pair qualifies only when the shared count reaches a fifth of both
                        // users' item counts: a user with 30 items needs at least 6 shared ones.
                        if (m_aCoCounts[cI][cJ] >= lUsers[i].Items.Count() * 0.2 &&
                            m_aCoCounts[cI][cJ] >= lUsers[j].Items.Count() * 0.2)
                        {
                            if (!m_dUserPairs.ContainsKey(cI)) m_dUserPairs[cI] = new HashSet<int>();
                            m_dUserPairs[cI].Add(cJ);
                        }
                    }
                }

                Console.Write("" + c);
                c++;
            }
        }

        public override string Name
        {
            get
            {
                return "Jaccard";
            }
        }

        /// <summary>
        /// Computing the similarity of two users.
        /// </summary>
        /// <param name="u1">User 1</param>
        /// <param name="u2">User 2</param>
        /// <returns>Similarity value or correlation.</returns>
        public override double ComputeSimilarity(User u1, User u2)
        {
            // Only BinaryUser instances are supported; the rating-based overload is not
            // implemented here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Computing the similarity of two users.
        /// </summary>
        /// <param name="u1">User 1</param>
        /// <param name="u2">User 2</param>
        /// <returns>Similarity value or correlation.</returns>
        public override double ComputeSimilarity(BinaryUser u1, BinaryUser u2)
        {
            double coCount = 0;
            // A user that never received an index has no co-counts, so its similarity is reported
            // as 0.
            if (!m_dUserIndexes.ContainsKey(u1) || !m_dUserIndexes.ContainsKey(u2)) return 0;

            coCount = m_aCoCounts[m_dUserIndexes[u1]][m_dUserIndexes[u2]];

            double jaccard = coCount /
                (u1.Items.Count() + u2.Items.Count() - coCount);

            return jaccard;
        }

        /// <summary>
        /// Computing the similarity of neighbors.
        /// Returning for each user, an ordered list of
        /// users following their similarity to U.
        /// </summary>
        /// <param name="u">User</param>
        /// <returns>Neighborhood.</returns>
        public override Dictionary<User, double> GetNeighborhood(User u)
        {
            // Neighborhoods exist only for BinaryUser; this overload is not implemented.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Dictionary for each user with their nearest neighbors.
        /// </summary>
        private Dictionary<string, Dictionary<BinaryUser, double>> m_dNeighborhood =
            new Dictionary<string, Dictionary<BinaryUser, double>>();

        /// <summary>
        /// Computing the similarity of neighbors.
        /// Returning for each user, an ordered list of
        /// users following their similarity to U.
        /// </summary>
        /// <param name="u">User</param>
        /// <returns>Neighborhood.</returns>
        public override Dictionary<BinaryUser, double> GetNeighborhood(BinaryUser u)
        {
            // Users without any neighbor above the 0.1 threshold get a fresh empty map rather than
            // a missing key.
            if (!m_dNeighborhood.ContainsKey(u.ID))
            {
                return new Dictionary<BinaryUser, double>();
            }

            return m_dNeighborhood[u.ID];
        }

        private short[][] m_aCoCounts;

        private Vocab<BinaryUser> m_dUserIndexes;

        private Dictionary<int, HashSet<int>> m_dUserPairs;
    }
}
