using System;

namespace RenlaDex.common.utils
{
    /// <summary>
    /// 数值计算和格式化（四舍五入）
    /// </summary>
    public static class MathCalculateUtil
    {
        /// <summary>
        /// 四舍五入到 decimals 位小数
        /// </summary>
        public static double Round(double value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 四舍五入后的文本，不补零，如 1.2345、1.5
        /// </summary>
        public static string RoundAsString(double value, int decimals)
        {
            return Round(value, decimals).ToString();
        }

        /// <summary>
        /// 四舍五入后的文本，固定 decimals 位小数，如 12.50
        /// </summary>
        public static string RoundAsStringWithDecimalExactly(this double value, int decimals = 2)
        {
            return Round(value, decimals).ToString("F" + decimals);
        }

        /// <summary>
        /// 单价文本：至少两位小数，最多四位，如 1.50、1.255
        /// </summary>
        public static string ConvertToPriceString(double price)
        {
            return price.ToString("0.00##");
        }
    }
}
