/*
 * Loads a semicolon separated rating file into the inherited Dataset and returns true only if
 * every line after the first was read without an exception. The first line is read and discarded
 * as a header. Each later line adds one rating through AddUserItemRating, with the first three
 * pieces taken as user ID, item ID and rating.
 */
using System;
using System.Linq;
using System.IO;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.MovieLens
{
	/// <summary>
	/// Loader for a semicolon separated user/item/rating file with a header line.
	/// </summary>
	class BookCrossingt : Dataset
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
                _s = _sr.ReadLine();
                while (!_sr.EndOfStream)
                {
                    _s = _sr.ReadLine();
                    // Splitting on quotes and backslashes as well as semicolons strips the
                    // quoting, so "12";"34";"5" yields 12, 34 and 5; an empty field vanishes
                    // instead of leaving a gap, which shifts the pieces after it.
                    _sParts = _s.Split(new char[] {';','"','\\' }, StringSplitOptions.RemoveEmptyEntries);
                    // A missing or non-numeric third piece throws, and the catch returns false
                    // with the earlier rows already added.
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
    }
}
