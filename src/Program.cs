/*
 * Console-side helpers and the entry point for the recommender experiments: Main opens the Main
 * form as a modal dialog, while TestRecommender loads a Train.txt/Test.txt pair from one folder
 * into TaFeng datasets, hands them to a RecommenderSystem and prints how long the precision/recall
 * evaluation took. Save writes a dataset's user-item ratings to a tab-separated file, and the two
 * split routines load raw TaFeng or RetailRocket data and write train/test splits with a 0.9
 * fraction into separate folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RecommenderSystem.Infrastructure;
using System.Windows.Forms;
using RecommenderSystem.GUI;
using RecommenderSystem.Parsers;
using RecommenderSystem.Algorithms;
using RecommenderSystem.EvaluationMetrics;

namespace RecommenderSystem
{
    class Program
    {
        /// <summary>
        /// Returns null rather than throwing when the folder is missing or either file yields no
        /// users, so callers must check for null before using the result.
        /// </summary>
        public static Dictionary<int, Dictionary<string, Dictionary<string, double>>> TestRecommender(string sTrainTestFolder)
        {
            RecommenderSystem r = new RecommenderSystem();
            DirectoryInfo di = new DirectoryInfo(sTrainTestFolder);
            if (!di.Exists)
                return null;

            TaFeng tTest = new TaFeng(0);
            tTest.Load(sTrainTestFolder + "/Test.txt");

            TaFeng tTrain = new TaFeng(0);
            tTrain.Load(sTrainTestFolder + "/Train.txt");

            if(tTest.Users.Count()==0 || tTrain.Users.Count()==0)
                return null;

            r.Train = tTrain;
            r.Test = tTest;

            // Only the CP and Jaccard branches of ComputePrecisionRecall are exercised here, and
            // the values 1 to 5 are passed to it unchanged as the lengths to evaluate.
            List<string> lMethods = new List<string>();
            lMethods.Add("CP");
            lMethods.Add("Jaccard");            

            List<int> lLengths = new List<int>();
            for (int i = 1; i <= 5; i++)
                lLengths.Add(i);

            DateTime dtNow = DateTime.Now;            
            Dictionary<int, Dictionary<string, Dictionary<string, double>>> d = r.ComputePrecisionRecall(lMethods, lLengths);
            // Elapsed wall-clock time is rounded to whole seconds, so a 12.6 second run prints 13.
            Console.WriteLine("Execution time was " + Math.Round((DateTime.Now - dtNow).TotalSeconds, 0));
            return d;
        }

        static void Save(Dataset ds, string sFileName)
        {
            try
            {
                // The counter runs across all users rather than restarting per user: a first user
                // with two items writes 0 and 1, and the next user's first item writes 2.
                int c = 0;
                StreamWriter sw = new StreamWriter(sFileName);
                foreach (User u in ds.Users)
                {
                    foreach (Item i in u.Items)
                    {
                        sw.WriteLine(u.ID + "\t" + i.ID + "\t" + u.GetRating(i) + "\t" + c);
                        c++;
                    }
                }
                sw.Flush();
                sw.Close();
            }
            catch (IOException e)
            {
                Console.WriteLine(e);
            }
        }

        static void CreateTaFengTrainTestSplits()
        {
            TaFeng t = new TaFeng(10);
            // All four files are loaded into the same TaFeng instance before any split, so every
            // split below draws from their combined data.
            t.Load(@"G:\Data\TaFeng\D01");
            t.Load(@"G:\Data\TaFeng\D02");
            t.Load(@"G:\Data\TaFeng\D11");
            t.Load(@"G:\Data\TaFeng\D12");

            t.TimeSplit(@"G:\Data\TaFeng\Time", 0.9);
            t.ReversedTimeSplit(@"G:\Data\TaFeng\ReversedTime", 0.9);
            t.RandomSplit(@"G:\Data\TaFeng\Random", 0.9);
            t.SimpleRandomSplit(@"G:\Data\TaFeng\SimpleRandom", 0.9);
            t.RandomSplit(@"G:\Data\TaFeng\RandomAbove50", 0.9, 50);
            t.RandomSplit(@"G:\Data\TaFeng\RandomAbove20", 0.9, 20);
            t.RandomSplit(@"G:\Data\TaFeng\RandomAbove10", 0.9, 10);
            t.RandomSplit(@"G:\Data\TaFeng\RandomBetween5And20", 0.9, 5, 20);
            t.AllButSplit(@"G:\Data\TaFeng\AllBut5", 0.9, 5);
            t.AllButSplit(@"G:\Data\TaFeng\AllBut1", 0.9, 1);
            t.GivenSplit(@"G:\Data\TaFeng\Given10", 0.9, 10);
            t.GivenSplit(@"G:\Data\TaFeng\Given5", 0.9, 5);
        }

        static void CreateRetailRocketTrainTestSplits()
        {
            RetailRocket t = new RetailRocket();
            t.Load(@"G:\Data\RetailRocket\events.csv");
            t.RandomSplit(@"G:\Data\RetailRocket\RandomBetween5And20", 0.9, 5, 20);
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {            
            Form m = new Main();
            m.ShowDialog();
        }
    }
}
