using RecommenderSystem.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Algorithms
{
	public class StereotypePrediction : PredictionAlgorithm
	{
		private static StereotypePrediction m_spInstance = null;
		
		private int m_cStereotypes;
		
		
		private SimilarityMetric m_smSimilarityMetric;
		
		/// <summary>
		/// set of stereotype users extracted from training data
		/// </summary>
		private List<User> m_lStereotypes;
		/// <summary>
		/// dataset was used to create stereotypes
		/// </summary>
		private Dataset m_dsDataset;

		/// <summary>
		/// creates stereotype instance
		/// </summary>
		/// <param name="ds">dataset to use for learning</param>
		/// <param name="cStereotypes">number of stereotypes</param>
		public static StereotypePrediction getInstance(Dataset ds, int cStereotypes)
		{
			if (m_spInstance == null ||
			    m_spInstance.m_dsDataset != ds ||
			    m_spInstance.m_cStereotypes != cStereotypes)
				m_spInstance = new StereotypePrediction(ds, cStereotypes);

			return m_spInstance;
		}


		public static StereotypePrediction getInstance()
		{
			return m_spInstance;
		}

		public override string Name
		{
			get
			{
				return "Stereotype";
			}
		}

		/// <summary>
		/// create stereotypes from given training dataset
		/// </summary>
		/// <param name="ds">training set</param>
		/// <param name="cStereotypes">number of stereotypes to create</param>
		public StereotypePrediction(Dataset ds, int cStereotypes)
		{
			m_cStereotypes = cStereotypes;
			m_dsDataset = ds;
			m_smSimilarityMetric = new PearsonCorrelation();
			train();
		}


		/// <summary>
		/// initializes stereotype means randomly
		/// </summary>
		/// <param name="cSampleSize">sample size from which to draw initial means</param>
		private void chooseStartMeans(int cSampleSize)
		{
			List<User> lSample = new List<User>();
			
			
			while (lSample.Count < cSampleSize)
			{
				foreach (User u in m_dsDataset.Users)
				{
					if (RandomGenerator.nextDouble() < 0.01)
						lSample.Add(u);
					if (lSample.Count == cSampleSize)
					{
						break;
					}
				}
			}
			
			
			
			m_lStereotypes = new List<User>();
			
			// pick the first stereotype arbitrarily
			m_lStereotypes.Add(lSample[0]);
			lSample.RemoveAt(0);
			
			User uMin = null;
			double js = double.PositiveInfinity; // similarity
			double jMin = double.NegativeInfinity;
			double jCur = 0.0;
			while (m_lStereotypes.Count < m_cStereotypes)
			{
				// for performance
				if (m_lStereotypes.Count + lSample.Count == m_cStereotypes)
				{
					m_lStereotypes.AddRange(lSample);
					continue;
				}
				
				uMin = null;
				js = double.PositiveInfinity; // similarity
				foreach (User u1 in lSample)
				{
					jMin = double.NegativeInfinity;
					foreach (User u2 in m_lStereotypes)
					{
						jCur = m_smSimilarityMetric.ComputeSimilarity(u1, u2);
						if (jCur > jMin)
						{
							jMin = jCur;
						}
					}
					
					if (jMin < js)
					{
						js = jMin;
						uMin = u1;
					}
				}
				
				m_lStereotypes.Add(uMin);
				lSample.Remove(uMin);
			}
		}


		/// <summary>
		/// runs training phase of stereotypes algorithm
		/// </summary>
		private void train()
		{
			Console.WriteLine("Strated training stereotypes model.");

			chooseStartMeans(100);
			Console.WriteLine("Done selecting initial stereotypes.");
			
			double deltaMin = 0.0;
			double deltaOld = 0.0;
			double deltaStart = double.NaN;
			Dictionary<User, List<User>> partitions = null;
			
			User uCur = null;
			

			List<User> lStereotypeUpdate = null;

			int cIterations = 0;

			int jc = 0;
			
			while (deltaMin < 0.99 && deltaMin != deltaStart)
			{
				deltaStart = deltaMin;
				deltaMin = 1.0;
				lStereotypeUpdate = new List<User>();

				partitions = this.partitionUsers();

				jc = 0;
				foreach (KeyValuePair<User,List<User>> kvp in partitions)
				{
					uCur = createStereotype(kvp.Value,cIterations+"."+jc);

					deltaOld = m_smSimilarityMetric.ComputeSimilarity(uCur, kvp.Key);

					if (deltaOld < deltaMin) 
						deltaMin = deltaOld;

					lStereotypeUpdate.Add(uCur);

					jc++;
				}

				m_lStereotypes = lStereotypeUpdate;

				Console.WriteLine(""+cIterations+" done, delta = " + deltaMin);

				cIterations++;
			}
		}

		/// <summary>
		/// creates a stereotype from the given set of users
		/// </summary>
		/// <param name="lUsers">set of users to use for stereotype creation</param>
		/// <param name="sID">ID of the stereotype user</param>
		/// <returns>created stereotype</returns>
		private User createStereotype(List<User> lUsers, string sID)
		{
			User result = new User(sID);
			
			Dictionary<Item, double[]> htRatings = new Dictionary<Item, double[]>();
			
			int cCounter = 0;
			
			foreach (User u in lUsers)
			{
				foreach (Item i in u.Items)
				{
					if (!htRatings.ContainsKey(i))
						htRatings[i] = new double[2];
					htRatings[i][0] += u.GetRating(i);
					htRatings[i][1] += 1;
				}

				Console.Write(""+sID+", "+cCounter);
				cCounter++;
			}
			
			foreach (KeyValuePair<Item, double[]> kvp in htRatings)
			{
				result.AddItemRating(kvp.Key, kvp.Value[0] / kvp.Value[1]);
			}
			
			
			return result;
		}


		/// <summary>
		/// partitions all users into stereotypes
		/// </summary>
		/// <returns>mapping of stereotypes and their associates</returns>
		private Dictionary<User, List<User>> partitionUsers()
		{
			User uMax = null;
			
			double maxJ = double.NegativeInfinity;
			double curJ = 0.0;
			
			int jc = 0;
			
			Dictionary<User, List<User>> result = new Dictionary<User, List<User>>();
			foreach (User u in m_lStereotypes)
			{
				result[u] = new List<User>();
			}
			
			
			foreach (User uCur in m_dsDataset.Users)
			{
				maxJ = double.NegativeInfinity;
				uMax = null;
				foreach (User uStereo in m_lStereotypes)
				{
					
					curJ = m_smSimilarityMetric.ComputeSimilarity(uStereo, uCur);
					
					if (curJ > maxJ)
					{
						maxJ = curJ;
						uMax = uStereo;
					}
				}
				result[uMax].Add(uCur);
				Console.Write(""+(jc));
				jc++;
			}
			
			
			return result;
		}


		/// <summary>
		/// predict rating of user u for item i
		/// </summary>
		/// <param name="u">user</param>
		/// <param name="i">item</param>
		/// <returns>weight that this user likes this item</returns>
		public override double PredictRating(User u, Item i)
		{
			double dst = 0.0;
			double dw = 0.0;
			double sim = 0.0;
			double simSum = 0.0;
			
			
			// compute prediction
			foreach (User uh in m_lStereotypes)
			{
				dst = uh.GetRating(i);
				if (dst == 0.0) continue;
				
				sim = m_smSimilarityMetric.ComputeSimilarity(uh, u);
				
				// decide if it has any influence
				if (sim > 0)
				{
					dw+= sim * dst;
					simSum += sim;
				}
			}
			
			
			if (dw / simSum > 5.1)
				Console.WriteLine("BUGBUG");

			
			if (simSum == 0)
				return u.GetMeanRating();
			
			return dw / simSum;
		}


		public override Dictionary<double,double> PredictAllRatings(User u, Item i)
		{
			double itemRating = 0.0;
			double simScore = 0.0;

			Dictionary<double, double> result = new Dictionary<double, double>();

			// compute prediction
			foreach (User uh in m_lStereotypes)
			{
				itemRating = Math.Round(uh.GetRating(i));
				if (itemRating == 0.0) continue;

				if (!result.ContainsKey(itemRating))
					result[itemRating] = 0;

				simScore = m_smSimilarityMetric.ComputeSimilarity(uh, u);

				// decide if it has any influence
				if (simScore > 0)
				{
					result[itemRating] += simScore;
				}
			}

			return result;
		}

	}

}
