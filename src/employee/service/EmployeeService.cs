/*
 * Reads employees from the local SQLite table t_employee through SqliteHelper.Instance. The two
 * single-record lookups query the database chosen by Constants.AutoMode, while the login list
 * takes the mode from its caller.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using RenlaDex.common;
using RenlaDex.employee.model;

namespace RenlaDex.employee.service
{
    /// <summary>
    /// 本地员工表 t_employee 的查询
    /// </summary>
    public static class EmployeeService
    {
        /// <summary>
        /// 按 ID 查当前模式库里的员工，没有时返回 null
        /// </summary>
        public static Employee SelectById(string id)
        {
            var list = SqliteHelper.Instance.Query<Employee>(Constants.AutoMode, "select * from t_employee where id = @id", new SQLiteParameter("@id", id));
            // When several rows match, the first returned row is used; no match gives null rather
            // than an exception.
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// 按工号查当前模式库里的员工，没有时返回 null
        /// </summary>
        public static Employee SelectEmployeeByCode(string code)
        {
            // Same shape as SelectById: parameterized on the code, and the first row wins when
            // more than one matches.
            var list = SqliteHelper.Instance.Query<Employee>(Constants.AutoMode, "select * from t_employee where employee_code = @code", new SQLiteParameter("@code", code));
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// 登录框的员工列表：指定模式库里的全部员工，按工号排序；启用与否由调用方筛选
        /// </summary>
        public static List<Employee> SelectAllEmployeeForLogin(int mode)
        {
            // Returns every row whether enabled or not, so an empty table yields an empty list.
            return SqliteHelper.Instance.Query<Employee>(mode, "select * from t_employee order by employee_code asc");
        }
    }
}
