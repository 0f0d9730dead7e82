/*
 * Base for tests that compare algorithms pairwise on per-data-point scores. Scores are ranked
 * through an AccuracyEvaluation's compareScores, and one p-value is reported for each pair of
 * registered names.
 */
using System.Collections.Generic;

namespace RecommenderSystem.EvaluationMetrics
{
    public abstract class SignificanceTest
    {
        protected AccuracyEvaluation m_pMetric;
        /// <summary>
        /// Names in registration order; the pair loops visit each unordered pair once, earlier name
        /// first.
        /// </summary>
        protected List<string> m_lAlgorithms; 

        public SignificanceTest()
        {
            m_lAlgorithms = new List<string>(); 
        }
        public void SetAccuracyMetric(AccuracyEvaluation pMetric)
        {
            m_pMetric = pMetric; 
        }
        public abstract void AddDataPoint(Dictionary<string, double> dResults); 

        public virtual void AddAlgorithm(string sName)
        {
            m_lAlgorithms.Add(sName); 
        }

        public abstract double GetPValue(ref string sAlgorithm1, ref string sAlgorithm2);
        public string GetPValueTableString()
        {

            string sResult = "";

            double dPValue = 0;
            int i, j;
            for (i = 0; i < m_lAlgorithms.Count - 1; ++i)
            {
                for (j = i + 1; j < m_lAlgorithms.Count; ++j)
                {
                    string sFirst = m_lAlgorithms[i];
                    string sSecond = m_lAlgorithms[j];
                    // GetPValue may swap the names through ref, as SignTest does to put the more
                    // frequent winner first.
                    dPValue = GetPValue(ref sFirst, ref sSecond);
                    // Each pair adds its own line of the form p(observation|A=B)=value with three
                    // decimals.
                    sResult += "\np(" + GetObservation(sFirst, sSecond) + "|" + sFirst + "=" + sSecond + ")=" +
                        dPValue.ToString("F3");
                }
            }

            return sResult; 

        }
        public Dictionary<string, Dictionary<string, double>> GetPValueTable()
        {
            Dictionary<string, Dictionary<string, double>> pValues = new Dictionary<string, Dictionary<string, double>>(); 

            double dPValue = 0;
            int i, j;
            for(i = 0; i < m_lAlgorithms.Count - 1 ; ++i)
            {
                for (j = i + 1; j < m_lAlgorithms.Count; ++j)
                {
                    string sFirst = m_lAlgorithms[i];
                    string sSecond = m_lAlgorithms[j];
                    dPValue = GetPValue(ref sFirst, ref sSecond);
                    // After a swap, a pair is stored under the name that came second, so the outer
                    // key is not always the earlier-registered name.
                    if (!pValues.ContainsKey(sFirst)) pValues[sFirst] = new Dictionary<string, double>(); 
                    pValues[sFirst][sSecond] = dPValue; 
                }
            }

            return pValues;
        }

        /// <summary>
        /// Text placed before the bar in the table string; SignTest replaces it with win counts.
        /// </summary>
        protected virtual string GetObservation(string sFirst, string sSecond)
        {
            return "observed";
        }
    }
}
