/*
 * Represents an item identified by ID that records the rating each user gave it, mirroring the
 * user's own map, and is filled by Dataset.AddUserItemRating. Equality and hashing depend only on
 * the ID, so separate Item objects with the same ID act as the same dictionary key.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace RecommenderSystem.Infrastructure
{
   public class Item : Identifiable
    {
        #region fields
        
        // mapping from user objects to ratings (so the rating for items is stored with the item)

        private Dictionary<User, double> m_dUserRatings;
       

        #endregion
        #region properties
        
        public bool IsBinary { get; set; }

        #endregion


        #region constructors
        
        public Item(string sId) : base(sId)
        {
            m_dUserRatings = new Dictionary<User, double>();
        }
       

        #endregion
        #region Public methods


        /// <param name="u">User</param>
        /// <param name="r">Rating</param>
        public void addUserRating(User u, double r)
        {
            
           // A later rating from the same user, matched by user ID, replaces the earlier one.
           m_dUserRatings[u] = r;
           
        }


        public IEnumerable<User> Users
        {
            get
            {
                foreach (var u in m_dUserRatings.Keys)
                    yield return u;
            }
        }



        #endregion

        #region Overriden functions
        
        /// <summary>
        /// Matches GetHashCode, which also uses only the ID, so dictionaries keyed by Item stay
        /// consistent.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is Item)
                if ((obj as Item).ID == this.ID)
                    return true;

            return false;
        }
        
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
        
        public override string ToString()
        {
            // Prefixes the ID with "I", so the ID "42" prints as "I42".
            return "I" + ID;
        }
        #endregion



    }
    
}
