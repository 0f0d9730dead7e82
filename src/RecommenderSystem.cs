/*
 * Wraps a train/test pair of binary datasets and evaluates recommendation algorithms on them:
 * ComputePrecisionRecall builds one algorithm per recognised method name from the training set and
 * scores them all against the test set through a single PrecisionRecall estimator. Train and Test
 * must be assigned before evaluating, and Train before training the factorization model.
 */
using RecommenderSystem.Algorithms;
using RecommenderSystem.EvaluationMetrics;
using RecommenderSystem.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem
{
    class RecommenderSystem
    {        
        private BinaryDataset m_dsTest = null;
        private BinaryDataset m_dsTrain = null;

        private CMF m_mCMF = null;
        private BinaryCMF m_mBinaryCMF = null;
        public RecommenderSystem()
        {            
        }

        public BinaryDataset Test
        {
            get { return m_dsTest; }
            set { m_dsTest = value; }
        }
        public BinaryDataset Train
        {
            get { return m_dsTrain; }
            set { m_dsTrain = value; }
        }

        /// <summary>
        /// Builds a BinaryCMF on the training data with the given feature count and then runs SGD
        /// with the argument 100; Train must already be set.
        /// </summary>
        public void TrainBinaryBaseModel(int cFeatures)
        {
            m_mBinaryCMF = new BinaryCMF(cFeatures, m_dsTrain, true);
            m_mBinaryCMF.SGD(100);
        }

        public Dictionary<int, Dictionary<string, Dictionary<string, double>>> ComputePrecisionRecall(List<string> lMethods, List<int> lLengths)
        {
            PrecisionRecall prEstimator = new PrecisionRecall(m_dsTest);
            foreach (string sMethod in lMethods)
            {
                RecommendationAlgorithm m = null;
                if (sMethod == "Popularity")
                    m = new PopularityRecommender(m_dsTrain);

                if (sMethod == "NNJaccard")
                    m = new NeighborhoodBasedRecommendation(m_dsTrain, new JaccardSimilarity(m_dsTrain));

                if (sMethod == "CP")
                    m = new ConditionalProbability(m_dsTrain);

                if (sMethod == "Jaccard")
                    m = new Jaccard(m_dsTrain);

                // A name such as "AsymmetricCosine 0.5" yields an alpha of 0.5 from the second
                // space-separated token; a name without that token throws.
                if (sMethod.StartsWith("AsymmetricCosine"))
                {
                    string[] s = sMethod.Split(' ');
                    double dAlpha = double.Parse(s[1]);
                    m = new AsymmetricCosine(m_dsTrain, dAlpha);
                }

                // Unrecognised names leave m null and are skipped silently, while a name listed
                // twice adds its algorithm twice.
                if (m != null)
                    prEstimator.addAlgorithm(m);
            }

            return prEstimator.evaluate(lLengths.ToArray());
        }
    }
}
