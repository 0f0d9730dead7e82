/*
 * Base for recommenders: both recommend overloads return up to a requested number of binary items
 * for a user, given either as an object or as an ID string, and Name defaults to "N/A".
 */
using System;
using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public abstract class RecommendationAlgorithm
    {
        public virtual String Name
        {
            get { return "N/A"; }
        }

        public abstract List<BinaryItem> recommend(BinaryUser u, int cRecommendations);
        public abstract List<BinaryItem> recommend(String sUID, int cRecommendations);
    }
}
