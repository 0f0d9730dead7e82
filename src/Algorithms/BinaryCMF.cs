/*
 * Learns a biased matrix-factorisation model for implicit (present/absent) user–item data. The
 * constructor sets a global offset, zero biases and small random trait vectors for every user and
 * item. SGD() holds out some positives and non-interacted items per user as a test set, then
 * trains by stochastic gradient descent and stops early when test RMSE rises. Predict() and
 * update() are the shared core that training, RMSE evaluation and recommend() all use. Step sizes
 * are fields that shrink after each completed round, so a second training call starts from the
 * decayed values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    public class BinaryCMF : RecommendationAlgorithm
    {
        /// <summary>
        /// Source of the users, items and observation count used when SGD() builds its train/test
        /// split.
        /// </summary>
        BinaryDataset m_dsDataset;
        /// <summary>
        /// Used by recommend() to turn item IDs back into BinaryItem objects.
        /// </summary>
        BinaryDataset m_dsOriginal;

        public int nUsers;
        public int nItems;
        public int dim;

        /// <summary>
        /// Global offset added to every prediction; the constructor sets it to the fraction of all
        /// user–item pairs that are observed.
        /// </summary>
        public double mue;

        public Dictionary<string, double> UserBiases;
        public Dictionary<string, double> ItemBiases;
        public Dictionary<string, double[]> UserTraits;
        public Dictionary<string, double[]> ItemTraits;

        public override string Name { get { return "BinaryCMF"; } }

        /// <summary>
        /// Factor applied to all four step sizes after each round that does not trigger early
        /// stopping, e.g. 0.01 becomes 0.01·0.9³ ≈ 0.00729 after three rounds.
        /// </summary>
        public double learningDecay = 0.9;

        public double itemBiasStep = 0.01;
        public double itemBiasReg = 0.1;

        public double userBiasStep = 0.01;
        public double userBiasReg = 0.1;

        public double itemsTraitsStep = 0.01;
        public double itemsTraitsReg = 0.1;

        public double usersTraitsStep = 0.01;
        public double usersTraitsReg = 0.1;

        bool _verbose = true;

        /// <summary>
        /// Both dataset fields and TrainDataset point at the same dataset, so exclusion in
        /// recommend() and ID lookup use the data the model was built on.
        /// </summary>
        public BinaryCMF(int dimensionality, BinaryDataset ds, bool verbose)
        {
            this.m_dsOriginal = ds;
            this.m_dsDataset = ds;
            _verbose = verbose;
            
            nUsers = ds.Users.Count();
            nItems = ds.Items.Count();
            dim = dimensionality;

            mue = 0;
            TrainDataset = ds;

            // Summing each user's item count over nUsers and then dividing by nItems gives total
            // observations / (nUsers·nItems); e.g. 10 users, 20 items and 40 observations give mue
            // = 0.2.
            int cObservations = 0;
            foreach (BinaryUser bu in ds.Users)
            {
                cObservations = bu.Items.Count();
                mue += cObservations * 1.0 / nUsers;
            }
            mue /= nItems;

            UserBiases = new Dictionary<string, double>();
            UserTraits = new Dictionary<string, double[]>();
            foreach (BinaryUser user in ds.Users)
            {
                // Duplicate user IDs fail these asserts in debug builds; without asserts,
                // Dictionary.Add throws ArgumentException on the duplicate.
                Debug.Assert(!UserBiases.ContainsKey(user.ID));
                Debug.Assert(!UserTraits.ContainsKey(user.ID));

                UserBiases.Add(user.ID, 0.0);
                // nextDouble()·0.01 − 0.005 lies within ±0.005 when nextDouble is in [0,1], so
                // initial dot products are close to zero and predictions start near mue.
                double[] dim_trait = new double[dim];
                for (int i = 0; i < dim; i++)
                    dim_trait[i] = RandomGenerator.nextDouble() * 0.01 - 0.005;

                UserTraits.Add(user.ID, dim_trait);
            }


            ItemBiases = new Dictionary<string, double>();
            ItemTraits = new Dictionary<string, double[]>();
            foreach (BinaryItem item in ds.Items)
            {
                Debug.Assert(!ItemBiases.ContainsKey(item.ID));
                Debug.Assert(!ItemTraits.ContainsKey(item.ID));

                ItemBiases.Add(item.ID, 0.0);
                double[] dim_trait = new double[dim];
                for (int i = 0; i < dim; i++)
                    dim_trait[i] = RandomGenerator.nextDouble() * 0.01 - 0.005;

                ItemTraits.Add(item.ID, dim_trait);
            }
        }

        /// <summary>
        /// Prediction is mue + item bias + user bias + dot product of the two trait vectors. An
        /// unknown ID just drops its terms: an unseen user gets mue + item bias, and the dot
        /// product needs both IDs known.
        /// </summary>
        private double Predict(string user, string item)
        {
            double ret = mue;

            if (ItemBiases.ContainsKey(item))
            {
                ret += ItemBiases[item];
            }
            
            if (UserBiases.ContainsKey(user))
            {
                ret += UserBiases[user];
            }

            double dotProduct = 0.0;
            if (ItemTraits.ContainsKey(item) && UserTraits.ContainsKey(user))
            {
                double[] itemTraits = ItemTraits[item];
                double[] userTraits = UserTraits[user];

                for (int i = 0; i < dim; i++)
                {
                    dotProduct += itemTraits[i] * userTraits[i];
                }
            }

            ret += dotProduct;

            return ret;
        }

        /// <summary>
        /// Expects the layout SGD() builds, with index 0 as positives (target 1.0) and index 1 as
        /// negatives (target 0.0). Returns RMSE over all pairs and, when verbose, also prints the
        /// mean of per-user RMSEs.
        /// </summary>
        public double EvaluateRmse(Dictionary<string, HashSet<string>[]> ds)
        {
            int cCovered = 0;
            double sse = 0.0;
            int cUserRmse = 0;
            double averageUserRmse = 0.0;

            foreach (string user in ds.Keys)
            {
                double userSse = 0.0;
                int localCovered = 0;

                foreach (string p in ds[user][0])
                {
                    cCovered++;
                    localCovered++;
                    double r = 1.0;
                    double e = Predict(user, p);
                    double err = r - e;
                    sse += (err * err);
                    userSse += (err * err);
                }

                foreach (string n in ds[user][1])
                {
                    cCovered++;
                    localCovered++;
                    double r = 0.0;
                    double e = Predict(user, n);
                    double err = r - e;
                    sse += (err * err);
                    userSse += (err * err);
                }

                // Users with no pairs are left out of the per-user average so they add no division
                // by zero.
                if (localCovered > 0)
                {
                    averageUserRmse += Math.Sqrt(userSse / localCovered);
                    cUserRmse++;
                }
            }

            // With no pairs at all this is 0.0/0, which is NaN; SGD() treats a NaN test error as a
            // reason to stop.
            double rmse = Math.Sqrt(sse / cCovered);
            if (_verbose) Console.WriteLine(rmse + ", " + (averageUserRmse / cUserRmse));
            return rmse;
        }

        /// <summary>
        /// Same measure against an explicit-rating dataset, with targets taken from GetRating
        /// instead of fixed at 1 or 0.
        /// </summary>
        public double EvaluateRmse(Dataset ds)
        {
            int cCovered = 0;
            double sse = 0.0;
            int cUserRmse = 0;
            double averageUserRmse = 0.0;

            foreach (User user in ds.Users)
            {
                double userSse = 0.0;
                IEnumerable<Item> items = user.Items;
                foreach (Item item in items)
                {
                    cCovered++;
                    double r = user.GetRating(item);
                    double e = Predict(user.ID, item.ID);
                    double err = r - e;
                    sse += (err * err);
                    userSse += (err * err);
                }
                averageUserRmse += Math.Sqrt(userSse / items.Count());
                cUserRmse++;
            }

            double rmse = Math.Sqrt(sse / cCovered);
            if (_verbose) Console.WriteLine(rmse + ", " + (averageUserRmse / cUserRmse));
            return rmse;
        }
        
        /// <summary>
        /// One regularised gradient step per parameter: value += step·(err − reg·value). For
        /// example a bias of 0.5 with err 0.2, step 0.01 and reg 0.1 becomes 0.5 + 0.01·(0.2 −
        /// 0.05) = 0.5015. Callers pass err = target − prediction, so positive errors push the
        /// prediction up.
        /// </summary>
        private void update(string user, string item, double err)
        {
            // update biases
            double b_i = ItemBiases[item];
            double b_i_up = b_i + itemBiasStep * (err - itemBiasReg * b_i);
            ItemBiases[item] = b_i_up;

            b_i = UserBiases[user]; // use the same variable names as in MyMediaLite
            b_i_up = b_i + userBiasStep * (err - userBiasReg * b_i);
            UserBiases[user] = b_i_up;

            // update traits
            double[] item_traits = ItemTraits[item];
            double[] user_traits = UserTraits[user];
            // Trait vectors are updated in place through their array references, so the
            // dictionaries need no reassignment.
            Debug.Assert(item_traits.Length == user_traits.Length);

            for (int i = 0; i < dim; i++)
            {
                // Keeps the item trait from before this step so the user trait below is updated
                // from the same old values rather than the just-changed item trait.
                double iif = item_traits[i];
                item_traits[i] = item_traits[i] + itemsTraitsStep * (err * user_traits[i] - itemsTraitsReg * item_traits[i]);
                user_traits[i] = user_traits[i] + usersTraitsStep * (err * iif - usersTraitsReg * user_traits[i]);
            }
        }

        /// <summary>
        /// Builds per-user train and test sets from the dataset, then trains. The test budget
        /// counts only held-out positives; once it reaches zero, every later user's positives and
        /// negatives all go to training.
        /// </summary>
        public void SGD(int maxRounds)
        {
            Dictionary<string, HashSet<string>[]> dTrain = new Dictionary<string, HashSet<string>[]>();
            Dictionary<string, HashSet<string>[]> dTest = new Dictionary<string, HashSet<string>[]>();
            
            double testRatio = 0.1; // 10 percent of the observations are hidden for testing
            // For example 1000 observations give a budget of 100 held-out positives; the budget
            // can go slightly negative within the last user processed.
            int testBudget = (int)(testRatio * m_dsDataset.Observations);

            HashSet<string> lItems = new HashSet<string>();
            foreach (BinaryItem p in m_dsDataset.Items)
            {
                lItems.Add(p.ID);
            }

            // Users are visited in shuffled order so that budget exhaustion does not always favour
            // the same users for testing.
            foreach (BinaryUser user in Permute(m_dsDataset.Users))
            {
                int uncovered = RandomGenerator.nextInt(user.Items.Count());
                // Each user gets a random hold-out fraction, uncovered/count, so some users lose
                // many positives and others few.
                double testProb = uncovered / (1.0 * user.Items.Count());
                if (testBudget <= 0) testProb = 0;

                // Starts from every item and removes the user's positives below, leaving the items
                // this user has not interacted with as negative candidates.
                HashSet<string> lUnknown = new HashSet<string>(lItems);
                HashSet<string> lKnown = new HashSet<string>();
                HashSet<string> lTestPos = new HashSet<string>();

                HashSet<string> lTestNeg = new HashSet<string>();
                HashSet<string> lTrainNeg = new HashSet<string>();

                foreach (BinaryItem itm in user.Items)
                {
                    lUnknown.Remove(itm.ID);
                    if (RandomGenerator.nextDouble() > testProb)
                    {
                        lKnown.Add(itm.ID);
                    }
                    else
                    {
                        lTestPos.Add(itm.ID);
                        testBudget--;
                    }
                }

                // A fresh random fraction decides how many of the user's negatives are held out
                // for testing.
                uncovered = RandomGenerator.nextInt(lUnknown.Count());
                testProb = uncovered / (1.0 * lUnknown.Count());
                if (testBudget <= 0) testProb = 0;

                foreach (string itm in lUnknown)
                {
                    if (RandomGenerator.nextDouble() > testProb)
                    {
                        lTrainNeg.Add(itm);
                    }
                    else
                    {
                        lTestNeg.Add(itm);
                    }
                }

                // Index 0 holds positives and index 1 holds negatives; EvaluateRmse, SGD and SGDII
                // all rely on this order.
                dTrain[user.ID] = new HashSet<string>[] { lKnown, lTrainNeg };
                dTest[user.ID] = new HashSet<string>[] { lTestPos, lTestNeg };
            }
            SGD(dTrain, dTest, maxRounds);
        }

        /// <summary>
        /// Each round makes one pass over the training users, evaluates test and train RMSE and
        /// logs them. It stops on a NaN test error, returning 99999999, or when test error exceeds
        /// the previous round's, returning that previous value. Otherwise it decays the step sizes
        /// and continues.
        /// </summary>
        public double SGD(Dictionary<string, HashSet<string>[]> dTrain, Dictionary<string, HashSet<string>[]> dTest, int maxRounds)
        {
            Stopwatch sw = new Stopwatch();
            
            double bestTestError = 99999999.0; // just a big number!
            double currentTestError = 99999999.0; // just a big number!

            int cTimes = 0;
            // Running sum of per-user train RMSEs; it only feeds the "train3" value in the log.
            double ss = 0.0;
            for (int round = 0; round < maxRounds; round++)
            {
                double sse = 0.0;
                int cCovered = 0;

                sw.Reset();
                sw.Start();
                foreach (string user in dTrain.Keys)
                {
                    double bRmse = 0.0;
                    double sRmse = 0.0;
                    int cLocal = 0;

                    cTimes++;

                    foreach (string p in dTrain[user][0])
                    {
                        cCovered++;
                        cLocal++;
                        double r = 1.0;
                        double e = Predict(user, p);
                        double err = r - e;
                        sse += (err * err);
                        bRmse += (err * err);
                        sRmse += Math.Abs(err);
                        
                        update(user, p, err);

                        // Each positive is paired with one negative drawn at random from this
                        // user's train negatives, so positives and negatives get equal numbers of
                        // updates. A user without train negatives trains on its positives alone.
                        if (dTrain[user][1].Count == 0) continue;
                        // The negative is sampled with replacement, so a user with few negatives
                        // sees the same ones many times per round.
                        int neg_index = RandomGenerator.nextInt(dTrain[user][1].Count);
                        string n = dTrain[user][1].ElementAt(neg_index);
                        cCovered++;
                        cLocal++;
                        r = 0.0;
                        e = Predict(user, n);
                        err = r - e;
                        sse += (err * err);
                        bRmse += (err * err);
                        sRmse += Math.Abs(err);
                        update(user, n, err);
                    }

                    if (cLocal > 0)
                    {
                        bRmse = Math.Sqrt(bRmse / cLocal);
                        sRmse = sRmse / cLocal;
                        ss += bRmse;
                    }
                }
                ss /= cTimes;
                double trainRmse = Math.Sqrt(sse / cCovered);
                currentTestError = EvaluateRmse(dTest);
                double trainRmse2 = EvaluateRmse(dTrain);

                if (_verbose) Console.WriteLine("Finished round " + round + " trainRmse: " + Math.Round(trainRmse, 4) + " testRmse: " + Math.Round(currentTestError, 4) + ", train2 " + Math.Round(trainRmse2, 4) + ", train3 " + Math.Round(ss, 4));
                sw.Stop();
                if (_verbose) Console.WriteLine("Time elapsed: {0}\n---------------", sw.Elapsed);

                if (Double.IsNaN(currentTestError)) {
                    if (_verbose) Console.WriteLine("Early termination due to NaN!!!!!!!!!!");
                    currentTestError = 99999999.0; // just a big number!
                    break;
                }

                // A rise in test error ends training; the parameters kept are those after the
                // worse round, while the returned value is the better, earlier error.
                if (bestTestError < currentTestError) {
                    if (_verbose) Console.WriteLine("Early termination!");
                    currentTestError = bestTestError;
                    break;
                }
                bestTestError = currentTestError;

                // Decay happens only after a round that improved or matched the test error.
                itemBiasStep *= learningDecay;
                userBiasStep *= learningDecay;

                itemsTraitsStep *= learningDecay;
                usersTraitsStep *= learningDecay;
            }

            return currentTestError;
        }

        /// <summary>
        /// Same loop and stopping rules as SGD(dict, dict, int), but visits every train negative
        /// instead of one sampled negative per positive. It passes each negative's error scaled by
        /// 0.01, so each negative moves parameters with one hundredth of a positive's weight.
        /// </summary>
        public double SGDII(Dictionary<string, HashSet<string>[]> dTrain, Dictionary<string, HashSet<string>[]> dTest, int maxRounds)
        {
            Stopwatch sw = new Stopwatch();

            double bestTestError = 99999999.0; // just a big number!
            double currentTestError = 99999999.0; // just a big number!

            int cTimes = 0;
            double ss = 0.0;
            for (int round = 0; round < maxRounds; round++)
            {
                double sse = 0.0;
                int cCovered = 0;

                sw.Reset();
                sw.Start();
                foreach (string user in dTrain.Keys)
                {
                    double bRmse = 0.0;
                    double sRmse = 0.0;
                    int cLocal = 0;

                    cTimes++;

                    foreach (string p in dTrain[user][0])
                    {
                        cCovered++;
                        cLocal++;
                        double r = 1.0;
                        double e = Predict(user, p);
                        double err = r - e;
                        sse += (err * err);
                        bRmse += (err * err);
                        sRmse += Math.Abs(err);

                        update(user, p, err);
                    }


                    foreach (string n in dTrain[user][1])
                    {
                        cCovered++;
                        cLocal++;
                        double r = 0.0;
                        double e = Predict(user, n);
                        double err = r - e;
                        sse += (err * err);
                        bRmse += (err * err);
                        sRmse += Math.Abs(err);
                        update(user, n, err * 0.01);
                    }

                    // cLocal counts both positives and negatives of the user, so the per-user RMSE
                    // covers both kinds.
                    bRmse = Math.Sqrt(bRmse / cLocal);
                    sRmse = sRmse / cLocal;
                    ss += bRmse;
                }
                ss /= cTimes;
                double trainRmse = Math.Sqrt(sse / cCovered);
                currentTestError = EvaluateRmse(dTest);
                double trainRmse2 = EvaluateRmse(dTrain);

                if (_verbose) Console.WriteLine("Finished round " + round + " trainRmse: " + Math.Round(trainRmse, 4) + " testRmse: " + Math.Round(currentTestError, 4) + ", train2 " + Math.Round(trainRmse2, 4) + ", train3 " + Math.Round(ss, 4));
                sw.Stop();
                if (_verbose) Console.WriteLine("Time elapsed: {0}\n---------------", sw.Elapsed);

                if (Double.IsNaN(currentTestError))
                {
                    if (_verbose) Console.WriteLine("Early termination due to NaN!!!!!!!!!!");
                    currentTestError = 99999999.0; // just a big number!
                    break;
                }

                if (bestTestError < currentTestError)
                {
                    if (_verbose) Console.WriteLine("Early termination!");
                    currentTestError = bestTestError;
                    break;
                }
                bestTestError = currentTestError;

                itemBiasStep *= learningDecay;
                userBiasStep *= learningDecay;

                itemsTraitsStep *= learningDecay;
                usersTraitsStep *= learningDecay;
            }

            return currentTestError;
        }

        /// <summary>
        /// Scores every item for the first nUsers users in key order, with -1 meaning all users.
        /// The score is item bias plus dot product, leaving out mue and the user bias, and the top
        /// topK scores are then taken in descending order.
        /// </summary>
        public void doOnlineRec(int nUsers, int topK)
        {
            List<String> lUsers = UserTraits.Keys.ToList();
            if (-1 == nUsers) nUsers = lUsers.Count;

            Dictionary<string, double> scores = new Dictionary<string, double>();

            for (int i = 0; i < nUsers; i++)
            {
                string user = lUsers[i];
                scores.Clear();

                foreach (string item in ItemTraits.Keys)
                {
                    // item bias + dotproduct
                    double score = ItemBiases[item];
                    for (int dim_index = 0; dim_index < dim; dim_index++)
                    {
                        score += UserTraits[user][dim_index] * ItemTraits[item][dim_index];
                    }
                    scores.Add(item, score);
                }


                List<double> lOrdered = scores.OrderByDescending(e => e.Value).Take(topK).Select(e => e.Value).ToList();
            }
        }

        /// <summary>
        /// Returns a shuffled copy built from Count random pair swaps; the input sequence is not
        /// modified.
        /// </summary>
        public List<BinaryUser> Permute(IEnumerable<BinaryUser> lUsers)
        {
            List<BinaryUser> ret = new List<BinaryUser>();

            foreach (BinaryUser user in lUsers) ret.Add(user);

            for (int i = 0; i < ret.Count; i++)
            {
                int a = RandomGenerator.nextInt(ret.Count);
                int b = RandomGenerator.nextInt(ret.Count);
                BinaryUser tmp = ret[a];
                ret[a] = ret[b];
                ret[b] = tmp;
            }

            return ret;
        }

        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            return recommend(u.ID, cRecommendations);
        }

        public BinaryDataset TrainDataset { get; set; }

        /// <summary>
        /// Ranks items the user has not already got in TrainDataset by the same formula as Predict
        /// and returns the top cRecommendations as items from the original dataset. An unknown sUID
        /// makes the UserBiases lookup throw KeyNotFoundException.
        /// </summary>
        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            Dictionary<string, double> dicScoreRecommendations = new Dictionary<string, double>();
            // mue and the user bias are the same for every candidate item, so they are added once
            // per user and do not change the ranking.
            double userOffset = mue + UserBiases[sUID];

            foreach (string sIID in ItemTraits.Keys)
            {
                if (!TrainDataset.GetUser(sUID).Items.Contains(TrainDataset.GetItem(sIID)))
                {
                    // item bias + dotproduct
                    double itemScore = ItemBiases[sIID];
                    for (int dim_index = 0; dim_index < dim; dim_index++)
                    {
                        itemScore += UserTraits[sUID][dim_index] * ItemTraits[sIID][dim_index];
                    }
                    dicScoreRecommendations.Add(sIID, userOffset + itemScore);
                }
            }

            
            // Fewer than cRecommendations candidates simply yield a shorter list; ties keep their
            // enumeration order because OrderByDescending is a stable sort.
            List<string> lOrdered = dicScoreRecommendations.OrderByDescending(e => e.Value).Take(cRecommendations).Select(e => e.Key).ToList();
            
            List<BinaryItem> liReturn = new List<BinaryItem>();
            foreach (string p in lOrdered) liReturn.Add(m_dsOriginal.GetItem(p));

            return liReturn;
        }
    }
}
