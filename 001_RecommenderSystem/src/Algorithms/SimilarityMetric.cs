/*
 * Base for user-to-user similarity measures: ComputeSimilarity scores a pair of users,
 * GetNeighborhood maps a user's neighbours to their scores, RequiresNormalization defaults to
 * false and Name defaults to "N/A".
 */
using System;
using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public abstract class SimilarityMetric
    {
        public virtual String Name
        {
            get { return "N/A"; }
        }

        public virtual bool RequiresNormalization
        {
            get { return false; }
        }

        public abstract double ComputeSimilarity(User u1, User u2);

        public abstract Dictionary<User, double> GetNeighborhood(User u);
    }
}
