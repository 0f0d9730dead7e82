/*
 * Similarity metric that compares two users by the Pearson correlation of their mean-centred
 * ratings over the items both rated. GetNeighborhood computes that similarity against every user
 * who shares at least one item with the given user. It caches the result per user in a static
 * dictionary, so all instances share the cache and each user's neighbourhood is computed only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class PearsonCorrelation : SimilarityMetric
    {
        /// <summary>
        /// Cache keyed by user and never cleared, so a user's neighbourhood reflects the ratings as
        /// they were on the first call for that user.
        /// </summary>
        private static Dictionary<User, Dictionary<User, double>> m_dNeighborhood = new Dictionary<User, Dictionary<User, double>>();

        public override String Name
        {
            get { return "Pearson"; }
        }

        public override double ComputeSimilarity(User u1, User u2)
        {
            double dSimilarity = 0.0;
            double x = 0.0;
            double y = 0.0;
            double dRating1 = 0.0;
            double dRating2 = 0.0;
            int c = 0;

            // for each item
            foreach (Item i in u1.Items)
            {
                dRating1 = u1.GetRating(i);
                dRating2 = u2.GetRating(i);


                // if the other user has rated it
                if (dRating2 > 0)
                {
                    // Each rating is centred on its own user's GetMeanRating value, and a rating
                    // above zero from u2 is what marks an item as shared.
                    dSimilarity += (dRating1 - u1.GetMeanRating()) * (dRating2 - u2.GetMeanRating());
                    x += (dRating1 - u1.GetMeanRating()) * (dRating1 - u1.GetMeanRating());
                    y += (dRating2 - u2.GetMeanRating()) * (dRating2 - u2.GetMeanRating());
                    c++;
                }
            }

            double u_entry = 0.0;
            // Fewer than five shared items, or a zero numerator, gives similarity 0; otherwise the
            // result lies between -1 and 1.
            if (c >= 5 && dSimilarity != 0)
                u_entry = dSimilarity / (Math.Sqrt(x) * Math.Sqrt(y));


            return u_entry;
        }

        public override Dictionary<User, double> GetNeighborhood(User u)
        {
            if (!m_dNeighborhood.ContainsKey(u))
            {
                Dictionary<User, double> dSimilarities = new Dictionary<User, double>();

                foreach (Item I in u.Items)
                {
                    foreach (User U in I.Users)
                    {
                        if (U != u && !dSimilarities.ContainsKey(U))
                        {
                            dSimilarities[U] = ComputeSimilarity(u, U);
                        }
                    }
                }

                m_dNeighborhood[u] = new Dictionary<User, double>();
                // Neighbours are inserted from most to least similar.
                foreach (var kv in dSimilarities.OrderByDescending(x => x.Value))
                {
                    m_dNeighborhood[u][kv.Key] = kv.Value;
                }
            }

            return m_dNeighborhood[u];
        }
    }
}
