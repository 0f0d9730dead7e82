using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    /// <summary>
    /// Abstract class that defines some methods for item recommendation.
    /// </summary>
    /// <typeparam name="R">Rating value type</typeparam>
    public abstract class RecommendationAlgorithm<R>
    {
        /// <summary>
        /// Returns up to cRecommendations items for user u. Name below defaults to "N/A".
        /// </summary>
        public abstract List<Item<R>> recommend(User<R> u, int cRecommendations);

        public virtual string Name { get { return "N/A"; } }
    }
}
