/*
 * Holds a user-item rating matrix as two dictionaries of User and Item objects, with each rating
 * stored on both the user and the item so it can be reached from either side. AddUserItemRating is
 * the path that fills both maps, widens the running minimum and maximum rating, and counts
 * ratings. Split shuffles the users and copies each user's ratings into a new training Dataset or
 * a new test Dataset through that same AddUserItemRating call. Item-item statistics are built from
 * this dataset on first access and reused after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Infrastructure
{
   public class Dataset
    {
        #region fields
        
        private Dictionary<string, User> m_dUsers;
        
        private Dictionary<string, Item> m_dItems;
        
        private double m_dMinRating;
        
        private double m_dMaxRating;
        
        private ItemItemStatistics m_iiStatistics;
        
        /// <summary>
        /// Counts calls to AddUserItemRating rather than distinct pairs, so rating the same
        /// user-item pair twice adds two to the count even though only the later rating is kept.
        /// </summary>
        public int RatingsCount { get; private set; }
        
        #endregion

        #region constructors
        
        public Dataset()
        {
            m_dUsers = new Dictionary<string, User>();
            m_dItems = new Dictionary<string, Item>();
            // The infinities let the first rating replace both bounds, so a dataset with no
            // ratings reports a minimum of +infinity and a maximum of -infinity.
            m_dMinRating = Double.PositiveInfinity;
            m_dMaxRating = Double.NegativeInfinity;
            m_iiStatistics = null;
            RatingsCount = 0;
        }
        
        #endregion

        #region Public methods
        
        /// <summary>
        /// An unknown ID gives a fresh User with no ratings that is not added to the dataset,
        /// whereas GetItem returns null for an unknown ID.
        /// </summary>
        public User GetUser(string sUID)
        {
            if (m_dUsers.ContainsKey(sUID))
                return m_dUsers[sUID];
            else
                return new User(sUID);
        }
        
        public Item GetItem(string sIID)
        {
            if (m_dItems.ContainsKey(sIID))
                return m_dItems[sIID];
            else
                return null;
        }
        
        /// <summary>
        /// Throws KeyNotFoundException if either ID is unknown; if both are known but this user
        /// never rated the item, User.GetRating returns 0.
        /// </summary>
        public double GetRating(string sUID, string sIID)
        {
            return m_dUsers[sUID].GetRating(m_dItems[sIID]);
        }
        public IEnumerable<User> Users
        {
            get
            {
                foreach (var u in m_dUsers.Values)
                    yield return u;
             }
        }
        public IEnumerable<Item> Items
        {
            get
            {
                foreach (var i in m_dItems.Values)
                    yield return i;
            }
        }
        /// <summary>
        /// Creates the user and the item the first time their IDs appear, then records the rating
        /// on both objects so the two maps stay mirrored.
        /// </summary>
        public void AddUserItemRating(string sUID, string sIID, double r)
        {
            if (!m_dUsers.ContainsKey(sUID))
                m_dUsers[sUID] = new User(sUID);
            
            var u = m_dUsers[sUID];

            if (!m_dItems.ContainsKey(sIID))
                m_dItems[sIID] = new Item(sIID);
            
            var i = m_dItems[sIID];

           u.AddItemRating(i, r);
           i.addUserRating(u, r);

            // The bounds only ever widen; replacing an existing rating does not shrink them.
            if (r > m_dMaxRating) m_dMaxRating = r;
            if (r < m_dMinRating) m_dMinRating = r;    



            RatingsCount += 1;
        }
        
      
        
        public User PickRandomUser()
        {
            // ElementAt walks the dictionary values up to the chosen position, so the cost grows
            // with the number of users.
            return m_dUsers.Values.ElementAt<User>(RandomGenerator.nextInt(m_dUsers.Count));


        }
        
        public Dictionary<double, int> GetRatingHistogram(string sUID)
        {
            // Because GetUser is used, an unknown ID yields an empty histogram instead of
            // throwing; ratings 4, 4 and 5 give {4: 2, 5: 1}.
            var u = GetUser(sUID);
            
            var dStats = new Dictionary<double, int>();
            double r;

            

            foreach (var i in u.Items)
            {
                r = u.GetRating(i);
                if (!dStats.ContainsKey(r)) dStats[r] = 0;
                dStats[r]++;
            }
            return dStats;
        }
        
        public double GetMaxRating()
        {
            return m_dMaxRating;
        }
        
        public double GetMinRating()
        {
            return m_dMinRating;
        }
        
        public User CreateEmptyUser()
        {
            return new User("");
        }
        
        /// <summary>
        /// Built on first read and kept in the field; later reads return the same instance.
        /// </summary>
        public ItemItemStatistics ItemItemStatistics
        {
            get
            {
                if (m_iiStatistics == null)
                    m_iiStatistics = new ItemItemStatistics(this);
                return m_iiStatistics;
            }
        }
        
        public virtual void Split(double dTrainSetSize, out Dataset dTrainSet, out Dataset dTestSet)
        {
            // With 1000 ratings and dTrainSetSize 0.8 the test target is (int)(1000 * 0.2) = 200,
            // and the cast truncates any fraction.
            dTrainSet = new Dataset();
            dTestSet = new Dataset();
            
            // Choose number of ratings for the test set
            var cTestRatingsLeft = (int)(RatingsCount * (1-dTrainSetSize));
            int iter=0;

          
            foreach (var u in Permute(this.Users))
            {
                // The budget is checked only once per user, so the last user processed can push
                // the test count past the target; after the budget runs out, each remaining user
                // goes wholly to training.
                if (cTestRatingsLeft > 0)
                {                   
                    // Drawn once per user, this is the chance that each rating after the first
                    // goes to training, so some users keep almost all of their ratings in training
                    // and others lose most of them to test.
                    double trainingFactor = RandomGenerator.nextDouble();
                    iter = 0;
                      foreach (var i in u.Items)
                      {
                        // The first item of every processed user always goes to training, so any
                        // user who appears in the test set also appears in the training set.
                        if(iter == 0 || RandomGenerator.nextDouble() < trainingFactor)
                        {
                            dTrainSet.AddUserItemRating(u.ID, i.ID, u.GetRating(i));
                        }
                        else
                        {
                            dTestSet.AddUserItemRating(u.ID, i.ID, u.GetRating(i));
                            cTestRatingsLeft--;
                        }
                        iter++;
                    }
                }
                else // move everything to training set
                {
                    foreach (var i in u.Items)
                        dTrainSet.AddUserItemRating(u.ID, i.ID, u.GetRating(i));
                }
            }
        }
        
        /// <summary>
        /// Copies the users into a new list and then performs Count swaps of two random positions,
        /// which may be the same position; the source enumeration is left untouched.
        /// </summary>
        public List<User> Permute(IEnumerable<User> lUsers)
        {
            // A sloppy implementation of permutation, but it doesn't
            // matter here
            var l = new List<User>();
            foreach (var u in lUsers)
                l.Add(u);
            for (int i = 0; i < l.Count; ++i)
            {
                int j = RandomGenerator.nextInt(l.Count);
                int k = RandomGenerator.nextInt(l.Count);
                var tmp = l[j];
                l[j] = l[k];
                l[k] = tmp;
            }
            return l;
        }
        #endregion
    }
}
