/*
 * Each test checks one piece on small hand-built data: the TaFeng parser, the precision and recall
 * arithmetic of both evaluators, item-item statistics, the given-N and Quaravo splits, the Nielsen
 * evaluations and the mean rating of a standard user. Files are written to fresh temp folders
 * through Splits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RecommenderSystem.Algorithms;
using RecommenderSystem.EvaluationMetrics;
using RecommenderSystem.Infrastructure;
using RecommenderSystem.MovieLens;
using RecommenderSystem.Parsers;
using Xunit;

namespace RecommenderSystem.Tests
{
    public class RuleTests
    {
        [Fact]
        public void TaFengLoadSkipsTheHeaderReadsTabAndRawLinesAndFailsOnAMissingFile()
        {
            // Train.txt gets no header row here. The first line must therefore be skipped for its
            // position alone, so U9 and I9 are not loaded. The third line is a semicolon-separated
            // raw record whose user, item and date must still be read.
            string sFolder = Splits.Write(new[] {
                "11/1/2000 12:00:00 AM\tU9\tI9",
                "11/2/2000 12:00:00 AM\tU1\tI1",
                "11/3/2000 12:00:00 AM;U2;45;115;110411;I2;2;24;30" }, new string[0]);

            TaFeng t = new TaFeng(0);
            Assert.True(t.Load(sFolder + "/Train.txt"));
            Assert.Equal(new[] { "U1", "U2" }, t.Users.Select(u => u.ID).OrderBy(x => x));
            Assert.Equal(new[] { "I1", "I2" }, t.Items.Select(i => i.ID).OrderBy(x => x));
            // The raw line's date is kept without its time, so U2 has a single purchase on 3
            // November 2000.
            Assert.Equal(new DateTime(2000, 11, 3), t.GetUser("U2").ItemsByTime.Single().Key);

            // A missing file makes Load return false rather than throw.
            Assert.False(new TaFeng(0).Load(sFolder + "/Missing.txt"));
        }

        /// <summary>
        /// Returns the first cRecommendations items of a preset list, or an empty list for any user
        /// without one.
        /// </summary>
        class FixedRecommender : RecommendationAlgorithm
        {
            public Dictionary<string, List<BinaryItem>> Lists = new Dictionary<string, List<BinaryItem>>();
            public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations) { return recommend(u.ID, cRecommendations); }
            public override List<BinaryItem> recommend(string sUID, int cRecommendations)
            {
                return Lists.ContainsKey(sUID) ? Lists[sUID].Take(cRecommendations).ToList() : new List<BinaryItem>();
            }
        }

        [Fact]
        public void PrecisionRecallCutsEachListAndAveragesOverAllTestUsers()
        {
            BinaryDataset dsTest = new BinaryDataset();
            dsTest.AddUserItemObservation("T1", "X");
            dsTest.AddUserItemObservation("T1", "Y");
            dsTest.AddUserItemObservation("T2", "Z");
            FixedRecommender fr = new FixedRecommender();
            fr.Lists["T1"] = new List<BinaryItem> { new BinaryItem("X"), new BinaryItem("W") };
            PrecisionRecall pr = new PrecisionRecall(dsTest);
            pr.addAlgorithm(fr);

            // The results are read under "N/A", the key this recommender gets since it overrides
            // no Name.
            var d = pr.evaluate(new[] { 1, 2 });

            // T1 gets one of its two items in either list; T2 gets no list and counts as zero.
            Assert.Equal(0.5, d[1]["N/A"]["Precision"]);
            // At length 1, T1's list is X: precision 1 and recall 1/2. T2 scores 0 and 0. Averaged
            // over both users this gives 0.5 and 0.25.
            Assert.Equal(0.25, d[1]["N/A"]["Recall"]);
            Assert.Equal(0.25, d[2]["N/A"]["Precision"]);
            // At length 2, T1's list is X and W: precision 1/2 and recall 1/2. Averaged with T2's
            // zeros this gives 0.25 for each.
            Assert.Equal(0.25, d[2]["N/A"]["Recall"]);
        }

        [Fact]
        public void ItemItemStatisticsGiveTheShareOfBsBuyersWhoAlsoBoughtAAndTheirJaccard()
        {
            // 100 users: 15 buy A and B, 15 only B, 10 only A, 60 only C.
            BinaryDataset ds = new BinaryDataset();
            for (int u = 0; u < 100; u++)
            {
                if (u < 15 || u >= 30 && u < 40) ds.AddUserItemObservation("U" + u, "A");
                if (u < 30) ds.AddUserItemObservation("U" + u, "B");
                if (u >= 40) ds.AddUserItemObservation("U" + u, "C");
            }

            // A has 25 buyers (U0 to U14 and U30 to U39) and B has 30, with 15 in common. Of B's
            // 30 buyers, 15 bought A, giving 0.5. Of A's 25, 15 bought B, giving 0.6. The union is
            // 25 + 30 − 15 = 40.
            Assert.Equal(0.5, ds.ItemItemStatistics.ProbAGivenB("A", "B"));
            Assert.Equal(0.6, ds.ItemItemStatistics.ProbAGivenB("B", "A"));
            Assert.Equal(15.0 / 40, ds.ItemItemStatistics.Jaccard("A", "B"));
        }

        [Fact]
        public void GivenSplitKeepsTheObservedItemsInTrainAndCountsTheRestAsTest()
        {
            // 10 users of 10 items; half of the 100 lines are to be hidden, 8 of them per test user.
            List<string> lTrain = new List<string> { Splits.Header };
            for (int u = 0; u < 10; u++)
                for (int i = 0; i < 10; i++)
                    lTrain.Add("11/" + (1 + i) + "/2000 12:00:00 AM\tU" + u + "\tI" + i);
            TaFeng t = new TaFeng(0);
            t.Load(Splits.Write(lTrain, new string[0]) + "/Train.txt");

            string sFolder = Path.Combine(Path.GetTempPath(), "RecommenderSystem.Tests", Guid.NewGuid().ToString());
            // The date in each line makes I0 to I9 a time order for every user.
            t.GivenSplit(sFolder, 0.5, 2);

            // The counts fit seven test users, with neither file holding a header. Test.txt holds
            // 7 × 8 = 56 lines, and Train.txt keeps 3 × 10 + 7 × 2 = 44.
            Assert.Equal(56, File.ReadAllLines(sFolder + "/Test.txt").Length);
            Assert.Equal(44, File.ReadAllLines(sFolder + "/Train.txt").Length);
        }

        [Fact]
        public void QuaravoSplitKeepsTheBinaryRatingsOfTestUsers()
        {
            QuaravoDataset q = new QuaravoDataset();
            for (int u = 0; u < 10; u++)
            {
                for (int i = 0; i < 4; i++)
                    q.AddUserItemRating("U" + u, "N" + i, 3);
                q.AddUserItemRating("U" + u, "B", 1);
            }
            // B is the only binary item, holding one rating of 1 from each of the ten users.
            q.GetItem("B").IsBinary = true;

            Dataset dsTrain, dsTest;
            q.Split(0.0, out dsTrain, out dsTest);

            // Ten users each rate five items, so the split must lose no rating: 50 in all.
            Assert.Equal(50, dsTrain.RatingsCount + dsTest.RatingsCount);
            // Every rating of the binary item stays in training, including those of test users.
            Assert.Equal(10, dsTrain.GetItem("B").Users.Count());
        }

        [Fact]
        public void NielsenPrecisionRecallRanksFromTheFirstShowAndPrintsItsResults()
        {
            // Household H1's viewer 1 watched S1 twice and S2 once; on the test date it watches S1,
            // and only S1 and S2 are on.
            string sFolder = Splits.Write(new[] {
                "S1\tNews\t2000-11-01\tH1\t1,10", "S1\tNews\t2000-11-02\tH1\t1,10", "S2\tFilm\t2000-11-01\tH1\t1,10" },
                new[] { "S1\tNews\t2000-11-28\tH1\t1,10" });
            // Only S1 and S2 are listed as on air on the test date.
            File.WriteAllLines(sFolder + "/Programs.txt", new[] { "2000-11-28\tS1", "2000-11-28\tS2" });
            Nielsen n = new Nielsen(sFolder + "/Train.txt", sFolder + "/Test.txt", sFolder + "/Programs.txt");

            foreach (Action a in new Action[] { n.ComputePrecisionRecall, n.ComputePrecisionRecallII, n.ComputePrecisionRecallIII })
            {
                string sOut = Splits.Output(a);
                // S1, watched twice, is expected first. At length 1 the single recommendation is
                // the watched S1, giving precision 1. At length 2, adding S2 drops precision to
                // 0.5.
                Assert.Contains("Precision\t1\t0.5\t", sOut);
                // The only test show, S1, is found at both lengths, so recall is 1 at each.
                Assert.Contains("Recall\t1\t1\t", sOut);
            }
        }

        /// <summary>
        /// Returns an empty list for every user.
        /// </summary>
        class NoRecommendations : RecommendationAlgorithm<double>
        {
            public override List<Item<double>> recommend(User<double> u, int cRecommendations) { return new List<Item<double>>(); }
        }

        [Fact]
        public void GenericPrecisionRecallCountsAnEmptyListAsZeroPrecision()
        {
            StandardDataset ds = new StandardDataset();
            for (int u = 0; u < 5; u++)
                for (int i = 0; i < 4; i++)
                    ds.addUserItemRating("U" + u, "I" + i, 1 + i);
            PrecisionRecall<double> pr = new PrecisionRecall<double>(ds);
            pr.addAlgorithm(new NoRecommendations());

            string sCurrent = Directory.GetCurrentDirectory();
            // The current directory is process-wide, so it is switched to a fresh folder here. The
            // finally block restores it even when an assertion fails.
            Directory.SetCurrentDirectory(Splits.Write(new string[0], new string[0]));
            try
            {
                // Both evaluate overloads are checked against the same rule.
                foreach (Action a in new Action[] { () => pr.evaluate(3, 2), () => pr.evaluate(3, new[] { 1, 2 }) })
                {
                    string sOut = Splits.Output(a);
                    // An empty list must count as precision 0 rather than produce NaN from
                    // dividing by a zero list length.
                    Assert.Contains("P=0.000", sOut);
                    Assert.DoesNotContain("NaN", sOut);
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(sCurrent);
            }
        }

        [Fact]
        public void StandardUserMeanCountsARatedAgainItemOnce()
        {
            StandardDataset ds = new StandardDataset();
            ds.addUserItemRating("U", "I", 2);
            ds.addUserItemRating("U", "I", 4);
            ds.addUserItemRating("U", "J", 2);

            Assert.Equal(3, ds.getUser("U").getMeanRating());
        }
    }
}
