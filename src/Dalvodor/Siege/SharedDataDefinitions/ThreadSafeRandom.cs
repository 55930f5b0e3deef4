/*
 * Hands out a single static Random created when the type is first used; every GetRandom call
 * returns that same instance.
 */
using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ThreadSafeRandom
    {
        public ThreadSafeRandom()
        {

        }
        private static Random _global = new Random();

        public static Random GetRandom()
        {
            return _global;
        }
    }
}
