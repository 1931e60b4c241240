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
        /// Returns a copy taken under the lock, so a later refill or clear does not change
        /// what a caller reads.
        /// </summary>
        public static List<Sh> GetCachedShList()
        {
            lock (oLock)
            {
                return new List<Sh>(CachedShList);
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
