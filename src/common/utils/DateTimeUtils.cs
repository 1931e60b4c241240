using System;

namespace RenlaDex.common.utils
{
    /// <summary>
    /// 时间工具
    /// </summary>
    public static class DateTimeUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 时间转为毫秒时间戳（1970-01-01 起，本地时间按本机时区换算；更早的时间为负数）
        /// </summary>
        public static long ConvertDateTimeToInt(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
        }
    }
}
