/*
 * Describes one shift as a ByTable-mapped row: each property's attribute names its t_shift column,
 * and Id is marked as the primary key.
 */
using System;
using RenlaDex.common.annotation;

namespace RenlaDex.shift.model
{
    /// <summary>
    /// 班次，对应 t_shift；上传时也是请求体
    /// </summary>
    [ByTable(Table = "t_shift")]
    public class Shift
    {
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        /// <summary>
        /// 上班时间
        /// </summary>
        [ByTable(Column = "on_duty_time")]
        public DateTime OnDutyTime { get; set; }

        /// <summary>
        /// 下班时间
        /// </summary>
        [ByTable(Column = "off_duty_time")]
        public DateTime OffDutyTime { get; set; }

        /// <summary>
        /// 员工ID
        /// </summary>
        [ByTable(Column = "created_user")]
        public string CreatedUser { get; set; }
    }
}
