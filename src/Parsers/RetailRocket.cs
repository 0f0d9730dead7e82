/*
 * Loads an interaction log into the base dataset's user and item records and into a time-ordered
 * index of views, then writes Train.txt and Test.txt into a freshly recreated folder using one of
 * several split strategies. Load must run first, because every split reads what it built: it
 * passes each kept row to AddUserItemObservation, which fills Users and Items, and it also stores
 * an item/user pair under that row's timestamp in ItemViews. The time-based and simple random
 * splits walk ItemViews in ascending time and move whole timestamp groups. The RandomSplit
 * overloads walk a shuffled list of users and pick single observations from each user's
 * ItemsByTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;
using System.IO;

namespace RecommenderSystem.Parsers
{
    /// <summary>
    /// Builds on BinaryDataset and uses its Users, Items, GetUser and AddUserItemObservation
    /// members.
    /// </summary>
    class RetailRocket : BinaryDataset
    {
        /// <summary>
        /// Maps each distinct timestamp to every {itemId, userId} pair seen at it; because the
        /// dictionary is sorted, enumerating Keys runs from earliest to latest, which the time
        /// splits depend on.
        /// </summary>
        SortedDictionary<DateTime, List<int[]>> ItemViews;

        public RetailRocket()
        {
            ItemViews = new SortedDictionary<DateTime, List<int[]>>();
        }

        /// <summary>
        /// Treats the value as milliseconds since the Unix epoch in UTC, not seconds, and returns
        /// it converted to the machine's local time zone, so written timestamps depend on where the
        /// program runs; 1000 becomes one second after the epoch.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);

            dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();

            return dtDateTime;
        }

        /// <summary>
        /// Returns true once the whole file is read and false on an IOException; observations added
        /// before a failure are not removed.
        /// </summary>
        public bool Load(string sFileName)
        {
            string sLine = "";
            try
            {
                using StreamReader srReader = new StreamReader(sFileName);
                Console.WriteLine("Started loading dataset from file " + sFileName);
                // The first line is read and discarded as a header.
                sLine = srReader.ReadLine();
                string[] vals;
                int iCount = 0;
                int iItemID = -1;
                int iUserID = -1;
                
                while (!srReader.EndOfStream)
                {
                    
                    sLine = srReader.ReadLine();
                    // RemoveEmptyEntries means a blank column shifts every later field one
                    // position left.
                    vals = sLine.Split(new char[] { ',' , '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // The item ID is parsed before the event check, so rows that are later skipped
                    // still need an integer in the second field.
                    iItemID = int.Parse(vals[1]);
                    DateTime time;
                    // Rows with four or more fields are read as epoch-millisecond timestamp, item,
                    // event, user; shorter rows are read as date text, item, user, with no event
                    // filter.
                    if (vals.Length >= 4)
                    {
                        Int64 ts = Int64.Parse(vals[0]);
                        time = UnixTimeStampToDateTime(ts);
                        // Only view events are kept; other rows never reach the base dataset or
                        // ItemViews and are not counted.
                        if (vals[2] != "view")
                            continue;
                        iUserID = int.Parse(vals[3]);
                        AddUserItemObservation(vals[1], vals[3], time);
                    }
                    else
                    {
                        time = DateTime.Parse(vals[0]);
                        iUserID = int.Parse(vals[2]);
                        AddUserItemObservation(vals[1], vals[2], time);
                    }
                    
                    // Pairs are stored item first and user second, the order the time-based splits
                    // write them in.
                    int[] arrObs = new int[] { iItemID, iUserID};
                    // Rows with the same timestamp share one list, so ItemViews.Count is the
                    // number of distinct timestamps, not of observations.
                    if(!ItemViews.ContainsKey(time))
                        ItemViews[time] = new List<int[]>();
                    ItemViews[time].Add(arrObs);
                    iCount++;
                    if (iCount % 1000 == 0)
                        Console.Write("" + iCount);
                }
                Console.Write("" + iCount);
                Console.WriteLine();
                double dNum = 0;
                foreach (BinaryUser user in Users)
                    dNum += user.Items.Count();
                // The average uses double division, so with no users it prints NaN.
                Console.WriteLine("Loaded " + Users.Count() + " users and " + Items.Count() + " items. Avg items per user " + (dNum / Users.Count()));
                return true; 
            }
            catch(IOException e)
            {
                // Only IOException is handled; a malformed line throws its parse or index
                // exception out of Load.
                Console.WriteLine("Failed to load dataset. Most likely the file " + sFileName + " is not in the same folder as the application. Exception was: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Writes the earliest timestamp groups to Train.txt and the rest to Test.txt; a group is
        /// never divided between the files.
        /// </summary>
        public void TimeSplit(string sFolder, double dTrainSize)
        {
            Console.WriteLine("Splitting on time");
            // An existing folder is deleted recursively, so earlier output there is lost.
            DirectoryInfo di = new DirectoryInfo(sFolder);
            if (di.Exists)
                di.Delete(true);
            di.Create();
            // The split point counts distinct timestamps, not observations, and is truncated
            // toward zero.
            int iSplitPoint = (int)(ItemViews.Count * dTrainSize);
            StreamWriter trainStream = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter testStream = new StreamWriter(sFolder + "/Test.txt");
            int i = 0;

            StreamWriter curStream;
            foreach (DateTime time in ItemViews.Keys)
            {
                curStream = trainStream;
                // Indices up to and including the split point go to train: with 8 timestamps and
                // dTrainSize 0.75 the point is 6, indices 0 to 6 go to train and only index 7 goes
                // to test.
                if (i > iSplitPoint)
                    curStream = testStream;
                foreach (int[] obs in ItemViews[time])
                {
                    // Each line is time, item ID and user ID, tab-separated, with the time in the
                    // current culture's default DateTime format.
                    curStream.WriteLine(time + "\t" + obs[0] + "\t" + obs[1]);
                }
                i++;
            }
            trainStream.Close();
            testStream.Close();
        }

        /// <summary>
        /// Mirrors TimeSplit: the earliest groups go to test and the later ones to train.
        /// </summary>
        public void ReversedTimeSplit(string sFolder, double dTrainSize)
        {
            Console.WriteLine("Splitting on time (reversed)");
            DirectoryInfo di = new DirectoryInfo(sFolder);
            if (di.Exists)
                di.Delete(true);
            di.Create();
            // Here the point is the number of earliest timestamps sent to test: with 8 timestamps
            // and dTrainSize 0.75 it is 2, so indices 0 and 1 go to test and the other six go to
            // train.
            int iSplitPoint = (int)(ItemViews.Count * (1 - dTrainSize));
            StreamWriter trainStream = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter testStream = new StreamWriter(sFolder + "/Test.txt");
            int i = 0;

            StreamWriter curStream;
            foreach (DateTime time in ItemViews.Keys)
            {
                curStream = trainStream;
                if (i < iSplitPoint)
                    curStream = testStream;
                foreach (int[] obs in ItemViews[time])
                {
                    curStream.WriteLine(time + "\t" + obs[0] + "\t" + obs[1]);
                }
                i++;
            }
            trainStream.Close();
            testStream.Close();
        }

        /// <summary>
        /// Assigns each timestamp group to train or test independently at random.
        /// </summary>
        public void SimpleRandomSplit(string sFolder, double dTrainSize)
        {
            Console.WriteLine("Simple random split");
            DirectoryInfo di = new DirectoryInfo(sFolder);
            if (di.Exists)
                di.Delete(true);
            di.Create();
            StreamWriter trainStream = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter testStream = new StreamWriter(sFolder + "/Test.txt");

            StreamWriter curStream;
            foreach (DateTime time in ItemViews.Keys)
            {
                curStream = trainStream;
                // There is one draw per timestamp, so all observations sharing a time land in the
                // same file; a draw greater than dTrainSize sends the group to test.
                if (RandomGenerator.nextDouble() > dTrainSize)
                    curStream = testStream;
                foreach (int[] obs in ItemViews[time])
                {
                    curStream.WriteLine(time + "\t" + obs[0] + "\t" + obs[1]);
                }
            }
            trainStream.Close();
            testStream.Close();
        }

        /// <summary>
        /// Returns a new list in random order by repeatedly removing a randomly chosen element from
        /// l, so the caller's list is left empty.
        /// </summary>
        public List<string> permute(List<string> l)
        {
            List<string> lResult = new List<string>();
            while (l.Count > 0)
            {
                int i = RandomGenerator.nextInt(l.Count);
                lResult.Add(l[i]);
                l.RemoveAt(i);
            }
            return lResult;
        }

        /// <summary>
        /// Shuffles in place by swapping each position with a position drawn from the whole array.
        /// </summary>
        public void permute(string[] l)
        {
            for (int j = 0; j < l.Length; j++)
            {
                int iRandom = RandomGenerator.nextInt(l.Length);
                string sTemp = l[iRandom];
                l[iRandom] = l[j];
                l[j] = sTemp;
            }
        }

        /// <summary>
        /// Takes test observations from randomly ordered users until a budget is used up; every
        /// other observation goes to train.
        /// </summary>
        public void RandomSplit(string sFolder, double dTrainSize)
        {
            Console.WriteLine("Random split");
            DirectoryInfo di = new DirectoryInfo(sFolder);
            if (di.Exists)
                di.Delete(true);
            di.Create();
            // iTrain is the budget of test observations, though it comes from the number of
            // distinct timestamps in ItemViews times the test fraction.
            int iTrain = (int)(ItemViews.Count * (1 - dTrainSize));
            StreamWriter trainStream = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter testStream = new StreamWriter(sFolder + "/Test.txt");
            int i = 0;

            string[] larrUsers = new string[Users.Count()];
            int iCount = 0;

            foreach (BinaryUser user in Users)
            {
                larrUsers[iCount] = user.ID;
                iCount++;
            }
            // Users are visited in shuffled order, so the users who contribute test items are a
            // random subset.
            permute(larrUsers);

            StreamWriter curStream;
            foreach (string sUserID in larrUsers)
            {
                BinaryUser user = GetUser(sUserID);
                // The budget is checked once per user, so the last user taken before it runs out
                // can push the test total past iTrain.
                if (i < iTrain)
                {                    
                    //pick random items for the test set
                    int iNumTestItems = RandomGenerator.nextInt(user.Items.Count());
                    
                    // The user's item IDs are shuffled, and items whose shuffled position is below
                    // iNumTestItems go to test.
                    List<string> lsUserItemIDs = new List<string>();
                    foreach (BinaryItem item in user.Items)
                        lsUserItemIDs.Add(item.ID);
                    List<string> lsRandomIDs = permute(lsUserItemIDs);
                    
                    // Lines follow the user's ItemsByTime order and read time, user ID, item ID,
                    // the reverse of the field order used by the time-based splits.
                    foreach (KeyValuePair<DateTime, BinaryItem> pair in user.ItemsByTime)
                    {
                        curStream = trainStream;
                        if (lsRandomIDs.IndexOf(pair.Value.ID) < iNumTestItems)
                        {
                            curStream = testStream;
                            i++;
                            // A progress count is written without a newline after each test
                            // observation.
                            Console.Write("" +i + "/" + iTrain);
                        }
                        curStream.WriteLine(pair.Key + "\t" + user.ID + "\t" + pair.Value.ID);
                    }
                }
                else
                {
                    // Once the budget is reached, every remaining user goes wholly to train.
                    curStream = trainStream;
                    foreach (KeyValuePair<DateTime, BinaryItem> pair in user.ItemsByTime)
                    {
                        curStream.WriteLine(pair.Key + "\t" + user.ID + "\t" + pair.Value.ID);
                    }
                }
            }
            Console.WriteLine();
            trainStream.Close();
            testStream.Close();
        }

        /// <summary>
        /// Works like the two-argument overload, but only for users with at least iMinItemsPerUser
        /// items.
        /// </summary>
        public void RandomSplit(string sFolder, double dTrainSize, int iMinItemsPerUser)
        {
            Console.WriteLine("Random split");
            DirectoryInfo di = new DirectoryInfo(sFolder);
            if (di.Exists)
                di.Delete(true);
            di.Create();
            StreamWriter trainStream = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter testStream = new StreamWriter(sFolder + "/Test.txt");
            int i = 0;

            // Users with fewer than iMinItemsPerUser items are dropped and appear in neither file.
            List<BinaryUser> liValidUsers = new List<BinaryUser>();
            foreach(BinaryUser user in Users)
            {
                if (user.Items.Count() >= iMinItemsPerUser)
                    liValidUsers.Add(user);
            }
            string[] larrUsers = new string[liValidUsers.Count];
            int iCount = 0;
            int iNumberOfObservations = 0;
            foreach (BinaryUser user in liValidUsers)
            {
                larrUsers[iCount] = user.ID;
                iNumberOfObservations += user.Items.Count();
                iCount++;
            }
            permute(larrUsers);
            // Unlike the two-argument overload, the budget comes from the kept users' total item
            // count: 1000 observations with dTrainSize 0.75 give a budget of 250.
            int iTrain = (int)(iNumberOfObservations * (1 - dTrainSize));

            StreamWriter curStream;
            foreach (string sUserID in larrUsers)
            {
                BinaryUser user = GetUser(sUserID);
                if (i < iTrain)
                {
                    //pick random items for the test set
                    int iNumTestItems = RandomGenerator.nextInt(user.Items.Count());

                    List<string> lsUserItemIDs = new List<string>();
                    foreach (BinaryItem item in user.Items)
                        lsUserItemIDs.Add(item.ID);
                    List<string> lsRandomIDs = permute(lsUserItemIDs);

                    foreach (KeyValuePair<DateTime, BinaryItem> pair in user.ItemsByTime)
                    {
                        curStream = trainStream;
                        // A shuffled position below iNumTestItems sends the observation to test,
                        // and each such observation uses up one unit of the budget.
                        if (lsRandomIDs.IndexOf(pair.Value.ID) < iNumTestItems)
                        {
                            curStream = testStream;
                            i++;
                            Console.Write("" + i + "/" + iTrain);
                        }
                        curStream.WriteLine(pair.Key + "\t" + user.ID + "\t" + pair.Value.ID);
                    }
                }
                else
                {
                    //add everything to the train set
                    curStream = trainStream;
                    foreach (KeyValuePair<DateTime, BinaryItem> pair in user.ItemsByTime)
                    {
                        curStream.WriteLine(pair.Key + "\t" + user.ID + "\t" + pair.Value.ID);
                    }
                }
            }
            Console.WriteLine();
            trainStream.Close();
            testStream.Close();
        }


        /// <summary>
        /// Works like the three-argument overload, with an extra upper limit on each user's item
        /// count.
        /// </summary>
        public void RandomSplit(string sFolder, double dTrainSize, int iMinItemsPerUser, int iMaxItemsPerUSer)
        {
            Console.WriteLine("Random split");
            DirectoryInfo di = new DirectoryInfo(sFolder);
            if (di.Exists)
                di.Delete(true);
            di.Create();
            StreamWriter trainStream = new StreamWriter(sFolder + "/Train.txt");
            StreamWriter testStream = new StreamWriter(sFolder + "/Test.txt");
            int i = 0;

            List<BinaryUser> liValidUsers = new List<BinaryUser>();
            foreach (BinaryUser user in Users)
            {
                // The item count must lie in [iMinItemsPerUser, iMaxItemsPerUSer): min 5 and max
                // 10 keep users with 5 to 9 items, and all other users are left out of both files.
                if (user.Items.Count() >= iMinItemsPerUser && user.Items.Count() < iMaxItemsPerUSer)
                    liValidUsers.Add(user);
            }
            string[] larrUsers = new string[liValidUsers.Count];
            int iCount = 0;
            int iNumberOfObservations = 0;
            foreach (BinaryUser user in liValidUsers)
            {
                larrUsers[iCount] = user.ID;
                iNumberOfObservations += user.Items.Count();
                iCount++;
            }
            permute(larrUsers);
            // The budget comes from the kept users' observations, as in the three-argument
            // overload.
            int iTrain = (int)(iNumberOfObservations * (1 - dTrainSize));

            StreamWriter curStream;
            foreach (string sUserID in larrUsers)
            {
                BinaryUser user = GetUser(sUserID);
                if (i < iTrain)
                {
                    //pick random items for the test set
                    int iNumTestItems = RandomGenerator.nextInt(user.Items.Count());

                    List<string> lsUserItemIDs = new List<string>();
                    foreach (BinaryItem item in user.Items)
                        lsUserItemIDs.Add(item.ID);
                    List<string> lsRandomIDs = permute(lsUserItemIDs);

                    foreach (KeyValuePair<DateTime, BinaryItem> pair in user.ItemsByTime)
                    {
                        curStream = trainStream;
                        if (lsRandomIDs.IndexOf(pair.Value.ID) < iNumTestItems)
                        {
                            curStream = testStream;
                            i++;
                            Console.Write("" + i + "/" + iTrain);
                        }
                        curStream.WriteLine(pair.Key + "\t" + user.ID + "\t" + pair.Value.ID);
                    }
                }
                else
                {
                    //add everything to the train set
                    curStream = trainStream;
                    foreach (KeyValuePair<DateTime, BinaryItem> pair in user.ItemsByTime)
                    {
                        curStream.WriteLine(pair.Key + "\t" + user.ID + "\t" + pair.Value.ID);
                    }
                }
            }
            Console.WriteLine();
            trainStream.Close();
            testStream.Close();
        }
    }
}
