/*
 * Reads Ta Feng transaction lines as dated user and item observations in a BinaryDataset and
 * writes them out as Train.txt and Test.txt under a folder. Load stores each row twice: once in
 * the dataset through AddUserItemObservation, and once in ItemViews, a date sorted index that the
 * time splits and the simple random split replay in date order. The other splits build on a
 * shuffled list of user IDs and walk each user's ItemsByTime. Each split deletes and recreates its
 * folder, leaves out users below a minimum item count, and writes three field rows through
 * WriteLine. All splits depend on the data Load stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using RecommenderSystem.MovieLens;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.Parsers
{
	/// <summary>
	/// Loader for the Ta Feng grocery dataset
	/// </summary>
	class TaFeng : BinaryDataset
    {
        /// <summary>
        /// Keys ascend by timestamp. Each list holds {user, item} pairs in file order, and rows
        /// that share a timestamp share one list.
        /// </summary>
        private SortedDictionary<DateTime, List<string[]>> ItemViews = new SortedDictionary<DateTime, List<string[]>>();

        /// <summary>
        /// Counts every loaded row, including rows of users later filtered out, so quotas built
        /// from it are shares of all rows.
        /// </summary>
        private int ItemViewCount = 0;
        /// <summary>
        /// Used by Load's average and by most splits; the RandomSplit overloads that take
        /// iMinItemsPerUser use their argument instead.
        /// </summary>
        private int MinItemsPerUser = 0;

        public TaFeng(int cMinItemsPerUser)
        {
            MinItemsPerUser = cMinItemsPerUser;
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

                // The next read outputs "D - Date, CID - Customer id, AGE - age, ZIP - zipcode, P - product subclass, SUBCLASS - product category, SKU - SKU, AMT - execised amount, ASSETS - asset group, PRICE - product price" <- To ignore
                _s = _sr.ReadLine();

                string sLastUser = "";
                string sLastItem = "";

                while (!_sr.EndOfStream)
                {
                    _s = _sr.ReadLine();
                    // Empty pieces are dropped and the rest trimmed, so an empty field shifts
                    // every later index down by one.
                    _sParts = _s.Split(new char[] { ',', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int _i = 0; _i < _sParts.Length; _i++)
                        _sParts[_i] = _sParts[_i].Trim();
                    
                    // The en-US culture fixes month-first order, so "11/1/2000" is November 1 on
                    // any machine. A FormatException here is not an IOException, so it leaves Load
                    // instead of returning false.
                    DateTime _dt = DateTime.Parse(_sParts[0], new CultureInfo("en-US", false));      /// date
                    sLastUser = _sParts[1];     // user ID

                    // This is a work around to address some errors in the parsing of the data.
                    if (_sParts.Length < 4)
                    {
                        sLastItem = _sParts[2]; // item ID
                    }
                    else
                    {
                        // Four or more pieces means the full layout, with the item in the sixth
                        // piece. A line with four or five pieces throws IndexOutOfRangeException,
                        // which also leaves Load.
                        sLastItem = _sParts[5]; // item ID
                    }
                    // The dataset copy gives the splits each user's Items and ItemsByTime, while
                    // ItemViews keeps the global date order.
                    AddUserItemObservation(sLastUser, sLastItem, _dt);

                    string[] _sRow = new[] { sLastUser, sLastItem };
                    if (!ItemViews.ContainsKey(_dt))
                        ItemViews[_dt] = new List<string[]>();

                    ItemViews[_dt].Add(_sRow);
                    ItemViewCount++;

                    cLoaded++;

                    // Progress is printed every 1000 rows with no separator, so the numbers run
                    // together on one line.
                    if (cLoaded % 1000 == 0)
                        Console.Write("" + cLoaded);
                }
                Console.Write("" + cLoaded);
                Console.WriteLine();

                // Averages only over users who meet MinItemsPerUser. Users with 3, 8 and 10 items
                // and a minimum of 5 give 18 / 2 = 9. If no user qualifies, the double division 0
                // / 0 prints NaN instead of throwing.
                double cItems = 0;
                int cCountedUsers = 0;
                foreach (BinaryUser _bu in Users)
                {
                    if (_bu.Items.Count() < MinItemsPerUser)
                        continue;
                    cItems += _bu.Items.Count();
                    cCountedUsers++;
                }
                
                Console.WriteLine("Loaded " + Users.Count() + " users and " + Items.Count() + "" +
                    $" items. Avg items per user {cItems /  cCountedUsers}");
                return true;
            }
            catch (IOException _i)
            {
                Console.WriteLine("Failed to load dataset. Most likely the file " + sFileName + " is not in the same folder as the application. Exception was: " + _i.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes rows in date order, sending the earliest to Train.txt and switching to Test.txt
        /// once more than dTrainSize of ItemViewCount rows have been written.
        /// </summary>
        public void TimeSplit(string sFolder, double dTrainSize)
        {
            Console.WriteLine("Splitting on time");
            // Delete(true) removes the folder with all its contents, so earlier split files there
            // are lost.
            DirectoryInfo _di = new DirectoryInfo(sFolder);
            if (_di.Exists)
                _di.Delete(true);

            _di.Create();

            // With 1000 rows and dTrainSize 0.75 the line is 750.
            int cTrainCountLine = (int)(ItemViewCount * dTrainSize);

            StreamWriter _swTrain = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter _swTest = new StreamWriter(sFolder + "/Test.txt");

            int cReadItems = 0;
            foreach (DateTime _dt in ItemViews.Keys)
            {
                StreamWriter _sw = _swTrain;
                // The target file is chosen once per timestamp, so rows sharing a time always land
                // in the same file. Training ends only after the first whole group that takes the
                // count past 750, so it gets at least 751 rows.
                if (cReadItems > cTrainCountLine)
                    _sw = _swTest;

                foreach (string[] _asEntries in ItemViews[_dt])
                {
                    BinaryUser _bu = GetUser(_asEntries[0]);
                    // Rows of users below MinItemsPerUser go to neither file and do not advance
                    // cReadItems. The line still counts them, so filtering shrinks the test share.
                    if (_bu.Items.Count() >= MinItemsPerUser)
                    {
                        WriteLine(_sw, _dt, _asEntries[0], _asEntries[1]); // date, user, item
                        cReadItems++;
                    }
                }
            }
            _swTrain.Close();
            _swTest.Close();
        }

        public void ReversedTimeSplit(string sFolder, double dTrainSize)
        {
            Console.WriteLine("Splitting on time (reversed)");
            DirectoryInfo _di = new DirectoryInfo(sFolder);
            if (_di.Exists)
                _di.Delete(true);

            _di.Create();

            // The earliest rows form the test set. With 1000 rows and dTrainSize 0.75, whole
            // timestamp groups go to Test.txt until at least 250 qualifying rows are written, then
            // everything later goes to Train.txt.
            int cTestCountLine = (int)(ItemViewCount * (1.0 - dTrainSize));

            StreamWriter _swTrain = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter _swTest = new StreamWriter(sFolder + "/Test.txt");

            int cReadItems = 0;
            foreach (DateTime _dt in ItemViews.Keys)
            {
                StreamWriter _sw = _swTrain;
                // As in TimeSplit, the file is chosen per timestamp, so the last test group can
                // carry the count past cTestCountLine.
                if (cReadItems < cTestCountLine)
                    _sw = _swTest;

                foreach (string[] _asEntries in ItemViews[_dt])
                {
                    if (GetUser(_asEntries[0]).Items.Count() >= MinItemsPerUser)
                    {
                        WriteLine(_sw, _dt, _asEntries[0], _asEntries[1]); // date, user, item
                        cReadItems++;
                    }
                }
            }
            _swTrain.Close();
            _swTest.Close();
        }

        public void SimpleRandomSplit(string sFolder, double dTrainSize)
        {
            Console.WriteLine("Simple random split");
            DirectoryInfo _di = new DirectoryInfo(sFolder);
            if (_di.Exists)
                _di.Delete(true);

            _di.Create();

            StreamWriter _swTrain = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter _swTest = new StreamWriter(sFolder + "/Test.txt");

            foreach (DateTime _dt in ItemViews.Keys)
            {
                foreach (string[] _asEntries in ItemViews[_dt])
                {
                    StreamWriter _sw = _swTrain;
                    // Each row is assigned on its own: a draw above dTrainSize sends it to test.
                    // The draw comes before the user filter, so a filtered row still uses one
                    // draw.
                    if (RandomGenerator.nextDouble() > dTrainSize)
                        _sw = _swTest;

                    if (GetUser(_asEntries[0] ?? "").Items.Count() >= MinItemsPerUser)
                    {
                        // Rows are written in date order in both files, because ItemViews iterates
                        // by ascending key.
                        WriteLine(_sw, _dt, _asEntries[0], _asEntries[1]); // date, user, item
                    }
                }
            }

            _swTrain.Close();
            _swTest.Close();

        }

        /// <summary>
        /// Builds a random order by repeatedly moving a randomly indexed element from l to the new
        /// list. l is empty afterwards, so callers pass a throwaway copy. Each ID's position in the
        /// result serves as its random rank in the splits.
        /// </summary>
        public List<string> permute(List<string> l)
        {
            List<string> _l2 = new List<string>();

            while (l.Count > 0)
            {
                int _cIndex = RandomGenerator.nextInt(l.Count);
                _l2.Add(l[_cIndex]);
                // RemoveAt shifts the remaining elements, so the shuffle takes time quadratic in
                // the list length.
                l.RemoveAt(_cIndex);
            }
            return _l2;
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: each position i is swapped with a random position from i
        /// to the end. The index passed to nextInt shrinks by one each step.
        /// </summary>
        public void permute(string[] l)
        {
            for (int _cUIndex1 = 0; _cUIndex1 < l.Length; _cUIndex1++)
            {
                int _cUIndex2 = _cUIndex1 + RandomGenerator.nextInt(l.Length - _cUIndex1);
                string _sUID = l[_cUIndex2];
                l[_cUIndex2] = l[_cUIndex1];
                l[_cUIndex1] = _sUID;
            }
        }

        public void RandomSplit(string sFolder, double dTrainSize)
        {
            Console.WriteLine("Random split");
            DirectoryInfo _di = new DirectoryInfo(sFolder);
            if (_di.Exists)
                _di.Delete(true);

            _di.Create();

            // The quota of hidden rows is a share of all loaded rows, filtered users included.
            int cHiddenItemsCount = (int)(ItemViewCount * (1.0 - dTrainSize));

            StreamWriter _swTrain = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter _swTest = new StreamWriter(sFolder + "/Test.txt");

            int cTestItemCount = 0;

            /////////////////////Select test users and hide some items   ///////////////////////////////////

            // Randomly select some users
            string[] asUIDs = new string[Users.Count()];
            int _cU_Count = 0;
            foreach (BinaryUser _b in Users)
            {
                asUIDs[_cU_Count] = _b.ID;
                _cU_Count++;
            }
            // Shuffling decides which qualifying users have items hidden before the quota runs
            // out.
            permute(asUIDs);

            foreach (string _sUID in asUIDs)
            {
                BinaryUser _bu = GetUser(_sUID);
                // Users below MinItemsPerUser are written to neither file.
                if (_bu.Items.Count() < MinItemsPerUser)
                {
                    continue;
                }
                // The quota is checked only before each user, so the last selected user can
                // overshoot it.
                if (cTestItemCount < cHiddenItemsCount)
                {
                    // A random count of this user's items is hidden, and a draw of 0 hides none.
                    int cToHide = RandomGenerator.nextInt(_bu.Items.Count());
                    List<string> l = new List<string>();
                    foreach (BinaryItem _bi in _bu.Items)
                        l.Add(_bi.ID);

                    List<string> l2 = permute(l);
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        StreamWriter _sw = _swTrain;
                        // Items whose random rank is below cToHide go to test. With 5 items and
                        // cToHide 2, the items ranked 0 and 1 are hidden, yet rows are still
                        // written in ItemsByTime order. Matching is by item ID, so every
                        // ItemsByTime entry of a hidden item goes to test and adds to the count.
                        if (l2.IndexOf(_bi.Value.ID) < cToHide)
                        {
                            _sw = _swTest;
                            cTestItemCount++;

                            // Progress is printed once per hidden row, with no separator between
                            // entries.
                            Console.Write("" + cTestItemCount + "/" + cHiddenItemsCount);
                        }

                        WriteLine(_sw, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
                else
                {
                    // Write only to train
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        // Once the quota is met, each remaining user's rows all go to training.
                        WriteLine(_swTrain, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
            }

            // End Select test users //////////////////////////////////////////////////////////////

            Console.WriteLine();
            _swTrain.Close();
            _swTest.Close();

        }


        /// <summary>
        /// Like RandomSplit, but each selected user hides a fixed number of items, cHiddenItems,
        /// instead of a random count.
        /// </summary>
        public void AllButSplit(string sFolder, double dTrainSize, int cHiddenItems)
        {
            Console.WriteLine("Random split");
            DirectoryInfo _di = new DirectoryInfo(sFolder);
            if (_di.Exists)
                _di.Delete(true);

            _di.Create();

            // The quota is a share of all loaded rows and only decides how many users, in shuffled
            // order, have items hidden.
            int cHiddenItemsCount = (int)(ItemViewCount * (1.0 - dTrainSize));

            StreamWriter _swTrain = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter _swTest = new StreamWriter(sFolder + "/Test.txt");

            int cHiddenItemCount = 0;

            /////////////////////Select test users and hide some items   ///////////////////////////////////

            // Randomly select some users
            string[] asUIDs = new string[Users.Count()];
            int _cU_Count = 0;
            foreach (BinaryUser _b in Users)
            {
                asUIDs[_cU_Count] = _b.ID;
                _cU_Count++;
            }
            permute(asUIDs);

            foreach (string _sUID in asUIDs)
            {
                BinaryUser _bu = GetUser(_sUID);
                if (_bu.Items.Count() < MinItemsPerUser)
                {
                    continue;
                }
                if (cHiddenItemCount < cHiddenItemsCount)
                {
                    List<string> l = new List<string>();
                    foreach (BinaryItem _bi in _bu.Items)
                        l.Add(_bi.ID);

                    List<string> l2 = permute(l);
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        StreamWriter _sw = _swTrain;
                        // Items ranked below cHiddenItems go to test. With cHiddenItems 2, a user
                        // with 6 items keeps 4 in training, and a user with 2 or fewer items has
                        // all of them hidden.
                        if (l2.IndexOf(_bi.Value.ID) < cHiddenItems)
                        {
                            _sw = _swTest;
                            cHiddenItemCount++;

                            Console.Write("" + cHiddenItemCount + "/" + cHiddenItemsCount);
                        }

                        WriteLine(_sw, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
                else
                {
                    // Write only to train
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        WriteLine(_swTrain, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
            }

            // End Select test users //////////////////////////////////////////////////////////////

            Console.WriteLine();
            _swTrain.Close();
            _swTest.Close();

        }


        /// <summary>
        /// Keeps a fixed number of each selected user's items, cObservedItems, in training and
        /// sends the rest to test, until the test quota is reached.
        /// </summary>
        public void GivenSplit(string sFolder, double dTrainSize, int cObservedItems)
        {
            Console.WriteLine("Random split");
            DirectoryInfo _di = new DirectoryInfo(sFolder);
            if (_di.Exists)
                _di.Delete(true);

            _di.Create();

            // With 1000 rows and dTrainSize 0.75 the test quota is 250 rows, checked only between
            // users.
            int cTestItemsCount = (int)(ItemViewCount * (1.0 - dTrainSize));

            StreamWriter _swTrain = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter _swTest = new StreamWriter(sFolder + "/Test.txt");

            int cTestItemCount = 0;

            /////////////////////Select test users and hide some items   ///////////////////////////////////

            // Randomly select some users
            string[] asUIDs = new string[Users.Count()];
            int _cU_Count = 0;
            foreach (BinaryUser _b in Users)
            {
                asUIDs[_cU_Count] = _b.ID;
                _cU_Count++;
            }
            permute(asUIDs);

            foreach (string _sUID in asUIDs)
            {
                BinaryUser _bu = GetUser(_sUID);
                if (_bu.Items.Count() < MinItemsPerUser)
                {
                    continue;
                }
                if (cTestItemCount < cTestItemsCount)
                {
                    List<string> l = new List<string>();
                    foreach (BinaryItem _bi in _bu.Items)
                        l.Add(_bi.ID);

                    List<string> l2 = permute(l);
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        StreamWriter _sw = _swTrain;
                        // The inverse of AllButSplit's test: ranks from cObservedItems upward go
                        // to test. With cObservedItems 3, a user with 10 items gives 3 training
                        // and 7 test items. A user with 3 or fewer items adds nothing to test, but
                        // still uses up a place in the shuffled order.
                        if (l2.IndexOf(_bi.Value.ID) >= cObservedItems)
                        {
                            _sw = _swTest;
                            cTestItemCount++;

                            Console.Write("" + cTestItemCount + "/" + cTestItemsCount);
                        }

                        WriteLine(_sw, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
                else
                {
                    // Write only to train
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        WriteLine(_swTrain, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
            }

            // End Select test users //////////////////////////////////////////////////////////////

            Console.WriteLine();
            _swTrain.Close();
            _swTest.Close();

        }

        public void WriteLine(StreamWriter sw, DateTime dt, string sUID, string sIID)
        {
            // Writes date, user and item separated by tabs. The en-US date text contains spaces
            // but no tab, so each row has exactly three tab-separated fields.
            sw.WriteLine(dt.ToString(new CultureInfo("en-US", false)) + "\t" + sUID + "\t" + sIID);
        }


        /// <summary>
        /// Like the two-argument RandomSplit, but the minimum comes from iMinItemsPerUser, and the
        /// quota counts only the items of users who meet it.
        /// </summary>
        public void RandomSplit(string sFolder, double dTrainSize, int iMinItemsPerUser)
        {
            Console.WriteLine("Random split");
            DirectoryInfo _di = new DirectoryInfo(sFolder);
            if (_di.Exists)
                _di.Delete(true);

            _di.Create();

            StreamWriter _swTrain = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter _swTest = new StreamWriter(sFolder + "/Test.txt");

            int cHiddenItemCount = 0;

            // Users below iMinItemsPerUser are left out of both files; the MinItemsPerUser field
            // plays no part here.
            List<BinaryUser> bUsers = new List<BinaryUser>();
            foreach (BinaryUser _b in Users)
            {
                if (_b.Items.Count() >= iMinItemsPerUser)
                    bUsers.Add(_b);
            }
            /////////////////////Select test users and hide some items   ///////////////////////////////////

            // Randomly select some users
            string[] asUIDs = new string[bUsers.Count];
            int _cU_Count = 0;
            int cTotalItems = 0;
            foreach (BinaryUser _b in bUsers)
            {
                asUIDs[_cU_Count] = _b.ID;
                cTotalItems += _b.Items.Count();
                _cU_Count++;
            }
            permute(asUIDs);

            // Users with 10, 20 and 30 items and dTrainSize 0.5 give a quota of 30 hidden rows.
            // The cast truncates, so values like 0.8 can come out one below the exact share.
            int cHiddenItemsCount = (int)(cTotalItems * (1.0 - dTrainSize));

            foreach (string _sUID in asUIDs)
            {
                BinaryUser _bu = GetUser(_sUID);
                // No minimum check is needed in this loop, because asUIDs holds only users already
                // filtered into bUsers.
                if (cHiddenItemCount < cHiddenItemsCount)
                {
                    int cToHide = RandomGenerator.nextInt(_bu.Items.Count());
                    List<string> l = new List<string>();
                    foreach (BinaryItem _bi in _bu.Items)
                        l.Add(_bi.ID);

                    List<string> l2 = permute(l);
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        StreamWriter _sw = _swTrain;
                        if (l2.IndexOf(_bi.Value.ID) < cToHide)
                        {
                            _sw = _swTest;
                            cHiddenItemCount++;

                            Console.Write("" + cHiddenItemCount + "/" + cHiddenItemsCount);
                        }

                        WriteLine(_sw, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
                else
                {
                    // Write only to train
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        WriteLine(_swTrain, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
            }

            // End Select test users //////////////////////////////////////////////////////////////

            Console.WriteLine();
            _swTrain.Close();
            _swTest.Close();

        }

        /// <summary>
        /// Same as the three-argument RandomSplit, with an extra upper bound on each user's item
        /// count.
        /// </summary>
        public void RandomSplit(string sFolder, double dTrainSize, int iMinItemsPerUser, int iMaxItemsPerUSer)
        {
            Console.WriteLine("Random split");
            DirectoryInfo _di = new DirectoryInfo(sFolder);
            if (_di.Exists)
                _di.Delete(true);

            _di.Create();

            StreamWriter _swTrain = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter _swTest = new StreamWriter(sFolder + "/Test.txt");

            int cHiddenItemCount = 0;

            List<BinaryUser> bUsers = new List<BinaryUser>();
            foreach (BinaryUser _b in Users)
            {
                // The lower bound is inclusive and the upper exclusive, so a minimum of 5 and a
                // maximum of 20 keeps users with 5 to 19 items; all others are written to neither
                // file.
                if (_b.Items.Count() >= iMinItemsPerUser 
                    && _b.Items.Count() < iMaxItemsPerUSer)
                    bUsers.Add(_b);
            }
            /////////////////////Select test users and hide some items   ///////////////////////////////////

            // Randomly select some users
            string[] asUIDs = new string[bUsers.Count];
            int _cU_Count = 0;
            int cTotalItems = 0;
            foreach (BinaryUser _b in bUsers)
            {
                asUIDs[_cU_Count] = _b.ID;
                cTotalItems += _b.Items.Count();
                _cU_Count++;
            }
            permute(asUIDs);

            // The quota counts only the items of users inside the bounds, so it is a share of the
            // rows actually written.
            int cHiddenItemsCount = (int)(cTotalItems * (1.0 - dTrainSize));

            foreach (string _sUID in asUIDs)
            {
                BinaryUser _bu = GetUser(_sUID);
                if (cHiddenItemCount < cHiddenItemsCount)
                {
                    int cToHide = RandomGenerator.nextInt(_bu.Items.Count());
                    List<string> l = new List<string>();
                    foreach (BinaryItem _bi in _bu.Items)
                        l.Add(_bi.ID);

                    List<string> l2 = permute(l);
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        StreamWriter _sw = _swTrain;
                        if (l2.IndexOf(_bi.Value.ID) < cToHide)
                        {
                            _sw = _swTest;
                            cHiddenItemCount++;

                            Console.Write("" + cHiddenItemCount + "/" + cHiddenItemsCount);
                        }

                        WriteLine(_sw, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
                else
                {
                    // Write only to train
                    foreach (KeyValuePair<DateTime, BinaryItem> _bi in _bu.ItemsByTime)
                    {
                        WriteLine(_swTrain, _bi.Key, _bu.ID, _bi.Value.ID);
                    }
                }
            }

            // End Select test users //////////////////////////////////////////////////////////////

            Console.WriteLine();
            _swTrain.Close();
            _swTest.Close();
        }
    }
}
