/*
 * Regex checks for phone numbers, digit and letter strings, and account names, all returning false
 * for null. Also a filter that reduces free text to a decimal-number string.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace RenlaDex.common
{
    /// <summary>
    /// 输入校验
    /// </summary>
    public static class InputCheck
    {
        /// <summary>
        /// 手机号：1 开头的 11 位数字
        /// </summary>
        public static bool MobilePhoneCheck(string text)
        {
            return text != null && Regex.IsMatch(text, "^1[0-9]{10}$");
        }

        /// <summary>
        /// 只有数字和字母
        /// </summary>
        public static bool NatureNumberAndLetterCheck(string text)
        {
            // The ranges are ASCII only, so full-width digits or letters fail. Empty text also
            // fails, because + needs at least one character.
            return text != null && Regex.IsMatch(text, "^[0-9A-Za-z]+$");
        }

        /// <summary>
        /// 只有数字
        /// </summary>
        public static bool NatureNumberCheck(string text)
        {
            return text != null && Regex.IsMatch(text, "^[0-9]+$");
        }

        /// <summary>
        /// 账号：字母开头，后面是字母或数字
        /// </summary>
        public static bool UserNameCheck(string text)
        {
            return text != null && Regex.IsMatch(text, "^[A-Za-z][0-9A-Za-z]*$");
        }

        /// <summary>
        /// 把输入整理成数字文本：只留数字和第一个小数点，小数点开头时前面补 0；
        /// 结果为空或可用 Convert.ToDouble 转换（输入中的 "5." 保留）
        /// </summary>
        public static string MakeDoubleValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            // The extra capacity leaves room for the 0 added before a leading point.
            var sb = new StringBuilder(value.Length + 1);
            var hasPoint = false;
            // Any other character is dropped, including a minus sign, spaces and any later point.
            // For example, "a1.2.3" gives "1.23" and ".5" gives "0.5".
            foreach (var c in value)
            {
                if (c >= '0' && c <= '9')
                {
                    sb.Append(c);
                }
                else if (c == '.' && !hasPoint)
                {
                    if (sb.Length == 0) sb.Append('0');
                    sb.Append(c);
                    hasPoint = true;
                }
            }
            return sb.ToString();
        }
    }
}
