/*
 * Loads a tab-separated file in which each line holds a user ID followed by item IDs, and records
 * every listed item as a rating of 1.0 for that user.
 */
using System;
using System.IO; 

using RecommenderSystem.Infrastructure; 

namespace RecommenderSystem.Gimp
{
    public class GimpDataset : global::RecommenderSystem.Infrastructure.Dataset
    {
        public GimpDataset(string sFileName)
        {
            load(sFileName); 

        }

        public void load(string sFileName)
        {
            Console.WriteLine("Started loading"); 

            using StreamReader sr = new StreamReader(sFileName); 
            String sLine = "";
            string[] sFields = null;
            int i = 0;
            int l = 0;

            while (!sr.EndOfStream)
            {
                sLine = sr.ReadLine();
                sFields = sLine.Split('\t');

                // Starting at 1 skips the user field, so a line with no tab adds no ratings.
                for (i = 1; i < sFields.Length; ++i)
                {
                    AddUserItemRating(sFields[0], sFields[i], 1.00); 
                }

                Console.Write("" + l);
                l++;
            }
            Console.WriteLine(); 
        }
    }
}
