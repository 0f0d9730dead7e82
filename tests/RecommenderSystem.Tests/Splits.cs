using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// The recommenders share static state (RandomGenerator, the Console that tests capture).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecommenderSystem.Tests
{
    static class Splits
    {
        public const string Header = "DATE\tUSER\tITEM";

        /// <summary>
        /// Writes Train.txt and Test.txt of 250 users in 5 groups into a new folder: every user
        /// buys the group's item A and one of 7 fillers, and B always comes with A. B lies in
        /// Train.txt for half the users of a group and in Test.txt for the others.
        /// </summary>
        public static string MakeFolder()
        {
            List<string> lTrain = new List<string> { Header };
            List<string> lTest = new List<string> { Header };
            for (int u = 0; u < 250; u++)
            {
                string sLine = "11/" + (1 + u % 28) + "/2000 12:00:00 AM\tU" + u + "\t";
                lTrain.Add(sLine + "A" + u % 5);
                lTrain.Add(sLine + "F" + u % 7);
                ((u / 5) % 2 == 0 ? lTrain : lTest).Add(sLine + "B" + u % 5);
            }
            return Write(lTrain, lTest);
        }

        /// <summary>
        /// Runs a and returns what it printed.
        /// </summary>
        public static string Output(Action a)
        {
            StringWriter sw = new StringWriter();
            TextWriter twOut = Console.Out;
            Console.SetOut(sw);
            try
            {
                a();
            }
            finally
            {
                Console.SetOut(twOut);
            }
            return sw.ToString();
        }

        public static string Write(IEnumerable<string> lTrain, IEnumerable<string> lTest)
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "RecommenderSystem.Tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(sFolder);
            File.WriteAllLines(Path.Combine(sFolder, "Train.txt"), lTrain);
            File.WriteAllLines(Path.Combine(sFolder, "Test.txt"), lTest);
            return sFolder;
        }
    }
}
