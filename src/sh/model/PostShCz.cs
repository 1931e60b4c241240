/*
 * Carries one weighing's weights, amount, price, deduction ratio, handling-fee unit price and
 * remarks under the same names as the matching Sh properties; nullable numbers stay null when not
 * set.
 */
namespace RenlaDex.sh.model
{
    /// <summary>
    /// 代收称重请求体。称毛重、称重用 CjUid 或 Uid=开单UID，修改称重用 Uid=称重UID。
    /// 数值可空，未设置的不发送。
    /// </summary>
    public class PostShCz
    {
        public string Uid { get; set; }
        public string CjUid { get; set; }
        public double? GrossWeight { get; set; }
        public double? TareWeight { get; set; }
        public double? Weight { get; set; }
        public double? Money { get; set; }
        public double? Price { get; set; }
        public double? WeightMinusRatio { get; set; }
        public double? HandingCostUnitFee { get; set; }
        public string CjDesc { get; set; }
        public string Description { get; set; }
    }
}
