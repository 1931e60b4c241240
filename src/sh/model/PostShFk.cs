namespace RenlaDex.sh.model
{
    /// <summary>
    /// 代收付款请求体；作废付款时只填 Id 和 Description
    /// </summary>
    public class PostShFk
    {
        public string Id { get; set; }
        public string CzUid { get; set; }
        public double? PayMoney { get; set; }
        public double? PayDiscountMoney { get; set; }

        /// <summary>
        /// 付款方式代码，见 PayModeEnum
        /// </summary>
        public string PayModes { get; set; }

        public string Description { get; set; }
    }
}
