/*
 * Declares how significance tests decide which of two algorithm scores is better.
 */
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.EvaluationMetrics
{
    public abstract class AccuracyEvaluation
    {
        public abstract int compareScores(double s1, double s2); 
    }
}
