/*
 * Server record of one accounting run, shown in the HsWindow list and passed to printing. Money
 * and state fields are nullable, so values the server leaves out stay null.
 * TransportUnitFeeAsString turns the optional unit fee into display text. After a successful
 * submit, HsWindow attaches the pending documents to ShList and sets PrintState before it prints.
 */
using System;
using System.Collections.Generic;
using RenlaDex.common.utils;
using RenlaDex.sh.model;

namespace RenlaDex.sh.hs.model
{
    /// <summary>
    /// 代收核算单（服务端 JSON）
    /// </summary>
    public class ShHs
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
        /// 打印状态，见 SHPrintState.EnumState
        /// </summary>
        public int? PrintState { get; set; }

        public string VipName { get; set; }
        public string EmployeeName { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime? RejectedTime { get; set; }
        public string RejectedDesc { get; set; }

        /// <summary>
        /// 货款
        /// </summary>
        public double? ShPayMoney { get; set; }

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

        public List<Attachment> AttachmentUrls { get; set; }
        /// <summary>
        /// HsWindow.CalculateHs overwrites this with the whole pending list, Selected flags
        /// included, before printing.
        /// </summary>
        public List<Sh> ShList { get; set; }
        public List<ShHsProduct> ProductList { get; set; }
        public List<ShHsSz> SzList { get; set; }

        public string TransportUnitFeeAsString
        {
            // Yields an empty string rather than null when no fee is set, so bound text shows
            // nothing; otherwise MathCalculateUtil.ConvertToPriceString formats the value.
            get { return TransportUnitFee == null ? "" : MathCalculateUtil.ConvertToPriceString(TransportUnitFee.Value); }
        }
    }
}
