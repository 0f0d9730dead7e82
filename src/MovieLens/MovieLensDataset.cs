/*
 * Reads and writes tab separated user, item and rating rows held in the inherited Dataset. Load
 * takes every line as data, with no header skipped, and adds the first three pieces of each
 * through AddUserItemRating. Any exception stops loading and returns false, leaving the rows read
 * so far in the dataset. Save walks each user's items and writes user, item, rating and a running
 * row number, so its first three columns match what Load reads.
 */
using System;
using System.IO;
using System.Linq;

namespace RecommenderSystem.MovieLens
{
	/// <summary>
	/// Loader for MovieLens style user/item/rating files.
	/// </summary>
	public class MovieLensDataset : Infrastructure.Dataset
    {
        public bool Load(string sFileName)
        {
            string _s = "";
            string[] _sParts = null;
            int cLoaded = 0;
            try
            {
                using StreamReader _sr = new StreamReader(sFileName);
                Console.WriteLine("Started loading dataset from file " + sFileName);

                while (!_sr.EndOfStream)
                {
                    _s = _sr.ReadLine();
                    // Because empty entries are dropped, the colon separator turns "1::2::5" into
                    // 1, 2 and 5, the same as a tab separated "1\t2\t5".
                    _sParts = _s.Split(new char[] { '\t', ':', ';', '"' }, StringSplitOptions.RemoveEmptyEntries);
                    // double.Parse follows the current culture, so a decimal point in the file
                    // parses only where the culture uses it.
                    double cRating = double.Parse(_sParts[2]);
                    AddUserItemRating(_sParts[0], _sParts[1], cRating);

                    cLoaded++;

                    if (cLoaded % 10 == 0)
                        Console.Write("" + cLoaded);
                }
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
                        // k counts rows from 0 across all users rather than per user, and Load
                        // ignores any pieces after the third.
                        _sw.WriteLine(_u.ID + "\t" + _i.ID + "\t" + _u.GetRating(_i) + "\t" + k);
                        k++;
                    }
                }
                _sw.Flush();
                _sw.Close();
            }
            catch (IOException _e)
            {
                Console.WriteLine(_e);
            }
        }
    }
}
