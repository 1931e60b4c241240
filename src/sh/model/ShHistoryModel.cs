namespace RenlaDex.sh.model
{
    /// <summary>
    /// 修改历史的一行（代收、代购历史窗口共用）
    /// </summary>
    public class ShHistoryModel
    {
        /// <summary>
        /// 时间，如 "2020-03-01 09:08:28"
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// 操作员工号
        /// </summary>
        public string EmployeeCode { get; set; }

        /// <summary>
        /// 该次记录的内容，可多行
        /// </summary>
        public string Content { get; set; }
    }
}
