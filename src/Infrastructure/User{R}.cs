using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Infrastructure
{
    /// <summary>
    /// A generic user abstract class.
    /// </summary>
    /// <typeparam name="R">
    /// <para>Type of item ratingvalue that each user contains, e.g. Double or Boolean.</para>
    /// </typeparam>
    public abstract class User<R> : Identifiable
    {
        /// <summary>
        /// The ID is passed unchanged to Identifiable.
        /// </summary>
        public User(String sID) : base(sID) {}

        /// <summary>
        /// Gets value of user property sProperty.
        /// </summary>
        /// <param name="sProperty">Name of user property</param>
        /// <returns>value of user property sProperty</returns>
        public abstract String valueOf(String sProperty);

        /// <summary>
        /// Gets this user's rating for item i.
        /// </summary>
        /// <param name="i">item to get rating for</param>
        /// <returns>user's rating for item i</returns>
        public abstract R getRating(Item<R> i);

        /// <summary>
        /// Assigns a rating to item i.
        /// </summary>
        /// <param name="i">item to rate</param>
        /// <param name="r">rating to assign</param>
        public abstract void addItemRating(Item<R> i, R r);

        /// <summary>
        /// Returns enumerator of all items this user has rated.
        /// </summary>
        public abstract IEnumerable<Item<R>> Items { get; }

        /// <summary>
        /// Returns mean rating.
        /// </summary>
        public abstract R getMeanRating();

        /// <summary>
        /// Picks a random item rated by this user.
        /// This function is useful for performing an all-but-one evaluation in which on item is randomly held back
        /// for testing and doesn't participate in the recommendation process.
        /// </summary>
        /// <returns>random item rated by this user</returns>
        public abstract Item<R> pickRandomItem();

        /// <summary>
        /// Splits this user into two users for cross validation. One contains all the items from the
        /// original user except the ones randomly removed. The removed ones are stored in the provided
        /// dictionary. This function shouldn't modify the original user, should return a copy.
        /// </summary>
        /// <param name="cHiddenItems">Number of items to be removed from the new user</param>
        /// <param name="dHiddenItems">Structure that gets filled with the randomly held back ratings</param>
        public abstract User<R> split(int cHiddenItems, Dictionary<Item<R>, R> dHiddenItems);
    }
}
