/*
 * Computes a mean-centred correlation in which a rating of 0 counts as missing and is replaced by
 * the owner's mean, a default vote. The replaced term then adds nothing to the numerator.
 * Neighbourhoods are built from co-raters and cached in a static dictionary shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class DefaultVoting : SimilarityMetric
    {
        #region Constructor

        public DefaultVoting() { }

        #endregion

        #region Getter/Setter

        public override string Name { get { return "DefaultVoting"; } }	

        #endregion

		#region SimilarityMetric
        public override double ComputeSimilarity(User u1, User u2)
        {
            double dNu = 0;
            double dDu1 = 0;
            double dDu2 = 0;
            double dRuser1 = 0; // rating
            double dRuser2 = 0; // rating
            int overlap = 0;
            
            // Compute the similarities in the numerator
            foreach (Item i in u1.Items)
            {
                dRuser1 = u1.GetRating(i);
                dRuser2 = u2.GetRating(i);
                // With u2's mean substituted, this item contributes 0 to the numerator and to
                // dDu2, but u1's deviation still enters dDu1.
                if(dRuser2==0) dRuser2=u2.GetMeanRating();
				else overlap++;


                dNu += (dRuser1-u1.GetMeanRating())* (dRuser2-u2.GetMeanRating());
                dDu1 += (dRuser1 - u1.GetMeanRating()) * (dRuser1 - u1.GetMeanRating());
                dDu2 += (dRuser2 - u2.GetMeanRating()) * (dRuser2 - u2.GetMeanRating());

            }
            // Items only u2 rated add to u2's spread alone. u1's default vote would give zero
            // terms there.
            foreach (Item i in u2.Items)
            {
                dRuser1 = u1.GetRating(i);
                dRuser2 = u2.GetRating(i);
                if (dRuser1 == 0)
                {
                    dDu2 += (dRuser2 - u2.GetMeanRating()) * (dRuser2 - u2.GetMeanRating());
                }
            }
            // Example: u1 rates A 5 and B 1 (mean 3), and u2 rates A 5 and C 3 (mean 4). The
            // numerator is 2, dDu1 is 8 and dDu2 is 2, giving 2/(2.83 * 1.41) = 0.5.
            if (dNu==0) return 0;
            else return dNu / (Math.Sqrt(dDu1)* Math.Sqrt(dDu2));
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
        /// This field is static, so every DefaultVoting instance reads and fills the same cache.
        /// </summary>
        static Dictionary<User, Dictionary<User, double>> m_dNeighborhood = new Dictionary<User, Dictionary<User, double>>();
                #endregion


    }
}
