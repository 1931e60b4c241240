/*
 * Request body that HsWindow.CalculateHs fills from its summary: the customer, the mode, optional
 * carrier, receiver and fee texts, the CzUid of each selected document in ShIds, every listed
 * income/expense id in SzList, and per-product unit fees in mode 2 only.
 */
using System.Collections.Generic;

namespace RenlaDex.sh.hs.model
{
    /// <summary>
    /// 代收核算请求体；作废核算时只填 Id 和 Description。
    /// 数值可空，未设置的不发送。
    /// </summary>
    public class PostHs
    {
        public string Id { get; set; }
        public string VipId { get; set; }

        /// <summary>
        /// 1 合计代收、2 逐项代收
        /// </summary>
        public int? HsMode { get; set; }

        /// <summary>
        /// CalculateHs sets this only in mode 1.
        /// </summary>
        public double? DsMoney { get; set; }
        public double? SzMoney { get; set; }
        public double? HsMoney { get; set; }
        public string CarNo { get; set; }
        public string CarPhone { get; set; }
        public string Description { get; set; }
        public string Receiver { get; set; }
        public string ReceiverPhone { get; set; }
        public double? TransportUnitFee { get; set; }

        /// <summary>
        /// 参与核算的代收单ID
        /// </summary>
        public List<string> ShIds { get; set; }

        public List<PostHsProduct> ProductList { get; set; }
        public List<PostHsSz> SzList { get; set; }
    }
}
