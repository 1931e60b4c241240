using RenlaDex.common.annotation;

namespace RenlaDex.sz.model
{
    /// <summary>
    /// 收支类型，对应 t_sz_type。DelFlag、MqttOpt 没有列。
    /// </summary>
    [ByTable(Table = "t_sz_type")]
    public class SzType
    {
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        [ByTable(Column = "sz_type_code")]
        public string SzTypeCode { get; set; }

        [ByTable(Column = "sz_type_name")]
        public string SzTypeName { get; set; }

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
    }
}
