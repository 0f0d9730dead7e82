/*
 * Holds two user-neighborhood algorithms built on a SimilarityMetric. NeighborhoodBasedPrediction
 * predicts a rating as the similarity-weighted mean of other raters' ratings, falling back to the
 * user's mean rating. It can also split similarity across the rating values given.
 * NeighborhoodBasedRecommendation works on binary data. It takes the metric's neighborhood for a
 * user into a queue capped at 20, caches that queue per user, and scores items by the summed
 * similarity of the neighbors holding them. It then returns unseen items from the highest score
 * down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class NeighborhoodBasedPrediction : PredictionAlgorithm
    {
        Dataset m_dsDataset;
        SimilarityMetric m_smSimilarity;

        public NeighborhoodBasedPrediction(Dataset ds, SimilarityMetric smSimilarity)
        {
            m_dsDataset = ds;
            m_smSimilarity = smSimilarity;
        }

        public override string Name
        {
            get
            {
                return m_smSimilarity.Name;
            }
        }

        //method returns predicted rating
        public override double PredictRating(User u, Item i)
        {
            double cSimilarity = 0;
            double cSumOfWeights = 0;
            double cWeightedSum = 0;
            double cRating = 0;
            int cNeigbhorsWithRating = 0;
            // Only users who have rated this item can contribute to its prediction.
            foreach(User uOther in i.Users)
            {
                if (u == uOther) continue; // don't consider the user herself
                cSimilarity = m_smSimilarity.ComputeSimilarity(u, uOther);

                // Neighbors with a similarity of 0.20 or less are ignored entirely, so every
                // weight in the sum is positive.
                if (cSimilarity > 0.20)
                {
                    cRating = uOther.GetRating(i);
                    cSumOfWeights += cSimilarity;
                    cWeightedSum += cRating * cSimilarity;
                    cNeigbhorsWithRating++;
                }
            }
            double cPrediction = 0;
            
            // At least six qualifying neighbors are needed. For example, six at similarity 0.5,
            // three rating 4 and three rating 2, give 9/3 = 3. Because every weight exceeds 0.20,
            // the divisor is never zero here.
            if(cNeigbhorsWithRating > 5)
                cPrediction = cWeightedSum / (cSumOfWeights);
            else
                cPrediction = u.GetMeanRating();

            // if binary rating return the user most like item otherwise return rating
            if(i.IsBinary)
            {
                // Exactly 0.5 rounds down to 0.
                if (cPrediction > 0.5) cPrediction = 1; else cPrediction = 0;
            }

            return cPrediction;
        }

        // Method returns the similarity-weighted share of each rating value
        public override Dictionary<double, double> PredictAllRatings(User u, Item i)
        {
            Dictionary<double, double> dPrediction = new Dictionary<double, double>();
            double cSimilarity = 0;            
            double cRating = 0;            
            double cSumRating = 0;
            foreach (User uOther in i.Users)
            {
                if (u == uOther) continue; // don't consider the user herself
                // No threshold is used here: every other rater counts with its raw similarity, so
                // a negative similarity lowers its rating value's share.
                cSimilarity = m_smSimilarity.ComputeSimilarity(u, uOther);
                cRating = uOther.GetRating(i);
                if (!dPrediction.ContainsKey(cRating))
                    dPrediction[cRating] = 0;
                dPrediction[cRating] += cSimilarity;
                cSumRating += cSimilarity;                
            }

            // with no similar rater at all, every share stays 0
            List<double> setKeys = new List<double>(dPrediction.Keys);
            // Shares are similarity over total similarity. For example, 0.6 on rating 5 and 0.2 on
            // rating 3 give 0.75 and 0.25.
            if (cSumRating != 0)
                foreach (var value in setKeys)
                    dPrediction[value] /= cSumRating;

            return dPrediction;
        }
    }


    public class NeighborhoodBasedRecommendation : RecommendationAlgorithm
    {
        BinaryDataset m_dsDataset;
        SimilarityMetric m_smSimilarity;
        /// <summary>
        /// Neighbor queues are cached per user for the object's lifetime; nothing shown here
        /// removes entries.
        /// </summary>
        Dictionary<BinaryUser, LimitedPriorityQueue<BinaryUser>> m_qNeighbors;
        /// <summary>
        /// Capacity passed to each LimitedPriorityQueue.
        /// </summary>
        int m_cNeighborhood = 20;
        
        public NeighborhoodBasedRecommendation(BinaryDataset ds, SimilarityMetric smSimilarity)
        {
            m_dsDataset = ds;
            m_smSimilarity = smSimilarity;
            m_qNeighbors = new Dictionary<BinaryUser, LimitedPriorityQueue<BinaryUser>>();
        }

        public override string Name
        {
            get
            {
                return "NN" + m_smSimilarity.Name;
            }
        }

        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            BinaryUser u = m_dsDataset.GetUser(sUID);
            // Resolves the ID and delegates to the BinaryUser overload, sharing its cache.
            return recommend(u, cRecommendations);
        }

        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            double cSimilarity = 0;
            LimitedPriorityQueue<BinaryUser> qNeighbors = null;
            List<BinaryItem> lRecommendations = new List<BinaryItem>();
            Dictionary<BinaryItem, double> dItemRecommendScore = new Dictionary<BinaryItem, double>();
            
            if (m_qNeighbors.ContainsKey(u)) qNeighbors = m_qNeighbors[u];
            else
            {
                Dictionary<BinaryUser, double> dSimilarUsers = m_smSimilarity.GetNeighborhood(u);

                qNeighbors = new LimitedPriorityQueue<BinaryUser>(m_cNeighborhood);
                // The queue is stored before it is filled. It is the same object, so the additions
                // below are visible through the cache.
                m_qNeighbors[u] = qNeighbors;

                foreach(var kp in dSimilarUsers)
                {
                    qNeighbors.add(kp.Key, kp.Value);
                }
            }

            // This runs on every call, cached queues included, whenever the metric asks for it.
            if (m_smSimilarity.RequiresNormalization)
                qNeighbors.Normalize();

            foreach (var uNeighbor in qNeighbors)
            {
                // The queue's indexer gives the weight stored for this neighbor, which becomes the
                // vote each of the neighbor's items receives.
                cSimilarity = qNeighbors[uNeighbor];

                foreach(var item in uNeighbor.Items)
                {
                    if (!dItemRecommendScore.ContainsKey(item)) dItemRecommendScore[item] = 0;
                    // An item's score is the sum of the similarities of the neighbors holding it.
                    // For example, two neighbors at 0.8 and 0.5 both holding X give 1.3.
                    dItemRecommendScore[item] += cSimilarity;
                }
            }

            // return the items that user hasn't seen before as estimated by recommend score
            foreach(var kp in dItemRecommendScore.OrderByDescending(x=>x.Value))
            {
                if (!u.Items.Contains(kp.Key)) // only not previously seen items
                    lRecommendations.Add(kp.Key);

                // The check runs after each candidate, so the method returns as soon as enough
                // unseen items are collected.
                if (lRecommendations.Count == cRecommendations)
                    return lRecommendations;
            }
            
            return lRecommendations;
        }
    }
}
