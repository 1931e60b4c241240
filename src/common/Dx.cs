/*
 * Turns a money amount into Chinese uppercase text. MoneyToUpper parses the amount, rounds it to
 * whole fen, splits off yuan, jiao and fen, and passes the yuan to IntegerToUpper. IntegerToUpper
 * reads the number in four-digit groups with 万 and 亿 units.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RenlaDex.common
{
    /// <summary>
    /// 金额大写
    /// </summary>
    public static class Dx
    {
        private static readonly string[] Digits = { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
        private static readonly string[] PlaceUnits = { "", "拾", "佰", "仟" };
        private static readonly string[] GroupUnits = { "", "万", "亿", "万亿" };

        /// <summary>
        /// 金额转中文大写，按分四舍五入，如 1001.5 → 壹仟零壹元伍角整，-3 → 负叁元整；不是数字时返回空串
        /// </summary>
        public static string MoneyToUpper(string money)
        {
            decimal value;
            // Float allows surrounding spaces, a sign, a decimal point and an exponent in the
            // current culture's format, but no group separators, so "1,000" gives an empty string.
            if (!decimal.TryParse(money, NumberStyles.Float, CultureInfo.CurrentCulture, out value)) return "";
            // Rounding is done on the absolute value, so -0.005 becomes 1 fen. A value that rounds
            // to 0 fen, such as -0.004, returns 零元整 without 负.
            long fen = (long)Math.Round(Math.Abs(value) * 100, MidpointRounding.AwayFromZero);
            if (fen == 0) return "零元整";

            long yuan = fen / 100;
            int jiao = (int)(fen / 10 % 10);
            int f = (int)(fen % 10);
            var sb = new StringBuilder();
            if (value < 0) sb.Append("负");
            if (yuan > 0)
            {
                sb.Append(IntegerToUpper(yuan)).Append("元");
            }

            if (jiao == 0 && f == 0)
            {
                sb.Append("整");
                return sb.ToString();
            }

            if (jiao > 0)
            {
                sb.Append(Digits[jiao]).Append("角");
            }
            else if (yuan > 0)
            {
                sb.Append("零");
            }

            if (f > 0)
            {
                sb.Append(Digits[f]).Append("分");
            }
            else
            {
                sb.Append("整");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 正整数转大写，四位一节（万、亿），中间的零只读一个
        /// </summary>
        private static string IntegerToUpper(long number)
        {
            // Splits the number into four-digit groups starting from the lowest, so 10001 becomes
            // [1, 1] and reads 壹万零壹.
            var groups = new List<int>();
            while (number > 0)
            {
                groups.Add((int)(number % 10000));
                number /= 10000;
            }

            var sb = new StringBuilder();
            for (int g = groups.Count - 1; g >= 0; g--)
            {
                int group = groups[g];
                if (group == 0) continue;
                // 前面已有数字，而本节不足四位（千位为 0），或中间隔着全零的节，都要读一个零
                if (sb.Length > 0 && (group < 1000 || groups[g + 1] == 0))
                {
                    sb.Append("零");
                }

                bool pendingZero = false;
                bool started = false;
                for (int p = 3; p >= 0; p--)
                {
                    int d = group / (int)Math.Pow(10, p) % 10;
                    if (d == 0)
                    {
                        // A zero only becomes pending after a nonzero digit in this group, and
                        // trailing zeros are never written, so 1001 gives 壹仟零壹 and 100 gives 壹佰.
                        pendingZero = started;
                        continue;
                    }
                    if (pendingZero) sb.Append("零");
                    sb.Append(Digits[d]).Append(PlaceUnits[p]);
                    pendingZero = false;
                    started = true;
                }
                sb.Append(GroupUnits[g]);
            }
            return sb.ToString();
        }
    }
}
