/*
 * Turns a rating predictor into a top-N recommender. For a user, every dataset item the user has
 * not rated is scored with the predictor's PredictRating, and the items are returned from the
 * highest predicted score down until the requested count is reached. The two public methods do the
 * same work; one takes a User, and the other looks the user up by ID first. The base-class
 * overloads for binary users throw NotImplementedException. Name reports the wrapped predictor's
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class PredictionBasedRecommendation : RecommendationAlgorithm
    {
        PredictionAlgorithm m_aPrediction;
        Dataset m_dsDataset;

        public override string Name
        {
            get
            {
                return m_aPrediction.Name;
            }
        }
        public PredictionBasedRecommendation(Dataset ds, PredictionAlgorithm aPrediction)
        {
            m_aPrediction = aPrediction;
            m_dsDataset = ds;
        }

        public List<Item> recommend(User u, int cRecommendations)
        {
            // The user's own items are copied here so that the scoring loop can skip them with
            // Contains.
            List<Item> seenItems = new List<Item>();
            List<Item> lRecommend = new List<Item>();

            foreach (var i in u.Items)
                seenItems.Add(i);

            double s_ui = 0;
            Dictionary<Item, double> itemScore = new Dictionary<Item, double>();
            foreach(var i in m_dsDataset.Items)
            {
                if (!seenItems.Contains(i))
                {
                    s_ui = m_aPrediction.PredictRating(u, i);
                    // Assignment through the indexer means an item met twice keeps only its last
                    // predicted score.
                    itemScore[i] = s_ui;
                }
            }

            foreach (var kp in itemScore.OrderByDescending(x => x.Value))
            {
                lRecommend.Add(kp.Key);

                // The check runs after each add, so a count of zero or less never matches, and
                // every unseen item is returned.
                if (lRecommend.Count == cRecommendations)
                    break;
            }

            return lRecommend;
        }

        /// <summary>
        /// Same scoring and ranking as recommend(User, int), run on the user that GetUser returns
        /// for the ID.
        /// </summary>
        public List<Item> recommend2(string sUID, int cRecommendations)
        {
            User u = m_dsDataset.GetUser(sUID);
            List<Item> seenItems = new List<Item>();
            List<Item> lRecommend = new List<Item>();

            foreach (var i in u.Items)
                seenItems.Add(i);

            double s_ui = 0;
            Dictionary<Item, double> itemScore = new Dictionary<Item, double>();
            foreach (var i in m_dsDataset.Items)
            {
                if (!seenItems.Contains(i))
                {
                    s_ui = m_aPrediction.PredictRating(u, i);
                    itemScore[i] = s_ui;
                }
            }

            foreach (var kp in itemScore.OrderByDescending(x => x.Value))
            {
                lRecommend.Add(kp.Key);

                if (lRecommend.Count == cRecommendations)
                    break;
            }

            return lRecommend;
        }

        /// <summary>
        /// Binary users are not handled by this adapter; both binary overloads throw.
        /// </summary>
        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            throw new NotImplementedException();
        }

        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            throw new NotImplementedException();
        }
    }
}
