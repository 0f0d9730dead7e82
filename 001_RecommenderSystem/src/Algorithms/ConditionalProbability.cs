using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    /// <summary>
    /// A simple item-based algorithm which predicts the conditional probability that 
    /// user u will like item j, given that he likes items i1 to i_n, where i1, ..., i_n
    /// are items he has rated.
    /// The conditional probability that u will like j given that he rated i1 is approximated 
    /// by Prob(u likes i| u rated j). These probabilities are approximated by counts in the
    /// dataset.
    /// This approximation is only valid if dataset is completely available. That means that
    /// if we train our recommender on a trainingset, we have to make sure that all items/users
    /// in the testset are also in the trainingset.
    /// </summary>
    public class ConditionalProbability : RecommendationAlgorithm
    {
        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ds">The dataset whose item/item statistics are used</param>
        public ConditionalProbability(BinaryDataset ds)
        {
            m_iiStatistics = ds.ItemItemStatistics;
            m_cCachedItems = 20;
            m_dItemItemCP = new Dictionary<string, Dictionary<string,double>>();
            m_dsDataset = ds;
            m_cUsers = ds.Users.Count();
            computeCPs();
        }

        private void computeCPs()
        {
            Dictionary<string, Dictionary<string, double>> cps = new Dictionary<string, Dictionary<string, double>>();
            
            int progress = 0;
            Console.WriteLine("Computing conditional probabilities");

			foreach (string itemA in m_iiStatistics.Items) {
				if (!cps.ContainsKey(itemA))
					cps[itemA] = new Dictionary<string, double>();

				foreach (KeyValuePair<string, int> pair in m_iiStatistics.CoCounts(itemA))
				{
					if (pair.Value > 10) {
						cps[itemA][pair.Key] = m_iiStatistics.ProbAGivenB(pair.Key, itemA);
						if (!cps.ContainsKey(pair.Key))
							cps[pair.Key] = new Dictionary<string, double>();
						double t = m_iiStatistics.ProbAGivenB(itemA, pair.Key);
						cps[pair.Key][itemA] = t;
					}
				}
				Console.Write("" + progress + "       ");
				progress++;
			}

			progress = 0;
			foreach(KeyValuePair<string,Dictionary<string,double>> set in cps) {
				m_dItemItemCP[set.Key] = new Dictionary<string, double>();
				foreach (KeyValuePair<string,double> pair in set.Value.OrderByDescending(x => x.Value)) {
					if (m_dItemItemCP[set.Key].Count == m_cCachedItems)
					{
						break;
					}
                    m_dItemItemCP[set.Key][pair.Key] = pair.Value;
				}
				Console.Write(""+progress+"       ");
				progress++;
			}
            Console.Write("");
        }

        #endregion

        #region Fields

        BinaryDataset m_dsDataset;
        int m_cCachedItems;
        int m_cUsers;
        Dictionary<string, Dictionary<string, double>> m_dItemItemCP;
        ItemItemStatistics m_iiStatistics;

        #endregion

        #region Getter/Setter

        public override string Name { get { return "CP"; } }

        #endregion
        
        #region RecommendationAlgorithm

        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            Dictionary<string, double> out_dict= new Dictionary<string, double>();//key: itemID, value: predicted rate
            foreach (BinaryItem i in u.Items){
                if (m_dItemItemCP.ContainsKey(i.ID))
                {
                    foreach (KeyValuePair<string, double> pair in m_dItemItemCP[i.ID])//iterate all the items that are near to i
                    {
                        if (!out_dict.ContainsKey(pair.Key))
                            out_dict[pair.Key] = 0;
                        if (out_dict[pair.Key] < pair.Value)
                            out_dict[pair.Key] = pair.Value;
                    }
                }
            }

            foreach (BinaryItem i in u.Items)
            {
                out_dict.Remove(i.ID);
            }
            List<BinaryItem> result = new List<BinaryItem>();

            foreach (KeyValuePair<string,double> pair in out_dict.OrderByDescending(x => x.Value))
            {
                result.Add(m_dsDataset.GetItem(pair.Key));
                if(result.Count==cRecommendations)
                {
                    break;
                }
            }
            return result;
        }

        #endregion

        #region recommend

        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            BinaryUser u = m_dsDataset.GetUser(sUID);
            return recommend(u, cRecommendations);
        }

        #endregion
    }
}
