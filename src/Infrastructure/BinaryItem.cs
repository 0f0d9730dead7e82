/*
 * Represents an item together with the users who observed it; equality, hashing and the
 * "I"-prefixed text form all come from the ID alone, so two instances with the same ID act as one
 * key.
 */
using System.Collections.Generic;

namespace RecommenderSystem.Infrastructure
{
    public class BinaryItem : Identifiable
    {
        /// <summary>
        /// BinaryDataset appends a user here for each observation, so the same user can appear more
        /// than once.
        /// </summary>
        private List<BinaryUser> m_lUsers;

        public BinaryItem(string sId) : base(sId)
        {
            m_lUsers = new List<BinaryUser>();
        }

        public void AddUser(BinaryUser u)
        {
            m_lUsers.Add(u);
        }

        public IEnumerable<BinaryUser> Users
        {
            get
            {
                return m_lUsers;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is BinaryItem)
                if (((BinaryItem)obj).ID == this.ID)
                    return true;
            return false;
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        public override string ToString()
        {
            return "I" + this.ID;
        }

    }
}
