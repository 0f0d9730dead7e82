/*
 * Scores a rating prediction as a hit when it rounds to the real rating, and ranks higher hit
 * ratios as better.
 */
using System;
using System.Collections.Generic;
using RecommenderSystem.Infrastructure; 

namespace RecommenderSystem.EvaluationMetrics
{
    public class HitRatio : PredictionAccuracyEvaluation
    {
        public HitRatio(Dataset ds, SignificanceTest stTest) 
            : base(ds, stTest)
            { }

        /// <summary>
        /// Returns 1 when the first score is larger, since a higher hit ratio wins.
        /// </summary>
        public override int compareScores(double dScore1, double dScore2)
        {
            if (dScore1 > dScore2) return 1;
            else if (dScore2 > dScore1) return -1;
            else return 0;
        }

        protected override double ComputeStatistics(double dRealRating, double dPredictedRating)
        {
            // Math.Round rounds halves to even, so 2.5 is a hit for a real 2 and 3.5 for a real 4.
            if (Math.Round(dPredictedRating) == dRealRating) return 1.0;
            else return 0.00; 
        }

        protected override string GetResults(int cTests)
        {
            string sResult = "";
            // m_dResults sums per-user hit fractions, so 1.5 over 2 users prints 0.750.
            foreach (KeyValuePair<string, double> pair in m_dResults)
                sResult += pair.Key + "=" + (pair.Value / cTests).ToString("F3") + " ";

            return sResult; 
        }

        protected override Dictionary<string, double> NormalizeResults(Dictionary<string, double> dResults, int cTests)
        {
            Dictionary<string, double> dSummedResults = new Dictionary<string, double>();

            foreach (KeyValuePair<string, double> pair in dResults)
            {
                dSummedResults[pair.Key] = pair.Value / cTests;
            }

            return dSummedResults; 
        }
    }
}
