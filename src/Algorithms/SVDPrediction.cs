/*
 * Predicts ratings with a biased matrix-factorisation model. Each prediction is the global rating
 * mean plus a user bias, an item bias and the products of the user and item latent values, clamped
 * to the range 1 to 5. The constructor computes the mean, creates empty bias and latent
 * dictionaries, and runs Train. Train alternates bias fitting over the whole dataset with joint
 * latent fitting on a fresh train/test split, all by stochastic gradient descent, and prints
 * progress to the console. The other training routines share the same dictionaries and the Get*
 * helpers, which fall back to zero bias or an all-ones vector for users and items that have no
 * stored entry.
 */
using RecommenderSystem.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Algorithms
{
    class SVDPrediction : PredictionAlgorithm
    {
        /// <summary>
        /// Step size for every gradient update of biases and latent values; the regularisation
        /// parameter below pulls each updated parameter toward zero in proportion to its size.
        /// </summary>
        private double m_dLearningRate = 0.005;
        private double m_dRegularizationParameter = 0.03;
        /// <summary>
        /// Read only by TrainIV, as the test RMSE at or below which its loop ends.
        /// </summary>
        private double m_dEpsilon = 0.1;


        /// <summary>
        /// Source of users, items and ratings; its Split method produces the train/test partitions.
        /// </summary>
        private Dataset m_dsDataset;

        /// <summary>
        /// Entries appear only when a bias-training routine first writes them, so GetItemBias and
        /// GetUserBias return 0 for anything not yet trained.
        /// </summary>
        private Dictionary<Item, double> m_dItemBias;
        private Dictionary<User, double> m_dUserBias;

        /// <summary>
        /// Each array has m_cDimensions entries; the feature loops change these arrays in place
        /// through the references the Get* helpers return.
        /// </summary>
        private Dictionary<Item, double[]> m_dItemLatent;
        private Dictionary<User, double[]> m_dUserLatent;

        private double m_dRatingAverage;

        /// <summary>
        /// With zero dimensions the model reduces to mean plus biases, and Train then runs a single
        /// round.
        /// </summary>
        private int m_cDimensions;

        /// <summary>
        /// Training runs inside the constructor, so construction can take long and writes to the
        /// console; the object is ready to predict as soon as it returns.
        /// </summary>
        public SVDPrediction(Dataset ds, int cDimentions) {
            m_dsDataset = ds;

            m_dRatingAverage = 0.0;
            int cRatings = 0;
            m_cDimensions = cDimentions;

            foreach (User u in m_dsDataset.Users) {
                foreach (Item i in u.Items) {
                    m_dRatingAverage += u.GetRating(i);
                    cRatings++;
                }
            }
            // Example: ratings 4, 2 and 3 give 9 / 3 = 3.0. With no ratings at all, cRatings is 0
            // and the division yields NaN.
            m_dRatingAverage /= cRatings;


            // The dictionaries must exist before Train, because training and every Get* helper
            // read them.
            m_dItemBias = new Dictionary<Item, double>();
            m_dUserBias = new Dictionary<User, double>();

            m_dItemLatent = new Dictionary<Item, double[]>();
            m_dUserLatent = new Dictionary<User, double[]>();

            Train();
        }

        /// <summary>
        /// Returns the root mean squared error of the full model (biases plus latent values,
        /// clamped) over every user/item/rating triple in dTest. For example, errors of 1 and -1
        /// give sqrt(2 / 2) = 1. An empty dTest divides 0 by 0 and yields NaN.
        /// </summary>
        private double ComputeRMSE(Dictionary<User,Dictionary<Item,double>> dTest) {

            double dRMSE = 0;
            int cUsers = 0, cCount = 0;
            foreach (KeyValuePair<User, Dictionary<Item, double>> pair in dTest) {
                User u = pair.Key;
                // The user's vector and bias are fetched once and reused for all of that user's
                // test items.
                double[] adUserLatent = GetUserLatent(u);
                double dUserBias = GetUserBias(u);
                foreach (KeyValuePair<Item, double> pair2 in pair.Value) {
                    Item i = pair2.Key;
                    double dItemBias = GetItemBias(i);
                    double[] adItemLatent = GetItemLatent(i);

                    double dPrediction = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);
                    double dTrue = pair2.Value;
                    double dError = dTrue - dPrediction;
                    dRMSE += (dError * dError);
                    cCount++;
                }
                cUsers++;
            }

            dRMSE = Math.Sqrt(dRMSE / cCount);

            return dRMSE;
        }
    
        /// <summary>
        /// Hands the fraction unchanged to Dataset.Split, then copies each partition's ratings into
        /// nested user → item → rating dictionaries. The training loops can then walk plain pairs
        /// without calling GetRating.
        /// </summary>
        private void Split(double dTrainTestSplit,out Dictionary<User,Dictionary<Item,double>> dTrain,out Dictionary<User, Dictionary<Item, double>> dTest ) {
            dTrain = new Dictionary<User, Dictionary<Item, double>>();
            dTest = new Dictionary<User, Dictionary<Item, double>>();

            Dataset dsTrain, dsTest;

            m_dsDataset.Split(dTrainTestSplit, out dsTrain,out dsTest);

            foreach(User u in dsTrain.Users) {
                // A user gets an entry even when its item list is empty.
                dTrain[u] = new Dictionary<Item, double>();
                foreach (Item i in u.Items)
                    dTrain[u][i] = u.GetRating(i);
            }
            foreach (User u in dsTest.Users) {
                dTest[u] = new Dictionary<Item, double>();
                foreach (Item i in u.Items)
                    dTest[u][i] = u.GetRating(i);
            }
        }

        /// <summary>
        /// Allocates a vector for every dataset user and item and sets every entry to 1.0. It then
        /// runs up to six rounds of TrainBiases on the whole dataset followed by TrainFeatures,
        /// which draws a new split each round, and finally prints the elapsed time.
        /// </summary>
        private void Train() {

            int cIterations = 6;

            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u] = new double[m_cDimensions];
            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i] = new double[m_cDimensions];

            // Starting every value at 1.0 makes each product add 1, so early predictions sit at
            // the top of the range. With a baseline of 3.5, the first product gives 4.5 and the
            // second 5.5, which is clamped to 5.
            for (int iDimension = 0; iDimension < m_cDimensions; iDimension++) {
                foreach (User u in m_dsDataset.Users) {
                    m_dUserLatent[u][iDimension] = 1.0;
                }
                foreach (Item i in m_dsDataset.Items) {
                    m_dItemLatent[i][iDimension] = 1.0;
                }
            }

            DateTime dtStart = DateTime.Now;

            if (m_cDimensions == 0)
                cIterations = 1;
            // TrainBiases predicts with null vectors, so each round refits the biases against the
            // ratings alone, starting from the values left by the previous round.
            for(int iIteration = 0; iIteration < cIterations; iIteration++) {
                TrainBiases();

                TrainFeatures(dtStart);
            }

            Console.WriteLine("SVD training time was " + Math.Round((DateTime.Now - dtStart).TotalSeconds, 0) + "seconds");

        }

        /// <summary>
        /// Leaves the arrays at their allocated zeros and trains one feature at a time through
        /// TrainFeature with a sampling portion. That overload re-randomises the feature before
        /// fitting it.
        /// </summary>
        private void TrainIII() {
            int cIterations = 6;

            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u] = new double[m_cDimensions];
            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i] = new double[m_cDimensions];

            DateTime dtStart = DateTime.Now;

            if (m_cDimensions == 0)
                cIterations = 1;
            for (int iIteration = 0; iIteration < cIterations; iIteration++) {
                TrainBiases();


                for (int iFeature = 0; iFeature < m_cDimensions; iFeature++) {
                    // The portion is 2^-(3 - iIteration - 1) for six iterations: 0.25, 0.5, 1, 2,
                    // 4 and 8 for iterations 0 to 5. Values of 1 or more select every rating
                    // whenever nextDouble stays below 1.
                    TrainFeature(iFeature, Math.Pow(2, -(cIterations / 2 - iIteration - 1)), dtStart);
                }
            }

            Console.WriteLine("SVD training time was " + Math.Round((DateTime.Now - dtStart).TotalSeconds, 0) + "seconds");

        }


        /// <summary>
        /// Uses one split throughout: biases are trained with early stopping on the test set, then
        /// each feature is fitted in turn on the same partitions.
        /// </summary>
        private void TrainII() {

            Dictionary<User, Dictionary<Item, double>> dTrain = null, dTest = null;
            double dTrainTestSplit = 0.9;


            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u] = new double[m_cDimensions];
            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i] = new double[m_cDimensions];

            Split(dTrainTestSplit, out dTrain, out dTest);

            TrainBiases(dTrain, dTest);
            for (int iFeature = 0; iFeature < m_cDimensions; iFeature++) {
                TrainFeature(iFeature, dTrain, dTest);
            }
        }


        /// <summary>
        /// Fits all dimensions jointly on a fresh split. Lower dimensions get more updates: for
        /// each rating, step iDimension updates dimensions 0 through iDimension. With 3 dimensions
        /// the steps touch {0}, {0,1} and {0,1,2}, so dimension 0 is updated three times and
        /// dimension 2 once.
        /// </summary>
        private void TrainFeatures(DateTime dtStart) {
            Dictionary<User, Dictionary<Item, double>> dTrain = null, dTest = null;
            double dTrainTestSplit = 0.9;

            Split(dTrainTestSplit,out dTrain, out dTest);

       
            double dBestTestRMSE = double.PositiveInfinity;
            double dPrevTestRMSE = double.PositiveInfinity;
            double dTrainRMSE = double.PositiveInfinity, dPrevTrainRMSE = double.PositiveInfinity;
            int cUsers = 0, cCount = 0, cIterations = 0;
            // Runs at least 10 epochs and at most 200; after the first 10 it continues only while
            // the latest test RMSE has not risen above the previous one. dBestTestRMSE holds the
            // latest value, not the minimum.
            while ((dBestTestRMSE <= dPrevTestRMSE || cIterations < 10) && cIterations < 200) {

                cUsers = 0;
                cCount = 0;
                dTrainRMSE = 0.0;
                foreach (KeyValuePair<User, Dictionary<Item, double>> pairUser in dTrain) {
                    User u = pairUser.Key;
                    double dUserBias = GetUserBias(u);
                    // Updates go into this array reference. For a user with no dictionary entry,
                    // GetUserLatent returns a new array, and changes to it are not kept.
                    double[] adUserLatent = GetUserLatent(u);
                    foreach (KeyValuePair<Item, double> pairRating in pairUser.Value) {
                        Item i = pairRating.Key;
                        double dItemBias = GetItemBias(i);
                        double[] adItemLatent = GetItemLatent(i);

                        for (int iDimension = 0; iDimension < m_cDimensions; iDimension++) {

                            // The prediction is recomputed at every step, so each step sees the
                            // effect of the previous one, and the error is counted m_cDimensions
                            // times per rating in the train RMSE.
                            double dPrediction = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);

                            double dTrue = pairRating.Value;
                            double dError = dTrue - dPrediction;


                            dTrainRMSE += dError * dError;
                            cCount++;

                            for (int i2 = 0; i2 <= iDimension; i2++) {
                                adUserLatent[i2] += m_dLearningRate * (dError * adItemLatent[i2] - m_dRegularizationParameter * adUserLatent[i2]);
                                // The item update reads the user value already changed on the line
                                // above, so the two updates are sequential rather than
                                // simultaneous.
                                adItemLatent[i2] += m_dLearningRate * (dError * adUserLatent[i2] - m_dRegularizationParameter * adItemLatent[i2]);
                            }
                        }
                    }

                    cUsers++;
                }
                dPrevTrainRMSE = dTrainRMSE;
                dTrainRMSE = Math.Sqrt(dTrainRMSE / cCount);

                // The previous value is shifted before the new test RMSE is computed, so the loop
                // condition compares consecutive epochs.
                dPrevTestRMSE = dBestTestRMSE;
                dBestTestRMSE = ComputeRMSE(dTest);

                // Epochs print with no separator between them; the WriteLine after the loop ends
                // the line.
                Console.Write("" + cIterations + "," + Math.Round(dTrainRMSE,4) + "," + Math.Round(dBestTestRMSE,4));
                cIterations++;
            }
            Console.WriteLine();
        }


        /// <summary>
        /// Fits only feature iFeature after re-randomising it to nextDouble() * 2 - 1 for every
        /// dataset user and item. After each gradient step, with probability dLearnRate, it adds
        /// nextDouble() - 0.5 as a random jolt. It runs at least 50 and at most 200 epochs,
        /// continuing after 50 only while the test RMSE has not risen.
        /// </summary>
        private void TrainFeature(int iFeature, Dictionary<User,Dictionary<Item,double>> dTrain, Dictionary<User, Dictionary<Item, double>> dTest) {
            double dPrevBestTestRMSE = double.PositiveInfinity, dBestTestRMSE = double.PositiveInfinity;
            double dPrevBestTrainRMSE = double.PositiveInfinity, dTrainRMSE = 0;
            int cUsers = 0, cCount = 0, cIterations = 0;

            double dLearnRate = 0.5;

            // Direct indexing requires arrays already allocated for every dataset user and item; a
            // missing key throws KeyNotFoundException.
            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u][iFeature] = RandomGenerator.nextDouble() * 2.0 - 1.0;
            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i][iFeature] = RandomGenerator.nextDouble() * 2.0 - 1.0;


            // dLearnRate starts at 0.5 and shrinks by 0.9 per epoch, so after 50 epochs the jolt
            // probability is about 0.5 × 0.9^50 ≈ 0.0026.
            while ((dBestTestRMSE <= dPrevBestTestRMSE || cIterations<50) && cIterations < 200) {
                cCount = 0;
                cUsers = 0;
                dTrainRMSE = 0.0;
                foreach (KeyValuePair<User, Dictionary<Item, double>> pairUser in dTrain) {
                    User u = pairUser.Key;
                    double dUserBias = GetUserBias(u);
                    double[] adUserLatent = GetUserLatent(u);
                    foreach (KeyValuePair<Item, double> pairRating in pairUser.Value) {
                        Item i = pairRating.Key;

                        double dItemBias = GetItemBias(i);
                        double[] adItemLatent = GetItemLatent(i);

                        double dPrediction = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);

                        double dTrue = pairRating.Value;
                        double dError = dTrue - dPrediction;


                        dTrainRMSE += dError * dError;
                        cCount++;

                        adUserLatent[iFeature] += m_dLearningRate * (dError * adItemLatent[iFeature] - m_dRegularizationParameter * adUserLatent[iFeature]);
                        if (RandomGenerator.nextDouble() < dLearnRate)
                            adUserLatent[iFeature] += RandomGenerator.nextDouble() - 0.5;
                        // As in the other loops, the item step uses the user value already updated
                        // and possibly jolted just above.
                        adItemLatent[iFeature] += m_dLearningRate * (dError * adUserLatent[iFeature] - m_dRegularizationParameter * adItemLatent[iFeature]);
                        if (RandomGenerator.nextDouble() < dLearnRate)
                            adItemLatent[iFeature] += RandomGenerator.nextDouble() - 0.5;

                    }

                    cUsers++;
                }
                dPrevBestTrainRMSE = dTrainRMSE;
                dTrainRMSE = Math.Sqrt(dTrainRMSE / cCount);

                dPrevBestTestRMSE = dBestTestRMSE;
                dBestTestRMSE = ComputeRMSE(dTest);
                Console.Write("" + iFeature + "," + cIterations + "," + Math.Round(dTrainRMSE, 4) + "," + Math.Round(dBestTestRMSE, 4));


                cIterations++;
                dLearnRate *= 0.9;

            }
            Console.WriteLine();
        }

        /// <summary>
        /// Has no separate test set. Each epoch samples each rating of each dataset user with
        /// probability dPortion, and the RMSE over the sampled ratings is kept in dBestTestRMSE.
        /// dLearnRate starts at 0 and is only multiplied, so the loop ends once the improvement
        /// drops to 0.00001 or less, or after 20 epochs.
        /// </summary>
        private void TrainFeature(int iFeature, double dPortion, DateTime dtStart) {
            double dPrevBestTestRMSE = double.PositiveInfinity, dBestTestRMSE = 10000;
            int cUsers = 0, cCount = 0, cIterations = 0;

            double dLearnRate = 0.0;

            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u][iFeature] = RandomGenerator.nextDouble() * 2.0 - 1.0;
            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i][iFeature] = RandomGenerator.nextDouble() * 2.0 - 1.0;


            // On the first check, infinity minus 10000 exceeds the threshold, so at least one
            // epoch always runs.
            while ((dPrevBestTestRMSE - dBestTestRMSE > 0.00001 || dLearnRate>0.01) && cIterations < 20) {
                cUsers = 0;
                cCount = 0; 
                dPrevBestTestRMSE = dBestTestRMSE;
                dBestTestRMSE = 0.0;
                foreach (User u in m_dsDataset.Users) {

                    double dUserBias = GetUserBias(u);
                    double[] adUserLatent = GetUserLatent(u);
                    foreach (Item i in u.Items) {
                        if (RandomGenerator.nextDouble() < dPortion) {

                            double dItemBias = GetItemBias(i);
                            double[] adItemLatent = GetItemLatent(i);

                            double dPrediction = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);
                            if (double.IsNaN(dPrediction))
                                Console.WriteLine("BUGBUG");

                            double dTrue = u.GetRating(i);
                            double dError = dTrue - dPrediction;


                            dBestTestRMSE += dError * dError;
                            cCount++;


                            // This runs iFeature + 1 times and repeats the same update on feature
                            // iFeature with the same dError, so feature k gets k + 1 consecutive
                            // steps per sampled rating.
                            for (int i2 = 0; i2 <= iFeature; i2++) {
                                adUserLatent[iFeature] += m_dLearningRate * (dError * adItemLatent[iFeature] - m_dRegularizationParameter * adUserLatent[iFeature]);
                                adItemLatent[iFeature] += m_dLearningRate * (dError * adUserLatent[iFeature] - m_dRegularizationParameter * adItemLatent[iFeature]);
                            }
                        }

                    }

                    cUsers++;
                }
                // If no rating is sampled, cCount is 0 and the result is NaN. NaN comparisons are
                // false, so the loop condition then fails and training of this feature stops.
                dBestTestRMSE = Math.Sqrt(dBestTestRMSE / cCount);

                // Prints the feature, epoch, sampled RMSE, portion capped at 1 and elapsed minutes
                // since dtStart.
                Console.Write("" + iFeature + "," + cIterations + "," + Math.Round(dBestTestRMSE, 4) + ", " + Math.Min(dPortion, 1.0) +", " + Math.Round((DateTime.Now-dtStart).TotalMinutes,2));
                cIterations++;
                dLearnRate *= 0.9;
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Same sampled scheme as the previous overload, but it allows up to 200 epochs and makes a
        /// single update per sampled rating, with a jolt branch controlled by dLearnRate.
        /// </summary>
        private void TrainFeatureII(int iFeature, double dPortion, DateTime dtStart) {
            double dPrevBestTestRMSE = double.PositiveInfinity, dBestTestRMSE = 10000;
            int cUsers = 0, cCount = 0, cIterations = 0;

            double dLearnRate = 0.0;

            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u][iFeature] = RandomGenerator.nextDouble() * 2.0 - 1.0;
            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i][iFeature] = RandomGenerator.nextDouble() * 2.0 - 1.0;


            while ((dPrevBestTestRMSE - dBestTestRMSE > 0.00001 || dLearnRate > 0.01) && cIterations < 200) {
                cUsers = 0;
                cCount = 0;
                dPrevBestTestRMSE = dBestTestRMSE;
                dBestTestRMSE = 0.0;
                foreach (User u in m_dsDataset.Users) {

                    double dUserBias = GetUserBias(u);
                    double[] adUserLatent = GetUserLatent(u);
                    foreach (Item i in u.Items) {
                        if (RandomGenerator.nextDouble() < dPortion) {

                            double dItemBias = GetItemBias(i);
                            double[] adItemLatent = GetItemLatent(i);

                            double dPrediction = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);
                            if (double.IsNaN(dPrediction))
                                Console.WriteLine("BUGBUG");

                            double dTrue = u.GetRating(i);
                            double dError = dTrue - dPrediction;


                            dBestTestRMSE += dError * dError;
                            cCount++;


                            adUserLatent[iFeature] += m_dLearningRate * (dError * adItemLatent[iFeature] - m_dRegularizationParameter * adUserLatent[iFeature]);
                            if (RandomGenerator.nextDouble() < dLearnRate)
                                adUserLatent[iFeature] += RandomGenerator.nextDouble() - 0.5;
                            adItemLatent[iFeature] += m_dLearningRate * (dError * adUserLatent[iFeature] - m_dRegularizationParameter * adItemLatent[iFeature]);
                            if (RandomGenerator.nextDouble() < dLearnRate)
                                adItemLatent[iFeature] += RandomGenerator.nextDouble() - 0.5;
                        }

                    }

                    cUsers++;
                }
                dBestTestRMSE = Math.Sqrt(dBestTestRMSE / cCount);

                Console.Write("" + iFeature + "," + cIterations + "," + Math.Round(dBestTestRMSE, 4) + ", " + Math.Min(dPortion, 1.0) +", " + Math.Round((DateTime.Now-dtStart).TotalMinutes,2));
                cIterations++;
                dLearnRate *= 0.9;
            }
            Console.WriteLine();
        }

        
        /// <summary>
        /// Starts from mean plus biases, then adds each product in turn and clamps to [1, 5] after
        /// every addition, so the result depends on the order of the products. Example: baseline
        /// 4.5 with products +1 then -1 gives 5.5 → 5, then 4, whereas clamping the plain sum would
        /// give 4.5. Null vectors yield the bias-only prediction used by bias training.
        /// </summary>
        private double ComputePrediction(double dUserBias, double dItemBias, double [] adUserLatent,double [] adItemLatent) {
            double dPrediction = m_dRatingAverage + dUserBias + dItemBias;
            if (adUserLatent != null && adItemLatent != null) {
                for (int iDimension = 0; iDimension < m_cDimensions; iDimension++) {
                    dPrediction += adUserLatent[iDimension] * adItemLatent[iDimension];
                    if (dPrediction > 5)
                        dPrediction = 5;
                    if (dPrediction < 1)
                        dPrediction = 1;
                }
            }
                // This final clamp covers the bias-only path and the case of zero dimensions.
                if (dPrediction > 5) dPrediction = 5;
            if (dPrediction < 1) dPrediction = 1;
            return dPrediction;
        }

        /// <summary>
        /// Fits the biases on dTrain with bias-only predictions, but judges them by ComputeRMSE on
        /// dTest, which includes the latent products. It continues while the test RMSE does not
        /// rise, for at most 200 epochs; on the first check, infinity &gt;= infinity is true.
        /// </summary>
        private void TrainBiases(Dictionary<User,Dictionary<Item,double>> dTrain,Dictionary<User,Dictionary<Item,double>> dTest) {

            double dPrevTestRMSE = double.PositiveInfinity, dTestRMSE = double.PositiveInfinity;
            int cUsers= 0, cCount= 0, cIterations = 0;
          
            double dTrainRMSE = 0.0;
            while (dPrevTestRMSE >= dTestRMSE && cIterations<200) {
                cUsers = 0;
                dTrainRMSE = 0.0;
                cCount = 0;

                foreach (KeyValuePair<User,Dictionary<Item,double>> pair in dTrain) {
                    User u = pair.Key;
                    double dUserBias = GetUserBias(u);



                    

                    foreach (KeyValuePair<Item,double> pair2 in pair.Value) {
                        Item i = pair2.Key;
                        double dItemBias = GetItemBias(i);

                        double dPrediction = ComputePrediction(dUserBias, dItemBias,null,null);
                        double dTrue = pair2.Value;
                        double dError = dTrue - dPrediction; 

                        dTrainRMSE += (dError * dError);
                        cCount++;
                         
                        // train parameters
                        m_dUserBias[u] = dUserBias = dUserBias + m_dLearningRate * (dError - m_dRegularizationParameter * dUserBias);
                        // The user bias is written back and carried in dUserBias to that user's
                        // next rating. The item step reuses the same dError. Example: error 1 on a
                        // zero bias gives 0.005 × (1 − 0) = 0.005.
                        m_dItemBias[i] = dItemBias + m_dLearningRate * (dError - m_dRegularizationParameter * dItemBias);
                    }
                    cUsers++;
                }
                dTrainRMSE = Math.Sqrt(dTrainRMSE / cCount);

                dPrevTestRMSE = dTestRMSE;
                dTestRMSE = ComputeRMSE(dTest);

                Console.Write("" + cIterations+"," + Math.Round(dTrainRMSE, 4)+","+ Math.Round(dTestRMSE,4));

                cIterations++;
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Fits the biases over every rating in the dataset and stops when the train RMSE improves
        /// by 0.00001 or less, or after 200 epochs. The start value of 10000 makes the first check
        /// pass against infinity, and an empty dataset gives NaN, which stops the loop.
        /// </summary>
        private void TrainBiases() {

            double dPrevTrainRMSE = double.PositiveInfinity;
            int cUsers = 0, cCount = 0, cIterations = 0;

            double dTrainRMSE = 10000;
            while (dPrevTrainRMSE - dTrainRMSE > 0.00001 && cIterations<200){
                cUsers = 0;
                dPrevTrainRMSE = dTrainRMSE;
                dTrainRMSE = 0.0;
                cCount = 0;                
                foreach (User u in m_dsDataset.Users) {
                    double dUserBias = GetUserBias(u);

                    foreach (Item i in u.Items) {
                        double dItemBias = GetItemBias(i);

                        double dPrediction = ComputePrediction(dUserBias, dItemBias, null, null);
                        double dTrue = u.GetRating(i); 
                        double dError = dTrue - dPrediction;

                        dTrainRMSE += (dError * dError);
                        cCount++;

                        // train parameters
                        m_dUserBias[u] = dUserBias = dUserBias + m_dLearningRate * (dError - m_dRegularizationParameter * dUserBias);
                        // Example with regularisation: bias 0.2 and error -0.5 give 0.2 + 0.005 ×
                        // (−0.5 − 0.006) = 0.19747.
                        m_dItemBias[i] = dItemBias + m_dLearningRate * (dError - m_dRegularizationParameter * dItemBias);
                    }
                    cUsers++;
                }
                dTrainRMSE = Math.Sqrt(dTrainRMSE / cCount);

                Console.Write("" + cIterations + "," + Math.Round(dTrainRMSE, 4));
                
                cIterations++;
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Updates biases and latent vectors together for each training rating, using an unclamped
        /// prediction built with DotProduct. It has no epoch cap and loops until the test RMSE
        /// falls to m_dEpsilon or below; dDelta records the largest error seen in each epoch.
        /// </summary>
        private void TrainIV() {
            double dDelta = double.PositiveInfinity;
            double dPrediction = 0;
            double dTrue = 0;
            double dError = 0;
            int cIterations = 0;
            int cUsers = 0;

            Dictionary<User, Dictionary<Item, double>> dTrain = null, dTest = null;
            double dTrainTestSplit = 0.9;

            Split(dTrainTestSplit, out dTrain, out dTest);

            double dTestRMSE = double.PositiveInfinity;
            while(dTestRMSE > m_dEpsilon) { 
                dDelta = 0;
                cUsers = 0;
                foreach (KeyValuePair<User,Dictionary<Item,double>> pairUser in dTrain) {
                    User u = pairUser.Key;
                    double[] adUserLatentVector = GetUserLatent(u);
                    double dUserBias = GetUserBias(u);
                    foreach (KeyValuePair<Item, double> pairRating in pairUser.Value) {
                        Item i = pairRating.Key;
                        double dItemBias = GetItemBias(i);
                        double[] adItemLatentVector = GetItemLatent(i);
                        double dDotProduct = DotProduct(adUserLatentVector, adItemLatentVector);
                        dPrediction = m_dRatingAverage + dUserBias + dItemBias + dDotProduct;

                        dTrue = pairRating.Value;
                        dError = dTrue - dPrediction;

                        // train parameters… update the latent factor
                        m_dUserBias[u] = dUserBias = dUserBias + m_dLearningRate * (dError - m_dRegularizationParameter * dUserBias);
                        m_dItemBias[i] = dItemBias + m_dLearningRate * (dError - m_dRegularizationParameter * dItemBias);
                        // ComputeRevisedVector returns new arrays that replace the dictionary
                        // entries, so the item revision below still reads the user vector from
                        // before this step.
                        m_dUserLatent[u] = ComputeRevisedVector(adUserLatentVector, adItemLatentVector, dError);
                        m_dItemLatent[i] = ComputeRevisedVector(adItemLatentVector, adUserLatentVector, dError);
                        if (dError > dDelta)
                            dDelta = dError;
                    }
                    cUsers++;
                }
                
                dTestRMSE = ComputeRMSE(dTest);
                Console.WriteLine(""+cIterations+","+dTestRMSE);
                cIterations++;
            }
        }

        /// <summary>
        /// Returns a new array and leaves both inputs unchanged; each entry takes one gradient
        /// step, original + rate × (error × aux − reg × original). Example: original 1, aux 1 and
        /// error 0.5 give 1 + 0.005 × (0.5 − 0.03) = 1.00235.
        /// </summary>
        private double [] ComputeRevisedVector(double [] adOriginal, double [] adAux, double dError) {
            double[] adNew = new double[m_cDimensions];
            for (int iDimension = 0; iDimension < m_cDimensions; iDimension++) {
                adNew[iDimension] = adOriginal[iDimension] + m_dLearningRate * (dError * adAux[iDimension] - m_dRegularizationParameter * adOriginal[iDimension]);
            }

            return adNew;
        }

        /// <summary>
        /// Returns the stored array itself, so callers can change the model through it. An unknown
        /// user gets a new all-ones vector that is never stored.
        /// </summary>
        private double [] GetUserLatent(User u) {
            if (m_dUserLatent.ContainsKey(u))
                return m_dUserLatent[u];
            else {
                double[] adUserLatentVector = new double[m_cDimensions];
                for (int iDimension = 0; iDimension < m_cDimensions; iDimension++)
                    adUserLatentVector[iDimension] = 1.0;
                return adUserLatentVector;
            }
        }
        /// <summary>
        /// Same fallback as GetUserLatent, applied to items.
        /// </summary>
        private double [] GetItemLatent(Item i) {
            if (m_dItemLatent.ContainsKey(i))
                return m_dItemLatent[i];
            else {
                double[] adUserLatentVector = new double[m_cDimensions];
                for (int iDimension = 0; iDimension < m_cDimensions; iDimension++)
                    adUserLatentVector[iDimension] = 1.0;
                return adUserLatentVector;
            }
        }

        /// <summary>
        /// Users without a trained bias count as 0.
        /// </summary>
        private double GetUserBias(User u) {
            if (m_dUserBias.ContainsKey(u))
                return m_dUserBias[u];
            else
                return 0.0;
        }
        private double GetItemBias(Item i) {
            if (m_dItemBias.ContainsKey(i))
                return m_dItemBias[i];
            else
                return 0.0;
        }

        /// <summary>
        /// Sums over the first m_cDimensions entries with no clamping, unlike ComputePrediction.
        /// </summary>
        private double DotProduct(double [] a1, double [] a2) {
            double d = 0.0;
            for (int iDimension = 0; iDimension < m_cDimensions; iDimension++)
                d += (a1[iDimension] * a2[iDimension]);
            return d;
        }


        /// <summary>
        /// The returned value comes from ComputePrediction, so it always lies in [1, 5].
        /// </summary>
        public override double PredictRating(User u, Item i) {

            double[] adUserLatentVector =GetUserLatent(u);
            double[] adItemLatentVector = GetItemLatent(i);
            double dProduct = DotProduct(adUserLatentVector, adItemLatentVector);
            double dUserBias = GetUserBias(u);
            double dItemBias = GetItemBias(i);
            return ComputePrediction(dUserBias, dItemBias, adUserLatentVector, adItemLatentVector);
        }

        /// <summary>
        /// Builds a distribution over the rating values that other users gave item i. Each such
        /// user adds weight 1 / (1 + Euclidean distance between latent vectors) to its rating, and
        /// the weights are then normalised. Example: raters of 4 at distances 0 and 1 and a rater
        /// of 2 at distance 3 give weights 1, 0.5 and 0.25; the sum is 1.75, so 4 → 0.857 and 2 →
        /// 0.143. With no other raters the result is empty.
        /// </summary>
        public override Dictionary<double, double> PredictAllRatings(User u, Item i) {
            double[] adUserLatentVector =GetUserLatent(u);
            Dictionary<double, double> dRatingWeights = new Dictionary<double, double>();
            double dWeight = 0.0;
            double dRating = 0.0;
            double dWeightSum = 0.0;


            double[] adUserNeighbour;
            foreach (User u2 in i.Users) {
                if (u == u2)
                    continue;
                
                adUserNeighbour = GetUserLatent(u2);
                dWeight = 0.0;
                // The loop length follows the target user's vector, so each neighbour vector must
                // have at least as many entries.
                for(int iDimension = 0; iDimension < adUserLatentVector.Length; iDimension++) {
                    dWeight += ((adUserLatentVector[iDimension] - adUserNeighbour[iDimension]) * (adUserLatentVector[iDimension] - adUserNeighbour[iDimension]));
                }
                dWeight = 1.0 / (1.0 + Math.Sqrt(dWeight)); // closer users weigh more

                dRating = u2.GetRating(i);
                if (!dRatingWeights.ContainsKey(dRating))
                    dRatingWeights[dRating] = 0.0;
                dRatingWeights[dRating] += dWeight;
                dWeightSum += dWeight;
            }

            // The keys are copied first so the values can be reassigned without enumerating the
            // dictionary being modified.
            List<double> lsRatings = new List<double>(dRatingWeights.Keys);
            foreach (double dKey in lsRatings)
                dRatingWeights[dKey] /= dWeightSum;


            return dRatingWeights;
        }

        /// <summary>
        /// Example: a model with 10 dimensions reports "SVD10".
        /// </summary>
        public override string Name {
            get {
                return "SVD" + m_cDimensions;
            }
        }
    }
}
