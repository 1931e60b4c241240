using System;

namespace RenlaDex.main.model
{
    /// <summary>
    /// 公告
    /// </summary>
    public class Announcement
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        public DateTime CreatedTime { get; set; }
    }
}
