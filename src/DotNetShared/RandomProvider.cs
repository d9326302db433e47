/*
 * Hands each thread its own System.Random, since one Random shared between threads is not safe.
 * Each is seeded from a new Guid so threads started together do not repeat the same numbers.
 */
using System;

namespace ZenriVel.DotNetShared
{
    public static class RandomProvider
    {
        [ThreadStatic]
        private static Random threadRandom;

        public static Random GetThreadRandom()
        {
            if (threadRandom == null)
            {
                threadRandom = new Random(Guid.NewGuid().GetHashCode());
            }
            return threadRandom;
        }
    }
}
