using System;
using RenlaDex.common.byenum;

namespace RenlaDex.vip.model
{
    /// <summary>
    /// 会员收付款单：结算、预付、退款（服务端 JSON）
    /// </summary>
    public class VipPay
    {
        public string Id { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string PayCode { get; set; }

        /// <summary>
        /// 单据类型代码，见 DocumentTypeEnum
        /// </summary>
        public string DocumentType { get; set; }

        public string VipId { get; set; }
        public string VipName { get; set; }
        public string VipMobilePhone { get; set; }
        public string EmployeeName { get; set; }

        /// <summary>
        /// 付款方式代码，见 PayModeEnum
        /// </summary>
        public string PayModes { get; set; }

        public double? PayMoney { get; set; }
        public double? PayDiscountMoney { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// 状态，见 OrderStateEnum
        /// </summary>
        public int? State { get; set; }

        /// <summary>
        /// 打印状态，见 SHPrintState.EnumState
        /// </summary>
        public int? PrintState { get; set; }

        /// <summary>
        /// 录入时间
        /// </summary>
        public DateTime? RecordedTime { get; set; }

        public DateTime? CreatedTime { get; set; }
        public DateTime? RejectedTime { get; set; }
        public string RejectedDesc { get; set; }

        /// <summary>
        /// 付款方式名称，由 PayModes 得出
        /// </summary>
        public string ZFFS
        {
            get { return PayModeName.Of(PayModes); }
        }
    }
}
