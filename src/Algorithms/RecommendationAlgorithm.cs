/*
 * Abstract base for algorithms that recommend binary items to a user, who is given either as an
 * object or by an ID string.
 */
using RecommenderSystem.Infrastructure;
using System.Collections.Generic;

namespace RecommenderSystem.Algorithms
{
	/// <summary>
	/// Abstract base class for recommendation algorithms
	/// </summary>
	public abstract class RecommendationAlgorithm
	{
		public abstract List<BinaryItem> recommend(BinaryUser u, int cRecommendations);


		public abstract List<BinaryItem> recommend(string sUID, int cRecommendations);


		public virtual string Name
		{
			get
			{
				return "N/A";
			}
		}
	}

}
