using System.Security.Cryptography;
using System.Text;

namespace RenlaDex.common.utils
{
    /// <summary>
    /// MD5 工具
    /// </summary>
    public static class Md5Utils
    {
        /// <summary>
        /// UTF-8 文本的 MD5，32 位小写十六进制
        /// </summary>
        public static string Md5Encrypt(string text)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var sb = new StringBuilder(32);
                foreach (var b in bytes)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
