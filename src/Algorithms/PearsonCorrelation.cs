/*
 * Measures how alike two rating users are with Pearson correlation over the items both rated. Each
 * rating is centred on its user's mean from GetMeanRating. GetNeighborhood scores every user who
 * shares at least one item with the given user. It caches the result per user in a static
 * dictionary, so the work is done once per user across all instances. The binary-user overloads
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class PearsonCorrelation : SimilarityMetric
    {
        public override double ComputeSimilarity(User u1, User u2)
        {
            double w1w2 = 0, x1 = 0, x2 = 0, rating1 = 0, rating2 = 0;
            int n = 0;

            foreach (Item x in u1.Items)
            {
                rating1 = u1.GetRating(x);
                rating2 = u2.GetRating(x);
                // Only items on which u2's rating is positive count as shared.
                if (rating2 > 0)
                {
                    // The deviations use each user's overall mean, not the mean over the shared
                    // items alone.
                    w1w2 += (rating1 - u1.GetMeanRating()) * (rating2 - u2.GetMeanRating());
                    x1 += (rating1 - u1.GetMeanRating()) * (rating1 - u1.GetMeanRating());
                    x2 += (rating2 - u2.GetMeanRating()) * (rating2 - u2.GetMeanRating());
                    n++;
                }
            }
            double result = 0;
            // Fewer than five shared items, or zero covariance, gives 0. If either variance sum is
            // zero, every product in w1w2 is zero as well, so this test also keeps the denominator
            // from being zero. Otherwise the result lies between -1 and 1.
            if (n >= 5 && w1w2 != 0) result = w1w2 / (Math.Sqrt(x1) * Math.Sqrt(x2));

            return result;
        }

        /// <summary>
        /// Static, so it is shared by every PearsonCorrelation instance. It is keyed by user, and
        /// nothing here clears it.
        /// </summary>
        static Dictionary<User, Dictionary<User, double>> m_dNeighborhood = new Dictionary<User, Dictionary<User, double>>();

        public override Dictionary<User, double> GetNeighborhood(User u)
        {
            if (!m_dNeighborhood.ContainsKey(u))
            {
                Dictionary<User, double> dSimilarities = new Dictionary<User, double>();
                foreach (Item x in u.Items)
                {
                    
                    foreach (User uNeighbor in x.Users)
                    {
                        // The user is skipped, and each neighbor is scored only once however many
                        // items they share.
                        if (uNeighbor != u)
                            if (!dSimilarities.ContainsKey(uNeighbor))
                        {
                            dSimilarities[uNeighbor] = this.ComputeSimilarity(u, uNeighbor);
                        }
                    }
                }
                m_dNeighborhood[u] = new Dictionary<User, double>();
                // Entries are added from the most similar neighbor down.
                foreach(var kp in dSimilarities.OrderByDescending(x=>x.Value))
                    m_dNeighborhood[u][kp.Key] = kp.Value;
            }

            return m_dNeighborhood[u];
        }

        public override string Name
        {
            get { return "Pearson"; }
        }

        public override double ComputeSimilarity(BinaryUser u1, BinaryUser u2)
        {
            throw new NotSupportedException();
        }

        public override Dictionary<BinaryUser, double> GetNeighborhood(BinaryUser u)
        {
            throw new NotSupportedException();
        }
    }
}
