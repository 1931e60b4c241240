/*
 * Carries one accounting record deserialized from the server, with its totals, carrier and
 * receiver details and attached lists. Two read-only properties format the weight and transport
 * fee for display, and HsWindow also fills GhList and PrintState on a returned record before
 * printing it.
 */
using System;
using System.Collections.Generic;
using RenlaDex.common.utils;
using RenlaDex.gh.model;
using RenlaDex.tenant.model;

namespace RenlaDex.gh.hs.model
{
    /// <summary>
    /// 代购核算单（服务端 JSON）
    /// </summary>
    public class GhHs
    {
        public string Id { get; set; }

        /// <summary>
        /// 核算单号
        /// </summary>
        public string HsCode { get; set; }

        public string BatchCode { get; set; }

        /// <summary>
        /// 状态，见 OrderStateEnum
        /// </summary>
        public int? State { get; set; }

        /// <summary>
        /// 1 合计代收、2 逐项代收
        /// </summary>
        public int? HsMode { get; set; }

        /// <summary>
        /// 打印状态，见 PrintStateConstants
        /// </summary>
        public int? PrintState { get; set; }

        public string VipName { get; set; }
        public string EmployeeName { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime? RejectedTime { get; set; }
        public string RejectedDesc { get; set; }

        /// <summary>
        /// 货物总重 kg
        /// </summary>
        public double? GhWeight { get; set; }

        /// <summary>
        /// 货款
        /// </summary>
        public double? GhMoney { get; set; }

        /// <summary>
        /// 代收金额
        /// </summary>
        public double? DsMoney { get; set; }

        /// <summary>
        /// 支出金额
        /// </summary>
        public double? SzMoney { get; set; }

        /// <summary>
        /// 核算金额
        /// </summary>
        public double? HsMoney { get; set; }

        public string CarNo { get; set; }
        public string CarPhone { get; set; }
        public string Receiver { get; set; }
        public string ReceiverPhone { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// 运输单价
        /// </summary>
        public double? TransportUnitFee { get; set; }

        /// <summary>
        /// The nested lists are left as deserialized; CalculateHs replaces GhList with its own
        /// record list before printing.
        /// </summary>
        public List<Attachment> AttachmentUrls { get; set; }
        public List<Gh> GhList { get; set; }
        public List<GhHsProduct> ProductList { get; set; }
        public List<GhHsSz> SzList { get; set; }

        /// <summary>
        /// 按商户重量单位显示的总重，如 "300斤" 或 "150kg"
        /// </summary>
        public string GhWeightByWeightUnit
        {
            get
            {
                // A null total weight is treated as 0, so the text becomes "0kg" or "0斤" rather
                // than empty.
                var weight = GhWeight.GetValueOrDefault();
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    // Weight is stored in kg and one kg is 2 斤: 75.5 kg gives "151斤" after
                    // rounding to 2 decimals.
                    return MathCalculateUtil.Round(weight * 2, 2) + "斤";
                }
                // The kg text uses the double's default formatting with no rounding.
                return weight + "kg";
            }
        }

        public string TransportUnitFeeAsString
        {
            // An unset fee shows as an empty string instead of a zero price.
            get { return TransportUnitFee == null ? "" : MathCalculateUtil.ConvertToPriceString(TransportUnitFee.Value); }
        }
    }
}
