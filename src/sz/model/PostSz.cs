namespace RenlaDex.sz.model
{
    /// <summary>
    /// 支出单的请求体：新增（POST）与作废（DELETE，只带 Id、Description）
    /// </summary>
    public class PostSz
    {
        public string Id { get; set; }

        /// <summary>
        /// 客户ID，可为空
        /// </summary>
        public string VipId { get; set; }

        /// <summary>
        /// 收支类型ID
        /// </summary>
        public string SzTypeId { get; set; }

        /// <summary>
        /// 付款方式代码，见 PayModeEnum
        /// </summary>
        public string PayModes { get; set; }

        public double? PayMoney { get; set; }
        public string Description { get; set; }
    }
}
