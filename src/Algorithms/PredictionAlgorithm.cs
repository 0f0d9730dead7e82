/*
 * Base for rating predictors: PredictRating returns one value, PredictAllRatings maps rating
 * values to weights, and Name defaults to "N/A".
 */
using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public abstract class PredictionAlgorithm
    {        
        public abstract double PredictRating(User u, Item i);
        public abstract Dictionary<double, double> PredictAllRatings(User u, Item i);

        public virtual string Name
        {
            get
            {
                return "N/A";
            }
        }
    }
}
