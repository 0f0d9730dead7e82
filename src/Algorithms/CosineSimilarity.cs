using System;
using System.Linq;
using System.Collections.Generic;
using RecommenderSystem.Algorithms;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class CosineSimilarity : SimilarityMetric
    {
        /// <summary>
        /// Get the metric name
        /// </summary>
        public override string Name
        {
            get { return "Cosine"; }
        }


        /// <summary>
        /// Computes the denominator of the cosine similarity which is defined as
        ///
        ///      /  ___   ________
        ///     / \/ p1  + \/ p1
        ///    /
        ///   /
        ///  
        /// the input is the user you're interested in
        /// </summary>
        /// <param name="u">the user you're interested in</param>
        /// <returns>the denominator of the cosine similarity function</returns>
        private double computeDenominator(User u)
        {
            // the value of the denominator for user u
            double dResult = 0;

            // compute the sum of the squared ratings, then computes the square root of the sum
            // the absence of value is related to a rating equal to zero
            double dLocal = 0;
            foreach (Item i in u.Items)
            {
                dLocal = u.GetRating(i);
                dResult += dLocal * dLocal;
            }

            // the denominator is the square root of the sum of the squared ratings
            return Math.Sqrt(dResult);
        }

        /// <summary>
        /// Computes the numerator of the cosine similarity which is defined as
        ///
        ///      /  ___   ________
        ///     / \/ p1  + \/ p1       p(u1,i) * p(u2,i)
        ///    /
        ///   /
        ///
        /// </summary>
        /// <param name="u1">the first user you're interested in</param>
        /// <param name="u2">the second user you're interested in</param>
        /// <returns>the cosine similarity between u1 and u2</returns>
        public override double ComputeSimilarity(User u1, User u2)
        {
            // the similarity between the two users
            double dResult = 0;

            // intermediate variables used to compute the numerator
            double ud1v = 0;
            double ud2v = 0;

            double dDenominator1 = computeDenominator(u1);
            double dDenominator2 = computeDenominator(u2);

            foreach (Item i in u1.Items)
            {
                ud1v = u1.GetRating(i);
                ud2v = u2.GetRating(i);

                dResult += ud1v * ud2v;
            }

            if (dResult <= 0) return 0;

            return dResult / (dDenominator1 * dDenominator2);
        }

        // caches for faster Neighborhood-computation. 
        private static Dictionary<User, Dictionary<User, double>> m_dNeighborhood = new Dictionary<User, Dictionary<User, double>>();

        /// <summary>
        /// Computes the neighborhood of the user in input.
        /// NOTE: the neighborhood has also the similarity values for each entry of the neighborhood
        /// </summary>
        /// <param name="u">the user for which we want to compute the neighborhood</param>
        public override Dictionary<User, double> GetNeighborhood(User u)
        {
            // If the neighborhood has not been computed, computes it. Then, the function returns the neighborhood
            if (!m_dNeighborhood.ContainsKey(u))
            {
                // First, get all neighbors that have rated at least one common item -----------------------------
                Dictionary<User, double> similarities = new Dictionary<User, double>();
                foreach (Item i in u.Items)
                {
                    foreach (User n in i.Users)
                    {
                        // exclude the user itself from its neighborhood
                        if (n != u && !similarities.ContainsKey(n))
                        {
                            similarities[n] = this.ComputeSimilarity(u, n);
                        }
                    }
                }
                // now cache the result
                // sort the result in decreasing order with respect to the user ID
                m_dNeighborhood[u] = new Dictionary<User, double>();	// init the dictionary in the cache...
                foreach (KeyValuePair<User, double> kvp in similarities.OrderByDescending(x => x.Value))
                {
                    // ..and copy over all associations
                    m_dNeighborhood[u][kvp.Key] = kvp.Value;
                }
            }

            // return the neighborhood (from the cache now)
            return m_dNeighborhood[u];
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
