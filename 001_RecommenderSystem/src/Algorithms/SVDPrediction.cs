/*
 * Fits a biased matrix-factorization rating model in which each prediction is the global mean plus
 * a user bias, an item bias and the dot product of per-user and per-item latent vectors, clamped
 * to the 1–5 range. The constructor computes the mean over every stored rating and then runs
 * Train. Train repeatedly fits biases with TrainBiases over the full dataset and then all factors
 * with TrainFeatures on a fresh train/test split. Every training routine works on the same four
 * bias and latent dictionaries and updates them in place by stochastic gradient steps using
 * m_dLearningRate and m_dRegularizationParameter. PredictRating reads the trained values, while
 * PredictAllRatings builds a rating distribution from users whose latent vectors lie close to the
 * target user's.
 */
using RecommenderSystem.Infrastructure;
using System;
using System.Collections.Generic;

namespace RecommenderSystem.Algorithms
{
    class SVDPrediction : PredictionAlgorithm
    {
        /// <summary>
        /// Source of all ratings: the trainers read its users and items, and Split derives the
        /// train/test partitions from it.
        /// </summary>
        private Dataset m_dsDataset;
        /// <summary>
        /// Step size gamma applied in every gradient update of biases and latent factors.
        /// </summary>
        private double m_dLearningRate = 0.005;
        /// <summary>
        /// Shrinkage lambda: each update subtracts this times the current value, pulling biases and
        /// factors toward zero.
        /// </summary>
        private double m_dRegularizationParameter = 0.03;

        /// <summary>
        /// Learned offsets per item and per user; an entry appears only once a bias pass has
        /// visited that key, and GetItemBias/GetUserBias return 0 for missing ones.
        /// </summary>
        private Dictionary<Item, double> m_dItemBias;
        private Dictionary<User, double> m_dUserBias;
        /// <summary>
        /// Latent vectors of length m_cDimensions per item and user; the getters return the stored
        /// array itself, so in-place writes by the trainers persist.
        /// </summary>
        private Dictionary<Item, double[]> m_dItemLatent;
        private Dictionary<User, double[]> m_dUserLatent;

        /// <summary>
        /// Mean of every rating in the dataset, the constant term of every prediction.
        /// </summary>
        private double m_dRatingAverage;
        private int m_cDimensions;

        /// <summary>
        /// Target test RMSE; only TrainIV reads it, as its loop exit.
        /// </summary>
        private double m_dEpsilon = 0.1;

        /// <summary>
        /// The mean must be computed before Train runs, because every prediction made during
        /// training starts from it, and the dictionaries are created first so Train can fill them.
        /// </summary>
        public SVDPrediction(Dataset ds, int cDimentions)
        {
            m_dsDataset = ds;
            m_dRatingAverage = 0;

            int total = 0;
            m_cDimensions = cDimentions;
            foreach (User u in m_dsDataset.Users)
                foreach (Item i in u.Items)
                {
                    m_dRatingAverage += u.GetRating(i);
                    total++;
                }
            // Worked example: ratings 4, 2 and 3 sum to 9 over a total of 3, giving a mean of 3.
            m_dRatingAverage /= total;

            m_dItemBias = new Dictionary<Item, double>();
            m_dUserBias = new Dictionary<User, double>();
            m_dItemLatent = new Dictionary<Item, double[]>();
            m_dUserLatent = new Dictionary<User, double[]>();

            // Training runs inside the constructor, so the object is ready for PredictRating as
            // soon as it is built.
            Train();
        }

        /// <summary>
        /// Root mean squared error of the full model (biases plus latent factors) over every
        /// user–item pair in dTest; for errors 1 and −3 the result is sqrt((1+9)/2) ≈ 2.24.
        /// </summary>
        private double ComputeRMSE(Dictionary<User,Dictionary<Item, double>> dTest)
        {
            double rmse = 0;
            int total = 0,cUsers = 0;

            foreach (KeyValuePair<User, Dictionary<Item, double>> kvp in dTest)
            {
                User u = kvp.Key;
                // Users or items missing from the dictionaries get zero bias and an all-ones
                // latent vector from the getters.
                double[] adUserLatent = GetUserLatent(u);
                double dUserBias = GetUserBias(u);
                foreach (KeyValuePair<Item, double> p in kvp.Value)
                {
                    Item i = p.Key;
                    double dItemBias = GetItemBias(i);
                    double[] adItemLatent = GetItemLatent(i);
                    double predicted = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);

                    double actual = p.Value;
                    double error = actual - predicted;
                    rmse += error * error;
                    total++;
                }
                cUsers++;
            }

