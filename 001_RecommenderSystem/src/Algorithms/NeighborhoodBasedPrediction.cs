/*
 * Predicts a user's rating for an item from the ratings other users gave it, weighted by a
 * pluggable similarity metric. PredictRating returns a single similarity-weighted mean, falling
 * back to the user's own mean when too few similar raters exist, and snaps binary items to 0 or 1.
 * PredictAllRatings instead returns, for each distinct rating value, the share of total similarity
 * held by the raters who gave that value.
 */
using System;
using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class NeighborhoodBasedPrediction : PredictionAlgorithm
    {
        private Dataset m_dsDataset;
        private SimilarityMetric m_smSimilarity;

        public NeighborhoodBasedPrediction(Dataset ds, SimilarityMetric smSimilarity)
        {
            m_dsDataset = ds;
            m_smSimilarity = smSimilarity;
        }

        public override String Name
        {
            // The algorithm reports the metric's name as its own.
            get { return m_smSimilarity.Name; }
        }

        public override double PredictRating(User u, Item i)
        {
            double dSimilarity = 0.0;
            double dNormalization = 0.0;
            double dScore = 0.0;
            double dRating = 0.0;
            int c = 0;

            // for each user that has rated the item
            foreach (User u2 in i.Users)
                if (u != u2)
                {
                    // compute similarity
                    dSimilarity = m_smSimilarity.ComputeSimilarity(u, u2);
                    // Only neighbours with similarity above 0.2 vote; weaker or negative ones are
                    // ignored.
                    if (dSimilarity > 0.2)
                    {
                        // get his rating for this item
                        dRating = u2.GetRating(i);

                        // accumulate normalization
                        dNormalization += dSimilarity;

                        // accumulate weighted vote
                        dScore += dRating * dSimilarity;
                        c++;
                    }
                }
            double u_entry = 0.0;
            // The weighted mean needs at least six voters; with fewer, the user's own mean rating
            // is used. Example of the mean: similarities 0.5 and 0.3 with ratings 4 and 2 give
            // (2.0 + 0.6) / 0.8 = 3.25.
            if (c > 5)
                u_entry = dScore / dNormalization;
            else
                u_entry = u.GetMeanRating();



            // Binary items are thresholded at 0.5, so a value of exactly 0.5 maps to 0.
            if (i.IsBinary)
            {
                if (u_entry > 0.5)
                    u_entry = 1;
                else
                    u_entry = 0;
            }

            return u_entry;
        }

        /// <summary>
        /// Unlike PredictRating, every other rater counts here, with no similarity threshold, so
        /// negative similarities lower a value's share.
        /// </summary>
        public override Dictionary<double, double> PredictAllRatings(User u, Item i)
        {
            Dictionary<double, double> k = new Dictionary<double, double>();

            double dSimilarity = 0.0;
            double dNormalization = 0.0;
            double dRating = 0.0;

            // for each user that has rated the item
            foreach (User u2 in i.Users)
                if (u != u2)
                {
                        // compute similarity
                        dSimilarity = m_smSimilarity.ComputeSimilarity(u, u2);

                        // get his rating for this item
                        dRating = u2.GetRating(i);

                        if (!k.ContainsKey(dRating))
                            k[dRating] = 0.0;

                        // Example: raters give 5 with similarity 0.6 and 3 with similarity 0.2.
                        // After dividing by 0.8, the result is {5: 0.75, 3: 0.25}.
                        k[dRating] += dSimilarity;
                        dNormalization += dSimilarity;
                    
                }

            // with no similar rater at all, every share stays 0
            List<double> keys = new List<double>(k.Keys);
            // Skipping the division when the total similarity is zero keeps the shares from
            // becoming NaN or infinity.
            if (dNormalization != 0)
                foreach (double kkey in keys)
                    k[kkey] /= dNormalization;

            return k;
        }
    }
}
