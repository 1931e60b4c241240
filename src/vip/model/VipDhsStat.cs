/*
 * Pairs a VipId with an integer Count, as plain data with no logic.
 */
namespace RenlaDex.vip.model
{
    /// <summary>
    /// 推送的会员待核算单数
    /// </summary>
    public class VipDhsStat
    {
        public string VipId { get; set; }
        public int Count { get; set; }
    }
}
