using RecommenderSystem.Infrastructure;
using System.Collections.Generic;

namespace RecommenderSystem.Algorithms
{
	/// <summary>
	/// Abstract base class for similarity metrics
	/// </summary>
	public abstract class SimilarityMetric
	{

		/// <summary>
		/// computes the similarity between two users
		/// </summary>
		/// <param name="u1">first user</param>
		/// <param name="u2">second user</param>
		/// <returns>their similarity</returns>
		public abstract double ComputeSimilarity(User u1, User u2);
		/// <summary>
		/// computes the similarity between two users
		/// </summary>
		/// <param name="u1">first user</param>
		/// <param name="u2">second user</param>
		/// <returns>their similarity</returns>
		public abstract double ComputeSimilarity(BinaryUser u1, BinaryUser u2);
		/// <summary>
		/// computes the neighborhood of a user
		/// </summary>
		/// <param name="u">target user</param>
		/// <returns>the user's neighborhood</returns>
		public abstract Dictionary<User, double> GetNeighborhood(User u);


		/// <summary>
		/// computes the neighborhood of a user
		/// </summary>
		/// <param name="u">target user</param>
		/// <returns>the user's neighborhood</returns>
		public abstract Dictionary<BinaryUser, double> GetNeighborhood(BinaryUser u);


		public virtual string Name
		{
			get
			{
				return "N/A";
			}
		}

		public virtual bool RequiresNormalization
		{
			get
			{
				return false;
			}
		}

	}

}
