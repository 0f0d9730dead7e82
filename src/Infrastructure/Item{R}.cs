using System;
using System.Collections.Generic;

namespace RecommenderSystem.Infrastructure
{
    /// <summary>
    /// A generic item abstract class.
    /// </summary>
    /// <typeparam name="R">
    /// <para>Type of rating value that each item contains, e.g. Double or Boolean.</para>
    /// </typeparam>
    public abstract class Item<R> : Identifiable
    {
        /// <summary>
        /// The ID is passed unchanged to Identifiable. Subclasses keep their own rating storage;
        /// this base holds no ratings of its own.
        /// </summary>
        public Item(String sID) : base(sID) { }
        
        /// <summary>
        /// Gets value of item property sProperty.
        /// </summary>
        /// <param name="sProperty">Name of item property</param>
        /// <returns>value of item property sProperty</returns>
        public abstract String valueOf(String sProperty);
        
        /// <summary>
        /// Gets this item's rating by user u.
        /// </summary>
        /// <param name="u">user to get rating for</param>
        /// <returns>this item's rating by user u</returns>
        public abstract R getRating(User<R> u);

        /// <summary>
        /// Assigns a rating by user u.
        /// </summary>
        /// <param name="u">user to rate this item</param>
        /// <param name="r">rating given by user u</param>
        public abstract void addUserRating(User<R> u, R r);

        /// <summary>
        /// Returns enumerator of all of this item's users.
        /// </summary>
        public abstract IEnumerable<User<R>> Users { get; }
    }
}
