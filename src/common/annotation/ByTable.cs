using System;

namespace RenlaDex.common.annotation
{
    /// <summary>
    /// 数据表映射：类上标表名，属性上标列名；没有此特性的属性不读写数据库
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class ByTable : Attribute
    {
        /// <summary>
        /// 表名
        /// </summary>
        public string Table { get; set; }

        /// <summary>
        /// 列名
        /// </summary>
        public string Column { get; set; }

        /// <summary>
        /// 是否主键
        /// </summary>
        public bool PrimaryKey { get; set; }

        /// <summary>
        /// 插入时忽略
        /// </summary>
        public bool IgnoreAdd { get; set; }

        /// <summary>
        /// 更新时忽略
        /// </summary>
        public bool IgnoreUpdate { get; set; }
    }
}
