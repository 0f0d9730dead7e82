/*
 * Baseline predictor that works only from the user's own ratings. PredictRating returns the user's
 * rating of a randomly picked item of theirs. PredictAllRatings returns the share of each rating
 * value among the user's items other than the given one.
 */
using System;
using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class RandomPredictor : PredictionAlgorithm
    {
        public RandomPredictor()
        {
            
        }

        public override double PredictRating(User u, Item i)
        {
            User curr = u;
            Item random = curr.PickRandomItem();

            double dRating = curr.GetRating(random);

            return dRating;
        }

        public override String Name
        {
            get { return "Random"; }
        }

        public override Dictionary<double, double> PredictAllRatings(User u, Item i)
        {
            Dictionary<double, double> kv = new Dictionary<double, double>();

            double dRating = 0.0;
            int cCount = 0;

            foreach(Item item in u.Items)
            {
                if(item != i)
                {
                    dRating = u.GetRating(item);

                    if (!kv.ContainsKey(dRating))
                        kv[dRating] = 0.0;

                    kv[dRating] += 1;

                    cCount++;
                }
            }

            // Example: other ratings of 4, 4 and 5 give {4: 0.667, 5: 0.333}. With no other items,
            // the dictionary is empty and no division happens.
            foreach (double dKey in new List<double>(kv.Keys))
                kv[dKey] /= cCount;

            return kv;
        }
    }
}
