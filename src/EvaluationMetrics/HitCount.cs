/*
 * Scores each prediction as an exact hit or miss, and reports each stored result divided by the
 * test count.
 */
using System;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.EvaluationMetrics
{
    public class HitCount : HitRatio
    {
        public HitCount(Dataset ds, SignificanceTest stTest)
            : base(ds, stTest)
        {
        }

        /// <summary>
        /// Higher score means higher accuracy.
        /// </summary>
        public override int compareScores(double dScore1, double dScore2)
        {
            if (dScore1 > dScore2) return 1;
            else if (dScore2 > dScore1) return -1;
            else return 0;
        }

        protected override double ComputeStatistics(double dRealRating, double dPredictedRating)
        {
            // Math.Round rounds halves to even, so a prediction of 2.5 hits a real rating of 2 but
            // not 3.
            if (Math.Round(dPredictedRating) == dRealRating) return 1.0;
            else return 0.0;
        }

        protected override string GetResults(int cTests)
        {
            string sResults = "";

            // A stored value of 7 over 10 tests prints as 0.700.
            foreach (var key in m_dResults)
                sResults += key.Key + "=" + (key.Value / cTests).ToString("F3") + " ";

            return sResults;
        }
    }
}