            rmse = Math.Sqrt(rmse / total);

            return rmse;
        }

        /// <summary>
        /// Delegates the partition to Dataset.Split with the given fraction and copies each side's
        /// ratings into user→item→rating dictionaries, which the training loops iterate instead of
        /// the Dataset objects.
        /// </summary>
        private void Split(double dTrainTestSplit,
                           out Dictionary<User, Dictionary<Item, double>> dTrain,
                           out Dictionary<User, Dictionary<Item, double>> dTest)
        {
            dTrain = new Dictionary<User, Dictionary<Item, double>>();
            dTest = new Dictionary<User, Dictionary<Item, double>>();

            Dataset dsTrain, dsTest;
            m_dsDataset.Split(dTrainTestSplit, out dsTrain, out dsTest);

            // Keys here are the User and Item objects of the split datasets; any that are not keys
            // of the latent dictionaries get fresh all-ones vectors from the getters, and updates
            // to those are not stored.
            foreach (User u in dsTrain.Users)
            {
                dTrain[u] = new Dictionary<Item, double>();
                foreach (Item i in u.Items)
                    dTrain[u][i] = u.GetRating(i);
            }

            foreach (User u in dsTest.Users)
            {
                dTest[u] = new Dictionary<Item, double>();
                foreach (Item i in u.Items)
                    dTest[u][i] = u.GetRating(i);
            }
        }

        #region Train

