namespace RenlaDex.employee.model
{
    /// <summary>
    /// 员工所属终端，数值即 SqliteHelper 的库模式
    /// </summary>
    public enum EmployeeManagerTerminalType
    {
        /// <summary>
        /// 代收
        /// </summary>
        Sh = 1,

        /// <summary>
        /// 代购
        /// </summary>
        Gh = 2
    }
}
