/*
 * Predicts a user's rating for an item from ratings the user already gave. PredictRating returns
 * the rating of one randomly picked other item. PredictAllRatings returns the share of each rating
 * value among the user's other items.
 */
using RecommenderSystem.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RecommenderSystem.Algorithms
{
	public class RandomPredictor : PredictionAlgorithm
	{
		public override double PredictRating(User u, Item i)
		{
			Item itemChosen = u.PickRandomItem();
			while (itemChosen == i && u.Items.Count() > 1) itemChosen = u.PickRandomItem();
			return u.GetRating(itemChosen);
		}

		public override string Name
		{
			get
			{
				return "Random";
			}
		}

		public override Dictionary<double,double> PredictAllRatings(User u, Item i)
		{
			Dictionary<double, double> result = new Dictionary<double, double>();

			double dRating = 0;
			int cCount = 0;
			foreach (Item iCur in u.Items)
			{
				if (iCur == i)
				    continue;

				dRating = u.GetRating(iCur);

				if (!result.ContainsKey(dRating))
					result[dRating] = 0;

				result[dRating] = result[dRating] + 1;

				cCount++;
			}

			// Example: other ratings 4, 4, 5 give {4: 0.667, 5: 0.333}; the keys are copied
			// because the loop writes to the dictionary.
			foreach (double dKey in new List<double>(result.Keys))
				result[dKey] /= cCount;

			return result;
		}

	}

}
