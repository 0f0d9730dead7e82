/*
 * All callers share one Random instance; nextInt returns a value from 0 to iMax - 1.
 */
using System;

namespace RecommenderSystem.Infrastructure
{
    public class RandomGenerator
    {
        static Random rnd = new Random();
        public static double nextDouble() { return rnd.NextDouble(); }
        public static int nextInt(int iMax) { return rnd.Next(iMax); }
    }
}
