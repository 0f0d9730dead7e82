/*
 * Base for rating predictors: PredictRating gives one predicted rating for a user and an item,
 * PredictAllRatings gives a weight per rating value, and Name defaults to "N/A".
 */
using System;
using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public abstract class PredictionAlgorithm
    {
        public virtual String Name
        {
            get { return "N/A"; }
        }

        public abstract double PredictRating(User u, Item i);
        public abstract Dictionary<double, double> PredictAllRatings(User u, Item i);
    }
}
