using System.Collections.Generic;
using RecommenderSystem.Infrastructure;
using RecommenderSystem.Algorithms;

namespace RecommenderSystem.EvaluationMetrics {
    /// <summary>
    /// Abstract generic class used as basis for evaluating top-N recommendation algorithms
    /// </summary>
    /// <typeparam name="R">Rating data type</typeparam>
    public abstract class RecommendationsAccuracyEvaluation<R>
    {        
        /// <summary>
        /// Instantiates the algorithms and dataset members
        /// </summary>
        /// <param name="ds">The dataset</param>
        public RecommendationsAccuracyEvaluation(Dataset<R> ds) {
            // Starts with no algorithms. evaluate runs only those registered through addAlgorithm.
            m_lAlgorithms = new List<RecommendationAlgorithm<R>>();
            m_dsDataset = ds;
        }

        /// <summary>
        /// Adds a recommendation algorithm to the list of algorithms to be evaluated
        /// </summary>
        /// <param name="a">The recommendation algorithm to be added</param>
        public void addAlgorithm(RecommendationAlgorithm<R> a) {
            // Duplicates are not checked, so adding the same algorithm twice means it is evaluated
            // twice.
            m_lAlgorithms.Add(a);
        }

        /// <summary>
        /// Evaluates the accuracy of the algorithm on the associated dataset and test set
        /// </summary>
        /// <param name="cTests">The number of tests to run</param>
        public abstract void evaluate(int cTests);

        /// <summary>
        /// Algorithms being evaluated
        /// </summary>
        protected List<RecommendationAlgorithm<R>> m_lAlgorithms;
    
        /// <summary>
        /// The dataset being used
        /// </summary>
        protected Dataset<R> m_dsDataset;
        
    }
}
