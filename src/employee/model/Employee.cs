using RenlaDex.common.annotation;

namespace RenlaDex.employee.model
{
    /// <summary>
    /// 员工，对应 t_employee；服务端同步、推送和登录回复也用它。
    /// DelFlag、MqttOpt、IsShMode 没有列，不进数据库。
    /// </summary>
    [ByTable(Table = "t_employee")]
    public class Employee
    {
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        [ByTable(Column = "employee_code")]
        public string EmployeeCode { get; set; }

        [ByTable(Column = "employee_name")]
        public string EmployeeName { get; set; }

        /// <summary>
        /// MD5 后的密码
        /// </summary>
        [ByTable(Column = "password")]
        public string Password { get; set; }

        [ByTable(Column = "mobile_phone")]
        public string MobilePhone { get; set; }

        /// <summary>
        /// 权限代码，逗号分隔
        /// </summary>
        [ByTable(Column = "permission")]
        public string Permission { get; set; }

        /// <summary>
        /// 1 启用
        /// </summary>
        [ByTable(Column = "enable_flag")]
        public int? EnableFlag { get; set; }

        /// <summary>
        /// 1 服务端已删除
        /// </summary>
        public int? DelFlag { get; set; }

        /// <summary>
        /// 推送操作：1 新增 2 修改 3 删除 0 仅通知
        /// </summary>
        public int MqttOpt { get; set; }

        /// <summary>
        /// 推送来自代收（-shb）主题
        /// </summary>
        public bool IsShMode { get; set; }
    }
}
