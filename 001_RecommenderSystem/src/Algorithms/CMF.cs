/*
 * Trains and serves a biased matrix-factorisation rating model: a predicted rating is the global
 * mean plus a user bias, an item bias and the dot product of a user trait vector with an item
 * trait vector, clamped to the range 1 to 5. The constructor computes the mean and creates every
 * user and item entry, SGD then repeatedly sweeps the training ratings through Predict and update,
 * and EvaluateRmse scores the test set after each sweep to decide whether to stop. Each dataset
 * method has an overload for binary datasets, in which every observed pair counts as a rating of
 * 1.0. The trained user traits also back a nested similarity metric that ranks neighbours by their
 * distance in trait space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Algorithms
{
    /// <summary>
    /// The four dictionaries are keyed by user or item ID and filled once in the constructor.
    /// Predict, update, PredictAllRatings and the nested metric all read them, so an ID that is
    /// absent from the constructor's dataset never gets parameters.
    /// </summary>
    class CMF : PredictionAlgorithm
    {
        /// <summary>
        /// Counts taken from the constructor's dataset. They are only stored here and are not used
        /// by the training code.
        /// </summary>
        public int nUsers = 0;
        public int nItems = 0;
        /// <summary>
        /// Length of every trait vector. Predict, update and doOnlineRec loop over this many
        /// components.
        /// </summary>
        public int dim = 1;
        public double mue;                        // mean rating

        /// <summary>
        /// Learned offsets, starting at 0. update shifts them by each training error.
        /// </summary>
        public Dictionary<string, double> UserBiases;
        public Dictionary<string, double> ItemBiases;
        /// <summary>
        /// The trait arrays are changed in place by update, so any holder of these dictionaries,
        /// such as SVDSimilarity, sees the newest values.
        /// </summary>
        public Dictionary<string, double[]> UserTraits;
        public Dictionary<string, double[]> ItemTraits;
        // hyperparametes of the gradient descent method
        public override string Name { get { return "SVD"; } }
        /// <summary>
        /// After each SGD round that does not stop early, all four step sizes are multiplied by
        /// this factor. With 0.9, itemBiasStep goes 0.9, 0.81, 0.729 over the rounds, and the
        /// decayed values carry over into any later SGD call.
        /// </summary>
        public double learningDecay = 0.9;
        /// <summary>
        /// Each Step/Reg pair is used in update as param += step * (gradient term - reg * param).
        /// Reg shrinks the parameter toward 0.
        /// </summary>
        public double itemBiasStep = 0.9;
        public double itemBiasReg = 0.1;
        public double userBiasStep = 0.7;
        public double userBiasReg = 0.1;
        public double itemsTraitsStep = 0.4;
        public double itemsTraitsReg = 0.1;
        public double usersTraitsStep = 0.01;
        public double usersTraitsReg = 0.1;
        /// <summary>
        /// Controls only SGD's progress lines. EvaluateRmse writes its line regardless of this
        /// setting.
        /// </summary>
        bool _verbose = true;

        /// <summary>
        /// The ratings mean must be known before training, because Predict starts from it.
        /// </summary>
        public CMF(int dimensionality, Dataset ds, bool verbose)
        {
            _verbose = verbose;
            nUsers = ds.Users.Count();
            nItems = ds.Items.Count();
            dim = dimensionality;

            // Plain average over every (user, item) rating, not an average of per-user means.
            mue = 0.0;
            int counter = 0;
            foreach (User u in ds.Users)
            {
                foreach (Item i in u.Items) {
                    mue += u.GetRating(i);
                    counter++;
                }
            }
            // With no ratings at all, counter is 0, so this is 0.0/0 and mue becomes NaN.
            mue /= counter;

            UserBiases = new Dictionary<string, double>();
            UserTraits = new Dictionary<string, double[]>();
            foreach (User u in ds.Users) {
                // In debug builds a duplicate ID fails here. Otherwise Dictionary.Add throws
                // ArgumentException on the duplicate.
                Debug.Assert(!UserBiases.ContainsKey(u.ID));
                Debug.Assert(!UserTraits.ContainsKey(u.ID));
                UserBiases.Add(u.ID, 0d);
                // Traits start within ±0.005, so with dim 10 each dot product is at most 10 *
                // 0.000025 = 0.00025. The first predictions are therefore essentially mue plus the
                // biases.
                UserTraits.Add(u.ID, GetRandomVector(dim, 0.005));
            }
            ItemBiases = new Dictionary<string, double>();
            ItemTraits = new Dictionary<string, double[]>();
            foreach (Item i in ds.Items) {
                Debug.Assert(!ItemBiases.ContainsKey(i.ID));
                Debug.Assert(!ItemTraits.ContainsKey(i.ID));
                ItemBiases.Add(i.ID, 0d);
                ItemTraits.Add(i.ID, GetRandomVector(dim, 0.005));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cDim"></param>
        /// <param name="dMax"></param>
        /// <returns>Random vector of dimensinality=cDim whith values between -dMax and +d</returns>
        double[] GetRandomVector(int cDim, double dMax)
        {
            double[] adResult = new double[cDim];
            // Maps each draw x to 2*dMax*x - dMax. With dMax 0.005, x=0 gives -0.005, x=0.5 gives
            // 0 and x=0.75 gives 0.0025.
            for (int i = 0; i < cDim; i++) { adResult[i] = RandomGenerator.nextDouble() * 2 * dMax - dMax; }
            return adResult;
        }

        /// <summary>
        /// Predict the user's rating on an item
        /// </summary>
        /// <param name="user"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        double Predict(string user, string item)
        {
            // Example: mue 3.6, item bias 0.3, user bias -0.1 and a trait dot product of 0.05 give
            // 3.85. A raw sum of 5.4 would be clamped to 5.
            double result = mue;
            if (ItemBiases.ContainsKey(item)) result += ItemBiases[item];//after training, it shouldn't contains the test unknown user and item
            else { }
            if (UserBiases.ContainsKey(user)) result += UserBiases[user];
            else { }

            double dTemp = 0;
            // An unknown user or item adds no bias and no trait term. A pair with both IDs unknown
            // is predicted as mue, clamped.
            if (ItemTraits.ContainsKey(item) && UserTraits.ContainsKey(user))
            {
                double[] adItemTraits = ItemTraits[item];
                double[] adUserTraits = UserTraits[user];
                for (int i = 0; i < dim; i++) { dTemp += adItemTraits[i] * adUserTraits[i]; }
            }
            else { }
            result += dTemp;
            // Clamping keeps predictions inside the 1-5 scale. It also makes the error seen by
            // update relative to the clamped value.
            if (result>5) result = 5;
            if (result < 1) result = 1;
            return result;
        }

        /// <summary>
        /// Evaluate the RMSE of the model on a dataset
        /// </summary>
        /// <param name="ds"></param>
        public double EvaluateRmse(Dataset ds)
        {
            int counter=0;
            double SErr = 0;
			int iU = 0;
            double dAvgUserRmse = 0;
            // Computes two figures: the RMSE over all rated pairs, which is returned, and the mean
            // of per-user RMSEs, which is only printed. A user with many ratings weighs more in
            // the first figure than in the second.
            foreach (User u in ds.Users) {
                double dADUserRmse = 0;
                IEnumerable<Item> items = u.Items;
                foreach (Item i in items) {
                    counter ++;    
                    double dFact = u.GetRating(i);
                    double dPred = Predict(u.ID, i.ID);
                    double diff = dFact - dPred;
                    SErr += diff * diff;     // Note: this is a mean over all user/item pairs, so in that case we don't have to divide by the number of users.
                    dADUserRmse += diff * diff;
                }
				// Example: a user with squared errors 1 and 0.25 gets sqrt(1.25/2) ≈ 0.79, which
				// is added to the running per-user total.
				dAvgUserRmse += Math.Sqrt(dADUserRmse / items.Count());
				iU++;
            }
            // With no rated pairs, counter is 0 and the result is NaN, which SGD treats as a stop
            // signal.
            double dRMSE = Math.Sqrt(SErr / counter);
			Console.WriteLine(dRMSE + ", " +dAvgUserRmse/iU);
            return dRMSE;
        }

        /// <summary>
        /// Evaluate the RMSE of the model on a dataset
        /// </summary>
        /// <param name="ds"></param>
        public double EvaluateRmse(BinaryDataset ds)
        {
            int counter = 0;
            double SErr = 0;
			int iU = 0;
            double dAvgUserRmse = 0;
            // Same two figures as the rating overload, but each observed user-item pair is scored
            // against the target 1.0.
            foreach (BinaryUser u in ds.Users) {
                double dADUserRmse = 0;
                IEnumerable<BinaryItem> items = u.Items;
                foreach (BinaryItem i in items) {
                    counter++;
                    // Predict never returns less than 1, so every difference here is zero or
                    // negative.
                    double dFact = 1.0;
                    double dPred = Predict(u.ID, i.ID);
                    double diff = dFact - dPred;
                    SErr += diff * diff;     // Note: this is a mean over all user/item pairs, so in that case we don't have to divide by the number of users.
                    dADUserRmse += diff * diff;
                }
				dAvgUserRmse += Math.Sqrt(dADUserRmse / items.Count());
				iU++;
            }
            double dRMSE = Math.Sqrt(SErr / counter);
			Console.WriteLine(dRMSE + ", " + dAvgUserRmse / iU);
            return dRMSE;
        }

        /// <summary>
        /// One stochastic step for a single observed pair, where err is observed minus predicted.
        /// It needs both IDs in all four dictionaries, because the indexers throw
        /// KeyNotFoundException otherwise.
        /// </summary>
        void update(string user, string item, double err)
        {
            double bi = ItemBiases[item];
            // Example: bias 0.2, err 0.5, step 0.9, reg 0.1 gives 0.2 + 0.9 * (0.5 - 0.02) =
            // 0.632.
            double nbi = bi + itemBiasStep * (err - itemBiasReg * bi);
            ItemBiases[item] = nbi;
            bi = UserBiases[user];
            nbi = bi + userBiasStep * (err - userBiasReg * bi);
            UserBiases[user] = nbi;

            double[] adItemTraits = ItemTraits[item];
            double[] adUserTraits = UserTraits[user];
            Debug.Assert(adItemTraits.Length == adUserTraits.Length);
            for (int f = 0; f < dim; f++)
            {
                // The old item value is kept so the user update below uses the item trait from
                // before this step, making the two updates simultaneous. Without it, the user
                // would move toward an already-shifted item vector.
                double tmp = adItemTraits[f];
                adItemTraits[f] += itemsTraitsStep * (err * adUserTraits[f] - itemsTraitsReg * adItemTraits[f]);
                adUserTraits[f] += usersTraitsStep * (err * tmp - usersTraitsReg * adUserTraits[f]);
            }
        }

        /// <summary>
        /// Runs up to maxRounds passes over the training ratings and returns the last test RMSE
        /// that did not rise. Parameters keep their trained values afterwards, and calling it again
        /// continues from them with the decayed step sizes.
        /// </summary>
        public double SGD(Dataset trainDB, Dataset testDB, int maxRounds)
        {
            Stopwatch stw = new Stopwatch();
            // Sentinel values: with maxRounds 0 or less, 99999999 is returned, and the first
            // comparison can never stop the first round.
            double testError = 99999999;
            double testErrorOld = 99999999;
            for (int round = 0; round < maxRounds; round++)
            {
                double err = 0;
                int cErr = 0;
	            double dAvgUserRmse = 0;
                stw.Reset();
                stw.Start();

                // Pairs are visited in dataset order, and each pair is updated right after its own
                // prediction. Later pairs in the same round therefore see the parameters already
                // changed by earlier ones.
                foreach (User u in trainDB.Users)
                {
                    foreach (Item i in u.Items)
                    {
                        cErr++;
                        double rTest = u.GetRating(i);
                        double rPred = Predict(u.ID, i.ID);
                        double dErr = rTest - rPred;
                        err += dErr * dErr;
						// The error is squared before update, so the training RMSE reflects
						// predictions made before each step.
						update(u.ID, i.ID, dErr);
                    }
                }
                double dErrRMSETrain = Math.Sqrt(err / cErr);
                
                testError = EvaluateRmse(testDB);
                
                if (_verbose) Console.WriteLine("Finished round "+round+" trainRmse: " + dErrRMSETrain + " testRmse: "+testError);
                stw.Stop();
                if (_verbose) Console.WriteLine("Time elapsed: {0}\n---------------", stw.Elapsed);
                
                // A NaN test error ends training and returns the sentinel instead of NaN.
                if (Double.IsNaN(testError))
                {
                    if (_verbose) Console.WriteLine( "Early termination due to NaN!!!!!!!!!!");
                    testError=99999999;
                    break;
                }
                // Stops as soon as the test RMSE rises. For example, 0.95 then 0.93 continues, but
                // 0.93 then 0.94 stops and returns 0.93. Equal values continue.
                if (testErrorOld < testError)
                {
                    if (_verbose) Console.WriteLine("Early termination!");
                    testError = testErrorOld;
                    break;
                }
                else testErrorOld = testError;

                // Decay runs only after a round that did not stop.
                itemBiasStep *= learningDecay;
                userBiasStep *= learningDecay;
                itemsTraitsStep *= learningDecay;
                usersTraitsStep *= learningDecay;
            }
            return testError;
        }
        
        /// <summary>
        /// Binary counterpart of the SGD above, with identical stopping and decay, where each
        /// observed pair is a rating of 1.0.
        /// </summary>
        public double SGD(BinaryDataset trainDB, BinaryDataset testDB, int maxRounds)
        {
            Stopwatch stw = new Stopwatch();
            double testError = 99999999;
            double testErrorOld = 99999999;
            for (int round = 0; round < maxRounds; round++)
            {
                double err = 0;
                int cErr = 0;
                stw.Reset();
                stw.Start();

                foreach (BinaryUser u in trainDB.Users)
                {
                    foreach (BinaryItem i in u.Items)
                    {
                        cErr++;
                        // Only observed pairs are trained on, and all of them have target 1.0.
                        double rTest = 1.0;
                        double rPred = Predict(u.ID, i.ID);
                        double dErr = rTest - rPred;
                        err += dErr * dErr;
                        update(u.ID, i.ID, dErr);
                    }
                }
                double dErrRMSETrain = Math.Sqrt(err / cErr);
                
                testError = EvaluateRmse(testDB);
                if (_verbose) Console.WriteLine("Finished round "+round+" trainRmse: " + dErrRMSETrain + " testRmse: "+testError);
                stw.Stop();
                if (_verbose) Console.WriteLine("Time elapsed: {0}\n---------------", stw.Elapsed);

                
                if (Double.IsNaN(testError)) {
                    if (_verbose) Console.WriteLine( "Early termination due to NaN!!!!!!!!!!");
                    testError=99999999;
                    break;
                }
                if (testErrorOld < testError) {
                    if (_verbose) Console.WriteLine("Early termination!");
                    testError = testErrorOld;
                    break;
                }
                else testErrorOld = testError;

				itemBiasStep   *= learningDecay;
                userBiasStep   *= learningDecay;
				itemsTraitsStep *= learningDecay;
                usersTraitsStep *= learningDecay;
				
            }
            return testError;
        }

        #region Online recommendation

        /// <summary>
        /// Online recommendation: For efficiency, compute for each user his topK items
        /// from the predicted ratings.
        /// 
        /// </summary>
        /// <param name="nUsers">Number of users to compute recommendations for</param>
        /// <param name="topK">Number of items to recommend</param>
        public void doOnlineRec(int nUsers, int topK)
        {
            // Users are taken in UserTraits key order, so the first nUsers of that order are
            // processed.
            List<string> users = UserTraits.Keys.ToList();
            // A value of -1 selects every user.
            if (-1 == nUsers) nUsers = users.Count;

            Dictionary<string, double> recommendation = new Dictionary<string, double>();//key: itemID, value: predicted rate
            for (int u = 0; u < nUsers; u++)
            {
                string uKey = users[u];
                recommendation.Clear();
                foreach (string iKey in ItemTraits.Keys)
                {
                    // Scores omit mue and the user bias and are not clamped. Within one user those
                    // terms are the same for every item, so the ranking matches Predict's ordering
                    // up to the clamp at 1 and 5.
                    double rating = ItemBiases[iKey];
                    for (int d = 0; d < dim; d++)
                    {
                        rating += UserTraits[uKey][d] * ItemTraits[iKey][d];
                    }
                    recommendation.Add(iKey, rating);
                }
                // Keeps the topK highest scores. topK larger than the item count simply yields all
                // of them.
                var ItemRatingsPairs = recommendation.OrderByDescending(e => e.Value).Take(topK).Select(e =>e.Value).ToList();
            }
        }

        #endregion

        /// <summary>
        /// Predict the user's rating on an item
        /// </summary>
        public override double PredictRating(User u, Item i)
        {
            // The rating for the pair is the same as Predict's, including the fallbacks for
            // unknown IDs.
            return Predict(u.ID, i.ID);
        }

        /// <summary>
        /// For each rating given to the item by other users, the share of the
        /// latent space distance from the user to those raters
        /// </summary>
        public override Dictionary<double, double> PredictAllRatings(User u, Item i)
        {
            // Builds a distribution over rating values from the item's other raters, each weighted
            // by 1/(1 + trait distance to u). It requires u and each of those raters to have a
            // trait vector.
            double[] udtraits = UserTraits[u.ID];
            Dictionary<double, double> result = new Dictionary<double, double>();
            double dist;
            double distSum = 0.0;
            double trusty;
            foreach (User v in i.Users)
            {
                if (u != v)
                {
                    double[] vdtraits = UserTraits[v.ID];
                    dist = 0;
                    for (int s = 0; s < udtraits.Length; s++) dist += (udtraits[s] - vdtraits[s]) * (udtraits[s] - vdtraits[s]);
                    // Example: distance 0 gives weight 1, distance 1 gives 0.5 and distance 3
                    // gives 0.25.
                    dist = 1 / (1 + Math.Sqrt(dist)); // closer users weigh more

                    trusty = v.GetRating(i);
                    if (!result.ContainsKey(trusty))
                        result[trusty] = 0;
                    result[trusty] += dist;
                    distSum += dist;
                }
            }

            // The keys are copied so the loop below can write through the indexer while
            // enumerating a separate list.
            List<double> trustVals = new List<double>(result.Keys);
            foreach (double key in trustVals)
            {
                // Example: raters giving 4 at weights 1 and 0.5 and a rater giving 2 at weight
                // 0.25 produce {4: 1.5/1.75 ≈ 0.857, 2: 0.25/1.75 ≈ 0.143}, which sums to 1.
                result[key] /= distSum;
            }

            return result;
        }

        /// <summary>
        /// Return a symmetric similarity metric based on the latent SVD model
        /// </summary>
        /// <returns></returns>
        public SimilarityMetric GetSimilarityMetric()
        {
            // The metric holds this same dictionary, so further training changes its distances.
            return new SVDSimilarity(UserTraits);
        }


        #region class SVDSimilarity

        /// <summary>
        /// Internal class which wrappes the distance in latent space as a similarity metric
        /// </summary>
        class SVDSimilarity : SimilarityMetric
        {
            /// <summary>
            /// Contructor. Pre-compute distances maximal distances in SVD space
            /// </summary>
            /// <param name="dUserTraits"></param>
            public SVDSimilarity(Dictionary<string, double[]> dUserTraits)
            {
                // Stores the trait dictionary and derives a spread from the per-dimension averages
                // of the positive and the negative components.
                m_dUserTraits = dUserTraits;
                // Every user is assumed to have the same vector length. First() throws
                // InvalidOperationException when there are no users.
                int cDim = m_dUserTraits.First().Value.Length;
                int cI = m_dUserTraits.Count;
                double[] avgsPos = new double[cDim];
                double[] avgsNeg = new double[cDim];

                foreach (double[] adVals in m_dUserTraits.Values)
                {
                    for (int i = 0; i < cDim; i++)
                    {
                        // Both sums are divided by the total user count, not by the count of each
                        // sign. Example: values 0.2, -0.4 and 0.6 over 3 users give a positive
                        // average of 0.267 and a negative average of -0.133.
                        if (adVals[i] > 0) avgsPos[i] += adVals[i] / cI;
                        else avgsNeg[i] += adVals[i] / cI;
                    }
                }

                // This is the Euclidean distance between the negative-average and positive-average
                // vectors.
                m_dMaxDistance = computeDistance(avgsNeg, avgsPos);
            }

            /// <summary>
            /// Compute distance between two vectors (Euclid)
            /// </summary>
            /// <param name="ad1"></param>
            /// <param name="ad2"></param>
            /// <returns></returns>
            public double computeDistance(double[] ad1, double[] ad2)
            {
                // Sums squared differences over ad1's length, so ad2 must be at least as long.
                double result = 0;
                for (int i = 0; i < (ad1.Length); i++)
                {
                    result += (ad1[i] - ad2[i]) * (ad1[i] - ad2[i]);
                }
                result = Math.Sqrt(result);
                return result;
            }
            
            /// <summary>
            /// This metric needs normalization, because otherwise it tend
            /// to produce too small similarity values
            /// </summary>
            public override bool RequiresNormalization
            {
                // Because raw scores are negated distances, they are never positive.
                get { return true; }
            }

            /// <summary>
            /// Compute the similarity between two users based on their distance in SVD space.
            /// Return value is proportional to distance.
            /// </summary>
            /// <param name="u1"></param>
            /// <param name="u2"></param>
            /// <returns></returns>
            public override double ComputeSimilarity(User u1, User u2)
            {
                // If either user has no traits, the result is 0. That ranks the pair above every
                // known pair at a nonzero distance.
                if (m_dUserTraits.ContainsKey(u1.ID) && m_dUserTraits.ContainsKey(u2.ID))
                {
                    double[] ad1 = m_dUserTraits[u1.ID];
                    double[] ad2 = m_dUserTraits[u2.ID];
                    double result = computeDistance(ad1, ad2);
                    // Negation makes closer pairs score higher. For example, distance 0.3 gives
                    // -0.3, which ranks above distance 0.8 at -0.8.
                    return -1 * result;
                }
                else return 0;
            }

            public override string Name { get { return "SVD"; } }

            /// <summary>
            /// Candidates are users who rated at least one of u's items, with u itself excluded.
            /// The result is computed once per user and then served from the cache.
            /// </summary>
            public override Dictionary<User, double> GetNeighborhood(User u)
            {
                if (!m_dNeighborhood.ContainsKey(u))
                {
                    Dictionary<User, double> temp = new Dictionary<User, double>();

                    foreach (Item i in u.Items)
                    {
                        foreach (User v in i.Users)
                        {
                            if (v != u && (!temp.ContainsKey(v)))
                            {
                                temp[v] = ComputeSimilarity(u, v);
                            }
                        }
                    }

                    m_dNeighborhood[u] = new Dictionary<User, double>();

                    // Entries are inserted from most to least similar.
                    foreach (var pair in from x in temp orderby x.Value descending select x)
                        m_dNeighborhood[u][pair.Key] = pair.Value;
                }

                return m_dNeighborhood[u];
            }

            // ##### Class Fields #####
            Dictionary<string, double[]> m_dUserTraits;
            double m_dMaxDistance;
            /// <summary>
            /// The cache belongs to this instance and is never cleared, so later training does not
            /// change neighbourhoods already computed.
            /// </summary>
            Dictionary<User, Dictionary<User, double>> m_dNeighborhood = new Dictionary<User, Dictionary<User, double>>();
        }

        #endregion
    }
}
