using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Algorithms;
using RecommenderSystem.EvaluationMetrics;
using RecommenderSystem.Infrastructure;
using RecommenderSystem.Parsers;
using Xunit;

namespace RecommenderSystem.Tests
{
    public class RuleTests
    {
        [Fact]
        public void TaFengLoadSkipsTheHeaderReadsTabAndRawLinesAndFailsOnAMissingFile()
        {
            string sFolder = Splits.Write(new[] {
                "11/1/2000 12:00:00 AM\tU9\tI9",
                "11/2/2000 12:00:00 AM\tU1\tI1",
                "11/3/2000 12:00:00 AM;U2;45;115;110411;I2;2;24;30" }, new string[0]);

            TaFeng t = new TaFeng(0);
            Assert.True(t.Load(sFolder + "/Train.txt"));
            Assert.Equal(new[] { "U1", "U2" }, t.Users.Select(u => u.ID).OrderBy(x => x));
            Assert.Equal(new[] { "I1", "I2" }, t.Items.Select(i => i.ID).OrderBy(x => x));
            Assert.Equal(new DateTime(2000, 11, 3), t.GetUser("U2").ItemsByTime.Single().Key);

            Assert.False(new TaFeng(0).Load(sFolder + "/Missing.txt"));
        }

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

            var d = pr.evaluate(new[] { 1, 2 });

            // T1 gets one of its two items in either list; T2 gets no list and counts as zero.
            Assert.Equal(0.5, d[1]["N/A"]["Precision"]);
            Assert.Equal(0.25, d[1]["N/A"]["Recall"]);
            Assert.Equal(0.25, d[2]["N/A"]["Precision"]);
            Assert.Equal(0.25, d[2]["N/A"]["Recall"]);
        }

        [Fact]
        public void ProbAGivenBIsTheShareOfBsBuyersWhoAlsoBoughtA()
        {
            // 100 users: 15 buy A and B, 15 only B, 10 only A, 60 only C.
            BinaryDataset ds = new BinaryDataset();
            for (int u = 0; u < 100; u++)
            {
                if (u < 15 || u >= 30 && u < 40) ds.AddUserItemObservation("U" + u, "A");
                if (u < 30) ds.AddUserItemObservation("U" + u, "B");
                if (u >= 40) ds.AddUserItemObservation("U" + u, "C");
            }

            Assert.Equal(0.5, ds.ItemItemStatistics.ProbAGivenB("A", "B"));
            Assert.Equal(0.6, ds.ItemItemStatistics.ProbAGivenB("B", "A"));
        }
    }
}
