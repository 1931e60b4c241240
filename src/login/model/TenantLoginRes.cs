namespace RenlaDex.login.model
{
    /// <summary>
    /// 商户、员工登录的回复
    /// </summary>
    public class TenantLoginRes
    {
        public string OpenId { get; set; }

        public string DeviceCode { get; set; }

        /// <summary>
        /// 登录时间 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string LoginTime { get; set; }

        /// <summary>
        /// 权限代码，逗号分隔
        /// </summary>
        public string Permission { get; set; }
    }
}
