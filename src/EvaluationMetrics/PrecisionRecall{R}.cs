/*
 * Measures the precision and recall of every algorithm in m_lAlgorithms on random users from
 * m_dsDataset. For each test it hides a random subset of one user's rated items, builds a new user
 * from the remaining items, and asks each algorithm to recommend for that user. split produces the
 * hidden list and the observed user, and computeScore compares the recommendations with the hidden
 * items. Both evaluate overloads average the per-test ratios over the tests and append the results
 * to a file named after the test count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RecommenderSystem.Algorithms;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.EvaluationMetrics
{
    public class PrecisionRecall<R> : RecommendationsAccuracyEvaluation<R>
    {
        public PrecisionRecall(Dataset<R> ds) : base(ds)
        {            
        }
        /// <summary>
        /// Keeps a running sum per algorithm and, after test i, writes sum/(i+1), so each file line
        /// is the mean so far. For example, precisions 0.5 and then 0.0 print P=0.500 and then
        /// P=0.250.
        /// </summary>
        public void evaluate(int cTests, int cRecommendations)
        {
            int i;
            int cCouldhaveBeenRecommended, cRecommended, cDidnotRecommend;            
            Dictionary<RecommendationAlgorithm<R>, double> marrPrecision = new Dictionary<RecommendationAlgorithm<R>, double>();
            Dictionary<RecommendationAlgorithm<R>, double> marrRecall = new Dictionary<RecommendationAlgorithm<R>, double>();
            User<R> usr = null, uHidden=null;
            List<Item<R>> lHiddenItems = null, lRecommendations = null;
            string strResult = "";

            using StreamWriter swOut = new StreamWriter("PrecisionRecall." + cTests + ".txt", true);

            // The sums must be seeded with zero because += through the Dictionary indexer throws
            // on a missing key.
            foreach (RecommendationAlgorithm<R> alg in m_lAlgorithms)
            {
                marrPrecision[alg] = 0;
                marrRecall[alg] = 0;
            }

            for (i = 0; i < cTests; i++)
            {
                usr = m_dsDataset.pickRandomUser();
                int cUserKnownItems = usr.Items.Count();
                lHiddenItems = new List<Item<R>>();

                // uHidden receives only the items left visible after split, so the algorithm never
                // sees the hidden items it is scored against.
                uHidden = m_dsDataset.createEmptyUser();                
                split(usr, uHidden, lHiddenItems); // split user into known and hidden items

                strResult = "";
                foreach (RecommendationAlgorithm<R> alg in m_lAlgorithms)
                {                                        
                    lRecommendations = alg.recommend(uHidden, cRecommendations);     // ask an algorithm what it would recommend to such a user
                    computeScore(lHiddenItems, lRecommendations, out cCouldhaveBeenRecommended, out cRecommended, out cDidnotRecommend);  // compare the recommendations with the hidden items, compute how many recs had success

                    // Precision is TP/(TP+FP). For example, five recommendations with two of them
                    // hidden items give TP=2, FP=3, and so 0.4. An empty list is forced to 0
                    // instead of dividing 0 by 0.
                    double dblPrecision = lRecommendations.Count == 0 ? 0 : 1.0 * cCouldhaveBeenRecommended / (cCouldhaveBeenRecommended + cRecommended);   // precision = how many recommendations were successful (0 for an empty list)
                    // The denominator TP+FN equals the number of hidden items, since computeScore
                    // puts every hidden item in exactly one of those counts. For example, 4 hidden
                    // items with 2 recommended give 0.5.
                    double dblRecall = 1.0 * cCouldhaveBeenRecommended / (cCouldhaveBeenRecommended + cDidnotRecommend);       // recall = how many possible successful recs are there

                    marrPrecision[alg] += dblPrecision;
                    marrRecall[alg] += dblRecall;

                    /* write the results*/
                    strResult += " " + alg.Name + " P=" + (marrPrecision[alg] / (i + 1)).ToString("F3") + 
                                                  " R=" + (marrRecall[alg]/(i+1)).ToString("F3");                    
                }

                swOut.WriteLine(strResult);
                Console.Write("" + cRecommendations + "." + i);
            }

            Console.Write("");
            
            // strResult still holds the last test's line, whose averages cover all cTests tests,
            // so the summary line reuses it. With cTests of 0 it is empty.
            Console.WriteLine("Recs =  " + cRecommendations + " Tests = " + cTests + ", " + strResult);
            swOut.WriteLine("Recs =  " + cRecommendations + " Tests = " + cTests + ", " + strResult);
            swOut.Close();
        }
        /// <summary>
        /// Walks each list once and tests membership with List.Contains, so an item counts as
        /// matching only when Contains finds it in the other list. The cost is proportional to the
        /// product of the two list lengths.
        /// </summary>
        private void computeScore(List<Item<R>> lHidden, List<Item<R>> lRecommendations, out int cTruePositive, out int cFalsePoistive, out int cFalseNegative)
        {
            cTruePositive = cFalseNegative = cFalsePoistive = 0;

            foreach (Item<R> itm in lHidden)   // if hidden item is in the recommended: success, else: false negative
            {
                if (lRecommendations.Contains(itm))
                    cTruePositive++;
                else
                    cFalseNegative++;
            }

            foreach (Item<R> itmRec in lRecommendations)    // count false positives: recommended but not hidden
                if (!lHidden.Contains(itmRec))
                    cFalsePoistive++;
        }
        /// <summary>
        /// Fills lHidden with cHidden distinct random items of u and copies every other item, with
        /// its rating, into uObserved, so the two together partition u's items.
        /// </summary>
        private void split(User<R> u, User<R> uObserved, List<Item<R>> lHidden)
        {
            Item<R> itm = null;

            int cItems = u.Items.Count();            
            int cHidden = RandomGenerator.nextInt(cItems - 2) + 1;   // randomly select items for hiding      
            // Repeated draws of the same item are skipped, so the loop ends only once cHidden
            // distinct items have been collected. This relies on u holding at least that many
            // items.
            while (lHidden.Count < cHidden)
            {
                itm = u.pickRandomItem();                
                if (!lHidden.Contains(itm))
                    lHidden.Add(itm);
            }

            foreach (Item<R> item in u.Items)
                if (!lHidden.Contains(item))
                    uObserved.addItemRating(item, u.getRating(item));
        }
        /// <summary>
        /// Unlike the single-length overload, each test's user and hidden split here is shared by
        /// all list lengths, and only final averages over cTests are written, with one line per
        /// length.
        /// </summary>
        public void evaluate(int cTests, int[] aRecListLength)  // performs evaluations recommending 1, 10, 20 etc items
        {
            int i;
            int cCouldhaveBeenRecommended, cRecommended, cDidnotRecommend;            
            Dictionary<int, Dictionary<RecommendationAlgorithm<R>, double>> marrPrecision = new Dictionary<int, Dictionary<RecommendationAlgorithm<R>, double>>();
            Dictionary<int, Dictionary<RecommendationAlgorithm<R>, double>> marrRecall = new Dictionary<int, Dictionary<RecommendationAlgorithm<R>, double>>();            
            User<R> usr = null, uHidden=null;
            List<Item<R>> lHiddenItems = null, lRecommendations = null, lShort=null;
            string strResult = "";

            using StreamWriter swOut = new StreamWriter("PrecisionRecall." + cTests + ".txt", true);
                        
            // cMaxRec is the largest requested length. Each algorithm is asked once per test for
            // that many items, and shorter lists are taken as prefixes of that one answer.
            int cMaxRec = 0;

            foreach (int cRec in aRecListLength)
            {
                marrPrecision[cRec] = new Dictionary<RecommendationAlgorithm<R>, double>();
                marrRecall[cRec] = new Dictionary<RecommendationAlgorithm<R>, double>();                
                foreach (RecommendationAlgorithm<R> alg in m_lAlgorithms)
                {
                    marrPrecision[cRec][alg] = 0;
                    marrRecall[cRec][alg] = 0;                    
                }

                if (cRec > cMaxRec)
                    cMaxRec = cRec;
            }

            for (i = 0; i < cTests; i++)
            {
                usr = m_dsDataset.pickRandomUser();
                int cUserKnownItems = usr.Items.Count();
                lHiddenItems = new List<Item<R>>();

                uHidden = m_dsDataset.createEmptyUser();

                split(usr, uHidden, lHiddenItems); // split user into known and hidden items
                
                foreach (RecommendationAlgorithm<R> alg in m_lAlgorithms)
                {
                    // For example, with lengths {1,10,20} this requests 20 items. It then scores
                    // the first 1, the first 10 and all 20 items.
                    lRecommendations = alg.recommend(uHidden, cMaxRec);     // ask an algorithm what it would recommend to such a user
                    foreach (int cRec in aRecListLength)
                    {
                        // If the algorithm returned fewer items than cRec, the j < Count check
                        // leaves lShort holding all of them instead of reading past the end.
                        lShort = new List<Item<R>>();
                        // recommend 1,10, 20 etc.
                        for (int j = 0; j < cRec ; j++)     // erase some recommendations - leave only the first cRec elements
                            if (j < lRecommendations.Count)
                                lShort.Add(lRecommendations[j]);
                        computeScore(lHiddenItems, lShort, out cCouldhaveBeenRecommended, out cRecommended, out cDidnotRecommend);  // compare the recommendations with the hidden items, compute how many recs had success

                        double dblPrecision = lShort.Count == 0 ? 0 : 1.0 * cCouldhaveBeenRecommended / (cCouldhaveBeenRecommended + cRecommended);   // precision = how many recommendations were successful (0 for an empty list)
                        double dblRecall = 1.0 * cCouldhaveBeenRecommended / (cCouldhaveBeenRecommended + cDidnotRecommend);       // recall = how many possible successful recs are there

                        marrPrecision[cRec][alg] += dblPrecision;
                        marrRecall[cRec][alg] += dblRecall;
                    }                    
                }

                Console.Write("" + i);
            }

            Console.Write("");

            // Each sum is divided by cTests, so the printed values are means over all tests for
            // that length.
            foreach (int cRec in aRecListLength)
            {
                strResult = "";

                /* write the results*/
                foreach (RecommendationAlgorithm<R> alg in m_lAlgorithms)                
                    strResult += " " + alg.Name + " P=" + (marrPrecision[cRec][alg] / cTests).ToString("F3") +
                                                  " R=" + (marrRecall[cRec][alg] / cTests).ToString("F3");

                Console.WriteLine("Recs =  " + cRec + " Tests = " + cTests + ", " + strResult);
                swOut.WriteLine("Recs =  " + cRec + " Tests = " + cTests + ", " + strResult);
                            
            }
            swOut.Close();
        }
        /// <summary>
        /// Runs the single-length overload once per listed length. Each call draws its own random
        /// users and appends its own lines, so the lengths are not compared on the same tests as
        /// they are in the array overload.
        /// </summary>
        public override void evaluate(int cTests)
        {
            int [] aRecListLength = new int [] {1,3,5,10,15,20, 50};
            foreach (int cRec in aRecListLength)
            {
                evaluate(cTests, cRec);
            }
        }
    }
}
