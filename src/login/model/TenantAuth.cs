namespace RenlaDex.login.model
{
    /// <summary>
    /// 登录请求体（验证码、账号密码、员工登录共用）；未设置的字段为 null，不发送
    /// </summary>
    public class TenantAuth
    {
        public string Username { get; set; }

        /// <summary>
        /// 商户密码（MD5）
        /// </summary>
        public string Password { get; set; }

        public string MobilePhone { get; set; }

        public string CaptchaId { get; set; }

        public string Captcha { get; set; }

        public string EmployeeCode { get; set; }

        /// <summary>
        /// 员工密码（MD5）
        /// </summary>
        public string EmployeePassword { get; set; }

        /// <summary>
        /// 设备号 "P@" + MAC
        /// </summary>
        public string Device { get; set; }
    }
}
