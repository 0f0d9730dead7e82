/*
 * Console entry point that opens the main Windows Forms dialog, plus static helpers for offline
 * experiments. TestRecommender loads a train/test pair from one folder into a RecommenderSystem
 * and asks it for precision-recall results of two methods over list lengths 1 to 5, timing the
 * run. The other helpers load raw TaFeng or RetailRocket data and write train/test splits, or dump
 * a dataset's ratings to a text file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using RecommenderSystem.Algorithms;
using RecommenderSystem.Infrastructure;
using RecommenderSystem.Parsers;
using RecommenderSystem.GUI;
using RecommenderSystem.EvaluationMetrics;


namespace RecommenderSystem
{
    class Program
    {
        public static Dictionary<int, Dictionary<string, Dictionary<string, double>>> TestRecommender(string sTrainTestFolder)
        {
            // Both datasets must be assigned before ComputePrecisionRecall, which builds its
            // evaluator from Test and its algorithms from Train.
            RecommenderSystem rs = new RecommenderSystem();
            TaFeng tfTest = new TaFeng(0);
            tfTest.Load(sTrainTestFolder + "/Test.txt");
            TaFeng tfTrain = new TaFeng(0);
            tfTrain.Load(sTrainTestFolder + "/Train.txt");
            rs.Train = tfTrain;
            rs.Test = tfTest;

            // These names must match, case included, the exact strings ComputePrecisionRecall
            // checks.
            List<string> lMethods = new List<string>();
            lMethods.Add("CP");
            lMethods.Add("Jaccard");
            
            List<int> lLengths = new List<int>();
            for (int i = 1; i <= 5; i++)
                lLengths.Add(i);

            // Only the evaluation call is timed, so loading above is excluded, and the elapsed
            // seconds are rounded to a whole number for the console.
            DateTime dtStarted = DateTime.Now;
            Dictionary<int, Dictionary<string, Dictionary<string, double>>> res = rs.ComputePrecisionRecall(lMethods, lLengths);

            StreamWriter swError = new StreamWriter("PrecisionRecall.txt");
            Console.WriteLine("Execution time was " + Math.Round((DateTime.Now - dtStarted).TotalSeconds, 0));
            swError.Close();

            return res;
        }



        // Too specific function
        private static void Save(Dataset ds, string sFileName)
        {
            try
            {
                // Running line counter shared across all users, so the fourth column numbers every
                // written pair 0, 1, 2 and so on over the whole file rather than per user.
                int i = 0;
                StreamWriter sw = new StreamWriter(sFileName);

                foreach (User u in ds.Users)
                {
                    foreach (Item j in u.Items)
                    {

                        // One tab-separated line per user-item pair: user ID, item ID, rating,
                        // counter.
                        sw.WriteLine(u.ID + "\t" + j.ID + "\t" + u.GetRating(j) + "\t" + i);
                        i++;
                    }
                }

                sw.Flush(); sw.Close();
            }
            catch (IOException e)
            {
                Console.WriteLine(e);
            }
        }


        private static void CreateTaFengTrainTestSplits()
        {
            // One loader accumulates all four raw files, so every split below is drawn from the
            // combined data.
            TaFeng tf = new TaFeng(10);

            tf.Load(@"G:\Data\TaFeng\D01");
            tf.Load(@"G:\Data\TaFeng\D02");
            tf.Load(@"G:\Data\TaFeng\D11");
            tf.Load(@"G:\Data\TaFeng\D12");

            tf.TimeSplit(@"G:\Data\TaFeng\Time", 0.9);
            tf.ReversedTimeSplit(@"G:\Data\TaFeng\ReversedTime", 0.9);
            tf.RandomSplit(@"G:\Data\TaFeng\Random", 0.9);
            tf.SimpleRandomSplit(@"G:\Data\TaFeng\SimpleRandom", 0.9);
            tf.RandomSplit(@"G:\Data\TaFeng\RandomAbove50", 0.9, 50);
            tf.RandomSplit(@"G:\Data\TaFeng\RandomAbove20", 0.9, 20);
            tf.RandomSplit(@"G:\Data\TaFeng\RandomAbove10", 0.9, 10);
            tf.RandomSplit(@"G:\Data\TaFeng\RandomBetween5And20", 0.9, 5, 20);
            tf.AllButSplit(@"G:\Data\TaFeng\AllBut5", 0.9, 5);
            tf.AllButSplit(@"G:\Data\TaFeng\AllBut1", 0.9, 1);
            tf.GivenSplit(@"G:\Data\TaFeng\Given10", 0.9, 10);
            tf.GivenSplit(@"G:\Data\TaFeng\Given5", 0.9, 5);
        }

        private static void CreateRetailRocketTrainTestSplits()
        {
            RetailRocket rr = new RetailRocket();

            rr.Load(@"G:\Data\RetailRocket\events.csv");
            rr.RandomSplit(@"G:\Data\RetailRocket\RandomBetween5And20", 0.9, 5, 20);
        }




        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Form f = new Main();
            f.ShowDialog();
        }


    }
}
