using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class DefaultVoting : SimilarityMetric
    {
        /// <summary>
        /// Get the metric name
        /// </summary>
        public override string Name
        {
            get { return "DefaultVoting"; }
        }

        public override double ComputeSimilarity(User u1, User u2)
        {
            // the similarity between the two users
            double dResult = 0;
            double dResultTemp = 0;
            double dResultTemp2 = 0;

            // intermediate variables used to compute the numerator
            double ud1v = 0;
            double ud2v = 0;

            double u1mean;
            double u2mean;
            u1mean = u1.GetMeanRating();
            u2mean = u2.GetMeanRating();

            // number of co-voted items
            int count = 0;

            foreach (Item i in u1.Items)
            {
                ud1v = u1.GetRating(i);
                ud2v = u2.GetRating(i);
                if (ud2v == 0)
                    ud2v = u2mean;
                else
                    count++;

                dResult += (ud1v - u1mean) * (ud2v - u2mean);
                dResultTemp += (ud1v - u1mean)*(ud1v - u1mean);
                dResultTemp2 += (ud2v - u2mean) * (ud2v - u2mean);
            }
            foreach (Item i in u2.Items)
            {
                ud1v = u1.GetRating(i);
                ud2v = u2.GetRating(i);
                if (ud1v == 0)
                {
                    dResultTemp2 += (ud2v - u2mean) * (ud2v - u2mean);
                }
            }

            // cannot compute similarity without a correlation
            if (dResult == 0)
                return 0;

            return dResult / (Math.Sqrt(dResultTemp) * Math.Sqrt(dResultTemp2));
        }


        // caches for faster Neighborhood-computation. 
        private static Dictionary<User, Dictionary<User, double>> m_dNeighborhood = new Dictionary<User, Dictionary<User, double>>();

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
