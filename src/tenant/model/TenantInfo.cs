/*
 * Holds a tenant's account and contact record mapped to t_tenant_info. The two pay-code URL
 * properties keep their own backing field. Their setters also fill the matching link column with
 * the last path segment of the URL. A few trailing properties carry no column attribute.
 */
using RenlaDex.common.annotation;

namespace RenlaDex.tenant.model
{
    [ByTable(Table = "t_tenant_info")]
    public class TenantInfo
    {
        [ByTable(Column = "tenant_id", PrimaryKey = true)]
        public long TenantId { get; set; }

        [ByTable(Column = "username")]
        public string Username { get; set; }

        [ByTable(Column = "tenant_name")]
        public string TenantName { get; set; }

        [ByTable(Column = "mobile_phone")]
        public string MobilePhone { get; set; }

        [ByTable(Column = "tel_phone")]
        public string TelPhone { get; set; }

        [ByTable(Column = "first_address")]
        public string FirstAddress { get; set; }

        [ByTable(Column = "second_address")]
        public string SecondAddress { get; set; }

        [ByTable(Column = "third_address")]
        public string ThirdAddress { get; set; }

        [ByTable(Column = "fourth_address")]
        public string FourthAddress { get; set; }

        [ByTable(Column = "address")]
        public string Address { get; set; }

        [ByTable(Column = "qq")]
        public string Qq { get; set; }

        [ByTable(Column = "email")]
        public string Email { get; set; }

        [ByTable(Column = "industry")]
        public string Industry { get; set; }

        [ByTable(Column = "personal_alipay_code_link")]
        public string PersonalAlipayCodeLink { get; set; }

        /// <summary>
        /// {baseimgurl}/personalpaycode/{personal_alipay_code_link}
        /// </summary>
        public string PersonalAlipayCodeLinkUrl
        {
            get
            {
                return _personalAlipayCodeLinkUrl;
            }
            set
            {
                _personalAlipayCodeLinkUrl = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Keeps only the text after the last "/", so "a/b/c.png" stores "c.png". A
                    // value with no slash gives index -1 + 1 = 0, which keeps the whole string. A
                    // blank value leaves the link column unchanged.
                    PersonalAlipayCodeLink = value.Substring(value.LastIndexOf("/") + 1);
                }
            }
        }

        private string _personalAlipayCodeLinkUrl;

        [ByTable(Column = "personal_wechat_code_link")]
        public string PersonalWechatCodeLink { get; set; }

        /// <summary>
        /// {baseimgurl}/personalpaycode/{personal_wechat_code_link}
        /// </summary>
        public string PersonalWechatCodeLinkUrl
        {
            get
            {
                return _personalWechatCodeLinkUrl;
            }
            set
            {
                _personalWechatCodeLinkUrl = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Same extraction as the Alipay setter: the last path segment, or the whole
                    // value when no "/" is present.
                    PersonalWechatCodeLink = value.Substring(value.LastIndexOf("/") + 1);
                }
            }
        }
        string _personalWechatCodeLinkUrl;

        [ByTable(Column = "last_login_time")]
        public System.DateTime? LastLoginTime { get; set; }

        [ByTable(Column = "open_id")]
        public string OpenId { get; set; }

        [ByTable(Column = "wxacode_url")]
        public string WxacodeUrl { get; set; }

        /// <summary>
        /// Device, Password, Referrer and Rt have no ByTable column attribute, unlike the mapped
        /// properties above.
        /// </summary>
        public string Device { get; set; }

        public string Password { get; set; }

        public string Referrer { get; set; }

        public byte? Rt { get; set; }
    }


}
