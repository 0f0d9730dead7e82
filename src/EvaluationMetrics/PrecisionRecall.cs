/*
 * Measures precision and recall of top-N recommendation lists against each test user's items.
 * Every algorithm is asked once per user for the longest requested list, which is then cut to each
 * shorter length and compared with the user's items. Per-user ratios are summed per length and
 * algorithm and finally divided by the number of test users.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RecommenderSystem.Algorithms;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.EvaluationMetrics
{
    public class PrecisionRecall : RecommendationsAccuracyEvaluation
    {
        public PrecisionRecall(BinaryDataset dsTest)
            :base(dsTest)
        { }
        /// <summary>
        /// Counts hidden items found in the list as true positives, hidden items missing from it as
        /// false negatives, and listed items not hidden as false positives; hidden {a,b,c} against
        /// list {a,d} gives 1, 2 and 1.
        /// </summary>
        private void computeScore(List<BinaryItem> lHidden, List<BinaryItem> lRecommendations, out int cTruePositive,
            out int cFalsePoistive, out int cFalseNegative)
        {
            cTruePositive = 0;
            cFalseNegative = 0;
            cFalsePoistive = 0;

            foreach (BinaryItem biHidden in lHidden)
            {
                if (lRecommendations.Contains(biHidden)) cTruePositive++;
                else cFalseNegative++;
            }

            foreach (BinaryItem biRec in lRecommendations)
            {
                if (!lHidden.Contains(biRec)) cFalsePoistive++;
            }
        }

        public Dictionary<int, Dictionary<string, Dictionary<string, double>>>  evaluate(int []aRecListLength)
        {
            int cTests = 0;
            int cTotalTests = 0;
            int cTruePositive = 0, cFalsePositive = 0, cFalseNegative = 0;
            Dictionary<int, Dictionary<RecommendationAlgorithm, double>> aPrecision = new Dictionary<int, Dictionary<RecommendationAlgorithm,double>>(); 
            Dictionary<int, Dictionary<RecommendationAlgorithm, double>> aRecall = new Dictionary<int, Dictionary<RecommendationAlgorithm,double>>();             
            List<BinaryItem> lTopItems = null;
            List<BinaryItem> lRecommendedItems = null;
            // Longest requested length, so each algorithm is called once per user and every
            // shorter list is a prefix of that one result.
            int cMaxLength = 0;

            Console.WriteLine();

            foreach (int nRecLength in aRecListLength)
            {
                aPrecision[nRecLength] = new Dictionary<RecommendationAlgorithm, double>();
                aRecall[nRecLength] = new Dictionary<RecommendationAlgorithm, double>();

                foreach (RecommendationAlgorithm ra in m_lAlgorithms)
                {
                    aPrecision[nRecLength][ra] = 0;
                    aRecall[nRecLength][ra] = 0;
                }

                if (nRecLength > cMaxLength) cMaxLength = nRecLength;
            }

            int cCurrent = 0;
            foreach (BinaryUser eUser in m_dsTestDataset.Users)
            {
                cTotalTests = eUser.Items.Count();
                cCurrent++;

                List<BinaryItem> lHiddenList = new List<BinaryItem>(eUser.Items);


                foreach (RecommendationAlgorithm ra in m_lAlgorithms)
                {
                    lRecommendedItems = ra.recommend(eUser.ID, cMaxLength); 

                    foreach (int nRecLength in aRecListLength)
                    {
                        lTopItems = new List<BinaryItem>();

                        // Copies at most nRecLength leading items, or fewer when the algorithm
                        // returned a shorter list.
                        for (int i = 0; i < nRecLength; ++i) if(i < lRecommendedItems.Count) lTopItems.Add(lRecommendedItems[i]); 

                        computeScore(lHiddenList, lTopItems, out cTruePositive, out cFalsePositive, out cFalseNegative);

                        // An empty list has no precision, so the user adds nothing for that length
                        // and algorithm.
                        if (cTruePositive + cFalsePositive > 0)
                        {
                            aPrecision[nRecLength][ra] += (1.0 * cTruePositive) / (cTruePositive + cFalsePositive);
                            // Recall's denominator is the number of hidden items, since true
                            // positives plus false negatives cover each of them.
                            aRecall[nRecLength][ra] += (1.0 * cTruePositive) / (cTruePositive + cFalseNegative);

                            cTests++;
                        }
                    }
                }

                Console.Write("" + cTests + ", " + cCurrent + "/" + m_dsTestDataset.Users.Count()); 
            }
            Console.Write("");

            Dictionary<int, Dictionary<string, Dictionary<string, double>>> dResults = new Dictionary<int, Dictionary<string, Dictionary<string, double>>>();

            foreach (int nRecLength in aRecListLength)
            {
                dResults[nRecLength] = new Dictionary<string, Dictionary<string, double>>();

                foreach (RecommendationAlgorithm ra in m_lAlgorithms)
                {
                    dResults[nRecLength][ra.Name] = new Dictionary<string, double>();

                    // Divides by all test users rather than by cTests, so users skipped for an
                    // empty list count as zero: 4 users with precisions 0.5, 0.5, 0.5 and one
                    // skipped give 0.375.
                    dResults[nRecLength][ra.Name]["Precision"] = aPrecision[nRecLength][ra] / m_dsTestDataset.Users.Count();
                    dResults[nRecLength][ra.Name]["Recall"] = aRecall[nRecLength][ra] / m_dsTestDataset.Users.Count();
                }
            }

            return dResults; 
        }

        public override void evaluate()
        {            
            // The longest of these, 50, sets how many recommendations are requested per user.
            int[] aList = new int[] { 1, 3, 5, 10, 15, 20, 50 };

            foreach (var kvpLength in evaluate(aList))
                foreach (var kvpMethod in kvpLength.Value)
                    Console.WriteLine(kvpLength.Key + "\t" + kvpMethod.Key + "\tPrecision " + kvpMethod.Value["Precision"] + "\tRecall " + kvpMethod.Value["Recall"]);
        }
    }
}
