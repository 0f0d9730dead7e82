/*
 * Loads ratings from every file in a directory, where each file holds one item's ratings, and
 * saves the whole dataset back as a tab-separated list.
 */
using System;
using System.Linq;
using System.IO;
using RecommenderSystem.Infrastructure;

namespace RecommenderSystem.MovieLens
{
    public class NetFlixDataset : Dataset
    {
        public bool Load(string sDirectoryName)
        {
            string sLine = "";
            string[] sFields = null;
            double dRating = 0;
            int cRatings = 0;

            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(sDirectoryName);
                Console.WriteLine("Started loading dataset from dir " + sDirectoryName);

                FileInfo []fileInfoList = dirInfo.GetFiles();

                for (int f = 0; f < fileInfoList.Length; ++f)
                {
                    FileInfo fileInfo = fileInfoList[f];
                    using StreamReader sr = new StreamReader(fileInfo.FullName);

                    sLine = sr.ReadLine();
                    // The first line is the item ID, with colons removed.
                    string sItemID = sLine.Replace(":", "").Trim();

                    while (!sr.EndOfStream)
                    {
                        sLine = sr.ReadLine();
                        // Empty fields are dropped, so the user ID is the first value and the
                        // rating the second, whatever separators surround them.
                        sFields = sLine.Split(new char[] { '\t', ',', ':', ';', '"' }, StringSplitOptions.RemoveEmptyEntries);

                        // Double.Parse follows the current culture's number format.
                        dRating = Double.Parse(sFields[1]);

                        AddUserItemRating(sFields[0], sItemID, dRating);
                        cRatings++;
                    }
                    Console.Write("" + cRatings + "," + f + "/" + fileInfoList.Length);
                }

                Console.WriteLine("Loaded " + Users.Count() + " users and " + Items.Count() + " items.");
                return true;
            }
            catch (Exception e)
            {
                // Any failure, such as a malformed line, stops loading and returns false, and
                // ratings already added stay in the dataset.
                Console.WriteLine(e.Message);
                return false;
            }
        }


        public void Save(string sFileName)
        {
            try
            {
                int autoid = 0;
                StreamWriter sw = new StreamWriter(sFileName);
                foreach (User u in Users)
                {
                    foreach (Item i in u.Items)
                    {
                        // Writes user, item, rating and a row number that starts at 0 and runs on
                        // across all users.
                        sw.WriteLine(u.ID + "\t" + i.ID + "\t" + u.GetRating(i) + "\t" + autoid);
                        autoid++;
                    }
                }
                sw.Flush();
                sw.Close();
            }
            catch (IOException e)
            {
                // Only I/O errors are reported here; other exceptions reach the caller.
                Console.WriteLine(e);
            }
        }
    }
}
