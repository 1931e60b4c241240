/*
 * Reads and writes key/value settings for t_system_param. Reads come from ParamCacheUtils, and Set
 * updates that cache and then writes the row to SQLite with InsertOrUpdate. The URL getters build
 * on Get and fall back to the url element of config.xml in the program directory when a key is
 * blank. GetUpgradeUrl appends a fixed path to that fallback.
 */
using System;
using System.Xml.Linq;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.annotation;
using RenlaDex.common.cache;

namespace RenlaDex.system.model
{
    /// <summary>
    /// 系统参数，对应公共库 t_system_param；读取走 ParamCacheUtils 缓存，写入同时保存到数据库
    /// </summary>
    [ByTable(Table = "t_system_param")]
    public class SystemParam
    {
        private const string TableName = "t_system_param";

        public SystemParam()
        {
        }

        public SystemParam(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [ByTable(Column = "key", PrimaryKey = true)]
        public string Key { get; set; }

        [ByTable(Column = "value")]
        public string Value { get; set; }

        public static string Get(string key)
        {
            return ParamCacheUtils.Get(key, TableName);
        }

        public static void Set(string key, string value)
        {
            ParamCacheUtils.Set(key, value, TableName);
            SqliteHelper.Instance.InsertOrUpdate(-1, new SystemParam(key, value));
        }

        /// <summary>
        /// 最近一次登录模式：1 代收，其他（包括未设置）为 2 代购
        /// </summary>
        public static int GetLoginMode()
        {
            // Only the exact string "1" selects ShMode; null, empty, "2" or any other text give
            // GhMode.
            return Get("last_login_mode") == "1" ? Constants.ShMode : Constants.GhMode;
        }

        /// <summary>
        /// 业务服务地址（不含 /api）
        /// </summary>
        public static string GetUrl()
        {
            return GetOrConfigUrl("url");
        }

        /// <summary>
        /// 公共服务地址（扫码登录）
        /// </summary>
        public static string GetCommonUrl()
        {
            return GetOrConfigUrl("common_url");
        }

        /// <summary>
        /// 代收服务地址
        /// </summary>
        public static string GetShUrl()
        {
            return GetOrConfigUrl("sh_url");
        }

        /// <summary>
        /// 代购服务地址
        /// </summary>
        public static string GetGhUrl()
        {
            return GetOrConfigUrl("gh_url");
        }

        /// <summary>
        /// 升级信息地址（完整地址）
        /// </summary>
        public static string GetUpgradeUrl()
        {
            var url = Get("upgrade_url");
            if (string.IsNullOrWhiteSpace(url))
            {
                // If upgrade_url is blank and config.xml gives X, the result is X followed by
                // "/api/platform/upgrade"; if config.xml also gives nothing, only the path itself
                // is returned.
                url = GetConfigUrl() + "/api/platform/upgrade";
            }
            return url;
        }

        /// <summary>
        /// 参数没有值时取 config.xml 的 url：租户登录会清空 t_system_param
        /// </summary>
        private static string GetOrConfigUrl(string key)
        {
            var url = Get(key);
            // IsNullOrWhiteSpace treats a missing, empty or blank-only parameter alike, so each of
            // them falls through to config.xml, which may itself return an empty string.
            if (string.IsNullOrWhiteSpace(url))
            {
                url = GetConfigUrl();
            }
            return url;
        }

        /// <summary>
        /// 程序目录下 config.xml 的 url
        /// </summary>
        private static string GetConfigUrl()
        {
            try
            {
                // The file is read from disk on every call; nothing is cached here.
                var document = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "config.xml");
                // A missing root, a missing url element, or a load or parse error all end in an
                // empty string, and only the errors are logged.
                var urlElement = document.Root == null ? null : document.Root.Element("url");
                if (urlElement != null)
                {
                    return urlElement.Value.Trim();
                }
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
            return "";
        }
    }
}
