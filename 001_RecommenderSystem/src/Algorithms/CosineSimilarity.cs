/*
 * Scores two users by the cosine of their rating vectors and ranks as neighbours the users who
 * share at least one rated item. Both norms are computed per call from each user's own ratings,
 * and the dot product runs over the first user's items. Neighbourhoods are cached in a static
 * dictionary, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class CosineSimilarity : SimilarityMetric
    {
        #region Constructor

        public CosineSimilarity() { }

        #endregion

        #region Getter/Setter
		
        public override string Name { get { return "Cosine"; } }

        #endregion

        #region SimilarityMetric

        /// <summary>
        /// This is the Euclidean norm of the user's ratings. For ratings 4 and 2 it is sqrt(20) ≈
        /// 4.47.
        /// </summary>
        private double computeDenominator(User u)
        {
            double dResult = 0;
            double dVal = 0;
            foreach (Item i in u.Items)
            {
                dVal = u.GetRating(i);
                dResult += dVal*dVal;
            }
            return Math.Sqrt(dResult);
        }
  
        public override double ComputeSimilarity(User u1, User u2)
        {
            double dNom = 0;    // numerator
            double dRuser1 = 0; // rating
            double dRuser2 = 0; // rating

            // Compute the similarities in the numerator
            double dDenom1 = computeDenominator(u1);
            double dDenom2 = computeDenominator(u2);
            // Only u1's items are summed. If u2's rating for an item it never rated is 0, then u1
            // {A:4, B:2} and u2 {A:3, C:5} give 12 / (4.47 * 5.83) ≈ 0.46.
            foreach (Item i in u1.Items)
            {
                dRuser1 = u1.GetRating(i);
                dRuser2 = u2.GetRating(i);
                dNom += dRuser1 * dRuser2;
            }
            // A non-positive dot product yields 0. This also keeps pairs with no overlap from
            // dividing.
            if (dNom > 0) return dNom / (dDenom1 * dDenom2);
            else return 0;

        }

        /// <summary>
        /// Candidates are co-raters of u's items, with u itself excluded, scored once each and
        /// inserted from most to least similar.
        /// </summary>
        public override Dictionary<User, double> GetNeighborhood(User u)
        {
            if (!m_dNeighborhood.ContainsKey(u))
            {
                Dictionary<User, double> temp = new Dictionary<User, double>();

                foreach (Item i in u.Items)
                {
                    foreach (User v in i.Users)
                    {
                        if (v != u && (!temp.ContainsKey(v)))
                        {
                            temp[v] = ComputeSimilarity(u, v);
                        }
                    }
                }

                m_dNeighborhood[u] = new Dictionary<User, double>();

                foreach (var pair in from x in temp orderby x.Value descending select x)
                    m_dNeighborhood[u][pair.Key] = pair.Value;
            }

            return m_dNeighborhood[u];
        }

        /// <summary>
        /// This field is static, so cached neighbourhoods persist across instances and are never
        /// refreshed.
        /// </summary>
        static Dictionary<User, Dictionary<User, double>> m_dNeighborhood = new Dictionary<User, Dictionary<User, double>>();

        #endregion

    }
}
