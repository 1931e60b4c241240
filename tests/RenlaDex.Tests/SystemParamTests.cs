/*
 * Checks that SystemParam and ParamCacheUtils write through to the mode -1 tables. It also checks
 * that the cache is keyed by table as well as by key.
 */
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.system.model;
using Xunit;

namespace RenlaDex.Tests
{
    [Collection("db")]
    public class SystemParamTests
    {
        [Fact]
        public void SetThenGetReadsBackTheStoredValueAlsoAfterTheCacheIsCleared()
        {
            // The second Set overwrites the first, both in the cache and in t_system_param.
            SystemParam.Set("login_time", "2024-03-04 14:05:09");
            SystemParam.Set("login_time", "2024-03-05 08:00:00");
            Assert.Equal("2024-03-05 08:00:00", SystemParam.Get("login_time"));
            Assert.Equal("2024-03-05 08:00:00", ParamCacheUtils.Get("login_time", "t_system_param"));

            // After Clear the value must come back from the table, and a key that was never set
            // reads as null.
            ParamCacheUtils.Clear();
            Assert.Equal("2024-03-05 08:00:00", SystemParam.Get("login_time"));
            Assert.Equal("2024-03-05 08:00:00", SqliteHelper.Instance.ExecuteScalar(-1, "select value from t_system_param where key = 'login_time'"));
            Assert.Null(SystemParam.Get("never_set"));
        }

        [Fact]
        public void ParamCacheReadsTheTableNamedAndKeepsWhatIsSet()
        {
            SqliteHelper.Instance.ExecuteNonQuery(-1, "insert or replace into t_tenant_config(key, value) values('PRODUCT_WEIGHT_UNIT', '2')");
            ParamCacheUtils.Clear();
            Assert.Equal("2", ParamCacheUtils.Get("PRODUCT_WEIGHT_UNIT", "t_tenant_config"));
            // The same key under another table is a separate entry and reads as null.
            Assert.Null(ParamCacheUtils.Get("PRODUCT_WEIGHT_UNIT", "t_system_param"));

            // Set changes what Get returns from the cache.
            ParamCacheUtils.Set("PRODUCT_WEIGHT_UNIT", "1", "t_tenant_config");
            Assert.Equal("1", ParamCacheUtils.Get("PRODUCT_WEIGHT_UNIT", "t_tenant_config"));
        }
    }
}
