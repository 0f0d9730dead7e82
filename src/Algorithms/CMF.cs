using RecommenderSystem.Algorithms;
using RecommenderSystem.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace RecommenderSystem.Algorithms
{
    class CMF : PredictionAlgorithm
    {
        public int nUsers;
        public int nItems;

        public int dim;

        public double mue;

        public Dictionary<string, double> UserBiases;
        public Dictionary<string, double> ItemBiases;

        public Dictionary<string, double[]> UserTraits;
        public Dictionary<string, double[]> ItemTraits;

        public override string Name { get { return "SVD"; } }


        //  The prediction is computed as follows
        //  
        //         g_pred(u,i) = mue + beta_u + alpha_i + gamma_u * alpha_i
        //  
        //  Where
        //    mue - is the overall average
        //    beta_u - is the bias of user u
        //    alpha_i - is the bias of item i
        //    gamma_u - is the trait vector for user u
        //    alpha_i - is the trait vector for item i
        //
        //  The SGD iteself should aim to minimize the global rating prediction error
        //    sum_{user,item}(predict(u,i)-true(u,i))^2+penalty

        // learning parameters
        public double learningDecay = 0.9;      // as the learning progresses, the update step will shrink by this factor - must be smaller than 1.0
        public double itemBiasStep = 0.9;       // step size for updating your item bias
        public double itemBiasReg = 0.1;        // penalty constant used for item biases
        public double userBiasStep = 0.7;       // step size for updates to your user bias
        public double userBiasReg = 0.1;        // penalty for the user biase vector
        public double itemsTraitsStep = 0.4;
        public double itemsTraitsReg = 0.1;
        public double usersTraitsStep = 0.01;
        public double usersTraitsReg = 0.1;
        private bool _verbose = true;

        // constructors
        /// <summary>
        /// constructor - can be used to set the learning parameters
        /// </summary>
        /// <param name="dimensionality">number of latent dimensions to use</param>
        /// <param name="ds">The dataset to use for learning</param>
        /// 

        public CMF(int dimensionality, Dataset ds,bool verbose)
        {
            _verbose = verbose;
            // these two values will come in handy later
            nUsers = ds.Users.Count();
            nItems = ds.Items.Count();

            // do init 
            dim = dimensionality;
            mue = 0; int i = 0;
            foreach (User u in ds.Users)
                foreach (Item it in u.Items)
                { mue += u.GetRating(it); i++; }
            mue /= i;

            // init user things
            UserBiases = new Dictionary<string, double>();
            UserTraits = new Dictionary<string, double[]>();
            foreach (User u in ds.Users)
            {
                Debug.Assert(!UserBiases.ContainsKey(u.ID));
                Debug.Assert(!UserTraits.ContainsKey(u.ID));

                UserBiases.Add(u.ID, 0);
                UserTraits.Add(u.ID, GetRandomVector(dim, 0.005));
            }

            // do the item things
            ItemBiases = new Dictionary<string, double>();
            ItemTraits = new Dictionary<string, double[]>();
            foreach (Item it in ds.Items)
            {
                Debug.Assert(!ItemBiases.ContainsKey(it.ID));
                Debug.Assert(!ItemTraits.ContainsKey(it.ID));

                ItemBiases.Add(it.ID, 0);
                ItemTraits.Add(it.ID, GetRandomVector(dim, 0.005));
            }
        }

        /// <summary>
        /// Initialize a vector of length cDim, with random numbers between -dMax and +dMax
        /// </summary>
        /// <param name="cDim"></param>
        /// <param name="dMax"></param>
        /// <returns></returns>
        private double[] GetRandomVector(int cDim, double dMax)
        {
            double[] result = new double[cDim];

            for (int d = 0; d < cDim; d++)
            {
                result[d] = RandomGenerator.nextDouble() * (dMax * 2) - dMax;
            }

            return result;
        }

        /// <summary>
        /// Predict the rating for user u votes item i based on the current values of all item biases / user biases / trait vectors
        /// </summary>
        /// <param name="user"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private double Predict(string user, string item)
        {
            double result = mue;
            if (ItemBiases.ContainsKey(item))
            {
                result += ItemBiases[item];
            }
            else
            {
                // the item has not been included in the training data and has no item bias
            }

            if (UserBiases.ContainsKey(user))
            {
                result += UserBiases[user];
            }
            else
            {
                // the user has not been included in the training data and has no user bias
            }

            double iTraitsDotUTraits = 0;

            // estimate the user/item traits
            if (ItemTraits.ContainsKey(item) && UserTraits.ContainsKey(user))
            {
                double[] traitsI = ItemTraits[item];
                double[] traitsU = UserTraits[user];
                for (int d = 0; d < dim; d++)
                {
                    iTraitsDotUTraits += traitsI[d] * traitsU[d];
                }
            }
            else
            {
                // item or user is missing - 
                // cannot predict traits
            }

            result += iTraitsDotUTraits;

            // predicting ratings as 5 (I know, user is truculent, generous,... whatever) 
            // or 1 (I know, the item is bad or the user is being really rough here)
            // is probably a bad idea
            if (result > 5.0) result = 5.0;
            if (result < 1.0) result = 1.0;

            return result;
        }

        /// <summary>
        /// Evaluates the current model on the dataset.
        /// Return the rmse over all ratings in the dataset
        /// </summary>
        /// <param name="ds">the dataset to evaluate on</param>
        public double EvaluateRmse(Dataset ds){
            int nPr = 0;
            double sumdiff = 0;

            int nUsers = 0;
            double nonMacSum = 0.0;
            
            foreach (User u in ds.Users)
            {
                nUsers++;
                double tmp = 0;

                foreach (Item i in u.Items)
                {
                    nPr++;
                    double rated = u.GetRating(i);
                    double pred = Predict(u.ID, i.ID);
                    double diff = rated - pred;
                    sumdiff += diff*diff;

                    tmp += diff * diff;
                }
                nonMacSum += Math.Sqrt(tmp / u.Items.Count()); 
            }
            double result = Math.Sqrt(sumdiff / nPr);
            Console.WriteLine(result + ", " + (nonMacSum/ nUsers));
            return result;
        }
        /// <summary>
        /// Evaluates the current model on the binary dataset.
        /// Return the rmse over all entries in the dataset
        /// </summary>
        /// <param name="ds">the dataset to evaluate on</param>
        public double EvaluateRmse(BinaryDataset ds)
        {
            int nPr = 0;
            double sumdiff = 0;

            int nUsers = 0;
            double nonMacSum = 0.0;
            
            foreach (BinaryUser u in ds.Users)
            {
                nUsers++;
                double tmp = 0;

                foreach (BinaryItem i in u.Items)
                {
                    nPr++;
                    double rated = 1;
                    double pred = Predict(u.ID, i.ID);
                    double diff = rated - pred;
                    sumdiff += diff * diff;

                    tmp += diff * diff;
                }
                nonMacSum += Math.Sqrt(tmp / u.Items.Count());
            }
            double result = Math.Sqrt(sumdiff / nPr);
            Console.WriteLine(result + ", " + (nonMacSum / nUsers));
            return result;
        }

        /// <summary>
        /// Update method for stochastic gradient descent - this method performs
        /// a single update of the kind that will be needed on every sgd iteration
        /// </summary>
        /// <param name="user">the user's ID</param>
        /// <param name="item">the item's ID</param>
        /// <param name="err">the prediction error</param>
        private void update(string user, string item, double err)
        {
            // do the bias things first
            double current = ItemBiases[item];
            double newVal = current + itemBiasStep * (err - itemBiasReg * current);
            ItemBiases[item] = newVal;

            current = UserBiases[user];
            newVal = current + userBiasStep * (err - userBiasReg * current);
            UserBiases[user] = newVal;

            // now the trait things
            double[] traitsI = ItemTraits[item];
            double[] traitsU = UserTraits[user];
            Debug.Assert(traitsI.Length == traitsU.Length);

            for (int d = 0; d < dim; d++)
            {
                double traitI = traitsI[d];
                traitsI[d] += itemsTraitsStep * (err * traitsU[d] - itemsTraitsReg * traitsI[d]);
                traitsU[d] += usersTraitsStep * (err * traitI - usersTraitsReg * traitsU[d]);
            }
        }


        /// <summary>
        /// Computes the stochastic gradient descent on the dataset.
        /// Try to predict all ratings available in the database accurately
        /// (by adjusting misc parameters)
        /// Return the rmse after sgd
        /// </summary>
        /// <param name="trainDB">the training dataset</param>
        /// <param name="testDB">the test dataset</param>
        /// <param name="maxRounds">main abort criterion: number of sgd iterations</param>
        public double SGD(Dataset trainDB, Dataset testDB, int maxRounds)
        {
            Stopwatch sw = new Stopwatch();

            // variables you'll need for the termination criterion
            double prevRmse = 99999999.0;
            double curRmse = 99999999.0;

            // repeat until convergence (or maxRounds is exceeded)
            for (int round = 0; round < maxRounds; round++)
            {
                // prepare the round
                double err2 = 0;
                int nPredictions = 0;

                sw.Reset(); sw.Start();

                // go through all users and all their ratings (you need the full prediction error for the _current_ model)
                foreach (User u in trainDB.Users)
                {
                    foreach (Item i in u.Items)
                    {
                        nPredictions++; 

                        // a) For each rating in the train-fold compute the prediction error
                        double rated = u.GetRating(i);
                        double pred = Predict(u.ID, i.ID);
                        double diff = rated - pred;

                        err2 += diff * diff;

                        // b) update biases and feature vectors
                        update(u.ID, i.ID, diff);
                    }
                }
                double trainRmse = Math.Sqrt(err2 / nPredictions);

                // Evaluate current model on test set
                curRmse = EvaluateRmse(testDB);
                if (_verbose) Console.WriteLine("Finished round " + round + " trainRmse: " + trainRmse + " testRmse: " + curRmse);

                // Timing
                sw.Stop();
                if (_verbose) Console.WriteLine("Time elapsed: {0}" +
                                 "\n---------------", sw.Elapsed);


                // End of round cleanup stuff: check termination criterion, update learning parameters
                if (double.IsNaN(curRmse))
                {
                    if (_verbose) Console.WriteLine("Early termination due to NaN!!!!!!!!!!");
                    curRmse = 99999999.0;
                    break;
                }

                // Stop if model diverged
                if (prevRmse < curRmse)
                {
                    if (_verbose) Console.WriteLine("Early termination!");
                    curRmse = prevRmse;
                    break;
                }

                // Step sizes to decay so that SGD converges 
                prevRmse = curRmse;
                itemBiasStep *= learningDecay;
                userBiasStep *= learningDecay;
                itemsTraitsStep *= learningDecay;
                usersTraitsStep *= learningDecay;
            }
            return curRmse;
        }

        /// <summary>
        /// Computes the stochastic gradient descent on the dataset.
        /// Try to predict all ratings available in the database accurately
        /// (by adjusting misc parameters)
        /// Return the rmse after sgd
        /// </summary>
        /// <param name="trainDB">the training dataset</param>
        /// <param name="testDB">the test dataset</param>
        /// <param name="maxRounds">main abort criterion: number of sgd iterations</param>
        public double SGD(BinaryDataset trainDB, BinaryDataset testDB, int maxRounds)
        {
            Stopwatch sw = new Stopwatch();

            // variables you'll need for the termination criterion
            double prevRmse = 99999999.0;
            double curRmse = 99999999.0;

            // repeat until convergence (or maxRounds is exceeded)
            for (int round = 0; round < maxRounds; round++)
            {
                // prepare the round
                double err2 = 0;
                int nPredictions = 0;


                sw.Reset(); sw.Start();

                // go through all users and all their ratings (you need the full prediction error for the _current_ model)
                foreach (BinaryUser u in trainDB.Users)
                {
                    foreach (BinaryItem i in u.Items)
                    {
                        nPredictions++;

                        // a) For each rating in the train-fold compute the prediction error
                        double rated = 1;
                        double pred = Predict(u.ID, i.ID);
                        double diff = rated - pred;

                        err2 += diff * diff;

                        // b) update biases and feature vectors
                        update(u.ID, i.ID, diff);
                    }
                }
                double trainRmse = Math.Sqrt(err2 / nPredictions);

                // Evaluate current model on test set
                curRmse = EvaluateRmse(testDB);
                if (_verbose) Console.WriteLine("Finished round " + round + " trainRmse: " + trainRmse + " testRmse: " + curRmse);

                // End of round cleanup stuff: check termination criterion, update learning parameters
                sw.Stop();
                if (_verbose) Console.WriteLine("Time elapsed: {0}" +
                                        "\n---------------", sw.Elapsed);

                if (double.IsNaN(curRmse))
                {
                    if (_verbose) Console.WriteLine("Early termination due to NaN!!!!!!!!!!");
                    curRmse = 99999999.0;
                    break;
                }

                // Stop if model diverged
                if (prevRmse < curRmse)
                {
                    if (_verbose) Console.WriteLine("Early termination!");
                    curRmse = prevRmse;
                    break;
                }

                prevRmse = curRmse;
                itemBiasStep *= learningDecay;
                userBiasStep *= learningDecay;
                itemsTraitsStep *= learningDecay;
                usersTraitsStep *= learningDecay;
            }
            return curRmse;
        }

        public void doOnlineRec(int nUsers, int topK)
        {
            List<string> keys = UserTraits.Keys.ToList();
            if (-1 == nUsers) nUsers = keys.Count;

            Dictionary<string,double> estimates = new Dictionary<string,double>();
            for (int i = 0; i < nUsers; i++)
            {
                string u = keys[i];
                // go through all items
                foreach (string it in ItemTraits.Keys)
                {
                    double val = ItemBiases[it];
                    for (int k = 0; k < dim; k++)
                    {
                        val += UserTraits[u][k] * ItemTraits[it][k];
                    }
                    estimates[it] = val;
                }
                // take the topK
                List<double> recom = estimates.OrderByDescending(e => e.Value).Take(topK).Select(e => e.Value).ToList();
            }
        }
        /// <summary>
        /// Predict the given user-item rating
        /// </summary>
        /// <param name="u">the user for which to compute the prediction</param>
        /// <param name="i">the item for which to compute the prediction</param>
        /// <returns>predicted rating of user u for item i</returns>
        public override double PredictRating(User u, Item i)
        {
            return Predict(u.ID, i.ID);
        }

        /// <summary>
        /// Predict all given user-item ratings
        /// Return a dictionary of key-value pairs - for each possible rating (key)
        /// store the probability (value) that user u will rate item i with this value
        /// </summary>
        /// <param name="u"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public override Dictionary<double, double> PredictAllRatings(User u, Item i)
        {
            // This model does not allow predictions of the probability, so we just predict something
            // near the predicted value of rating(u,i) for _all_ ratings and set the predicted number
            // of ratings accordingly - hackhackhack!
            double[] traitsU = UserTraits[u.ID];

            Dictionary<double, double> result = new Dictionary<double, double>();
            double dist = 0;
            double otherRat = 0;
            double totDist = 0;
            foreach (User other in i.Users)
            {
                if (other != u)
                {
                    double[] traitsO = UserTraits[other.ID];
                    dist = 0;
                    for (int k = 0; k < traitsU.Length; k++)
                        dist += (traitsU[k] - traitsO[k]) * (traitsU[k] - traitsO[k]);
                    dist = 1 / (1 + Math.Sqrt(dist)); // closer users weigh more
                    otherRat = other.GetRating(i);

                    if (!result.ContainsKey(otherRat)) result[otherRat] = 0;
                    result[otherRat] += dist;
                    totDist += dist;
                }
            }
            List<double> tmp = new List<double>(result.Keys);
            foreach (double key in tmp) result[key] /= totDist;

            return result;
        }
        public SimilarityMetric GetSimilarityMetric()
        {
            return new SVDSimilarity(this.UserTraits);
        }

        private class SVDSimilarity : SimilarityMetric
        {
            private Dictionary<User, Dictionary<User, double>> m_dNeighborhood = new Dictionary<User, Dictionary<User, double>>();
            private Dictionary<string, double[]> m_dUserTraits;
            private double m_dMaxDistance;

            public SVDSimilarity(Dictionary<string, double[]> dUserTraits)
            {
                // remember the user item interaction matrix
                m_dUserTraits = dUserTraits;
                int cTraits = m_dUserTraits.First().Value.Length;
                int cUsers = m_dUserTraits.Count();

                // compute the average min and max values
                double[] dMin = new double[cTraits];
                double[] dMax = new double[cTraits];
                foreach (double[] traits in m_dUserTraits.Values)
                {
                    for (int i = 0; i < cTraits; i++)
                    {
                        if (traits[i] > 0) dMax[i] += traits[i] / cUsers;
                        else dMin[i] += traits[i] / cUsers;
                    }
                }
                // compute the maximum distance possible
                m_dMaxDistance = computeDistance(dMin, dMax);
            }

            /// <summary>
            /// Compute the Euclidean distance between the two vectors
            /// ad1 and ad2
            /// </summary>
            /// <param name="ad1">one vector</param>
            /// <param name="ad2">the other vector</param>
            /// <returns>the Euclidean distance</returns>
            public double computeDistance(double[] ad1, double[] ad2)
            {
                double dResult = 0;
                for (int i = 0; i < ad1.Length; i++)
                {
                    dResult += (ad1[i] - ad2[i]) * (ad1[i] - ad2[i]);
                }
                dResult = Math.Sqrt(dResult);
                return dResult;
            }


            /// <summary>
            /// For this kind of similarity, the value must be normalized. For this reason, the minimum and maximum
            /// similarity values are computed on this dataset to normalize the magnitude of difference.
            /// </summary>            
            public override bool RequiresNormalization
            {
                get
                {
                    return true;
                }
            }


            /// <summary>
            /// Get the metric name
            /// </summary>
            public override string Name
            {
                get { return "SVD"; }
            }


            /// <summary>
            /// Computes the euclidean distance between the traits of the two users. The similarity is obtained with
            /// negating the distance. Because of this, the normalization is required.
            /// </summary>            
            public override double ComputeSimilarity(User u1, User u2)
            {
                // get the trait vectors of the input users
                if (m_dUserTraits.ContainsKey(u1.ID) && m_dUserTraits.ContainsKey(u2.ID))
                {
                    double[] vetU1 = m_dUserTraits[u1.ID];
                    double[] vetU2 = m_dUserTraits[u2.ID];
                    double sim = computeDistance(vetU1, vetU2);
                    // return the distance 
                    return -1 * sim;
                }
                // otherwise, one of the users has no traits, and their similarity is equals to zero
                return 0.0;
            }

            public override Dictionary<User, double> GetNeighborhood(User u)
            {
                //--------------------------------------------------------------
                // 1st phase
                // ---------
                // build the neighborhood if it is not available
                if (!m_dNeighborhood.ContainsKey(u))
                {
                    // neighbors who voted on at least one common item
                    Dictionary<User, double> similarities = new Dictionary<User, double>();
                    foreach (Item i in u.Items)
                    {
                        foreach (User n in i.Users)
                        {
                            // exclude the user itself from its neighborhood
                            if (n != u && !similarities.ContainsKey(n))
                            {
                                similarities[n] = this.ComputeSimilarity(u, n);
                            }
                        }
                    }

                    m_dNeighborhood[u] = new Dictionary<User, double>();
                    foreach (KeyValuePair<User, double> kvp in similarities.OrderByDescending(x => x.Value))
                    {
                        m_dNeighborhood[u][kvp.Key] = kvp.Value;
                    }
                }

                //--------------------------------------------------------------
                // 2nd phase
                // ---------
                // return the neighborhood
                return m_dNeighborhood[u];
            }

            public override double ComputeSimilarity(BinaryUser u1, BinaryUser u2)
            {
                throw new NotSupportedException();
            }

            public override Dictionary<BinaryUser, double> GetNeighborhood(BinaryUser u)
            {
                throw new NotSupportedException();
            }
        }
    }
}
