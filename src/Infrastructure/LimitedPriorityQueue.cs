/*
 * Keeps the keys with the highest priorities seen so far, up to a fixed capacity, in two parallel
 * unsorted arrays. add appends until the arrays are full. After that it replaces the current
 * lowest entry only when a strictly higher priority arrives. The cached minimum lets a rejected
 * add finish after one comparison. Enumeration yields keys in slot order, not in priority order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RecommenderSystem.Infrastructure
{
    public class LimitedPriorityQueue<K> : IEnumerable<K>
    {
        K[]                 m_aKeys;
        double[]            m_aPriorities;

        int                 m_cMaxElements;
        int                 m_cElements;

        /// <summary>
        /// Lowest priority currently stored; it is positive infinity while the queue is empty,
        /// which also makes a zero-capacity queue reject every add.
        /// </summary>
        double              m_dMinPriority;

        public LimitedPriorityQueue(int cMaxElements)
        {
            m_cMaxElements      = cMaxElements;
            m_aKeys             = new K[cMaxElements];
            m_aPriorities       = new double[m_cMaxElements];
            m_cElements         = 0;
            m_dMinPriority      = double.PositiveInfinity;
        }

        public void add(K key, double dPriority)
        {
            if (m_cElements < m_cMaxElements)
            {
                if (m_dMinPriority > dPriority) m_dMinPriority = dPriority;
                m_aPriorities[m_cElements] = dPriority;
                m_aKeys[m_cElements] = key;
                m_cElements++;
                return;
            }

            // A priority equal to the minimum is rejected, so earlier keys win over later keys
            // with the same priority.
            if (m_dMinPriority < dPriority)
            {
                bool bFound = false;
                double dEvicted = m_dMinPriority;
                m_dMinPriority = double.PositiveInfinity;

                // A single pass overwrites the first slot holding the evicted minimum and
                // recomputes the minimum, including the new priority.
                for (int i = 0; i < m_cElements; i++)
                {
                    if (!bFound && (m_aPriorities[i] == dEvicted))
                    {
                        m_aPriorities[i] = dPriority;
                        m_aKeys[i] = key;
                        bFound = true;
                    }
                    if (m_dMinPriority > m_aPriorities[i]) m_dMinPriority = m_aPriorities[i];
                }
            }
        }

        public double this[K key]
        {
            get
            {
                for (int i = 0; i < m_cElements; i++)
                {
                    if (m_aKeys[i].Equals(key)) return m_aPriorities[i];
                }
                // An absent key reads as 0.0, which cannot be told apart from a stored priority of
                // 0.0.
                return 0.0;
            }
        }

        public override string ToString()
        {
            string sRet = "";
            // Walks the whole array, so unused slots show up as default values.
            foreach (K k in m_aKeys)
                sRet += k + ",";

            return sRet;
        }


        public IEnumerator<K> GetEnumerator()
        {
            for (int idx = 0; idx < m_cElements; idx++)
            {
                yield return m_aKeys[idx];
            }
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            for (int idx = 0; idx < m_cElements; idx++)
            {
                yield return m_aKeys[idx];
            }
        }

        public void Normalize()
        {

            // Priorities 3 and 5 become 0.2 and 2.2; on an empty queue the minimum stays infinite
            // and nothing changes.
            double dMinPriority = double.PositiveInfinity;
            foreach (double d in m_aPriorities.Take(m_cElements))
            {
                if (d < dMinPriority) dMinPriority = d;
            }
            // shift the entries so that the smallest priority becomes 0.2
            for (int i = 0; i < m_cElements; i++)
            {
                m_aPriorities[i] += 0.2 - dMinPriority;
            }



        }
    }
}
