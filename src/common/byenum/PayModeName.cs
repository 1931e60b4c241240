using System;

namespace RenlaDex.common.byenum
{
    /// <summary>
    /// 付款方式名称（代购、代收、支出、会员收付款单据共用）
    /// </summary>
    public static class PayModeName
    {
        /// <summary>
        /// 由付款方式代码得出名称
        /// </summary>
        public static string Of(string payModes)
        {
            // An unknown code gives null instead of an exception.
            try
            {
                if (payModes != null) return PayModeEnum.FromCode(payModes).Name;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
