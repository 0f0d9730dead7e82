/*
 * Learns a matrix factorization model for binary implicit feedback, where a user-item pair is
 * scored as mue plus item bias plus user bias plus the dot product of their trait vectors. A
 * target of 1 means the user holds the item and 0 means not. The constructor sizes the model from
 * a BinaryDataset, setting mue to the matrix density and seeding small random traits. SGD(int)
 * splits each user's held and unheld items into train and test sets and hands them to the
 * three-argument SGD. That method runs stochastic gradient rounds through update and stops early
 * on NaN or a rise in test RMSE measured by EvaluateRmse; recommend then ranks the items a user
 * does not yet hold by the same score.
 */
using RecommenderSystem.Infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RecommenderSystem.Algorithms
{
    public class BinaryCMF : RecommendationAlgorithm
    {
        /// <summary>
        /// m_dsDataset is the source of the train/test split in SGD(int), while m_dsOriginal maps
        /// item IDs back to BinaryItem objects in recommend; the constructor sets both to the same
        /// dataset.
        /// </summary>
        BinaryDataset m_dsDataset;
        BinaryDataset m_dsOriginal;

        /// <summary>
        /// Counts taken when the model is built and used only to compute mue; dim fixes the length
        /// of every trait vector and bounds the loops in Predict, update and the ranking methods.
        /// </summary>
        public int nUsers;
        public int nItems;
        public int dim;
        /// <summary>
        /// Global offset added to every prediction: the fraction of all user-item pairs that users
        /// hold.
        /// </summary>
        public double mue;

        public Dictionary<string, double> UserBiases; // bu
        public Dictionary<string, double> ItemBiases; // bi

        /// <summary>
        /// Each ID maps to an array of length dim; update changes these arrays in place, so the
        /// dictionary entries never need reassigning.
        /// </summary>
        public Dictionary<string, double[]> UserTraits; // pu
        public Dictionary<string, double[]> ItemTraits; // qi

        /// <summary>
        /// Multiplies each of the four step sizes after every round that does not stop early; the
        /// step fields are never reset, so a later training call starts from the decayed values.
        /// </summary>
        public double learningDecay = 0.9;

        /// <summary>
        /// Each pair is a learning rate and an L2 shrink factor, used in update as x += step * (err
        /// * g - reg * x), where g is 1 for biases and the other side's trait component for traits.
        /// </summary>
        public double itemBiasStep = 1e-2;
        public double itemBiasReg = 1e-1;

        public double userBiasStep = 1e-2;
        public double userBiasReg = 1e-1;

        public double itemsTraitsStep = 1e-2;
        public double itemsTraitsReg = 1e-1;

        public double usersTraitsStep = 1e-2;
        public double usersTraitsReg = 1e-1;

        bool _verbose = true;

        public override string Name
        {
            get { return "BinaryCMF"; }
        }

        public BinaryCMF(int dimensionality, BinaryDataset ds, bool verbose)
        {
            m_dsOriginal = ds;
            m_dsDataset = ds;
            _verbose = verbose;

            nUsers = ds.Users.Count();
            nItems = ds.Items.Count();

            dim = dimensionality;

            mue = 0;

            TrainDataset = ds;

            int r;

            // Compute Mue.
            r = 0;
            // Summing each user's item count over nUsers gives the mean items per user, which the
            // division by nItems below turns into a density.
            foreach (BinaryUser u in ds.Users)
            {
                r = u.Items.Count();
                mue = mue + ((double)r / nUsers);
            }
            // Example: 2 users holding 1 and 3 of 4 items give (1/2 + 3/2) / 4 = 0.5.
            mue = mue / nItems;

            // Initialize.
            UserBiases = new Dictionary<string, double>();
            UserTraits = new Dictionary<string, double[]>();

            foreach (BinaryUser u in ds.Users)
            {
                // Debug.Assert is compiled only in debug builds; in a release build a duplicate ID
                // would instead make Dictionary.Add throw ArgumentException.
                Debug.Assert(!UserBiases.ContainsKey(u.ID));
                Debug.Assert(!UserTraits.ContainsKey(u.ID));

                UserBiases.Add(u.ID, 0);

                double[] localTraits = new double[dim];
                for (int i = 0; i < dim; i++)
                {
                    // Traits start random rather than at zero because with all-zero traits the
                    // trait terms in update would stay zero; a nextDouble value in [0,1) maps to
                    // [-0.005, 0.005).
                    localTraits[i] = RecommenderSystem.Infrastructure.RandomGenerator.nextDouble() * 0.01 - 0.005;
                }

                UserTraits.Add(u.ID, localTraits);
            }

            ItemBiases = new Dictionary<string, double>();
            ItemTraits = new Dictionary<string, double[]>();

            foreach (BinaryItem i in ds.Items)
            {
                Debug.Assert(!ItemBiases.ContainsKey(i.ID));
                Debug.Assert(!ItemTraits.ContainsKey(i.ID));

                ItemBiases.Add(i.ID, 0);

                double[] vector = new double[dim];
                for (int j = 0; j < dim; j++)
                {
                    vector[j] = RecommenderSystem.Infrastructure.RandomGenerator.nextDouble() * 0.01 - 0.005;
                }

                ItemTraits.Add(i.ID, vector);
            }
        }

        /// <summary>
        /// An unknown user or item ID just drops its terms, so a pair with both unknown predicts
        /// mue; the dot product is added only when both vectors exist.
        /// </summary>
        double Predict(string user, string item)
        {
            double rating = mue;

            if (ItemBiases.ContainsKey(item))
            {
                rating = rating + ItemBiases[item];
            } else
            {
                // Do nothing. Cold-Start item.
            }

            if (UserBiases.ContainsKey(user))
            {
                rating = rating + UserBiases[user]; // mue + bi + bu
            } else
            {
                // Do nothing. Cold-Start user.
            }

            double product = 0;

            if (ItemTraits.ContainsKey(item) &&
                UserTraits.ContainsKey(user))
            {
                double[] qi = ItemTraits[item];
                double[] pu = UserTraits[user];

                for (int i = 0; i < dim; i++)
                {
                    product += qi[i] * pu[i];
                }
            }
            else
            {               
                // Do nothing. Cold-Start.
            }

            rating = rating + product; // mue + bi + bu + qi*pu'

            return rating;
        }
         
        /// <summary>
        /// Each value holds two sets: index 0 the held items, scored against 1, and index 1 the
        /// unheld items, scored against 0. Returns the RMSE over all pairs; the verbose line also
        /// prints the mean of per-user RMSEs over users with at least one pair. With no pairs at
        /// all, sse / cEvaluations is 0/0 and the result is NaN.
        /// </summary>
        public double EvaluateRmse(Dictionary<string, HashSet<string>[]> ds)
        {
            int cEvaluations = 0;
            double sse = 0;
            int uCounter = 0;
            double per_user_rmse_sum = 0;

            foreach (string u in ds.Keys)
            {
                double per_user_sse = 0;
                int per_user_cEvaluations = 0;
                foreach (string i in ds[u][0])
                {
                    cEvaluations++;
                    per_user_cEvaluations++;

                    double dRating = 1;

                    double dPrediction = Predict(u, i);

                    double err = dRating - dPrediction;

                    sse += (err * err);

                    per_user_sse += (err * err);
                }

                foreach (string i in ds[u][1])
                {
                    cEvaluations++;
                    per_user_cEvaluations++;

                    double dRating = 0;

                    double dPrediction = Predict(u, i);

                    double err = dRating - dPrediction;

                    sse += (err * err);

                    per_user_sse += (err * err);
                }

                if (per_user_cEvaluations > 0)
                {
                    per_user_rmse_sum += Math.Sqrt(per_user_sse / per_user_cEvaluations);
                    uCounter++;
                }
            }

            double dRmse = Math.Sqrt(sse / cEvaluations);

            if (_verbose) Console.WriteLine(dRmse + ", " + (per_user_rmse_sum / uCounter));

            return dRmse;
        }

        /// <summary>
        /// Scores the values from GetRating for every item each user holds, with the same overall
        /// and per-user output as the other overload; the per-user RMSE divides by the user's item
        /// count.
        /// </summary>
        public double EvaluateRmse(Dataset ds)
        {
            int cEvaluations = 0;
            double sse = 0;
            int uCounter = 0;
            double per_user_rmse_sum = 0;

            foreach (User u in ds.Users)
            {
                double per_user_sse = 0;

                IEnumerable<Item> lItems = u.Items;

                foreach (Item i in lItems)
                {
                    cEvaluations++;

                    double dRating = u.GetRating(i);

                    double dPrediction = Predict(u.ID, i.ID);

                    double err = dRating - dPrediction;

                    sse += (err * err);
                    per_user_sse += (err * err);
                }

                per_user_rmse_sum += Math.Sqrt(per_user_sse / lItems.Count());

                uCounter++;
            }

            double dRmse = Math.Sqrt(sse / cEvaluations);

            if (_verbose) Console.WriteLine(dRmse + ", " + (per_user_rmse_sum / uCounter));

            return dRmse;
        }

        /// <summary>
        /// One stochastic gradient step for the pair, with err = target - prediction. Both IDs must
        /// already be in the model, since indexing a missing dictionary key throws
        /// KeyNotFoundException. Example with the item bias at 0, err 1 and step 0.01: it becomes 0
        /// + 0.01 * (1 - 0.1 * 0) = 0.01.
        /// </summary>
        void update(string user, string item, double err)
        {
            double local = ItemBiases[item];
            double update = local + itemBiasStep * (err - itemBiasReg * local);
            ItemBiases[item] = update;

            local = UserBiases[user];
            update = local + userBiasStep * (err - userBiasReg * local);
            UserBiases[user] = update;

            double[] localItemTrait = ItemTraits[item];
            double[] localUserTrait = UserTraits[user];

            Debug.Assert(localItemTrait.Length == localUserTrait.Length);

            for (int i = 0; i < dim; i++)
            {
                // tmpItem keeps the component from before its own step, so the user component is
                // updated against the old item value and both steps start from the same point.
                double tmpItem = localItemTrait[i];

                localItemTrait[i] = localItemTrait[i] + itemsTraitsStep * (err * localUserTrait[i] - itemsTraitsReg * localItemTrait[i]);
                localUserTrait[i] = localUserTrait[i] + usersTraitsStep * (err * tmpItem - usersTraitsReg * localUserTrait[i]);
            }
        }

        /// <summary>
        /// Builds a random split, then trains. The test budget is a tenth of Observations,
        /// truncated; users are visited in Permute order, so the users reached after the budget
        /// runs out vary from call to call.
        /// </summary>
        public void SGD(int maxRounds)
        {
            Dictionary<string, HashSet<string>[]> dTrain = new Dictionary<string, HashSet<string>[]>();
            Dictionary<string, HashSet<string>[]> dTest = new Dictionary<string, HashSet<string>[]>();

            double testRatio = 0.1;
            int cTestSize = (int)(testRatio * m_dsDataset.Observations);

            // Each user's copy of all item IDs, minus the items they hold, gives the unheld items
            // used as negatives.
            HashSet<string> items = new HashSet<string>();

            foreach (BinaryItem i in m_dsDataset.Items)
            {
                items.Add(i.ID);
            }

            foreach (BinaryUser u in Permute(m_dsDataset.Users))
            {
                HashSet<string> localItems = new HashSet<string>(items);
                HashSet<string> trainList = new HashSet<string>();
                HashSet<string> trainListNeg = new HashSet<string>();
                HashSet<string> testList = new HashSet<string>();
                HashSet<string> testListNeg = new HashSet<string>();

                // A per-user test fraction: a random count from nextInt over the user's item
                // total, divided by that total. For example, a draw of 2 for a user with 5 items
                // gives 0.4, so each held item goes to test with chance about 0.4.
                int cTestSizeUser = RandomGenerator.nextInt(u.Items.Count());
                double biasDecision = cTestSizeUser / (1.0 * u.Items.Count());
                // The budget is checked once per user before the split, so the user who exhausts
                // it can still take more test items and leave cTestSize negative. With
                // biasDecision at 0, an item goes to test only if nextDouble returns exactly 0.
                if (!(cTestSize > 0))
                    biasDecision = 0.0; // No need to test anymore.

                foreach (BinaryItem i in u.Items)
                {
                    localItems.Remove(i.ID);

                    if (RandomGenerator.nextDouble() > biasDecision)
                    {
                        trainList.Add(i.ID);
                    }
                    else
                    {
                        testList.Add(i.ID);
                        cTestSize--;
                    }
                }

                // Unheld items get their own random fraction and do not count against cTestSize,
                // but the budget left after this user's held items decides whether any of them go
                // to test.
                cTestSizeUser = RandomGenerator.nextInt(localItems.Count());
                biasDecision = cTestSizeUser / (1.0 * localItems.Count());
                if (!(cTestSize > 0))
                    biasDecision = 0.0; // No need to test anymore.

                foreach (string itemId in localItems)
                {
                    if (RandomGenerator.nextDouble() > biasDecision)
                    {
                        trainListNeg.Add(itemId);
                    }
                    else
                    {
                        testListNeg.Add(itemId);
                    }
                }

                // Index 0 holds positives and index 1 negatives, the layout that SGD and
                // EvaluateRmse read.
                dTrain[u.ID] = new HashSet<string>[] { trainList, trainListNeg };
                dTest[u.ID] = new HashSet<string>[] { testList, testListNeg };
            }

            SGD(dTrain, dTest, maxRounds);
        }

        /// <summary>
        /// Each round walks users in dTrain key order. For every training positive it steps toward
        /// 1, then steps toward 0 on one negative drawn at random from that user's training
        /// negatives, so both kinds get equal numbers of updates. A user with positives needs a
        /// non-empty negative set, since ElementAt on an empty set throws. Returns the lowest test
        /// RMSE reached, or 9.9999999e7 after NaN or when maxRounds is 0.
        /// </summary>
        public double SGD(Dictionary<string, HashSet<string>[]> dTrain, Dictionary<string, HashSet<string>[]> dTest, int maxRounds)
        {
            Stopwatch sw = new Stopwatch();

            // Train.
            double evalTestRmse = 9.9999999e7;
            // Large starting values, so the first round stops early only on NaN or on a test RMSE
            // above 9.9999999e7.
            double testRmse = 9.9999999e7;

            int itrCounter = 0;

            //  For debugging.
            double train3Rmse = 0;

            for (int round = 0; round < maxRounds; round++)
            {
                // sse and n collect errors measured before each update, so the printed trainRmse
                // reflects parameters from partway through the round.
                double sse = 0; // For averaging
                int n = 0;

                sw.Reset();
                sw.Start();

                foreach (string user in dTrain.Keys)
                {
                    double localTrainRmse = 0;
                    double localTrain3 = 0;

                    int localTrainCounter = 0;

                    // itrCounter is not reset between rounds, so it counts user visits over all
                    // rounds so far; train3Rmse only feeds the printed line.
                    itrCounter++;

                    foreach (string item in dTrain[user][0])
                    {                                           
                        n++;
                        localTrainCounter++;

                        double rating = 1; // Implicit feedback
                        double prediction = Predict(user, item);

                        double err = rating - prediction;

                        sse += (err * err); // Average.

                        //  For debugging.
                        localTrainRmse += (err * err);
                        localTrain3 += System.Math.Abs(err);

                        update(user, item, err);

                        int idx = RandomGenerator.nextInt(dTrain[user][1].Count);

                        // ElementAt enumerates the HashSet up to idx, so each draw costs time in
                        // proportion to idx.
                        string rndItemNeg = dTrain[user][1].ElementAt(idx);

                        n++;
                        localTrainCounter++;

                        rating = 0;
                        prediction = Predict(user, rndItemNeg);

                        err = rating - prediction;

                        sse += (err * err); // Average.

                        localTrainRmse += (err * err);
                        localTrain3 += System.Math.Abs(err);

                        update(user, rndItemNeg, err);
                    }

                    if (localTrainCounter > 0)
                    {
                        localTrainRmse = Math.Sqrt(localTrainRmse / localTrainCounter);
                        localTrain3 = localTrain3 / localTrainCounter;

                        train3Rmse = train3Rmse + localTrainRmse;
                    }
                }

                train3Rmse = train3Rmse / itrCounter;

                double errorTrain = Math.Sqrt(sse / n);

                testRmse = EvaluateRmse(dTest);
                // The train evaluation scores positives and all negatives, unlike the sampled
                // training loop above.
                double trainRmseTrain = EvaluateRmse(dTrain);

                if (_verbose)
                    Console.WriteLine("Finished round " + round + " trainRmse: " + Math.Round(errorTrain, 4) +
                    " testRmse: " + Math.Round(testRmse, 4) +
                    ", train2 " + Math.Round(trainRmseTrain, 4) +
                    ", train3 " + Math.Round(train3Rmse, 4));

                // The stopwatch stops after both evaluations, so the printed time includes them.
                sw.Stop();

                if(_verbose)
                    Console.WriteLine("Time elapsed: {0}\n---------------", sw.Elapsed);

                // Check nan.
                if (double.IsNaN(testRmse))
                {
                    if (_verbose)
                        Console.WriteLine("Early termination due to NaN!!!!!!!!!!");

                    // NaN, for example from an empty test set where EvaluateRmse divides 0 by 0,
                    // ends training and returns this value in place of NaN.
                    testRmse = 9.9999999e7;
                    break;
                }
                // Check overfitting.
                if (evalTestRmse < testRmse)
                {
                    if (_verbose)
                        Console.WriteLine("Early termination!");

                    // Test RMSE rose, so the previous round's value is returned; the model
                    // parameters keep this round's updates.
                    testRmse = evalTestRmse;

                    break;
                }
                else
                {
                    // Otherwise this round's value becomes the bound the next round must not
                    // exceed.
                    evalTestRmse = testRmse;
                }

                // Update.
                itemBiasStep = itemBiasStep * learningDecay;
                // With the decay at 0.9, a step of 0.01 becomes 0.009 after the first kept round
                // and 0.0081 after the second.
                userBiasStep = userBiasStep * learningDecay;
                itemsTraitsStep = itemsTraitsStep * learningDecay;
                usersTraitsStep = usersTraitsStep * learningDecay;
            } // epochs

            return testRmse;
        }

        /// <summary>
        /// Same loop, early stopping and decay as the three-argument SGD, but each round visits
        /// every training negative instead of sampling one per positive. It also passes err scaled
        /// by 1e-2 to update, so the error term of a negative step is a hundredth of its error,
        /// while sse still counts the unscaled error.
        /// </summary>
        public double SGDII(Dictionary<string, HashSet<string>[]> dTrain, Dictionary<string, HashSet<string>[]> dTest, int maxRounds)
        {
            Stopwatch sw = new Stopwatch();

            // Train.
            double evalTestRmse = 9.9999999e7;
            double testRmse = 9.9999999e7;

            int itrCounter = 0;

            //  For debugging.
            double train3Rmse = 0;

            for (int round = 0; round < maxRounds; round++)
            {
                double sse = 0; // For averaging
                int n = 0;

                sw.Reset();
                sw.Start();

                foreach (string user in dTrain.Keys)
                {
                    double localTrainRmse = 0;
                    double localTrain3 = 0;

                    int localTrainCounter = 0;

                    itrCounter++;

                    foreach (string item in dTrain[user][0])
                    {
                        n++;
                        localTrainCounter++;

                        double rating = 1; // Implicit feedback
                        double prediction = Predict(user, item);

                        double err = rating - prediction;

                        sse += (err * err); // Average.

                        //  For debugging.
                        localTrainRmse += (err * err);
                        localTrain3 += System.Math.Abs(err);

                        update(user, item, err);
                    }

                    foreach(string item in dTrain[user][1])
                    {
                        n++;
                        localTrainCounter++;

                        double rating = 0;
                        double prediction = Predict(user, item);

                        double err = rating - prediction;

                        sse += (err * err);

                        localTrainRmse += (err * err);
                        localTrain3 += System.Math.Abs(err);

                        update(user, item, err * 1e-2);
                    }

                    localTrainRmse = Math.Sqrt(localTrainRmse / localTrainCounter);
                    localTrain3 = localTrain3 / localTrainCounter;

                    train3Rmse = train3Rmse + localTrainRmse;
                }

                train3Rmse = train3Rmse / itrCounter;

                double errorTrain = Math.Sqrt(sse / n);

                testRmse = EvaluateRmse(dTest);
                double trainRmseTrain = EvaluateRmse(dTrain);

                if(_verbose)
                    Console.WriteLine("Finished round " + round + " trainRmse: " + Math.Round(errorTrain, 4) +
                    " testRmse: " + Math.Round(testRmse, 4) +
                    ", train2 " + Math.Round(trainRmseTrain, 4) +
                    ", train3 " + Math.Round(train3Rmse, 4));

                sw.Stop();

                if(_verbose)
                    Console.WriteLine("Time elapsed: {0}\n---------------", sw.Elapsed);

                // Check nan.
                if (double.IsNaN(testRmse))
                {
                    if (_verbose)
                        Console.WriteLine("Early termination due to NaN!!!!!!!!!!");

                    testRmse = 9.9999999e7;
                    break;
                }
                // Check overfitting.
                if (evalTestRmse < testRmse)
                {
                    if (_verbose)
                        Console.WriteLine("Early termination!");

                    testRmse = evalTestRmse;

                    break;
                }
                else
                {
                    evalTestRmse = testRmse;
                }

                // Update.
                itemBiasStep = itemBiasStep * learningDecay;
                userBiasStep = userBiasStep * learningDecay;
                itemsTraitsStep = itemsTraitsStep * learningDecay;
                usersTraitsStep = usersTraitsStep * learningDecay;
            } // epochs

            return testRmse;
        }

        /// <summary>
        /// Scores every item for the first nUsers users in UserTraits key order, with -1 meaning
        /// all of them, and selects each user's topK highest scores. Here nUsers is the parameter,
        /// not the field, and must not exceed the number of users, or ss[i] throws. Scores leave
        /// out mue and the user bias, which are the same for every item of one user, so the order
        /// matches recommend's except that held items are not skipped.
        /// </summary>
        public void doOnlineRec(int nUsers, int topK)
        {
            List<string> ss = UserTraits.Keys.ToList();

            if (-1 == nUsers)
                nUsers = ss.Count;

            Dictionary<string, double> res = new Dictionary<string, double>();

            for (int i = 0; i < nUsers; i++)
            {
                string sUID = ss[i];
                res.Clear();

                foreach (string s in ItemTraits.Keys)
                {
                    double val = ItemBiases[s]; // Bi. Note: mue is left out.

                    for (int j = 0; j < dim; j++)
                    {
                        val = val + UserTraits[sUID][j] * ItemTraits[s][j]; // Qij * Pui
                    }

                    res.Add(s, val);
                }
                
                List<double> lDoubles = res.OrderByDescending(e => e.Value).Take(topK).Select(e => e.Value).ToList<double>();
            }
        }

        /// <summary>
        /// Returns a new list after lRes.Count swaps between two randomly drawn positions, which
        /// may coincide; the input sequence is only read.
        /// </summary>
        public List<BinaryUser> Permute(IEnumerable<BinaryUser> lUsers)
        {
            List<BinaryUser> lRes = new List<BinaryUser>();

            foreach (BinaryUser u in lUsers)
                lRes.Add(u);

            for (int i = 0; i < lRes.Count; i++)
            {
                int p = RandomGenerator.nextInt(lRes.Count);
                int q = RandomGenerator.nextInt(lRes.Count);

                var temp = lRes[p];
                lRes[p] = lRes[q];
                lRes[q] = temp;
            }

            return lRes;
        }

        public override List<BinaryItem> recommend(BinaryUser u, int cRecommendations)
        {
            return recommend(u.ID, cRecommendations);
        }

        /// <summary>
        /// The constructor sets this to its dataset; recommend uses it to skip items the user
        /// already holds.
        /// </summary>
        public BinaryDataset TrainDataset { get; set; }

        /// <summary>
        /// Ranks the items the user does not hold in TrainDataset by mue + bu + bi + pu·qi and
        /// returns the top cRecommendations, or fewer if not enough remain. Unlike Predict, an
        /// unknown sUID gets no cold-start handling: UserBiases[sUID] throws KeyNotFoundException.
        /// Ties keep dictionary enumeration order, because OrderByDescending is stable.
        /// </summary>
        public override List<BinaryItem> recommend(string sUID, int cRecommendations)
        {
            Dictionary<string, double> res = new Dictionary<string, double>();

            double bias = mue + UserBiases[sUID];

            foreach (string s in ItemTraits.Keys)
            {
                if (TrainDataset.GetUser(sUID).Items.Contains(TrainDataset.GetItem(s)))
                {
                    // training item.
                    continue;
                }

                double val = ItemBiases[s]; // Bi

                for (int j = 0; j < dim; j++)
                {
                    val = val + UserTraits[sUID][j] * ItemTraits[s][j]; // Qij * Pui
                }

                res.Add(s, bias + val);
            }

            List<string> lStrings = res.OrderByDescending(e => e.Value).Take(cRecommendations).Select(e => e.Key).ToList<string>();

            List<BinaryItem> lBinaryItems = new List<BinaryItem>();

            // IDs are mapped back through m_dsOriginal, which is the same dataset as TrainDataset
            // unless the property is reassigned.
            foreach (string s in lStrings)
                lBinaryItems.Add(m_dsOriginal.GetItem(s));

            return lBinaryItems;
        }
    }
}
