/*
 * Scores predictions by squared error and reports the square root of the mean per-user squared
 * error, ranking smaller errors as better.
 */
using System;
using System.Collections.Generic;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.EvaluationMetrics
{
    public class RMSE : PredictionAccuracyEvaluation
    {
        public RMSE(Dataset ds, SignificanceTest stTest)
            :base(ds, stTest)
        {
            
        }

        public RMSE(Dataset dsTest, Dataset dsTrain, SignificanceTest stTest)
            : base(dsTest, dsTrain, stTest)
        { }

        public override int compareScores(double dError1, double dError2)
        {
            // Returns 1 when the first error is smaller, the reverse of HitRatio, so the sign test
            // credits the algorithm with the lower error.
            if (dError1 < dError2) return 1;
            else if (dError2 < dError1) return -1;
            else return 0; 
        }

        protected override double ComputeStatistics(double dRealRating, double dPredictedRating)
        {
            double dErrorPerUser = dRealRating - dPredictedRating;
            return dErrorPerUser * dErrorPerUser;
        }

        protected override string GetResults(int cTests)
        {
            string sResult = "";
            double dRMSE = 0.0;
            foreach(KeyValuePair<string, double> pair in m_dResults)
            {
                // m_dResults sums each user's mean squared error, so two users at 1.0 and 0.44
                // give sqrt(1.44 / 2), printed as 0.849.
                dRMSE = Math.Sqrt(pair.Value/cTests);

                sResult += pair.Key + "=" + dRMSE.ToString("F3") + " ";
            }

            return sResult;
        }        

        protected override Dictionary<string, double> NormalizeResults(Dictionary<string, double> dResults, int cTests)
        {
            Dictionary<string, double> dSummedResults = new Dictionary<string, double>();

            foreach (KeyValuePair<string, double> pair in dResults)
            {
                // Same formula as GetResults, returned as numbers instead of text.
                dSummedResults[pair.Key] = Math.Sqrt(pair.Value / cTests);
            }

            return dSummedResults;
        }
    }
}
