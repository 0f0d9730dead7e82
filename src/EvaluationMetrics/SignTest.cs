/*
 * Counts, for every pair of algorithms, how many data points each won against the other, and turns
 * those counts into a one-sided sign-test p-value. Every name must be registered and
 * SetAccuracyMetric called before the first AddDataPoint, whose results need a score under each
 * name.
 */
using System;
using System.Collections.Generic;

namespace RecommenderSystem.EvaluationMetrics
{
    public class SignTest : SignificanceTest
    {
        /// <summary>
        /// m_aCountBetter[a][b] is the number of data points where a scored better than b, with
        /// ties adding 0.5 in both directions.
        /// </summary>
        protected Dictionary<string, Dictionary<string, double>> m_aCountBetter;
        public SignTest()
        {
            m_aCountBetter = new Dictionary<string, Dictionary<string, double>>();
        }

        public override void AddAlgorithm(string sName)
        {
            base.AddAlgorithm(sName);

            m_aCountBetter[sName] = new Dictionary<string, double>(); 
        }

        public override void AddDataPoint(Dictionary<string, double> dResults)
        {
            int i;


            int j;

            int nCompareResult = 0;  
            for (i = 0; i < m_lAlgorithms.Count - 1; ++i)
            {
                for (j = i + 1; j < m_lAlgorithms.Count; ++j)
                {

                    // Both directions of a pair are created together the first time the pair is
                    // compared.
                    if(!m_aCountBetter[m_lAlgorithms[i]].ContainsKey(m_lAlgorithms[j])) { m_aCountBetter[m_lAlgorithms[i]][m_lAlgorithms[j]] = 0; m_aCountBetter[m_lAlgorithms[j]][m_lAlgorithms[i]] = 0; }
                    

                    nCompareResult = m_pMetric.compareScores(dResults[m_lAlgorithms[i]], dResults[m_lAlgorithms[j]]);                     
                    if (nCompareResult > 0)
                    {
                        m_aCountBetter[m_lAlgorithms[i]][m_lAlgorithms[j]]++;
                    }
                    else if(nCompareResult < 0)
                    {
                        m_aCountBetter[m_lAlgorithms[j]][m_lAlgorithms[i]]++;
                    }
                    else 
                    { m_aCountBetter[m_lAlgorithms[i]][m_lAlgorithms[j]] += 0.5; 
                        m_aCountBetter[m_lAlgorithms[j]][m_lAlgorithms[i]] += 0.5; 
                    }
                }
            }
        }

        protected double computeSuccessProbability(int nA, int nB)
        {
            double log = 0.0;

            int i;

            // Log of C(nA + nB, nB) times 0.5 to the power nA + nB, which is the chance of exactly
            // nA wins in nA + nB fair coin flips. Working in logs keeps large counts from
            // overflowing; nA 2 and nB 1 give 3 × 1/8 = 0.375.
            for (i = nA + 1; i <= nA + nB; i++) log += Math.Log(i);
            for (i = 1; i <= nB; i++) log -= Math.Log(i);
            for (i = 0; i < (nA + nB); i++) log += Math.Log(0.5);
            return Math.Exp(log);
        }

        public double ComputePValue(int cWins, int cLosses)
        {
            double dResult = 0;
            // Sums the upper tail from cWins to all trials, so 2 wins and 1 loss give 0.375 +
            // 0.125 = 0.5.
            for (int i = cWins; i <= cWins + cLosses; ++i)
            {
                dResult += computeSuccessProbability(i, cWins + cLosses - i);
            }

            return dResult;
        }

        public override double GetPValue(ref string sBetter, ref string  sWorse)
        {
            int nGroupBSuccess, nGroupAFailure;
            string sTmp; 

            // The names are swapped through ref, so the caller learns which algorithm won more
            // often and the tail is always taken for the larger count.
            if(m_aCountBetter[sBetter][sWorse] < m_aCountBetter[sWorse][sBetter])
            {
                sTmp = sBetter; 
                sBetter = sWorse;
                sWorse = sTmp; 
            }
            // Casting drops half-wins from ties, so 3.5 wins count as 3.
            nGroupBSuccess = (int) m_aCountBetter[sBetter][sWorse]; nGroupAFailure = (int) m_aCountBetter[sWorse][sBetter]; 

            return ComputePValue(nGroupBSuccess, nGroupAFailure);
        }

        protected override string GetObservation(string sFirst, string sSecond)
        {
            return "wins(" + sFirst + ")=" + (int) m_aCountBetter[sFirst][sSecond] + ", wins(" + sSecond + ")=" +
                (int)m_aCountBetter[sSecond][sFirst]; 
        }
    }
}
