using System;
using System.Collections.Concurrent;
using System.Data.SQLite;

namespace RenlaDex.common.cache
{
    /// <summary>
    /// 公共库 key/value 参数表（t_system_param、t_tenant_config）的内存缓存。
    /// 未缓存的 key 第一次读取时从数据库加载；Set 只改缓存，保存到数据库由调用方负责。
    /// </summary>
    public static class ParamCacheUtils
    {
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Caches =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();

        public static string Get(string key, string table = "t_system_param")
        {
            var cache = Caches.GetOrAdd(table, t => new ConcurrentDictionary<string, string>());
            string value;
            if (cache.TryGetValue(key, out value))
            {
                return value;
            }

            var obj = SqliteHelper.Instance.ExecuteScalar(-1, "select value from " + table + " where key = @key",
                new SQLiteParameter("@key", key));
            value = obj == null || obj is DBNull ? null : Convert.ToString(obj);
            cache[key] = value;
            return value;
        }

        public static void Set(string key, string value, string table)
        {
            Caches.GetOrAdd(table, t => new ConcurrentDictionary<string, string>())[key] = value;
        }

        /// <summary>
        /// 清空缓存，之后的读取重新从数据库加载
        /// </summary>
        public static void Clear()
        {
            Caches.Clear();
        }
    }
}