        /// <summary>
        /// Active training schedule: every latent entry starts at 1, then each round fits biases on
        /// the whole dataset and afterwards all factors jointly on a fresh 0.9 split.
        /// </summary>
        private void Train()
        {
            int cIterations = 6;

            // Arrays are allocated for every user and item up front so the in-place updates in
            // TrainFeatures land in the stored dictionary entries.
            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u] = new double[m_cDimensions];

            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i] = new double[m_cDimensions];

            // With every factor at 0 the gradients e*q and e*p would both be zero and no factor
            // could ever move, so a nonzero start is required.
            for (int iFeature = 0; iFeature < m_cDimensions; iFeature++)
            {
                foreach (User u in m_dsDataset.Users)
                    m_dUserLatent[u][iFeature] = 1;

                foreach (Item i in m_dsDataset.Items)
                    m_dItemLatent[i][iFeature] = 1;
            }

            DateTime dtStart = DateTime.Now;
            // With no latent dimensions only biases matter, so a single round is enough;
            // TrainFeatures then changes no factor.
            if (m_cDimensions == 0)
                cIterations = 1;

            for (int iAux = 0; iAux < cIterations; iAux++)
            {
                TrainBiases();
                TrainFeatures(dtStart);
            }

            Console.WriteLine("SVD training time was " + Math.Round((DateTime.Now - dtStart).TotalSeconds, 0) + "seconds");
        }

        /// <summary>
        /// Alternative schedule that fits factors one at a time on a random subsample whose
        /// sampling threshold doubles each round: with cIterations 6, dPortion is 2^-(3-iAux-1),
        /// that is 0.25, 0.5, 1, 2, 4 and 8 for iAux 0 to 5.
        /// </summary>
        private void TrainIII()
        {
            int cIterations = 6;

            // Arrays can stay at 0 here because TrainFeature overwrites each column with random
            // values before fitting it.
            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u] = new double[m_cDimensions];

            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i] = new double[m_cDimensions];

            DateTime dtStart = DateTime.Now;
            if (m_cDimensions == 0)
                cIterations = 1;

            for (int iAux = 0; iAux < cIterations; iAux++)
            {
                TrainBiases();

                for (int iFeature = 0; iFeature < m_cDimensions; iFeature++)
                {
                    TrainFeature(iFeature, Math.Pow(2, -((cIterations/2)-iAux-1)), dtStart);
                }
            }

            Console.WriteLine("SVD training time was "+Math.Round((DateTime.Now-dtStart).TotalSeconds,0)+"seconds");
        }

        /// <summary>
        /// Alternative schedule on one fixed 0.9 split: biases first with early stopping on the
        /// test RMSE, then each factor in turn with the dictionary-based TrainFeature overload,
        /// which randomizes its column before fitting.
        /// </summary>
        private void TrainII()
        {
            Dictionary<User, Dictionary<Item, double>> dTrain, dTest;
            double dPortion = 0.9;

            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u] = new double[m_cDimensions];

            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i] = new double[m_cDimensions];

            Split(dPortion, out dTrain, out dTest);

            TrainBiases(dTrain, dTest);

            for (int iFeature = 0; iFeature < m_cDimensions; iFeature++)
            {
                TrainFeature(iFeature, dTrain, dTest);
            }
        }

        /// <summary>
        /// Fits all factors jointly by stochastic gradient descent on the training part, measuring
        /// the full-model RMSE on the held-out part after each pass.
        /// </summary>
        private void TrainFeatures(DateTime dtStart)
        {
            Dictionary<User, Dictionary<Item, double>> dTrain, dTest;

            Split(0.9, out dTrain, out dTest);

            double dPreviousError = double.PositiveInfinity;
            double dRMSE = double.PositiveInfinity;
            double dSquaredError = double.PositiveInfinity;
            double dFreerider = double.PositiveInfinity;

            int countUsers = 0;
            int countRatings = 0;
            int countIterations = 0;

            // After a pass dRMSE holds the test RMSE from the pass before and dPreviousError the
            // newest one, so the loop runs while the test error does not rise, always for at least
            // 10 passes and never beyond 200; both start at infinity, and infinity <= infinity
            // lets the first pass in.
            while ((dPreviousError <= dRMSE || countIterations < 10) && countIterations < 200)
            {
                // Train

                countUsers = 0;
                countRatings = 0;
                dSquaredError = 0;
                foreach (KeyValuePair<User, Dictionary<Item, double>> kvp in dTrain)
                {
                    User u = kvp.Key;
                    double dUserBias = GetUserBias(u);
                    // adUserLatent is the stored array when the user is a key, so the updates
                    // below change the model directly.
                    double[] adUserLatent = GetUserLatent(u);

                    foreach (KeyValuePair<Item, double> kvpI in kvp.Value)
                    {
                        Item i = kvpI.Key;
                        double dItemBias = GetItemBias(i);
                        double[] adItemLatent = GetItemLatent(i);
                        // Each rating is revisited once per factor index: on visit iFactor the
                        // prediction is recomputed and factors 0..iFactor are stepped, so with 3
                        // dimensions factor 0 gets three steps per rating, factor 1 two and factor
                        // 2 one, and the squared error and countRatings grow m_cDimensions times
                        // per rating.
                        for (int iFactor = 0; iFactor < m_cDimensions; iFactor++)
                        {
                            // Train.

                            // pu = bu + bi + (p1u,p2u,...,pfu) * (p1i,p2i,...,pfi) ///

                            double dPrediction = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);

                            double dActual = kvpI.Value;

                            // e is computed once per factor visit and reused for every k in the
                            // update loop below, while the item step in that loop reads the user
                            // factor already changed in the same k iteration.
                            double e = dActual - dPrediction;

                            // stats.

                            dSquaredError += e * e;
                            countRatings++;

                            // Update
                            // for k=1 to factor number K, update previous content that has been trained.

                            for (int k = 0; k <= iFactor; k++)
                            {
                                // pku <- pku + gamma(ei * qik - lambda*pku)

                                adUserLatent[k] = adUserLatent[k] + m_dLearningRate * (e * adItemLatent[k] - m_dRegularizationParameter * adUserLatent[k]);

                                // qki <- qki + gamma(ei * qjk - lambda*qik)

                                adItemLatent[k] = adItemLatent[k] + m_dLearningRate * (e * adUserLatent[k] - m_dRegularizationParameter * adItemLatent[k]);
                            }

                        }
                    }

                    countUsers++;
                }

                // Compute stats.

                dFreerider = dSquaredError;
                dSquaredError = Math.Sqrt(dSquaredError / countRatings);
                // The last test RMSE moves into dRMSE before the new one is computed, giving the
                // pair the loop condition compares.
                dRMSE = dPreviousError;
                dPreviousError = ComputeRMSE(dTest);

                // Console.Write adds no newline, so the per-pass figures of one call run together
                // on a single line that the WriteLine after the loop ends.
                Console.Write("" + countIterations + "," + Math.Round(dSquaredError, 4) + "," + Math.Round(dPreviousError, 4));

                countIterations++;
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Fits a single factor column on the training dictionary while the other columns stay
        /// fixed: only index iFeature is updated, but the prediction still sums all factors.
        /// </summary>
        private void TrainFeature(int iFeature, Dictionary<User, Dictionary<Item, double>> dTrain, Dictionary<User, Dictionary<Item, double>> dTest)
        {
            double dPreviousRMSE = double.PositiveInfinity;
            double dRMSE = double.PositiveInfinity;
            double dPreviousError = double.PositiveInfinity;

            double dSquaredError = 0;

            int countUsers = 0;
            int countRatings = 0;
            int iIterations = 0;
            double dFreerider = 0.5;

            // Column iFeature is reset for every user and item to nextDouble()*2-1 before fitting,
            // so whatever it held is discarded.
            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u][iFeature] = RandomGenerator.nextDouble() * 2 - 1;

            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i][iFeature] = RandomGenerator.nextDouble() * 2 - 1;

            // Same early-stopping scheme as TrainFeatures but with at least 50 passes: the loop
            // continues while the newest test RMSE (dPreviousRMSE) is at most the one before
            // (dRMSE), capped at 200.
            while ((dPreviousRMSE <= dRMSE || iIterations < 50) && iIterations < 200)
            {

                countUsers = 0;
                countRatings = 0;
                dSquaredError = 0;

                foreach (KeyValuePair<User,Dictionary<Item,double>> kvp in dTrain)
                {
                    User u = kvp.Key;
                    double dUserBias = GetUserBias(u);
                    double[] adUserLatent = GetUserLatent(u);

                    foreach (KeyValuePair<Item, double> p in kvp.Value)
                    {
                        Item i = p.Key;
                        double dItemBias = GetItemBias(i);
                        double[] adItemLatent = GetItemLatent(i);

                        double dPrediction = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);
                        double dActual = p.Value;
                        double e = dActual - dPrediction;

                        dSquaredError += e * e;
                        countRatings++;

                        adUserLatent[iFeature] = adUserLatent[iFeature] + m_dLearningRate * (e * adItemLatent[iFeature] - m_dRegularizationParameter * adUserLatent[iFeature]);

                        // With probability dFreerider a jolt of nextDouble()-0.5 is added after
                        // the gradient step; dFreerider starts at 0.5 and is scaled by 0.9 per
                        // pass, so after 10 passes it is about 0.17 and after 50 about 0.0026.
                        if (RandomGenerator.nextDouble() < dFreerider)
                            adUserLatent[iFeature] += RandomGenerator.nextDouble() - 0.5;

                        // The item step reads the user factor just updated and possibly jolted.
                        adItemLatent[iFeature] = adItemLatent[iFeature] + m_dLearningRate * (e * adUserLatent[iFeature] - m_dRegularizationParameter * adItemLatent[iFeature]);

                        if (RandomGenerator.nextDouble() < dFreerider)
                            adItemLatent[iFeature] += RandomGenerator.nextDouble() - 0.5;

                    }

                    countUsers++;
                }

                dPreviousError = dSquaredError;
                dSquaredError = Math.Sqrt(dSquaredError / countRatings);
                // dRMSE takes the previous test RMSE and dPreviousRMSE the new one, which is the
                // pair the loop condition compares.
                dRMSE = dPreviousRMSE;
                dPreviousRMSE = ComputeRMSE(dTest);

                Console.Write("" + iFeature + "," + iIterations + "," + Math.Round(dSquaredError, 4) + "," + Math.Round(dPreviousRMSE, 4));

                iIterations++;
                dFreerider *= 0.9;
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Fits one factor column on the whole dataset, using a rating in a pass only when a fresh
        /// nextDouble() draw falls below dPortion, and stops on training rather than test error.
        /// </summary>
        private void TrainFeature(int iFeature, double dPortion, DateTime dtStart)
        {

            double dPreviousRMSE = double.PositiveInfinity;
            // dRMSE starts at 10000 so the first check, infinity minus 10000, passes; each pass
            // then moves the old value into dPreviousRMSE and continues while the training RMSE
            // drops by more than 0.00001, with at most 20 passes.
            double dRMSE = 10000;

            int countUsers = 0;
            int countRatings = 0;
            int countIterations = 0;
            // dFreerider starts at 0 and is only ever multiplied by 0.9, so the dFreerider > 0.01
            // clause of the loop condition never holds here.
            double dFreerider = 0;

            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u][iFeature] = RandomGenerator.nextDouble() * 2 - 1;

            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i][iFeature] = RandomGenerator.nextDouble() * 2 - 1;

            while ((dPreviousRMSE - dRMSE > 0.00001 || dFreerider>0.01) && countIterations < 20)
            {

                countUsers = 0;
                countRatings = 0;
                dPreviousRMSE = dRMSE;
                dRMSE = 0;

                foreach (User u in m_dsDataset.Users)
                {
                    double dUserBias = GetUserBias(u);
                    double[] adUserLatent = GetUserLatent(u);

                    foreach (Item i in u.Items)
                    {
                        // Each rating is drawn again every pass, so the subset used differs from
                        // pass to pass.
                        if (RandomGenerator.nextDouble() < dPortion)
                        {
                            double dItemBias = GetItemBias(i);
                            double[] adItemLatent = GetItemLatent(i);

                            double dPrediction = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);
                            if (double.IsNaN(dPrediction))
                                Console.WriteLine("BUGBUG");

                            double dActual = u.GetRating(i);

                            double e = dActual - dPrediction;

                            dRMSE += e * e;
                            countRatings++;

                            // This loop runs iFeature+1 times and each run applies the update to
                            // index iFeature, so feature 2 receives three consecutive steps per
                            // sampled rating.
                            for (int k = 0; k <= iFeature; k++)
                            {
                                // pku <- pku + gamma(ei * qik - lambda*pku)

                                adUserLatent[iFeature] = adUserLatent[iFeature] + m_dLearningRate * (e * adItemLatent[iFeature] - m_dRegularizationParameter * adUserLatent[iFeature]);

                                // qki <- qki + gamma(ei * qjk - lambda*qik)

                                adItemLatent[iFeature] = adItemLatent[iFeature] + m_dLearningRate * (e * adUserLatent[iFeature] - m_dRegularizationParameter * adItemLatent[iFeature]);
                            }

                        }
                    }

                    countUsers++;
                }

                // Training RMSE over the sampled ratings only; the log line also shows the portion
                // capped at 1 and the minutes elapsed since dtStart.
                dRMSE = Math.Sqrt(dRMSE / countRatings);
                Console.Write("" + iFeature + ","+ countIterations + "," + Math.Round(dRMSE, 4) + ", " + Math.Min(dPortion, 1) + ", "+Math.Round( (DateTime.Now - dtStart).TotalMinutes,2));
                countIterations++;
                dFreerider *= 0.9;
            }
            Console.WriteLine();
        }


        /// <summary>
        /// Same sampled single-factor fit as the dPortion overload of TrainFeature, but with one
        /// update per sampled rating, optional noise jolts after each step and up to 200 passes.
        /// </summary>
        private void TrainFeatureII(int iFeature, double dPortion,DateTime dtStart)
        {

            double dPreviousRMSE = double.PositiveInfinity;
            double dRMSE = 10000;

            int countUsers = 0;
            int countRatings = 0;
            int countIterations = 0;
            // dFreerider stays 0 through every pass, so the loop ends on the RMSE test or the pass
            // cap, and the jolts below apply only when nextDouble() returns less than 0.
            double dFreerider = 0;

            foreach (User u in m_dsDataset.Users)
                m_dUserLatent[u][iFeature] = RandomGenerator.nextDouble()*2-1;

            foreach (Item i in m_dsDataset.Items)
                m_dItemLatent[i][iFeature] = RandomGenerator.nextDouble()*2-1;

            while ((dPreviousRMSE - dRMSE > 0.00001 || dFreerider > 0.01) && countIterations<200)
            {

                countUsers = 0;
                countRatings = 0;
                dPreviousRMSE = dRMSE;
                dRMSE = 0;

                foreach (User u in m_dsDataset.Users)
                {
                    double dUserBias = GetUserBias(u);
                    double[] adUserLatent = GetUserLatent(u);

                    foreach (Item i in u.Items)
                    {
                        if (RandomGenerator.nextDouble() < dPortion)
                        {
                            double dItemBias = GetItemBias(i);
                            double[] adItemLatent = GetItemLatent(i);

                            double dPrediction = ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);
                            if (double.IsNaN(dPrediction))
                                Console.WriteLine("BUGBUG");

                            double dActual = u.GetRating(i);

                            double e = dActual - dPrediction;

                            dRMSE += e * e;
                            countRatings++;

                            adUserLatent[iFeature] = adUserLatent[iFeature] + m_dLearningRate * (e * adItemLatent[iFeature] - m_dRegularizationParameter * adUserLatent[iFeature]);

                            if (RandomGenerator.nextDouble() < dFreerider)
                                adUserLatent[iFeature] += RandomGenerator.nextDouble() - 0.5;

                            adItemLatent[iFeature] = adItemLatent[iFeature] + m_dLearningRate * (e * adUserLatent[iFeature] - m_dRegularizationParameter * adItemLatent[iFeature]);

                            if (RandomGenerator.nextDouble() < dFreerider)
                                adItemLatent[iFeature] += RandomGenerator.nextDouble() - 0.5;

                        }
                    }

                    countUsers++;
                }

                dRMSE = Math.Sqrt(dRMSE / countRatings);
                Console.Write("" + iFeature + "," + countIterations + "," +Math.Round(dRMSE,4) + ", "+Math.Min(dPortion,1) + ", "+Math.Round( (DateTime.Now - dtStart).TotalMinutes,2));
                countIterations++;
                dFreerider *= 0.9;
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Builds mean + user bias + item bias and, when both vectors are given, adds each factor
        /// product with a clamp to [1, 5] after every term, so term order can change the result:
        /// mean 3.5 with terms +2 then −1 yields 5 then 4, whereas summing first gives 4.5. Null
        /// vectors, as the bias trainers pass, give a bias-only prediction.
        /// </summary>
        private double ComputePrediction(double dUserBias, double dItemBias, double[] adUserLatent, double[] adItemLatent)
        {
            double dRating = m_dRatingAverage + dUserBias + dItemBias;
            if (adUserLatent != null && adItemLatent != null)
            {
                // Reads m_cDimensions entries, so both arrays must be at least that long.
                for (int i = 0; i < m_cDimensions; i++)
                {
                    dRating += adUserLatent[i] * adItemLatent[i];
                    if (dRating > 5) dRating = 5;
                    if (dRating < 1) dRating = 1;
                }
            }

            // Final clamp covers the bias-only path and the zero-dimension case.
            if (dRating > 5) dRating = 5;
            if (dRating < 1) dRating = 1;

            return dRating;
        }

        /// <summary>
        /// Fits user and item biases with latent factors ignored, passing over dTrain and stopping
        /// the first time the test RMSE rises, after at most 200 passes; dPreviousRMSE holds the
        /// newest test RMSE and dRMSE the one before.
        /// </summary>
        private void TrainBiases(Dictionary<User, Dictionary<Item, double>> dTrain, Dictionary<User, Dictionary<Item, double>> dTest)
        {
            double dPreviousRMSE = double.PositiveInfinity;
            double dRMSE = double.PositiveInfinity;
            int countUsers = 0;

            int countRatings = 0;
            int countIterations = 0;
            double dSquaredError = 0;

            while (dPreviousRMSE <= dRMSE && countIterations < 200)
            {
                countUsers = 0;
                dSquaredError = 0;

                countRatings = 0;
                foreach (KeyValuePair<User, Dictionary<Item, double>> kvp in dTrain)
                {
                    User u = kvp.Key;
                    double dUserBias = GetUserBias(u);

                    foreach(KeyValuePair<Item,double> f in kvp.Value)
                    {
                        Item i=f.Key;
                        double dItemBias = GetItemBias(i);
                        double dPrediction = ComputePrediction(dUserBias, dItemBias, null, null);

                        double dActual = f.Value;
                        double e = dActual - dPrediction;

                        dSquaredError += e * e;
                        countRatings++;

                        // The user bias carries from one of the user's ratings to the next through
                        // the local dUserBias, while the item bias is read afresh from the
                        // dictionary for each rating.
                        m_dUserBias[u] = dUserBias = dUserBias + m_dLearningRate * (e - m_dRegularizationParameter * dUserBias);

                        m_dItemBias[i] = dItemBias + m_dLearningRate * (e - m_dRegularizationParameter * dItemBias);

                    }
                    countUsers++;
                }
                // Training RMSE, printed beside the test RMSE; only the test RMSE steers the loop.
                dSquaredError = Math.Sqrt(dSquaredError / countRatings);
                dRMSE = dPreviousRMSE;
                dPreviousRMSE = ComputeRMSE(dTest);

                Console.Write("" + countIterations + "," + Math.Round(dSquaredError, 4) + "," + Math.Round(dPreviousRMSE,4));
                countIterations++;
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Fits biases over every rating in the dataset with latent factors ignored, stopping once
        /// the training RMSE improves by 0.00001 or less between passes, or after 200 passes; dRMSE
        /// starts at 10000 so the first comparison passes.
        /// </summary>
        private void TrainBiases()
        {
            double dPreviousRMSE = double.PositiveInfinity;
            int countUsers = 0;
            int countRatings = 0;
            int countIterations = 0;

            double dRMSE = 10000;

            while (dPreviousRMSE-dRMSE > 0.00001 && countIterations < 200)
            {
                countUsers = 0;
                dPreviousRMSE = dRMSE;

                dRMSE = 0;
                countRatings = 0;
                foreach (User u in m_dsDataset.Users)
                {
                    double dUserBias = GetUserBias(u);

                    foreach (Item i in u.Items)
                    {
                        double dItemBias = GetItemBias(i);
                        double dPrediction = ComputePrediction(dUserBias, dItemBias, null, null);

                        double dActual = u.GetRating(i);
                        double e = dActual - dPrediction;

                        dRMSE += e * e;
                        countRatings++;

                        // Assigning to the dictionary creates the bias entry on first visit, after
                        // which GetUserBias and GetItemBias return learned values instead of 0.
                        m_dUserBias[u] = dUserBias = dUserBias + m_dLearningRate * (e - m_dRegularizationParameter * dUserBias);

                        m_dItemBias[i] = dItemBias + m_dLearningRate * (e - m_dRegularizationParameter * dItemBias);

                    }
                    countUsers++;
                }
                dRMSE = Math.Sqrt(dRMSE / countRatings);

                Console.Write("" + countIterations + "," + Math.Round(dRMSE, 4));
                countIterations++;
            }
            Console.WriteLine();
        }

        #endregion

        /// <summary>
        /// Alternative trainer that updates biases and whole latent vectors together per rating on
        /// one 0.9 split, with an unclamped prediction (mean, biases and DotProduct), repeating
        /// passes until the test RMSE is at most m_dEpsilon, with no pass limit.
        /// </summary>
        private void TrainIV()
        {
            double dRating = 0;
            double dPrediction = 0;
            double dError = 0;
            double dLastMaxError = double.PositiveInfinity;

            int countUsers = 0;
            int countIterations = 0;

            Dictionary<User, Dictionary<Item, double>> dTrain, dTest;
            double dPortion = 0.9;
            Split(dPortion, out dTrain, out dTest);

            double dRMSE = double.PositiveInfinity;

            while (dRMSE > m_dEpsilon)
            {
                dLastMaxError = 0;
                countUsers = 0;

                foreach (KeyValuePair<User, Dictionary<Item, double>> k in dTrain)
                {
                    User u = k.Key;
                    double[] adUserLatent = GetUserLatent(u);
                    double dUserBias = GetUserBias(u);

                    foreach (KeyValuePair<Item, double> f in k.Value)
                    {
                        Item i = f.Key;
                        double dItemBias = GetItemBias(i);
                        double[] adItemLatent = GetItemLatent(i);
                        double dot = DotProduct(adUserLatent, adItemLatent);

                        dPrediction = m_dRatingAverage + dUserBias + dItemBias + dot;
                        dRating = f.Value;
                        dError = dRating - dPrediction;

                        m_dUserBias[u] = dUserBias = dUserBias + m_dLearningRate * (dError - m_dRegularizationParameter * dUserBias);
                        m_dItemBias[i] = dItemBias + m_dLearningRate * (dError - m_dRegularizationParameter * dItemBias);

                        // ComputeRevisedVector returns new arrays that replace the stored ones;
                        // both steps start from the vectors as read before the step, since the
                        // item update uses the local adUserLatent.
                        m_dUserLatent[u] = ComputeRevisedVector(adUserLatent, adItemLatent, dError);
                        m_dItemLatent[i] = ComputeRevisedVector(adItemLatent, adUserLatent, dError);

                        // Tracks the largest signed error of the pass; because it starts from 0, a
                        // pass with only negative errors leaves it at 0.
                        if (dError > dLastMaxError)
                            dLastMaxError = dError;
                    }

                    countUsers++;
                }

                dRMSE = ComputeRMSE(dTest);
                Console.WriteLine("" + countIterations + "," + dRMSE);
                countIterations++;
            }
        }

        /// <summary>
        /// Returns a new array with one regularized gradient step applied to adOriginal: element k
        /// becomes original[k] + gamma(dError*aux[k] − lambda*original[k]), and the inputs are not
        /// modified.
        /// </summary>
        private double[] ComputeRevisedVector(double[] adOriginal, double[] adAux, double dError)
        {
            double[] adTemp = new double[m_cDimensions];

            for (int i = 0; i < m_cDimensions; i++)
            {
                adTemp[i] = adOriginal[i] + m_dLearningRate * (dError * adAux[i] - m_dRegularizationParameter * adOriginal[i]);
            }

            return adTemp;
        }

        #region Private

        /// <summary>
        /// Returns the stored array itself, so callers can update it in place; for an unknown user
        /// it returns a fresh all-ones vector that is not stored, so changes to it are lost.
        /// </summary>
        private double[] GetUserLatent(User u)
        {
            if (m_dUserLatent.ContainsKey(u))
                return m_dUserLatent[u];
            else
            {
                double[] res = new double[m_cDimensions];
                for (int i = 0; i < m_cDimensions; i++)
                    res[i] = 1;
                return res;
            }
        }

        /// <summary>
        /// Same lookup for items: the stored array by reference, else an unstored all-ones vector.
        /// </summary>
        private double[] GetItemLatent(Item i)
        {
            if (m_dItemLatent.ContainsKey(i))
                return m_dItemLatent[i];
            else
            {
                double[] res = new double[m_cDimensions];
                for (int j = 0; j < m_cDimensions; j++)
                    res[j] = 1;
                return res;
            }
        }

        /// <summary>
        /// Unknown users contribute no bias, so their predictions rest on the mean, the item bias
        /// and the factors.
        /// </summary>
        private double GetUserBias(User u)
        {
            if (m_dUserBias.ContainsKey(u))
                return m_dUserBias[u];
            else
                return 0;
        }

        private double GetItemBias(Item i)
        {
            if (m_dItemBias.ContainsKey(i))
                return m_dItemBias[i];
            else
                return 0;
        }

        /// <summary>
        /// Sums the first m_cDimensions products; with zero dimensions the result is 0.
        /// </summary>
        private double DotProduct(double[] a1, double[] a2)
        {
            double dResult = 0;
            for (int i = 0; i < m_cDimensions; i++)
                dResult += a1[i] * a2[i];
            return dResult;
        }

        #endregion

        /// <summary>
        /// Looks up both biases and latent vectors and returns the clamped full-model prediction;
        /// for an unknown user and item with mean 3.6 and two dimensions, the all-ones vectors give
        /// 3.6 + 1 = 4.6, then 5.6 clamped to 5.
        /// </summary>
        public override double PredictRating(User u, Item i)
        {
            double[] adUserLatent = GetUserLatent(u);
            double[] adItemLatent = GetItemLatent(i);

            double dot = DotProduct(adUserLatent, adItemLatent);

            double dUserBias = GetUserBias(u);
            double dItemBias = GetItemBias(i);

            return ComputePrediction(dUserBias, dItemBias, adUserLatent, adItemLatent);
        }

        /// <summary>
        /// Returns a probability for each rating value that other raters of item i gave, weighting
        /// each such user by 1 / (1 + Euclidean distance between latent vectors) and dividing by
        /// the total weight; a user at distance 0 who rated 4 weighs 1 and one at distance 3 who
        /// rated 2 weighs 0.25, giving 4 → 0.8 and 2 → 0.2.
        /// </summary>
        public override Dictionary<double, double> PredictAllRatings(User u, Item i)
        {
            double[] adUserLatent = GetUserLatent(u);
            Dictionary<double, double> dDistribution = new Dictionary<double, double>();
            double dOtherDistance = 0;
            double dCurrentDistance = 0;
            double dSum = 0;
            double dRating = 0;



            // When u is the only rater, or nobody rated i, no weight is added and an empty
            // dictionary is returned, so the division by dSum below never runs.
            foreach (User v in i.Users)
            {
                if (u == v)
                    continue;
                double[] adOtherLatent = GetUserLatent(v);

                dCurrentDistance = 0;

                // Iterates over the target user's vector length; every vector this class creates
                // has m_cDimensions entries.
                for (int iFactor = 0; iFactor < adUserLatent.Length; iFactor++)
                    dCurrentDistance += (adUserLatent[iFactor] - adOtherLatent[iFactor]) * (adUserLatent[iFactor] - adOtherLatent[iFactor]);

                dCurrentDistance = 1.0 / (1.0 + Math.Sqrt(dCurrentDistance)); // closer users weigh more
                dRating = v.GetRating(i);

                // Weights of users who gave the same rating value add up under one key.
                if (!dDistribution.ContainsKey(dRating))
                    dDistribution[dRating] = 0;

                dDistribution[dRating] += dCurrentDistance;
                dSum += dCurrentDistance;
            }

            // Keys are copied to a list first so the loop does not enumerate the dictionary it is
            // writing to.
            List<double> l = new List<double>(dDistribution.Keys);
            foreach (double dItem in l)
                dDistribution[dItem] /= dSum;

            return dDistribution;
        }

        public override string Name
        {
            get
            {
                // Label includes the dimension count, for example SVD10 for 10 dimensions.
                return "SVD" + m_cDimensions;
            }
        }
    }
}
