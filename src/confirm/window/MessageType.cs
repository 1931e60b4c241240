namespace RenlaDex.confirm.window
{
    /// <summary>
    /// 提示框类型
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// 提示
        /// </summary>
        Info,

        /// <summary>
        /// 成功
        /// </summary>
        Success,

        /// <summary>
        /// 错误
        /// </summary>
        Error,

        /// <summary>
        /// 选择（带确认和取消按钮）
        /// </summary>
        Choice
    }
}
