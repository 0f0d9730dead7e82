/*
 * Turns any PredictionAlgorithm into a recommender: it predicts a rating for every dataset item
 * the user does not have and returns the items with the highest predictions. recommend takes a
 * User object, while recommend2 first looks the user up by ID. Both make one PredictRating call
 * per candidate item, so the cost grows with the item count times the predictor's own cost. The
 * recommender reports the predictor's name as its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class PredictionBasedRecommendation : RecommendationAlgorithm
    {
        private PredictionAlgorithm m_aPrediction;
        private Dataset m_dsDataset;

        public override String Name
        {
            get { return m_aPrediction.Name; }
        }

        public PredictionBasedRecommendation(Dataset ds, PredictionAlgorithm aPrediction)
        {
            m_aPrediction = aPrediction;
            m_dsDataset = ds;
        }

        /// <summary>
        /// Skips owned items, sorts the rest by predicted rating, highest first, and takes them
        /// until cRecommendations is reached; with fewer candidates, all of them are returned.
        /// </summary>
        public List<Item> recommend(User u, int cRecommendations)
        {
            // exists is a List, so each Contains check scans the user's items linearly.
            List<Item> exists = new List<Item>();
            List<Item> recommendations = new List<Item>();

            foreach (Item item in u.Items)
                exists.Add(item);

            double dCurrentEntry = 0.0;
            Dictionary<Item, double> kv = new Dictionary<Item, double>();
            foreach (Item i in m_dsDataset.Items)
            {
                if (!exists.Contains(i))
                {
                    dCurrentEntry = m_aPrediction.PredictRating(u, i);

                    kv[i] = dCurrentEntry;
                }
            }

            foreach (var kv_sorted in kv.OrderByDescending(x => x.Value))
            {
                recommendations.Add(kv_sorted.Key);
                if (recommendations.Count == cRecommendations)

                    break;
            }

            return recommendations;
        }

        /// <summary>
        /// Same as recommend, after resolving sUID with GetUser.
        /// </summary>
        public List<Item> recommend2(String sUID, int cRecommendations)
        {
            User u = this.m_dsDataset.GetUser(sUID);
            List<Item> exists = new List<Item>();
            List<Item> recommendations = new List<Item>();

            foreach (Item item in u.Items)
                exists.Add(item);

            double dCurrentEntry = 0.0;
            Dictionary<Item, double> kv = new Dictionary<Item, double>();
            foreach (Item i in m_dsDataset.Items)
            {
                if (!exists.Contains(i))
                {
                    dCurrentEntry = m_aPrediction.PredictRating(u, i);

                    kv[i] = dCurrentEntry;
                }
            }

            foreach (var kv_sorted in kv.OrderByDescending(x => x.Value))
            {
                recommendations.Add(kv_sorted.Key);
                if (recommendations.Count == cRecommendations)

                    break;
            }

            return recommendations;
        }

        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            throw new NotImplementedException();
        }

        public override List<BinaryItem> recommend(String sUID, int cRecommendations)
        {
            throw new NotImplementedException();
        }
    }
}
