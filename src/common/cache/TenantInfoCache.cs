using RenlaDex.employee.model;
using RenlaDex.tenant.model;

namespace RenlaDex.common.cache
{
    /// <summary>
    /// 当前租户和登录职员
    /// </summary>
    public static class TenantInfoCache
    {
        private static readonly object Lock = new object();
        private static TenantInfo _tenantInfo;

        /// <summary>
        /// 租户信息：为空时从公共库 t_tenant_info 加载，还没有租户登录过时为 null
        /// </summary>
        public static TenantInfo TenantInfo
        {
            get
            {
                lock (Lock)
                {
                    if (_tenantInfo == null)
                    {
                        var list = SqliteHelper.Instance.Query<TenantInfo>(-1, "select * from t_tenant_info");
                        if (list.Count > 0)
                        {
                            _tenantInfo = list[0];
                        }
                    }
                    return _tenantInfo;
                }
            }
            set
            {
                lock (Lock)
                {
                    _tenantInfo = value;
                }
            }
        }

        /// <summary>
        /// 当前登录职员
        /// </summary>
        public static Employee Employee { get; set; }
    }
}
