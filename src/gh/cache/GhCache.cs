/*
 * Keeps one process-wide Gh list that callers replace, clear or read under one shared lock.
 */
using RenlaDex.gh.model;
using System.Collections.Generic;

namespace RenlaDex.gh.cache
{
    public class GhCache
    {
        private static List<Gh> _cachedDczs = new List<Gh>();
        private static readonly object oLock = new object();

        public static void CacheDczs(List<Gh> ghs)
        {
            lock (oLock)
            {
                // A null argument leaves the previously cached list in place.
                if (ghs != null) { 
                    // Stores the caller's list itself, not a copy, so RemoveAll later empties that
                    // same list.
                    _cachedDczs = ghs;
                }
            }
        }

        public static void RemoveAll()
        {
            lock (oLock)
            {
                _cachedDczs.Clear();
            }
        }

        public static List<Gh> GetCachedDczs()
        {
            lock (oLock)
            {
                // Returns the live list; the lock covers only this read, not the caller's later
                // use.
                return _cachedDczs;
            }
        }
    }
}
