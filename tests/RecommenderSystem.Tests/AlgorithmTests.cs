/*
 * Each test builds a small synthetic dataset, runs one recommender, similarity metric, predictor
 * or queue on it, and asserts the ranking or values it should give. The datasets are sized so the
 * expected answers can be worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Algorithms;
using RecommenderSystem.Infrastructure;
using Xunit;

namespace RecommenderSystem.Tests
{
    public class AlgorithmTests
    {
        /// <summary>
        /// 400 users: U0..U119 buy items 1 and 2, U0..U109 buy item 3 too, the others buy item 4.
        /// </summary>
        static BinaryDataset ThreeItemsBoughtTogether()
        {
            // Item 1 and item 2 have 120 buyers each, item 3 has 110 (all of them also own 1 and
            // 2), and item 4 has 280, none of whom owns 1, 2 or 3.
            BinaryDataset ds = new BinaryDataset();
            for (int u = 0; u < 400; u++)
            {
                if (u < 120) { ds.AddUserItemObservation("U" + u, "1"); ds.AddUserItemObservation("U" + u, "2"); }
                if (u < 110) ds.AddUserItemObservation("U" + u, "3");
                if (u >= 120) ds.AddUserItemObservation("U" + u, "4");
            }
            return ds;
        }

        [Fact]
        public void ItemItemRecommendersLeaveOutTheItemsTheUserOwns()
        {
            BinaryDataset ds = ThreeItemsBoughtTogether();
            foreach (RecommendationAlgorithm ra in new RecommendationAlgorithm[] { new Jaccard(ds), new Lift(ds) })
            {
                // U115 owns 1 and 2 but not 3, since 115 ≥ 110. The owned items must be dropped,
                // and item 4, which never shares a buyer with them, must not appear even though
                // five items are asked for.
                Assert.Equal(new[] { "3" }, ra.recommend(ds.GetUser("U115"), 5).Select(i => i.ID));
                // The string overload must give the same list as the BinaryUser overload.
                Assert.Equal(new[] { "3" }, ra.recommend("U115", 5).Select(i => i.ID));
            }
        }

        [Fact]
        public void JaccardSimilarityKeepsTheNeighboursOfItsOwnDataset()
        {
            BinaryDataset dsFirst = new BinaryDataset();
            BinaryDataset dsSecond = new BinaryDataset();
            for (int u = 0; u < 30; u++)
            {
                dsFirst.AddUserItemObservation("U" + u, "I0");
                // Both datasets hold a user named U0. In the first, U0 shares I0 with the 29 other
                // users. In the second, U0 owns only X, which no one else has.
                dsSecond.AddUserItemObservation("V" + u, "I0");
            }
            dsSecond.AddUserItemObservation("U0", "X");

            // Each JaccardSimilarity instance must answer from the dataset it was built on, so the
            // same ID gives 29 neighbours in one and none in the other.
            Assert.Equal(29, new JaccardSimilarity(dsFirst).GetNeighborhood(dsFirst.GetUser("U0")).Count);
            Assert.Empty(new JaccardSimilarity(dsSecond).GetNeighborhood(dsSecond.GetUser("U0")));
        }

        /// <summary>
        /// U1 rates like U0, U2 the other way round, U3 like U0 but for the last item.
        /// </summary>
        static Dataset FourRaters()
        {
            // U1 rates exactly like U0, U2 reverses the first five items, and U3 differs from U0
            // only on I5 (5 instead of 3).
            double[][] aRatings = {
                new double[] { 1, 2, 3, 4, 5, 3 }, new double[] { 1, 2, 3, 4, 5, 3 },
                new double[] { 5, 4, 3, 2, 1, 3 }, new double[] { 1, 2, 3, 4, 5, 5 } };
            Dataset ds = new Dataset();
            for (int u = 0; u < aRatings.Length; u++)
                for (int i = 0; i < aRatings[u].Length; i++)
                    ds.AddUserItemRating("U" + u, "I" + i, aRatings[u][i]);
            return ds;
        }

        [Fact]
        public void NeighborhoodsPutTheMostSimilarUserFirstAndBelongToTheirMetric()
        {
            Dataset ds = FourRaters();
            User u0 = ds.GetUser("U0");
            foreach (SimilarityMetric sm in new SimilarityMetric[] { new PearsonCorrelation(), new CosineSimilarity(),
                new DefaultVoting(), new LDistanceCorrelation(2), new LDistanceCorrelation(3) })
            {
                Dictionary<User, double> d = sm.GetNeighborhood(u0);
                // U1's ratings are identical to U0's, so every rating-based metric must rank U1
                // first.
                Assert.Equal("U1", d.First().Key.ID);
                // The neighbourhood must enumerate in descending similarity.
                Assert.Equal(d.Values.OrderByDescending(x => x), d.Values);
                Assert.DoesNotContain(d.Values, double.IsNaN);
            }
            // The neighbourhood must store the value the metric's own ComputeSimilarity gives,
            // even across separate instances of the metric.
            Assert.Equal(new LDistanceCorrelation(3).ComputeSimilarity(u0, ds.GetUser("U3")), new LDistanceCorrelation(3).GetNeighborhood(u0)[ds.GetUser("U3")]);

            // Two models with other traits: each metric ranks by its own model.
            foreach (double dU2 in new[] { 1.0, 9.0 })
            {
                CMF cmf = new CMF(1, ds, false);
                cmf.UserTraits["U0"] = new[] { 0.0 };
                cmf.UserTraits["U1"] = new[] { 5.0 };
                cmf.UserTraits["U2"] = new[] { dU2 };
                cmf.UserTraits["U3"] = new[] { 3.0 };
                // The CMF metric ranks by trait distance, not by ratings. From U0 at 0, U1 lies at
                // 5 and U3 at 3. When U2 is at 1 it is nearest; when U2 is at 9, U3 wins. U1 is
                // never first despite its identical ratings.
                Assert.Equal(dU2 < 3 ? "U2" : "U3", cmf.GetSimilarityMetric().GetNeighborhood(u0).First().Key.ID);
            }
        }

        [Fact]
        public void PredictedRatingSharesFavourCloseUsersAndAreNeverNaN()
        {
            // Item I0 is rated 5 by U1 and U2 and 1 by U3.
            Dataset ds = new Dataset();
            ds.AddUserItemRating("U0", "I1", 4);
            ds.AddUserItemRating("U0", "I2", 2);
            ds.AddUserItemRating("U1", "I0", 5);
            ds.AddUserItemRating("U2", "I0", 5);
            ds.AddUserItemRating("U3", "I0", 1);
            User u0 = ds.GetUser("U0");
            Item i0 = ds.GetItem("I0");

            CMF cmf = new CMF(1, ds, false);
            cmf.UserTraits["U0"] = new[] { 0.0 };
            // U1 and U2 (ratings of 5) sit far from U0, while U3 (rating 1) shares U0's trait
            // value.
            cmf.UserTraits["U1"] = new[] { 9.0 };
            cmf.UserTraits["U2"] = new[] { 9.0 };
            cmf.UserTraits["U3"] = new[] { 0.0 };
            Dictionary<double, double> d = cmf.PredictAllRatings(u0, i0);
            // The single close rater of 1 must outweigh the two distant raters of 5.
            Assert.True(d[1] > d[5]);

            // Without latent dimensions every distance is 0 and the raters count alike.
            d = new SVDPrediction(ds, 0).PredictAllRatings(u0, i0);
            // Each of the three raters gets an equal share, so rating 5 from two raters gives 2/3
            // and rating 1 gives 1/3.
            Assert.Equal(2.0 / 3, d[5], 6);
            Assert.Equal(1.0 / 3, d[1], 6);

            // U0 shares no item with the raters, so every similarity is 0.
            d = new NeighborhoodBasedPrediction(ds, new PearsonCorrelation()).PredictAllRatings(u0, i0);
            // With every similarity 0, the shares must still not come out as NaN.
            Assert.DoesNotContain(d.Values, double.IsNaN);

            d = new RandomPredictor().PredictAllRatings(u0, i0);
            // The test expects an even 0.5 share on 4 and 2, the two ratings U0 itself gave.
            Assert.Equal(0.5, d[4]);
            Assert.Equal(0.5, d[2]);
        }

        [Fact]
        public void LimitedPriorityQueueEvictsTheMinimumAndNormalizesItsEntriesOnly()
        {
            LimitedPriorityQueue<string> q = new LimitedPriorityQueue<string>(2);
            q.add("a", 2);
            q.add("b", 1);
            q.add("c", 3);
            // With capacity 2, adding c (priority 3) evicts b, the entry with the lowest priority.
            // Enumeration order is not fixed, so the result is sorted before comparing.
            Assert.Equal(new[] { "a", "c" }, q.OrderBy(x => x));

            q = new LimitedPriorityQueue<string>(3);
            q.add("a", 1);
            q.add("b", 3);
            // The queue has room for three but holds two. The expected 0.2 and 2.2 for priorities
            // 1 and 3 depend on the empty slot being left out of the normalization.
            q.Normalize();
            Assert.Equal(0.2, q["a"], 6);
            Assert.Equal(2.2, q["b"], 6);
        }
    }
}
