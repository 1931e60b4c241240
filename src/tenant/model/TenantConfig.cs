/*
 * Reads and writes tenant key/value settings through a local parameter cache for table
 * "t_tenant_config". Get is the general path: it tries the cache, then asks the platform over HTTP
 * and stores any value it gets back through Set. GetHandingCostUnitFeeSh builds on Get and returns
 * empty when no positive fee is set. The weight-unit lookup has its own chain: cache, then the
 * local SQLite table, then the server. Every value travels as a string.
 */
using RenlaDex.common;
using RenlaDex.common.annotation;
using RenlaDex.common.cache;
using RenlaDex.result;

namespace RenlaDex.tenant.model
{
    /// <summary>
    /// Rows map to t_tenant_config, with Key as the primary-key column and Value holding the
    /// setting text.
    /// </summary>
    [ByTable(Table = "t_tenant_config")]
    public class TenantConfig
    {
        /// <summary>
        /// 是否导出会员信息到产品对接表
        /// </summary>
        public const string ExportVipInfo = "EXPORT_VIP_INFO";

        /// <summary>
        /// 会员消费记录退款给会员余额
        /// </summary>
        public const string AllowRefundToVip = "ALLOW_REFUND_TO_VIP";

        /// <summary>
        /// 产品重量单位 1-斤 2-公斤。默认0。数据存在本地，请勿使用
        /// </summary>
        private const string ProductWeightUnit = "PRODUCT_WEIGHT_UNIT";

        /// <summary>
        /// 是否产生处理费
        /// </summary>
        public const string AllowHandingCostSh = "ALLOW_HANDING_COST_SH";

        /// <summary>
        /// 处理单价 当ALLOW_HANDING_COST为1时有数据
        /// </summary>
        public const string HandingCostUnitFeeSh = "HANDING_COST_UNIT_FEE_SH";

        [ByTable(Column = "key", PrimaryKey = true)]
        public string Key { get; set; }

        [ByTable(Column = "value")]
        public string Value { get; set; }

        /// <summary>
        /// 公斤
        /// </summary>
        public const string WeightUnitGj = "2";

        /// <summary>
        /// 斤
        /// </summary>
        public const string WeightUnitSj = "1";

        /// <summary>
        /// 是否允许所有你是否登录平台
        /// </summary>
        /// <returns></returns>
        public static bool AllowEmployeeLogin()
        {
            // Returns true on every call and reads no setting.
            return true;
        }

        /// <summary>
        /// 获取加工费单位
        /// </summary>
        public static string GetHandingCostUnitFeeSh()
        {
            var unitFee = TenantConfig.Get(TenantConfig.HandingCostUnitFeeSh);
            if (string.IsNullOrWhiteSpace(unitFee) || System.Convert.ToDouble(unitFee) <= 0)
            {
                // 不需要加工费
                return "";
            }
            return unitFee;
        }

        public static string GetProductWeightUnitDesc()
        {
            var unit = GetProductWeightUnit();
            // Maps "1" to 斤 and "2" to 公斤. Any other value, including "0" or empty, gives "".
            if (unit == TenantConfig.WeightUnitSj) return "斤";
            if (unit == TenantConfig.WeightUnitGj) return "公斤";
            return "";
        }

        public static string GetProductWeightUnit()
        {
            var unit = ParamCacheUtils.Get(ProductWeightUnit, "t_tenant_config");
            // Both blank and "0" count as unset, so the default 0 triggers the database and server
            // lookups.
            if (string.IsNullOrWhiteSpace(unit) || unit == "0")
            {
                // 历史版本可能就没缓存到本地，本地查数据库
                // 查不到就查服务端数据库
                var dbUnit = System.Convert.ToString(SqliteHelper.Instance.ExecuteScalar(-1, "select value from t_tenant_config where key = 'PRODUCT_WEIGHT_UNIT'"));
                if (string.IsNullOrWhiteSpace(dbUnit) || dbUnit == "0")
                {
                    var result = ByHttpClient.Get<string>("/platform/tenant/config/" + ProductWeightUnit, null, false);
                    // If the server call fails, unit keeps the cached value (null, blank or "0"),
                    // is returned as is, and is not cached.
                    if (result.Code == "1")
                    {
                        unit = result.Data;
                        TenantConfig.Set(ProductWeightUnit, unit);
                    }
                }
                else
                {
                    unit = dbUnit;
                    // Caching the local database value lets the next call return straight from the
                    // cache.
                    TenantConfig.Set(ProductWeightUnit, unit);
                }
            }
            return unit;
        }

        public static string Get(string key)
        {
            var val = ParamCacheUtils.Get(key, "t_tenant_config");
            // Whitespace counts as missing. If the server call fails or returns null Data, the
            // blank or null value is returned and nothing is cached.
            if (string.IsNullOrWhiteSpace(val))
            {
                var result = ByHttpClient.Get<string>("/platform/tenant/config/" + key, null, true);
                if (result.Code == "1" && result.Data != null)
                {
                    val = result.Data;
                    TenantConfig.Set(key, val);
                }
            }
            return val;
        }

        public static void Set(string key, string value)
        {
            ParamCacheUtils.Set(key, value, "t_tenant_config");
        }
    }

    public class TenantConfigBe
    {
        /// <summary>
        /// 同TenantConfig类key
        /// </summary>
        public string Name { get; set; }

        public string Val { get; set; }
    }
}
