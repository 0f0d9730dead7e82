/*
 * Holds implicit user-item observations in two ID-keyed maps whose BinaryUser and BinaryItem
 * objects are linked both ways, so each user lists its items and each item lists its users.
 * Observations arrive through AddUserItemObservation, either one at a time or by copying every
 * user-item pair of a Dataset. Split deals them into two new datasets for training and testing.
 * Item-item statistics are built on the first read of ItemItemStatistics and then cached, so
 * observations added after that read are not reflected in them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Infrastructure
{
    public class BinaryDataset
    {
        private Dictionary<string, BinaryUser> m_dUsers;
        private Dictionary<string, BinaryItem> m_dItems;

        /// <summary>
        /// Counts every AddUserItemObservation call, so a repeated pair is counted again; Split
        /// sizes its test set from this count.
        /// </summary>
        private int m_cObservations;

        /// <summary>
        /// Set from the constructor argument; the parameterless and Dataset constructors pass true.
        /// </summary>
        public bool Sparse { get; private set; }

        public BinaryDataset(bool bSparse)
        {
            Sparse = bSparse;
            m_dUsers = new Dictionary<string, BinaryUser>();
            m_dItems = new Dictionary<string, BinaryItem>();
            m_cObservations = 0;
            m_iiStatistics = null;
        }

        private ItemItemStatistics m_iiStatistics;
        public ItemItemStatistics ItemItemStatistics
        {
            get
            {
                // Built on first read from the current users and items, and kept from then on.
                if (m_iiStatistics == null) m_iiStatistics = new ItemItemStatistics(this);
                return m_iiStatistics;
            }
        }

        public BinaryDataset() : this(true) { }


        public BinaryDataset(Dataset ds) : this(true)
        {
            foreach (User u in ds.Users)
            {
                foreach (Item i in u.Items)
                    AddUserItemObservation(u.ID, i.ID);
            }
        }

        public BinaryUser GetUser(string sUID)
        {
            // An unknown ID yields a new, empty user that is not added to the dataset.
            if (m_dUsers.ContainsKey(sUID)) return m_dUsers[sUID];
            else return new BinaryUser(sUID);
        }

        public BinaryItem GetItem(string sIID)
        {
            // Throws KeyNotFoundException for an unknown item ID, unlike GetUser.
            return m_dItems[sIID];
        }

        public void AddUserItemObservation(string sUserId, string sItemId)
        {
            m_cObservations++;
            // Users and items are created on first mention; a repeated pair links the item to the
            // user and the user to the item a second time.
            if (!m_dUsers.ContainsKey(sUserId)) m_dUsers[sUserId] = new BinaryUser(sUserId);
            if (!m_dItems.ContainsKey(sItemId)) m_dItems[sItemId] = new BinaryItem(sItemId);

            BinaryUser u = m_dUsers[sUserId];
            BinaryItem i = m_dItems[sItemId];

            u.AddItem(i);
            i.AddUser(u);
        }

        public void AddUserItemObservation(string sUserId, string sItemId, DateTime dt)
        {
            m_cObservations++;
            if (!m_dUsers.ContainsKey(sUserId)) m_dUsers[sUserId] = new BinaryUser(sUserId);
            if (!m_dItems.ContainsKey(sItemId)) m_dItems[sItemId] = new BinaryItem(sItemId);

            BinaryUser u = m_dUsers[sUserId];
            BinaryItem i = m_dItems[sItemId];

            // Only this timed overload fills the user's time-ordered history; the item-to-user
            // link is the same as in the untimed overload.
            u.AddItem(i, dt);
            i.AddUser(u);
        }


        public IEnumerable<BinaryUser> Users
        {
            get
            {
                foreach (BinaryUser u in m_dUsers.Values)
                    yield return u;
            }
        }

        public IEnumerable<BinaryItem> Items
        {
            get
            {
                foreach (BinaryItem i in m_dItems.Values)
                    yield return i;
            }
        }

        public BinaryUser PickRandomUser()
        {
            // Picks by position among the dictionary's values; on an empty dataset ElementAt
            // throws.
            return m_dUsers.Values.ElementAt(RandomGenerator.nextInt(m_dUsers.Count));
        }

        public User CreateEmptyUser() { return new User(""); }


        public void Split(double dTrainSetSize, out BinaryDataset dTrainSet, out BinaryDataset dTestSet)
        {
            dTrainSet = new BinaryDataset();
            dTestSet = new BinaryDataset();

            // Target number of test observations, truncated: 10 observations with dTrainSetSize
            // 0.75 give (int)2.5 = 2.
            int cRatingsInTestSet = (int)(m_cObservations * (1.0 - dTrainSetSize));

            // Users are visited in shuffled order, so which users feed the test set changes from
            // call to call.
            foreach (BinaryUser u in Permute(this.Users))
            {
                // The budget is checked only before each user, so all of a user's items are dealt
                // even if the budget runs out partway, and the test set can exceed the target.
                if (cRatingsInTestSet > 0)
                {
                    // A per-user threshold: each item goes to training with probability dWhere, so
                    // one user may land almost entirely in either set.
                    double dWhere = RandomGenerator.nextDouble();
                    foreach (BinaryItem i in u.Items)
                    {
                        if (RandomGenerator.nextDouble() < dWhere)
                        {
                            dTrainSet.AddUserItemObservation(u.ID, i.ID);
                        }
                        else
                        {
                            dTestSet.AddUserItemObservation(u.ID, i.ID);
                            cRatingsInTestSet--;
                        }
                    }
                }
                else
                {
                    foreach (BinaryItem i in u.Items)
                        dTrainSet.AddUserItemObservation(u.ID, i.ID);

                }
            }
        }

        /// <summary>
        /// Copies the users, then swaps Count randomly chosen pairs, which may pick the same slot
        /// twice, to produce the shuffled order.
        /// </summary>
        private List<BinaryUser> Permute(IEnumerable<BinaryUser> lUsers)
        {
            List<BinaryUser> l = new List<BinaryUser>();
            foreach (BinaryUser u in lUsers)
                l.Add(u);

            for (int i = 0; i < l.Count; i++)
            {
                int r1 = RandomGenerator.nextInt(l.Count);
                int r2 = RandomGenerator.nextInt(l.Count);

                BinaryUser ir = l[r1];
                l[r1] = l[r2];
                l[r2] = ir;
            }

            return l;
        }

        public double Observations { get { return m_cObservations; } }

    }
}
