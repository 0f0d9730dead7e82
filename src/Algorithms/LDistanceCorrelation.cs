namespace RecommenderSystem.Algorithms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::RecommenderSystem.Infrastructure;

    /// <summary>
    /// Computing the L-distance correlation of two users,
    /// with the largest L.
    /// 
    /// This implementaion assumes users are independent identically
    /// distributed random variables.
    /// </summary>
    public class LDistanceCorrelation : SimilarityMetric
    {
        /// <summary>
        /// Dictionary for each user with ordered 
        /// list of his neighbors in terms similarity.
        /// 
        /// Cache each user with his most similar users.
        /// </summary>
        private Dictionary<User, Dictionary<User, double>> m_dNeighborhood =
            new Dictionary<User, Dictionary<User, double>>();

        /// <summary>
        /// L of distance correlation.
        /// </summary>
        public int L { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="iL">Minkowski L</param>
        public LDistanceCorrelation(int iL)
        {
            L = iL;
        }

        /// <summary>
        /// Constructor for similarity - L2 distance.
        /// </summary>
        public LDistanceCorrelation()
        {
            L = 2;
        }

        public override string Name
        {
            get
            {
                return "L" + L + "Distance";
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
            double score = 0;
            double ratingU1 = 0;
            double ratingU2 = 0;

            int cCoRatedItems = 0;

            // Filter co rated items.
            foreach (Item item in u1.Items)
            {
                ratingU1 = u1.GetRating(item);
                ratingU2 = u2.GetRating(item);
                if (ratingU2 > 0)
                {
                    score += Math.Pow(Math.Abs(ratingU1 - u1.GetMeanRating() - (ratingU2 - u2.GetMeanRating())), L);
                    cCoRatedItems++;
                }
            }

            // Returning the similarity value: 1 for equal users, nearer 0 the farther apart they are.
            if (cCoRatedItems >= 5)
                return 1.0 / (1.0 + Math.Pow(score, 1.0 / L));
            return 0;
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
            if (!m_dNeighborhood.ContainsKey(u))
            {
                // Computing similarities for all neighbors.
                Dictionary<User, double> dSimilarities = new Dictionary<User, double>();
                foreach (Item i in u.Items)
                {
                    foreach (User uN in i.Users)
                    {
                        if (uN != u)
                        {
                            if (!dSimilarities.ContainsKey(uN))
                            {
                                dSimilarities[uN] = ComputeSimilarity(u, uN);
                            }
                        }
                    }
                }

                // Caching.
                m_dNeighborhood[u] = new Dictionary<User, double>();
                foreach (KeyValuePair<User, double> kvp in
                    dSimilarities.OrderByDescending(x => x.Value))
                {
                    m_dNeighborhood[u][kvp.Key] = kvp.Value;
                }
            }

            return m_dNeighborhood[u];
        }

        /// <summary>
        /// Computing the similarity of two users.
        /// </summary>
        /// <param name="u1">User 1</param>
        /// <param name="u2">User 2</param>
        /// <returns>Similarity value or correlation.</returns>
        public override double ComputeSimilarity(BinaryUser u1, BinaryUser u2)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Computing the similarity of neighbors.
        /// Returning for each user, an ordered list of
        /// users following their similarity to U.
        /// </summary>
        /// <param name="u">User</param>
        /// <returns>Neighborhood.</returns>
        public override Dictionary<BinaryUser, double> GetNeighborhood(BinaryUser u)
        {
            throw new NotSupportedException();
        }
    }
}
