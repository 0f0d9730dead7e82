using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    /// <summary>
    /// <para>Abstract class that defines some methods for rating prediction.</para>
    /// <para>It can be used either for non-personalized rating predictions or as a base class for
    /// actual rating prediction algorithms, such as Correlation-Based, Item-Item</para>
    /// </summary>
    /// <typeparam name="R">Rating value type</typeparam>
    public abstract class PredictionAlgorithm<R>
    {
        /// <summary>
        /// predictRating returns a single rating estimate. predictAllRatings maps each candidate
        /// rating value to a score for user u and item i.
        /// </summary>
        public abstract R predictRating(User<R> u, Item<R> i);
        public abstract Dictionary<R, double> predictAllRatings(User<R> u, Item<R> i);

        public virtual string Name { get { return "N/A"; } }
    }
}
