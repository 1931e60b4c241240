using RenlaDex.sh.model;
using System.Collections.Generic;

namespace RenlaDex.sh.cache
{
    /// <summary>
    /// 收货完成缓存
    /// </summary>
    public class ShCache2
    {
        /// <summary>
        /// 缓存已完成的数据
        /// </summary>
        /// <param name="shs"></param>
        public static void CacheShList(List<Sh> shs)
        {
            // A null list leaves the current cache untouched; any other list replaces it
            // completely.
            lock (oLock)
            {
                if (shs != null)
                {
                    CachedShList.Clear();
                    foreach (Sh sh in shs)
                    {
                        // Entries with no CjUid or no State are dropped from the cache.
                        if (string.IsNullOrWhiteSpace(sh.CjUid) || !sh.State.HasValue)
                        {
                            continue;
                        }

                        CachedShList.Add(sh);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shared list itself, not a copy, so callers reading it after the lock is
        /// released can see concurrent Clear or Add.
        /// </summary>
        public static List<Sh> GetCachedShList()
        {
            lock (oLock)
            {
                return CachedShList;
            }                
        }

        public static void RemoveAll()
        {
            lock (oLock)
            {
                CachedShList.Clear();
            }
        }

        //收货完成缓存
        private static readonly List<Sh> CachedShList = new List<Sh>();

        private static readonly object oLock = new object();

    }
}
