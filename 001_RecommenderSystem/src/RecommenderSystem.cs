/*
 * Holds a training and a test binary dataset and evaluates recommendation algorithms against them.
 * ComputePrecisionRecall builds an algorithm from the training data for each requested name and
 * hands them all to one PrecisionRecall evaluator over the test data. TrainBinaryBaseModel
 * separately fits a BinaryCMF factorization, and the evaluation does not use that model.
 */
using System.Collections.Generic;
using System.Linq;

using RecommenderSystem;
using RecommenderSystem.Algorithms;
using RecommenderSystem.Infrastructure;
using RecommenderSystem.Parsers;
using RecommenderSystem.EvaluationMetrics;


namespace RecommenderSystem
{
    class RecommenderSystem
    {
        private BinaryDataset m_dsTest;
        private BinaryDataset m_dsTrain;

        // Algorithms
        private CMF m_mCMF;
        private BinaryCMF m_mBinaryCMF;


        public BinaryDataset Test { get { return m_dsTest; } set { m_dsTest = value; } }
        public BinaryDataset Train { get { return m_dsTrain; } set { m_dsTrain = value; } }



        public RecommenderSystem()
        { }




        /// <summary>
        /// Trains a low rank factorization of the training data.
        /// </summary>
        public void TrainBinaryBaseModel(int cFeatures)
        {
            // Any earlier model is replaced on each call, and the new one is fitted by calling SGD
            // with 100.
            m_mBinaryCMF = new BinaryCMF(cFeatures, m_dsTrain, true);
            m_mBinaryCMF.SGD(100);
        }




        /// <summary>
        /// Computes the precision recall curve.
        /// </summary>
        public Dictionary<int, Dictionary<string, Dictionary<string, double>>> ComputePrecisionRecall(List<string> lMethods, List<int> lLengths)
        {
            PrecisionRecall pr = new PrecisionRecall(m_dsTest);

            foreach (string sMethod in lMethods)
            {
                RecommendationAlgorithm a = null;

                // Each name is checked by a separate, exact, case-sensitive comparison, and
                // algorithms are added in the order of lMethods.
                if (sMethod == "Popularity")
                    a = new PopularityRecommender(m_dsTrain);
                if (sMethod == "CP")
                    a = new ConditionalProbability(m_dsTrain);
                if (sMethod == "Jaccard")
                    a = new Jaccard(m_dsTrain);

                pr.addAlgorithm(a);
            }

            // Every requested list length is passed to the evaluator, and its nested result is
            // returned unchanged.
            return pr.evaluate(lLengths.ToArray());
        }


    }
}
