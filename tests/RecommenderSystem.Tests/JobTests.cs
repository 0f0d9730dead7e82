/*
 * These tests drive the full evaluation path: the Main window, Program.TestRecommender,
 * RecommenderSystem.ComputePrecisionRecall and TrainBinaryBaseModel. They run on Train.txt and
 * Test.txt files written by Splits, and check which method and length keys come back and the
 * recall of the item-item methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RecommenderSystem.GUI;
using RecommenderSystem.Infrastructure;
using RecommenderSystem.Parsers;
using Xunit;

namespace RecommenderSystem.Tests
{
    public class JobTests
    {
        /// <summary>
        /// A method name can carry a parameter after a space. The result keys drop it, so
        /// "AsymmetricCosine 0.5" is reported as AsymmetricCosine.
        /// </summary>
        static readonly string[] Methods = { "Popularity", "NNJaccard", "CP", "Jaccard", "AsymmetricCosine 0.5" };

        [Fact]
        public void WindowShowsARowPerLengthAndMethodForTheTypedFolder()
        {
            using (Main m = new Main())
            {
                m.Show();
                m.Controls.Find("txtFolder", true)[0].Text = Splits.MakeFolder();
                ((Button)m.Controls.Find("btnTest", true)[0]).PerformClick();

                DataGridView dgv = (DataGridView)m.Controls.Find("dgvResults", true)[0];
                List<string> lRows = dgv.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + " " + r.Cells[1].Value).ToList();
                // The window adds one row per list length and method, with lengths 1 to 5 and CP
                // before Jaccard within each length.
                Assert.Equal(new[] { "1 CP", "1 Jaccard", "2 CP", "2 Jaccard", "3 CP", "3 Jaccard", "4 CP", "4 Jaccard", "5 CP", "5 Jaccard" }, lRows);
                // Cell 3 is the Recall column. On the MakeFolder split, CP at length 1 finds each
                // test user's hidden B.
                Assert.Equal(1.0, (double)dgv.Rows[0].Cells[3].Value);
            }
        }

        [Fact]
        public void TestRecommenderGivesCPAndJaccardAtLengthsOneToFiveOrNull()
        {
            var d = Program.TestRecommender(Splits.MakeFolder());
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, d.Keys.OrderBy(x => x));
            foreach (var kvp in d)
                Assert.Equal(new[] { "CP", "Jaccard" }, kvp.Value.Keys.OrderBy(x => x));

            // Users who own A and lack B: B is bought by 45 of A's 77 buyers, the rare C by 22.
            List<string> lTrain = new List<string> { Splits.Header };
            string sDate = "11/1/2000 12:00:00 AM\t";
            for (int u = 0; u < 172; u++)
                lTrain.AddRange(u < 22 ? new[] { sDate + "W" + u + "\tA", sDate + "W" + u + "\tC" }
                    : u < 67 ? new[] { sDate + "X" + u + "\tA", sDate + "X" + u + "\tB" } : new[] { sDate + "Y" + u + "\tB" });
            lTrain.Add(sDate + "Z\tC");
            lTrain.AddRange(Enumerable.Range(0, 10).Select(u => sDate + "T" + u + "\tA"));
            d = Program.TestRecommender(Splits.Write(lTrain, new[] { Splits.Header }.Concat(Enumerable.Range(0, 10).Select(u => sDate + "T" + u + "\tB"))));
            // B shares 45 of A's buyers and C only 22, so CP's single recommendation for each T
            // user must be B, giving a recall of 1.
            Assert.Equal(1.0, d[1]["CP"]["Recall"]);

            // A folder that does not exist yields null rather than results.
            Assert.Null(Program.TestRecommender(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
            // A Train.txt with only its header has no users, which also yields null.
            Assert.Null(Program.TestRecommender(Splits.Write(new[] { Splits.Header }, new[] { Splits.Header, "11/1/2000 12:00:00 AM\tU0\tA0" })));
        }

        [Fact]
        public void ComputePrecisionRecallEvaluatesEveryNamedMethodAndFindsTheHiddenItem()
        {
            string sFolder = Splits.MakeFolder();
            TaFeng tTrain = new TaFeng(0);
            tTrain.Load(sFolder + "/Train.txt");
            TaFeng tTest = new TaFeng(0);
            tTest.Load(sFolder + "/Test.txt");
            RecommenderSystem r = new RecommenderSystem();
            r.Train = tTrain;
            r.Test = tTest;

            // The unknown method name is appended to check that it is dropped rather than
            // reported.
            var d = r.ComputePrecisionRecall(Methods.Concat(new[] { "Unknown" }).ToList(), new List<int> { 1, 5 });

            // Only the five named methods appear, with the alpha suffix removed from
            // AsymmetricCosine.
            Assert.Equal(new[] { "AsymmetricCosine", "CP", "Jaccard", "NNJaccard", "Popularity" }, d[5].Keys.OrderBy(x => x));
            // Every test user holds only B of its group, which always comes with its A.
            foreach (string sMethod in new[] { "AsymmetricCosine", "CP", "Jaccard", "NNJaccard" })
                Assert.Equal(1.0, d[5][sMethod]["Recall"]);
        }

        [Fact]
        public void TrainBinaryBaseModelTrainsAndPrintsItsRounds()
        {
            // 100 users of 20 items, each lacking only two, so many users get no training negatives.
            BinaryDataset ds = new BinaryDataset();
            for (int u = 0; u < 100; u++)
                for (int i = 0; i < 20; i++)
                    if (i != u % 20 && i != (u + 7) % 20)
                        ds.AddUserItemObservation("U" + u, "I" + i);
            RecommenderSystem r = new RecommenderSystem();
            r.Train = ds;

            // The test only checks that at least round 0 is printed, along with its training RMSE
            // label.
            Assert.Contains("Finished round 0 trainRmse: ", Splits.Output(() => r.TrainBinaryBaseModel(5)));
        }
    }
}
