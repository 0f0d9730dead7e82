/*
 * Holds ratings and marks as binary any item whose every rating, rounded to two decimals, is
 * exactly 0 or 1. Load reads a header line, then adds each row while keeping a list of candidate
 * binary items. An item is dropped from that list at its first rating other than 0 or 1, and the
 * survivors get IsBinary once the whole file is read. Split builds new train and test datasets.
 * Users are taken in permuted order, and a random tail of each user's non-binary ratings goes to
 * test until a quota is met. It then copies the IsBinary flags across, because the new datasets
 * are filled only through AddUserItemRating. Save writes user, item, rating and a row counter, tab
 * separated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RecommenderSystem.MovieLens
{
	/// <summary>
	/// Rating dataset in which items that only have ratings of 0 or 1 are marked as binary.
	/// </summary>
	public class QuaravoDataset : Infrastructure.Dataset
    {

        public override void Split(double dTrainSetSize, out Infrastructure.Dataset dTrainSet, out Infrastructure.Dataset dTestSet)
        {
            dTrainSet = new Infrastructure.Dataset();
            dTestSet = new Infrastructure.Dataset();

            // The cast truncates. With 1000 ratings and dTrainSetSize 0.75 the quota is 250, but
            // with 0.8 it is 199, not 200, because 1.0 - 0.8 is slightly below 0.2 in double
            // arithmetic.
            int cStillToSelect = (int)(RatingsCount * (1.0 - dTrainSetSize));
            int cLastCount = 0;
            foreach (Infrastructure.User _u in Permute(Users))
            {
                if (cStillToSelect > 0)
                {
                    double cReversedSize = Infrastructure.RandomGenerator.nextDouble();

                    // The random fraction scales this user's total item count, binary items
                    // included, into a cutoff. For example, 0.3 with 10 items gives 3, so the
                    // first three non-binary items in iteration order stay in training and the
                    // rest go to test.
                    int cMaxIndex = (int)(cReversedSize * _u.Items.Count());

                    cLastCount = 0;
                    foreach (Infrastructure.Item _i in _u.Items)
                    {
                        if (!_i.IsBinary)
                        {
                            if (cLastCount < cMaxIndex)
                            {
                                dTrainSet.AddUserItemRating(_u.ID, _i.ID, _u.GetRating(_i));
                            }
                            else
                            {
                                dTestSet.AddUserItemRating(_u.ID, _i.ID, _u.GetRating(_i));
                                // The quota is checked only before each user, so the last user
                                // chosen can push the test set past it.
                                cStillToSelect--;
                            }
                            // Only non-binary items advance this counter, so binary items never
                            // use up a training slot under the cutoff.
                            cLastCount++;
                        }
                        else
                            dTrainSet.AddUserItemRating(_u.ID, _i.ID, _u.GetRating(_i));
                    }
                }
                else
                {
                    // Once the quota is used up, each remaining user's ratings all go to training.
                    foreach (Infrastructure.Item _i in _u.Items)
                        dTrainSet.AddUserItemRating(_u.ID, _i.ID, _u.GetRating(_i));
                }
            }

            foreach (Infrastructure.Item _i in Items)
            {
                // Each item's flag is copied by ID to whichever new dataset holds it; a null from
                // GetItem skips that dataset.
                Infrastructure.Item _ii = dTestSet.GetItem(_i.ID);
                if (_ii != null)
                    _ii.IsBinary = _i.IsBinary;

                _ii = dTrainSet.GetItem(_i.ID);
                if (_ii != null)
                    _ii.IsBinary = _i.IsBinary;
            }
        }

        public bool Load(string sFileName)
        {
            string _s = "";
            string[] _sParts = null;
            int cLoaded = 0;
            try
            {
                using StreamReader _sr = new StreamReader(sFileName);
                Console.WriteLine("Started loading dataset from file " + sFileName);
                // On an empty file ReadLine returns null and Split throws, so Load returns false.
                string[] sColumns = _sr.ReadLine().Split(new char[] { '\t', ';', '"' }, StringSplitOptions.RemoveEmptyEntries);
                // Counts ratings per value rounded to one decimal, so 0.46 and 0.54 are both
                // tallied under 0.5.
                Dictionary<double, int> NumberOfWant = new Dictionary<double, int>();
                List<string> lAllItems = new List<string>();
                List<string> lUnobservedItems = new List<string>();
                while (!_sr.EndOfStream)
                {
                    _s = _sr.ReadLine();
                    _sParts = _s.Split(new char[] { '\t', ';', '"' }, StringSplitOptions.RemoveEmptyEntries);
                    // Rounding happens before the binary test, so 0.999 becomes 1 and still counts
                    // as binary.
                    double cRating = Math.Round(double.Parse(_sParts[2]), 2);

                    if (!NumberOfWant.ContainsKey(Math.Round(cRating, 1)))
                        NumberOfWant[Math.Round(cRating, 1)] = 0;
                    NumberOfWant[Math.Round(cRating, 1)]++;
                    if (!lAllItems.Contains(_sParts[1]))
                    {
                        lAllItems.Add(_sParts[1]);
                        // Every item starts as a binary candidate when first seen. lAllItems keeps
                        // it from being added again, so an item removed from lUnobservedItems
                        // never returns.
                        lUnobservedItems.Add(_sParts[1]);
                    }
                    if (cRating != 0 && cRating != 1)
                        lUnobservedItems.Remove(_sParts[1]);

                    AddUserItemRating(_sParts[0], _sParts[1], cRating);

                    cLoaded++;

                    if (cLoaded % 10 == 0)
                        Console.Write("" + cLoaded);
                }

                foreach (Infrastructure.Item _i in Items)
                    if (lUnobservedItems.Contains(_i.ID))
                        _i.IsBinary = true;

                Console.Write("" + cLoaded);
                Console.WriteLine();
                Console.WriteLine("Loaded " + Users.Count() + " users and " + Items.Count() + " items.");
                return true;
            }
            catch (Exception _e)
            {
                Console.WriteLine("Failed to load dataset. Most likely the file " + sFileName + " is not in the same folder as the application. Exception was: " + _e.Message);
                return false;
            }
        }

        public void Save(string sFileName)
        {
            try
            {
                int k = 0;
                StreamWriter _sw = new StreamWriter(sFileName);
                foreach (Infrastructure.User _u in Users)
                {
                    foreach (Infrastructure.Item _i in _u.Items)
                    {
                        // Rows come out grouped by user, with k numbering them from 0 across the
                        // whole file.
                        _sw.WriteLine(_u.ID + "\t" + _i.ID + "\t" + _u.GetRating(_i) + "\t" + k);
                        k++;
                    }
                }
                _sw.Flush();
                _sw.Close();
            }
            catch (IOException _e)
            {
                // Only IOException is caught; other exceptions reach the caller.
                Console.WriteLine(_e);
            }
        }
    }
}
