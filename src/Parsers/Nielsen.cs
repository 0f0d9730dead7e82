/*
 * Loads tab-separated viewing logs into id-indexed maps, then scores three ways of ranking
 * candidate shows by precision and recall at cutoffs 1 to 9. The constructor runs load on a train,
 * test and program file. Train rows fill per-household user-to-show counts, per-group show counts
 * and overall show popularity. Test rows fill, for each date, the shows each group watched, and
 * the program file gives each date's candidate shows. The ComputePrecisionRecall variants rank
 * those candidates per group and average the hits. ConvertData and ConvertDataII stand apart: they
 * reshape a raw log into train, test and program files split by day of month, without touching any
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecommenderSystem.Infrastructure;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;

namespace RecommenderSystem.Parsers
{
  class Nielsen: BinaryDataset
  {
    /// <summary>
    /// Indexed by the household id from m_vHouseholds, then by the raw integer user id parsed from
    /// the file (not a vocab id), then by show id; the value is how many training rows that user
    /// watched the show for at least MIN_MIN.
    /// </summary>
    protected List<HashSet<int>> m_dItemToUserMap;
    protected List<HashSet<int>> m_dUserToItemMap;
    protected Vocab<String> m_vUsers;
    protected Vocab<String> m_vItems;
    protected Vocab<String> m_vHouseholds;
    /// <summary>
    /// Group keys are a household string followed by its sorted qualifying user ids, joined with
    /// dots, for example "H7.1.3".
    /// </summary>
    protected Vocab<String> m_vGroups;
    protected List<Dictionary<int, Dictionary<int, int>>> m_dHouseholdToUserToItemMap;
    // stores number of watching from each group
    protected List<Dictionary<int, int>> m_dGroupToItem;

    /// <summary>
    /// For each test date, each group id maps to the set of show ids that group watched that day;
    /// this is the ground truth the precision and recall loops score against.
    /// </summary>
    protected Dictionary<DateTime, Dictionary<int, HashSet<int>>> m_dTestSet;
    /// <summary>
    /// For each date, the candidate show ids read from the program file; every date in m_dTestSet
    /// must have an entry here or the evaluation lookup throws.
    /// </summary>
    protected Dictionary<DateTime, HashSet<int>> m_dTestPrograms;
    /// <summary>
    /// Indexed by show id: the distinct dates on which the show appears in either the train or the
    /// test file.
    /// </summary>
    protected List<HashSet<DateTime>> m_lProgramDates;
    protected Dictionary<String, Dictionary<DateTime, String[]>> m_dProgramGenres;
    /// <summary>
    /// Indexed by show id: the number of training rows for the show that had at least one
    /// qualifying viewer, counted once per row whatever the number of viewers.
    /// </summary>
    protected List<int> m_lPopularity;

    public Nielsen(string sTrainFile, string sTestFile, String sTestProgramFile): base()
    {
      m_vUsers = new Vocab<string>();
      m_vItems = new Vocab<string>();
      m_vHouseholds = new Vocab<string>();
      m_vGroups = new Vocab<string>();
      m_dItemToUserMap = new List<HashSet<int>>();
      m_dUserToItemMap = new List<HashSet<int>>();
      m_dHouseholdToUserToItemMap = new List<Dictionary<int, Dictionary<int, int>>>();
      m_lPopularity = new List<int>();
      m_dGroupToItem = new List<Dictionary<int, int>>();
      m_dTestSet = new Dictionary<DateTime,Dictionary<int,HashSet<int>>>();
      m_dTestPrograms = new Dictionary<DateTime, HashSet<int>>();
      m_lProgramDates = new List<HashSet<DateTime>>();
      m_dProgramGenres = new Dictionary<string, Dictionary<DateTime, String[]>>();
      // All collections must exist before load runs, since load only adds to them.
      load(sTrainFile, sTestFile, sTestProgramFile);
    }

    public void load(string sTrainFile, string sTestFile, string sTestProgramFile)
    {
      // iTotal and iUnder count viewer entries at or above and below MIN_MIN in training; the Test
      // pair does the same for the test file.
      int iTotal = 0;
      int iUnder = 0;
      int iTotalTest = 0;
      int iUnderTest = 0;
      Console.WriteLine("Reading train"); 
      using StreamReader srTrainFile = new StreamReader(sTrainFile);
      int rowCount = 0;
      // Viewer entries whose time value is below 5 are counted in iUnder and otherwise dropped, so
      // they add to no map and no group.
      double MIN_MIN = 5;
      while (!srTrainFile.EndOfStream)
      {
        string sLine = srTrainFile.ReadLine();
        // Train row layout: item id, description, date, household id, then any number of
        // "userId,time" pieces.
        string[] vLineParts = sLine.Split('\t');
        string sItemId = vLineParts[0];
        string sItemDescription = vLineParts[1];
        DateTime sDate = DateTime.Parse(vLineParts[2]);
        if (!m_dProgramGenres.ContainsKey(sItemId))
          m_dProgramGenres[sItemId] = new Dictionary<DateTime,String[]>();
        if (!m_dProgramGenres[sItemId].ContainsKey(sDate))
          m_dProgramGenres[sItemId][sDate] = vLineParts[2].Split(',');
        string sHouseholdId = vLineParts[3];
        int iHouseholdId = m_vHouseholds[sHouseholdId];
        int iShowId = m_vItems[sItemId];
        // Each list grows by one entry only, so indexing it by iShowId just after is valid only
        // when a new show id equals the current count.
        if (m_lPopularity.Count <= iShowId)
        {
          m_lPopularity.Add(0);
          m_lProgramDates.Add(new HashSet<DateTime>());
        }
        m_lProgramDates[iShowId].Add(sDate);
        // Same one-step growth rule as above, keyed by household id.
        if (m_dHouseholdToUserToItemMap.Count <= iHouseholdId)
          m_dHouseholdToUserToItemMap.Add(new Dictionary<int, Dictionary<int, int>>());
        // Collects the qualifying user ids of this row so the row can be tied to one group key.
        List<int> lTempUserIds = new List<int>();
        for (int i = 4; i < vLineParts.Length; i++)
        {
          string[] vPiece = vLineParts[i].Split(',');
          int iUserId = int.Parse(vPiece[0]);
          double dUserTime = double.Parse(vPiece[1]);
          if (dUserTime >= MIN_MIN)
          {
            iTotal++;
            lTempUserIds.Add(iUserId);
            // add to the UserToItem map
            if (!m_dHouseholdToUserToItemMap[iHouseholdId].ContainsKey(iUserId))
              m_dHouseholdToUserToItemMap[iHouseholdId][iUserId] = new Dictionary<int, int>();
            // The inner counter starts at zero on the first sighting so the increment below gives
            // 1; a repeat row for the same user and show raises it to 2, 3 and so on.
            if (!m_dHouseholdToUserToItemMap[iHouseholdId][iUserId].ContainsKey(iShowId))
              m_dHouseholdToUserToItemMap[iHouseholdId][iUserId][iShowId] = 0;
            m_dHouseholdToUserToItemMap[iHouseholdId][iUserId][iShowId]++;
          }
          else
            iUnder++;
        }
        // Rows where nobody passed the threshold create no group and do not add to popularity.
        if (lTempUserIds.Count > 0)
        {
          string sGroupId = sHouseholdId; 
          // Sorting makes the key depend only on the set of users: users 3 and 1 in household "H7"
          // give "H7.1.3" in either order.
          lTempUserIds.Sort();
          foreach (var iTempId in lTempUserIds)
            sGroupId += "." + iTempId;
          int iGroup = m_vGroups[sGroupId];
          if (m_dGroupToItem.Count <= iGroup)
            m_dGroupToItem.Add(new Dictionary<int, int>());
          if(!m_dGroupToItem[iGroup].ContainsKey(iShowId))
            m_dGroupToItem[iGroup][iShowId] = 0;
          m_dGroupToItem[iGroup][iShowId]++;
          // Popularity rises once per row here, not once per viewer, so a row with three
          // qualifying users adds 1.
          m_lPopularity[iShowId]++;
        }
        rowCount++;
        if (rowCount % 1000 == 0)
          Console.Write((rowCount / 1000) + "K:7577K");
      }
      srTrainFile.Close();
      // The training item count is kept so test shows can be tallied as seen in training (id below
      // it) or new (id at or above it).
      var iItems = m_vItems.Count;
      var iItems2 = 0;
      var iItems1 = 0;
      Console.WriteLine("\n Train item count " + m_vItems.Count);
      Console.WriteLine("Reading test");
      rowCount = 0;
      using StreamReader srTestFile = new StreamReader(sTestFile);
      while (!srTestFile.EndOfStream)
      {
        string sLine = srTestFile.ReadLine();
        string[] vLineParts = sLine.Split('\t');
        string sItemId = vLineParts[0];
        string sItemDescription = vLineParts[1];
        DateTime sDate = DateTime.Parse(vLineParts[2]);
        if (!m_dProgramGenres.ContainsKey(sItemId))
          m_dProgramGenres[sItemId] = new Dictionary<DateTime, String[]>();
        if (!m_dProgramGenres[sItemId].ContainsKey(sDate))
          m_dProgramGenres[sItemId][sDate] = vLineParts[2].Split(',');
        string sHouseholdId = vLineParts[3];
        int iHouseholdId = m_vHouseholds[sHouseholdId];
        int iShowId = m_vItems[sItemId];
        if (m_lPopularity.Count <= iShowId)
        {
          m_lPopularity.Add(0);
          m_lProgramDates.Add(new HashSet<DateTime>());
        }
        // Vocab ids at or above iItems were assigned during this test pass, so they mark shows
        // absent from training.
        if (iShowId < iItems)
          iItems2++;
        else
          iItems1++;
        m_lProgramDates[iShowId].Add(sDate);
        List<int> lTempUserIds = new List<int>();
        for (int i = 4; i < vLineParts.Length; i++)
        {
          string[] vPiece = vLineParts[i].Split(',');
          int iUserId = int.Parse(vPiece[0]);
          double dUserTime = double.Parse(vPiece[1]);
          if (dUserTime >= MIN_MIN)
          {
            lTempUserIds.Add(iUserId);
            iTotalTest++;
          }
          else
            iUnderTest++;
        }
        // The group key is built exactly as in training, so a group seen in both files maps to the
        // same id and its training counts can be found.
        if (lTempUserIds.Count > 0)
        {
          string sGroupId = sHouseholdId;
          lTempUserIds.Sort();
          foreach (var iTempId in lTempUserIds)
            sGroupId += "." + iTempId;
          int iGroup = m_vGroups[sGroupId];
          if(!m_dTestSet.ContainsKey(sDate))
            m_dTestSet[sDate] = new Dictionary<int,HashSet<int>>();
          if (!m_dTestSet[sDate].ContainsKey(iGroup))
            m_dTestSet[sDate][iGroup] = new HashSet<int>();
          // A group that watched the same show twice on one date keeps one entry, since the target
          // is a set.
          m_dTestSet[sDate][iGroup].Add(iShowId);
        }
        rowCount++;
        if (rowCount % 100 == 0)
          Console.Write((rowCount / 100));
      }
      srTestFile.Close();
      
      Console.WriteLine("\n Test item count " + m_vItems.Count);

      // Tallies shows by how many distinct dates they appear on; index n holds the number of shows
      // seen on n dates.
      int[] vMultiHistogram = new int[50];
      for (int i = 0; i < m_lProgramDates.Count; i++)
        vMultiHistogram[m_lProgramDates[i].Count]++;
      Console.WriteLine("Reading programs");
      using StreamReader srTestPrograms = new StreamReader(sTestProgramFile);
      while (!srTestPrograms.EndOfStream)
      {
        string sLine = srTestPrograms.ReadLine();
        // Program file layout: date, then item id; each line adds one candidate to that date's
        // set.
        string[] vLineParts = sLine.Split('\t');
        string sItemId = vLineParts[1];
        int iItemId = m_vItems[sItemId];
        DateTime dtDateTime = DateTime.Parse(vLineParts[0]);
        if (!m_dTestPrograms.ContainsKey(dtDateTime))
          m_dTestPrograms[dtDateTime] = new HashSet<int>();
        m_dTestPrograms[dtDateTime].Add(iItemId);
      }
      srTestPrograms.Close();
    }

    /// <summary>
    /// Reads a raw log (its first line is skipped as a header) and writes train, test and program
    /// files to fixed paths. Per row it uses column 0 as user id, 1 as program id, 4 as date, 9 as
    /// the sMrkt key, 10 as household and 12 to 15 as four time values. Rows are grouped by sMrkt
    /// and date. Each user's value for a program is its time divided by the largest time seen for
    /// that sMrkt and date, rounded to two places. Dates after the 25th of their month go to the
    /// test file.
    /// </summary>
    public void ConvertData(string sFileName)
    {
      using StreamReader s = new StreamReader(sFileName);
      string sLine = s.ReadLine();
      Dictionary<String, Dictionary<DateTime, Dictionary<int, Dictionary<int, int>>>> dHouseholdTOC = new Dictionary<string, Dictionary<DateTime, Dictionary<int, Dictionary<int, int>>>>();
      Dictionary<String, Dictionary<DateTime, int>> dHouseholdMax = new Dictionary<string, Dictionary<DateTime, int>>();
      long lCnt = 0;
      Dictionary<DateTime, HashSet<String>> hTest = new Dictionary<DateTime, HashSet<string>>();
      // For each sMrkt key and date, the distinct households seen; written out as a comma-joined
      // list on every output row of that key and date.
      Dictionary<String, Dictionary<DateTime, HashSet<String>>> hMarketH = new Dictionary<string, Dictionary<DateTime, HashSet<string>>>();
      while (!s.EndOfStream)
      {
        sLine = s.ReadLine();
        String[] vLineParts = sLine.Split('\t');
        String sMrkt = vLineParts[9];
        String sHousehold = vLineParts[10];
        DateTime dtDate = DateTime.Parse(vLineParts[4]);
        if (!hMarketH.ContainsKey(sMrkt))
          hMarketH[sMrkt] = new Dictionary<DateTime, HashSet<string>>();
        if (!hMarketH[sMrkt].ContainsKey(dtDate))
          hMarketH[sMrkt][dtDate] = new HashSet<string>();
        if (!hMarketH[sMrkt][dtDate].Contains(sHousehold))
          hMarketH[sMrkt][dtDate].Add(sHousehold);
        int iUserId = int.Parse(vLineParts[0]);
        int iProgramId = int.Parse(vLineParts[1]);
        if (!hTest.ContainsKey(dtDate))
          hTest[dtDate] = new HashSet<string>();
        hTest[dtDate].Add(sMrkt);
        if (!dHouseholdTOC.ContainsKey(sMrkt))
          dHouseholdTOC[sMrkt] = new Dictionary<DateTime, Dictionary<int, Dictionary<int, int>>>();
        if(!dHouseholdTOC[sMrkt].ContainsKey(dtDate))
          dHouseholdTOC[sMrkt][dtDate] = new Dictionary<int,Dictionary<int,int>>();
        if (!dHouseholdTOC[sMrkt][dtDate].ContainsKey(iUserId))
          dHouseholdTOC[sMrkt][dtDate][iUserId] = new Dictionary<int, int>();        
        // iSum holds the largest of the four time columns, not their sum: values 3, 10, 0, 7 give
        // 10.
        int[] vTimes = new int[] { int.Parse(vLineParts[12]), int.Parse(vLineParts[13]), int.Parse(vLineParts[14]), 
          int.Parse(vLineParts[15]) };
        int iSum = 0;
        for (int i = 0; i < 4; i++)
          if (vTimes[i] > iSum)
            iSum = vTimes[i];
        if (!dHouseholdMax.ContainsKey(sMrkt))
          dHouseholdMax[sMrkt] = new Dictionary<DateTime, int>();
        // The first row for a key and date seeds the maximum; later rows only raise it.
        if (!dHouseholdMax[sMrkt].ContainsKey(dtDate))
          dHouseholdMax[sMrkt][dtDate] = iSum;
        if (iSum > dHouseholdMax[sMrkt][dtDate])
          dHouseholdMax[sMrkt][dtDate] = iSum;
        // If the same user and program recur under one key and date, the later row's value
        // replaces the earlier one.
        dHouseholdTOC[sMrkt][dtDate][iUserId][iProgramId] = iSum;
        lCnt++;
        if (lCnt % 1000 == 0)
          Console.Write((lCnt / 1000) + "K:16314K");
      }
      Console.WriteLine("\n Done reading, writing nicer format");
      int iCnt = 0;
      using StreamWriter swRatings = new StreamWriter("G:\\Data\\Nielsen\\Nielsen\\Sample\\ProgramLevel\\ProgramWatchingTrain.txt");
      using StreamWriter swRatingsTest = new StreamWriter("G:\\Data\\Nielsen\\Nielsen\\Sample\\ProgramLevel\\ProgramWatchingTest.txt");
      using StreamWriter swTestPrograms = new StreamWriter("G:\\Data\\Nielsen\\Nielsen\\Sample\\ProgramLevel\\ProgramWatchingTestPrograms.txt");
      foreach (var sMarket in dHouseholdTOC.Keys)
      {
        foreach (var dtDate in dHouseholdTOC[sMarket].Keys)
        {
          String sMrktUsers = "";
          foreach(string sHh in hMarketH[sMarket][dtDate])
            sMrktUsers += sHh + ",";
          // Drops the trailing comma; the set is never empty here because every row adds its
          // household before reaching this map.
          sMrktUsers = sMrktUsers.Substring(0, sMrktUsers.Length - 1);
          // Dividing by this maximum scales every value for the key and date into 0 to 1: a time
          // of 10 against a maximum of 40 is written as 0.25.
          double dMax = dHouseholdMax[sMarket][dtDate];
          foreach (var iUser in dHouseholdTOC[sMarket][dtDate].Keys)
          {
            StreamWriter swTemp = swRatings;
            // Days 26 to 31 of any month go to the test file, all others to train.
            if (dtDate.Day > 25)
              swTemp = swRatingsTest;
            swTemp.Write(sMarket + "\t" + sMrktUsers + "\t" + dtDate.Date + "\t" + iUser);
            foreach (var iProgramId in dHouseholdTOC[sMarket][dtDate][iUser].Keys)
              swTemp.Write("\t" + iProgramId + "," + Math.Round((dMax == 0 ? 0 : dHouseholdTOC[sMarket][dtDate][iUser][iProgramId] / dMax), 2));
            swTemp.WriteLine();
            iCnt++;
            if (iCnt % 1000 == 0)
              Console.Write("" + iCnt);
          }
        }
      }

      // Each test date writes one line per sMrkt key seen that day, as date then key, the layout
      // load reads as date then item id.
      foreach (var dtDate in hTest.Keys)
      {
        if (dtDate.Day > 25)
        {
          foreach (string sMarket in hTest[dtDate])
            swTestPrograms.WriteLine(dtDate + "\t" + sMarket);
        }
      }
      swRatings.Close();
      swRatingsTest.Close();
      swTestPrograms.Close();
    }


    /// <summary>
    /// Works like ConvertData but keeps only which programs each user had under a key and date,
    /// with no time values, household lists or normalisation. Output rows are key, date, user, then
    /// program ids; the day-of-month split and the program file are the same.
    /// </summary>
    public void ConvertDataII(string sFileName)
    {
      using StreamReader s = new StreamReader(sFileName);
      string sLine = s.ReadLine();
      Dictionary<String, Dictionary<DateTime, Dictionary<int, HashSet<int>>>> dHouseholdTOC = new Dictionary<string, Dictionary<DateTime, Dictionary<int, HashSet<int>>>>();
      long lCnt = 0;
      // Maps each date to the set of sMrkt keys seen that day, which becomes the test program
      // file.
      Dictionary<DateTime, HashSet<String>> hMarketH = new Dictionary<DateTime, HashSet<string>>();
      while (!s.EndOfStream)
      {
        sLine = s.ReadLine();
        String[] vLineParts = sLine.Split('\t');
        String sMrkt = vLineParts[9];
        DateTime dtDate = DateTime.Parse(vLineParts[4]);
        if (!hMarketH.ContainsKey(dtDate))
          hMarketH[dtDate] = new HashSet<string>();
        hMarketH[dtDate].Add(sMrkt);
        int iUserId = int.Parse(vLineParts[0]);
        int iProgramId = int.Parse(vLineParts[1]);
        if (!dHouseholdTOC.ContainsKey(sMrkt))
          dHouseholdTOC[sMrkt] = new Dictionary<DateTime, Dictionary<int, HashSet<int>>>();
        if (!dHouseholdTOC[sMrkt].ContainsKey(dtDate))
          dHouseholdTOC[sMrkt][dtDate] = new Dictionary<int, HashSet<int>>();
        if (!dHouseholdTOC[sMrkt][dtDate].ContainsKey(iUserId))
          dHouseholdTOC[sMrkt][dtDate][iUserId] = new HashSet<int>();
        // A set, so a program repeated for the same user, key and date is written once.
        dHouseholdTOC[sMrkt][dtDate][iUserId].Add(iProgramId);
        lCnt++;
        if (lCnt % 1000 == 0)
          Console.Write((lCnt / 1000) + "K:16314K");
      }
      Console.WriteLine("\n Done reading, writing nicer format");
      int iCnt = 0;
      using StreamWriter swRatings = new StreamWriter("G:\\Data\\Nielsen\\Nielsen\\Sample\\ProgramLevel\\ProgramWatchingTrain.txt");
      using StreamWriter swRatingsTest = new StreamWriter("G:\\Data\\Nielsen\\Nielsen\\Sample\\ProgramLevel\\ProgramWatchingTest.txt");
      using StreamWriter swTestPrograms = new StreamWriter("G:\\Data\\Nielsen\\Nielsen\\Sample\\ProgramLevel\\ProgramWatchingTestPrograms.txt");
      foreach (var sMarket in dHouseholdTOC.Keys)
      {
        foreach (var dtDate in dHouseholdTOC[sMarket].Keys)
        {
          foreach (var iUser in dHouseholdTOC[sMarket][dtDate].Keys)
          {
            StreamWriter swTemp = swRatings;
            if (dtDate.Day > 25)
              swTemp = swRatingsTest;
            swTemp.Write(sMarket + "\t" + dtDate.Date + "\t" + iUser);
            foreach (var iProgramId in dHouseholdTOC[sMarket][dtDate][iUser])
              swTemp.Write("\t" + iProgramId);
            swTemp.WriteLine();
            iCnt++;
            if (iCnt % 1000 == 0)
              Console.Write("" + iCnt);
          }
        }
      }
      foreach (var dtDate in hMarketH.Keys)
      {
        if (dtDate.Day > 25)
        {
          foreach (string sMarket in hMarketH[dtDate])
            swTestPrograms.WriteLine(dtDate + "\t" + sMarket);
        }
      }
      swRatings.Close();
      swRatingsTest.Close();
      swTestPrograms.Close();
    }

    /// <summary>
    /// Ranks each date's candidate shows for each test group by its members' personal training
    /// history (FilterPopularShowsForGroupUsers), then prints precision and recall at cutoffs 1 to
    /// 9, averaged over every date and group pair.
    /// </summary>
    public void ComputePrecisionRecall()
    {
      char[] chs = { '\\', '|', '/', '-' };
      Dictionary<int, double> dPrecision = new Dictionary<int, double>();
      Dictionary<int, double> dRecall = new Dictionary<int, double>();
      int[] vHist = new int[30];
      // Cutoffs run from 1 to 9; index 0 is never used.
      for (int i = 1; i < 10; i++)
      {
        dPrecision[i] = 0;
        dRecall[i] = 0;
      }
      int iTotal = 0;
      foreach (DateTime dt in m_dTestSet.Keys)
      {
        Console.WriteLine(dt);
        HashSet<int> hProgramIds = m_dTestPrograms[dt];
        foreach (var iGroup in m_dTestSet[dt].Keys)
        {
          String sGroup = m_vGroups[iGroup];
          // Element 0 is the household string and the rest are the user ids, as built in load.
          var aGroup = sGroup.Split('.');
          HashSet<int> hTest = m_dTestSet[dt][iGroup];
          List<int> lShows = FilterPopularShowsForGroupUsers(aGroup, hProgramIds);
          double dMatch = 0;
          // dMatch counts the hits among the first i ranked shows, so each step uses the running
          // total. With ranking [A,B,C] and watched {B}, precision adds 0, 1/2, 1/3 and recall
          // adds 0, 1, 1 at i = 1, 2, 3.
          for(int i = 1; i < 10; i++)
          {
            // When the ranking is shorter than i, this cutoff adds nothing for the group, though
            // the group still counts in iTotal.
            if (i <= lShows.Count)
            {
              if (hTest.Contains(lShows[i - 1]))
                dMatch++;
              dPrecision[i] += dMatch / i;
              dRecall[i] += dMatch / hTest.Count;
            }
          }
          // Tallies groups by how many users they contain; index 0 holds single-user groups.
          vHist[aGroup.Length - 1] = vHist[aGroup.Length - 1] + 1;
          iTotal++;
          if (iTotal % 1000 == 0)
            Console.Write("" + chs[(iTotal / 1000) % 4]);
        }
      }
      string sPrecision = "";
      string sRecall = "";
      for (int i = 1; i < 10; i++)
      {
        // Averages divide by iTotal, the number of scored date and group pairs.
        sPrecision += "\t" + dPrecision[i] / iTotal;
        sRecall += "\t" + dRecall[i] / iTotal;
      }
      Console.WriteLine("Precision" + sPrecision);
      Console.WriteLine("Recall" + sRecall);
    }




    /// <summary>
    /// Same evaluation as ComputePrecisionRecall, but ranks candidates by how often this exact
    /// group watched each show in training (FilterPopularShowsForGroup).
    /// </summary>
    public void ComputePrecisionRecallIII()
    {
      char[] chs = { '\\', '|', '/', '-' };
      Dictionary<int, double> dPrecision = new Dictionary<int, double>();
      Dictionary<int, double> dRecall = new Dictionary<int, double>();
      for (int i = 1; i < 10; i++)
      {
        dPrecision[i] = 0;
        dRecall[i] = 0;
      }
      int iTotal = 0;
      foreach (DateTime dt in m_dTestSet.Keys)
      {
        Console.WriteLine(dt);
        HashSet<int> hProgramIds = m_dTestPrograms[dt];
        foreach (var iGroup in m_dTestSet[dt].Keys)
        {
          String sGroup = m_vGroups[iGroup];
          HashSet<int> hTest = m_dTestSet[dt][iGroup];
          List<int> lShows = FilterPopularShowsForGroup(iGroup, hProgramIds);
          double dMatch = 0;
          for (int i = 1; i < 10; i++)
          {
            // Unlike ComputePrecisionRecall, cutoffs beyond the ranking length still add dMatch /
            // i, so precision keeps falling as i grows.
            if (i <= lShows.Count && hTest.Contains(lShows[i - 1]))
              dMatch++;
            dPrecision[i] += dMatch / i;
            dRecall[i] += dMatch / hTest.Count;
          }
          iTotal++;
          if (iTotal % 1000 == 0)
            Console.Write("" + chs[(iTotal / 1000) % 4]);
        }
      }
      string sPrecision = "";
      string sRecall = "";
      for (int i = 1; i < 10; i++)
      {
        sPrecision += "\t" + dPrecision[i] / iTotal;
        sRecall += "\t" + dRecall[i] / iTotal;
      }
      Console.WriteLine("Precision" + sPrecision);
      Console.WriteLine("Recall" + sRecall);
    }



    /// <summary>
    /// Same scoring again, but every group on a date gets one ranking built from overall training
    /// popularity (FilterPopularShows), computed once per date.
    /// </summary>
    public void ComputePrecisionRecallII()
    {
      char[] chs = { '\\', '|', '/', '-' };
      Dictionary<int, double> dPrecision = new Dictionary<int, double>();
      Dictionary<int, double> dRecall = new Dictionary<int, double>();
      for (int i = 1; i < 10; i++)
      {
        dPrecision[i] = 0;
        dRecall[i] = 0;
      }
      int iTotal = 0;
      foreach (DateTime dt in m_dTestSet.Keys)
      {
        Console.WriteLine(dt);
        HashSet<int> hProgramIds = m_dTestPrograms[dt];
        List<int> lShows = FilterPopularShows(hProgramIds);
        foreach (var iGroup in m_dTestSet[dt].Keys)
        {
          String sGroup = m_vGroups[iGroup];
          HashSet<int> hTest = m_dTestSet[dt][iGroup];
          double dMatch = 0;
          for (int i = 1; i < 10; i++)
          {
            if (i <= lShows.Count && hTest.Contains(lShows[i - 1]))
              dMatch++;
            dPrecision[i] += dMatch / i;
            dRecall[i] += dMatch / hTest.Count;
          }
          iTotal++;
          if (iTotal % 100 == 0)
            Console.Write("" + chs[(iTotal / 100) % 4]);
        }
      }
      string sPrecision = "";
      string sRecall = "";
      for (int i = 1; i < 10; i++)
      {
        sPrecision += "\t" + dPrecision[i] / iTotal;
        sRecall += "\t" + dRecall[i] / iTotal;
      }
      Console.WriteLine("Precision" + sPrecision);
      Console.WriteLine("Recall" + sRecall);
    }


    /// <summary>
    /// Returns every candidate ordered by how many training rows this group had for it. Candidates
    /// the group never watched count 0, and a group id beyond the training list, such as one first
    /// seen in the test file, gives all zeros.
    /// </summary>
    private List<int> FilterPopularShowsForGroup(int iGroup, HashSet<int> hShows)
    {
      List<int> result = new List<int>();
      var dShowToCount = new Dictionary<int, double>();
      foreach (var iShowId in hShows)
      {
        int iCount = 0;
        if (iGroup < m_dGroupToItem.Count)
        {
          if (m_dGroupToItem[iGroup].ContainsKey(iShowId))
            iCount = m_dGroupToItem[iGroup][iShowId];
        }
        dShowToCount[iShowId] = iCount;
      }
      // OrderByDescending is stable, so equal counts keep the order in which the candidates were
      // enumerated.
      foreach (var kvp in dShowToCount.OrderByDescending(x => x.Value))
        result.Add(kvp.Key);

      return result;
    }


    /// <summary>
    /// Each member's training counts over the candidates are turned into shares of that member's
    /// total and summed per show. Example: user 1 watched A 3 times and B once (A 0.75, B 0.25),
    /// user 2 watched B twice (B 1.0), so the totals are A 0.75 and B 1.25 and the order is B, A.
    /// Only shows some member watched appear, so the list may be shorter than the candidates.
    /// </summary>
    private List<int> FilterPopularShowsForGroupUsers(string[] aGroup, HashSet<int> hShows)
    {
      List<int> result = new List<int>();
      int iHouseholdId = m_vHouseholds[aGroup[0]];
      var dShowToCount = new Dictionary<int, double>();
      // A household id beyond the training map means no history at all, so the ranking is empty.
      if (iHouseholdId >= m_dHouseholdToUserToItemMap.Count)
        return result;
      for (int j = 1; j < aGroup.Length; j++)
      {
        int iUserId = int.Parse(aGroup[j]);
        Dictionary<int, int> dTmp = new Dictionary<int, int>();
        double dSum = 0;
        if (m_dHouseholdToUserToItemMap[iHouseholdId].ContainsKey(iUserId))
        {
          var dProgramsWatch = m_dHouseholdToUserToItemMap[iHouseholdId][iUserId];
          foreach (var iShowId in hShows)
          {
            int iCount = 0;
            if (dProgramsWatch.ContainsKey(iShowId))
            {
              iCount = dProgramsWatch[iShowId];
              dTmp[iShowId] = iCount;
            }
            // dSum totals only the candidates the user watched; each stored count is at least 1,
            // so dSum is positive whenever dTmp has entries.
            dSum += iCount;
          }
          foreach (var kv in dTmp)
          {
            if (!dShowToCount.ContainsKey(kv.Key))
              dShowToCount[kv.Key] = 0;
            dShowToCount[kv.Key] += kv.Value / dSum;
          }
        }
      }
      foreach (var kvp in dShowToCount.OrderByDescending(x => x.Value))
        result.Add(kvp.Key);

      return result;
    }



    /// <summary>
    /// Orders every candidate by overall training popularity; show ids beyond the popularity list
    /// count as 0, and ties keep enumeration order.
    /// </summary>
    private List<int> FilterPopularShows(HashSet<int> hShows)
    {
      List<int> result = new List<int>();
      var dShowToCount = new Dictionary<int, int>();
      foreach (var iShowId in hShows)
      {
        int iCount = 0;
        if (iShowId < m_lPopularity.Count)
          iCount = m_lPopularity[iShowId];
        dShowToCount[iShowId] = iCount;
      }
      foreach (var kvp in dShowToCount.OrderByDescending(x => x.Value))
        result.Add(kvp.Key);

      return result;
    }
  }
}
