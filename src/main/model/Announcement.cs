using System;

namespace RenlaDex.main.model
{
    /// <summary>
    /// 公告
    /// </summary>
    public class Announcement
    {
        /// <summary>
        /// 发布时间
        /// </summary>
        public DateTime CreatedTime { get; set; }
    }
}
