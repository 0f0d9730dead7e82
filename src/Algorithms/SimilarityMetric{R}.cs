using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    /// <summary>
    /// Abstract class that defines methods for computing a similarity metric between different users.
    /// </summary>
    /// <typeparam name="R">Rating value type</typeparam>
    public abstract class SimilarityMetric<R>
    {
        /// <summary>
        /// Computes a similarity score between users u1 and u2.
        /// </summary>
        /// <param name="u1">User 1</param>
        /// <param name="u2">User 2</param>
        /// <returns>a similarity score between users u1 and u2</returns>
        public abstract double computeSimilarity(User<R> u1, User<R> u2);
        
        /// <summary>
        /// Display name, with "N/A" unless a subclass overrides it.
        /// </summary>
        public virtual string Name { get { return "N/A"; } }
    }
}
