using System.Collections.Generic;

namespace RecommenderSystem.Infrastructure
{
    /// <summary>
    /// Defines a generic collection of users and items that have an associated ratings dataset.
    /// </summary>
    /// <typeparam name="R">The rating datatype</typeparam>
    public abstract class Dataset<R>
    {
        /// <summary>
        /// Lookup by ID. In StandardDataset an unknown ID throws KeyNotFoundException.
        /// </summary>
        public abstract User<R> getUser(string sUID);
        public abstract User<R> pickRandomUser();
        public abstract Item<R> getItem(string sIID);
        public abstract R getRating(string sUID, string sIID);

        /// <summary>
        /// Maps each distinct rating value to the number of times the user gave it.
        /// </summary>
        public abstract Dictionary<R, int> getRatingHistogram(string sUID);

        /// <summary>
        /// Adds new rating by user u for item i
        /// </summary>
        /// <param name="sUID">User ID</param>
        /// <param name="sIID">Item ID</param>
        /// <param name="r">Rating</param>
        public abstract void addUserItemRating(string sUID, string sIID, R r);

        /// <summary>
        /// Gives a user with no ratings, used as a blank starting point.
        /// </summary>
        public abstract User<R> createEmptyUser();

        /// <summary>
        /// Returns enumerator of all dataset users.
        /// </summary>
        public abstract IEnumerable<User<R>> Users { get; }

        /// <summary>
        /// Returns enumerator of all dataset items.
        /// </summary>
        public abstract IEnumerable<Item<R>> Items { get; }

        /// <summary>
        /// Item-pair statistics over the whole dataset.
        /// </summary>
        public abstract ItemItemStatistics ItemItemStatistics { get; }
    }
}
