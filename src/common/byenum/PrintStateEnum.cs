namespace RenlaDex.common.byenum
{
    /// <summary>
    /// 打印状态，编号同 SHPrintState.EnumState 与 PrintStateConstants
    /// </summary>
    public enum PrintStateEnum
    {
        /// <summary>
        /// 结算单
        /// </summary>
        Xj = 12
    }
}
