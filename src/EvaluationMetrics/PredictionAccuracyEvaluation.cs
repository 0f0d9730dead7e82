/*
 * Runs rating-prediction algorithms over a test dataset and turns per-item scores from a
 * subclass's ComputeStatistics into per-algorithm results. For each user, every algorithm's
 * statistic is averaged over that user's items. These per-user figures are summed into m_dResults
 * through AddDataPoint and are also passed to an optional SignificanceTest. NormalizeResults or
 * GetResults then divide the sums by the number of users. Algorithms must be added before
 * evaluating, because the result dictionaries are keyed by their Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RecommenderSystem.Algorithms;
using RecommenderSystem.Infrastructure;
using System.IO;

namespace RecommenderSystem.EvaluationMetrics
{
    public abstract class PredictionAccuracyEvaluation : AccuracyEvaluation
    {
        protected List<PredictionAlgorithm> m_lAlgorithms;
        protected Dataset m_dsTestDataset;
        protected Dataset m_dsTrainDataset;
        /// <summary>
        /// Per-algorithm sums of per-user statistics, keyed by algorithm Name and reset at the
        /// start of each run.
        /// </summary>
        protected Dictionary<string, double> m_dResults;
        protected SignificanceTest m_stTest;
        protected abstract double ComputeStatistics(double dRealRating, double dPredictedRating);
        protected abstract string GetResults(int cTests);
        protected abstract Dictionary<string, double> NormalizeResults(Dictionary<string, double> dResults, int cTests);

        public PredictionAccuracyEvaluation(Dataset ds)
        {
            m_lAlgorithms = new List<PredictionAlgorithm>();
            m_dsTestDataset = ds;
        }
        

        public PredictionAccuracyEvaluation(Dataset ds, SignificanceTest stTest)
            : this(ds)
        {
            m_stTest = stTest;
            // Registers this object as the metric whose compareScores the test uses to rank each
            // pair of algorithms.
            if(m_stTest != null) stTest.SetAccuracyMetric(this); 
        }

        public PredictionAccuracyEvaluation(Dataset dsTest, Dataset dsTrain, SignificanceTest stTest)
            : this(dsTest)
        {
            m_stTest = stTest;
            if(m_stTest != null) stTest.SetAccuracyMetric(this); 
            m_dsTrainDataset = dsTrain; 
        }


        public void AddAlgorithm(PredictionAlgorithm a)
        {
            m_lAlgorithms.Add(a);
            // The test keeps its own name list, so the algorithms added here are the ones it
            // compares.
            if(m_stTest != null) m_stTest.AddAlgorithm(a.Name); 
        }

        protected virtual void AddDataPoint(Dictionary<string, double> dResults)
        {
            // The first user's dictionary becomes the running total itself; later dictionaries
            // must have the same keys, since += on a missing key throws.
            if (m_dResults == null) m_dResults = dResults;
            else foreach (KeyValuePair<string, double> pair in dResults)
                {
                    m_dResults[pair.Key] += pair.Value; 
                }

            if(m_stTest != null)
                m_stTest.AddDataPoint(dResults); 
        }

        public Dictionary<string, double> Evaluate()
        {
            Dictionary<string, Dictionary<string, double>> dummyres = null;
            return Evaluate(out dummyres); 
        }
        public Dictionary<string, double> Evaluate(out Dictionary<string, Dictionary<string, double>> dConfidence)
        {
            Console.WriteLine("Started testing");

            int i = 0;
            int cRatingsTrain = 0;
            double dSErrorPerUser = 0;
            double dPredictedRating = 0.00, dActualRating = 0.00;

            Dictionary<string, double> dCurrentResults = null;

            m_dResults = null;

            double dPerformancePerUser;

            Dictionary<double, int> cDist = new Dictionary<double, int>();
            Dictionary<double, int> cUserDist = new Dictionary<double, int>();
            Dictionary<double, int> cTrainRatings = new Dictionary<double, int>();
            Dictionary<double, int> cTestRatings = new Dictionary<double, int>();
            // Opening without append and closing at once empties the results file before the
            // per-user appends.
            StreamWriter writer = new StreamWriter("G:\\Quaravo\\Results.txt");
            writer.Close();

            foreach (User u in m_dsTestDataset.Users)
            {
                writer = new StreamWriter("G:\\Quaravo\\Results.txt", true);
                // Counts the user's training ratings before this user's test ratings are added to
                // them, or 0 without a training set.
                cRatingsTrain = m_dsTrainDataset != null ? m_dsTrainDataset.GetUser(u.ID).Items.Count() : 0; 
                dCurrentResults = new Dictionary<string, double>();
                foreach (PredictionAlgorithm pa in m_lAlgorithms) dCurrentResults[pa.Name] = 0; 


                int cRatings = u.Items.Count();
                dSErrorPerUser = 0;
                foreach (Item it in u.Items)
                {
                    dActualRating = u.GetRating(it);
                    foreach (PredictionAlgorithm pa in m_lAlgorithms)
                    {                        
                        dPredictedRating = pa.PredictRating(u, it);


                        double dAbsError = Math.Abs(dActualRating - dPredictedRating);
         
                        // Squared errors of all algorithms are pooled into one per-user figure,
                        // used only for the error distribution printout.
                        dSErrorPerUser += dAbsError * dAbsError;
                        dAbsError = Math.Round(dAbsError, 1);

                        if (!cDist.ContainsKey(dAbsError)) cDist[dAbsError] = 0;

                        cDist[dAbsError]++;

                        dPerformancePerUser = ComputeStatistics(dActualRating, dPredictedRating);
                        // Dividing by the user's rating count makes each user weigh the same; for
                        // HitRatio, hits on 3 of 4 items add 0.75.
                        dCurrentResults[pa.Name] += dPerformancePerUser / cRatings;
                        writer.WriteLine(u.ID + "\t" + it.ID + "\t" + pa.Name + "\t" + dActualRating + "\t" + dPredictedRating + "\t" + (m_dsTrainDataset != null ? m_dsTrainDataset.GetUser(u.ID).Items.Count() : 0)); 

                    }

                    // Ratings move into the training set one item at a time, after all algorithms
                    // have predicted that item.
                    if (m_dsTrainDataset != null)
                        m_dsTrainDataset.AddUserItemRating(u.ID, it.ID, dActualRating);
                }
                // Root of the pooled squared error over items times algorithms: 2 items and 2
                // algorithms with squared errors summing to 4 give 1.0. The result is rounded to
                // one decimal and used as a bucket key.
                dSErrorPerUser = Math.Sqrt(dSErrorPerUser / (u.Items.Count() * m_lAlgorithms.Count)); 
                dSErrorPerUser = Math.Round(dSErrorPerUser, 1); 

                // Buckets users by that rounded error and sums their train and test rating counts,
                // which the loop after the run averages per bucket.
                if (!cUserDist.ContainsKey(dSErrorPerUser)) { cTestRatings[dSErrorPerUser] = 0; cTrainRatings[dSErrorPerUser] = 0; cUserDist[dSErrorPerUser] = 0; }
                cUserDist[dSErrorPerUser] ++;
                cTrainRatings[dSErrorPerUser] += cRatingsTrain;
                cTestRatings[dSErrorPerUser] += u.Items.Count();
                AddDataPoint(dCurrentResults);
                string sLine = i + ") " + GetResults(i+1); 
                // Backspaces move the cursor back over earlier output so that the progress line is
                // redrawn in place.
                foreach (char c in sLine) Console.Write("\b\b");
                Console.Write(sLine);
                i++;
                writer.Close(); 
            }
            Console.WriteLine();
            Console.WriteLine("Finished " + i + " tests, " + GetResults(i));

            foreach (double d in cUserDist.Keys.OrderBy(x => x))
            {
                Console.WriteLine(d + ": count " + cUserDist[d] + ", train " + (1.0 * cTrainRatings[d] / cUserDist[d]) + ", test " + (1.0 * cTestRatings[d] / cUserDist[d]));
            }
            dConfidence = null;
            if (m_stTest != null)
            {
                dConfidence = m_stTest.GetPValueTable();
            }
            // Divides the summed statistics by i, the number of test users processed.
            return NormalizeResults(m_dResults, i);
        }

        /// <summary>
        /// Runs cTests trials on randomly picked users whose ratings are split, and algorithms
        /// predict the hidden items from the partial user. It uses no training set and prints the
        /// results instead of returning them.
        /// </summary>
        public void evaluateII(int cTests)
        {
            Console.WriteLine("Started testing"); 

            int i = 0;
            User uFullUser = null;
            User uPartialUser = null;
            int cRatings = 0;
            Dictionary<Item,double> dHiddenItemsWithRatings = null;
            Item itHipothesis = null;
            double dActualRating = 0.00, dPredictedRating = 0.00;
            Dictionary<string, double> dCurrentResults = null;

            m_dResults = null;
            

            for (i = 0; i < cTests; ++i)
            {
                uFullUser = m_dsTestDataset.PickRandomUser();
                // Passes one less than the user's item count to nextInt.
                cRatings = RandomGenerator.nextInt(1 + uFullUser.Items.Count() - 2);

                dHiddenItemsWithRatings = new Dictionary<Item,double>();
                uPartialUser = uFullUser.Split(cRatings, dHiddenItemsWithRatings); 

                dCurrentResults = new Dictionary<string,double>();
                foreach(PredictionAlgorithm pa in m_lAlgorithms) dCurrentResults[pa.Name] = 0; 


                foreach (KeyValuePair<Item,double> pair in dHiddenItemsWithRatings)
                {
                    itHipothesis = pair.Key;
                    dActualRating = pair.Value;
                    foreach (PredictionAlgorithm pa in m_lAlgorithms)
                    {
                        dPredictedRating = pa.PredictRating(uPartialUser, itHipothesis);

                        double dPerformancePerUser = ComputeStatistics(dActualRating, dPredictedRating);
                        // Each hidden item's statistic is divided by cRatings, the value passed to
                        // Split.
                        dCurrentResults[pa.Name] += dPerformancePerUser/cRatings;
                    }
                }

                AddDataPoint(dCurrentResults);

                string s = i + ") " + GetResults(i+1);
                foreach (char c in s) Console.Write("\b\b");
                Console.Write(s);
         
            }

            Console.WriteLine();
            Console.WriteLine("Finished " + cTests + " tests, " + GetResults(cTests));
            if (m_stTest != null) Console.WriteLine("P-Values: " + m_stTest.GetPValueTableString()); 
        }
    }
}
