/*
 * Holds a binary test dataset and the recommendation algorithms that a subclass's evaluate
 * compares on it.
 */
using System.Collections.Generic;
using RecommenderSystem.Algorithms;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.EvaluationMetrics
{
    public abstract class RecommendationsAccuracyEvaluation
    {
        protected List<RecommendationAlgorithm> m_lAlgorithms;
        protected BinaryDataset m_dsTestDataset;
        public abstract void evaluate();
        public RecommendationsAccuracyEvaluation(BinaryDataset dsTest)
        {
            m_lAlgorithms = new List<RecommendationAlgorithm>();
            m_dsTestDataset = dsTest;
        }

        public void addAlgorithm(RecommendationAlgorithm a)
        {
            // Subclasses query the algorithms in the order they were added.
            m_lAlgorithms.Add(a);
        }
    }
}
