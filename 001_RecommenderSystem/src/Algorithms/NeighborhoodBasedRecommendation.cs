/*
 * Holds a dataset and a similarity metric for neighbour-based recommendation, and reports its name
 * as "NN" followed by the metric's name.
 */
using System;
using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class NeighborhoodBasedRecommendation : RecommendationAlgorithm
    {
        private Dataset m_dsDataset;
        private SimilarityMetric m_smSimilarity;
        private Dictionary<User, LimitedPriorityQueue<User>> m_qNeighbors;

        private int m_cNeighborhood = 20;

        public NeighborhoodBasedRecommendation(Dataset ds, SimilarityMetric smSimilarity)
        {
            m_dsDataset = ds;
            m_smSimilarity = smSimilarity;
            m_qNeighbors = new Dictionary<User, LimitedPriorityQueue<User>>();
        }

        public override String Name
        {
            get { return "NN" + m_smSimilarity.Name; }
        }

        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            throw new NotImplementedException();
        }

        public override List<BinaryItem> recommend(String sUID, int cRecommendations)
        {
            throw new NotImplementedException();
        }
    }
}
