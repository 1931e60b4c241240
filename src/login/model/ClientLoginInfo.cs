namespace RenlaDex.login.model
{
    /// <summary>
    /// 扫码登录：二维码及其确认状态
    /// </summary>
    public class ClientLoginInfo
    {
        public string Ticket { get; set; }

        /// <summary>
        /// data URL，逗号后为 Base64 PNG
        /// </summary>
        public string ImageBase64 { get; set; }

        /// <summary>
        /// 9 账户已清空、1 已确认、2 已过期、3 等待扫码
        /// </summary>
        public int? LoginState { get; set; }

        public string EmployeeId { get; set; }

        public string Token { get; set; }

        public string LoginTime { get; set; }

        /// <summary>
        /// 7 代收、8 代购
        /// </summary>
        public int? TenantType { get; set; }

        public string Permission { get; set; }
    }
}
