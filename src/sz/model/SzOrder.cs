using System;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;

namespace RenlaDex.sz.model
{
    /// <summary>
    /// 支出单（服务端 JSON）
    /// </summary>
    public class SzOrder
    {
        public string Id { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string SzCode { get; set; }

        public string SzTypeName { get; set; }
        public string VipName { get; set; }
        public string EmployeeName { get; set; }

        /// <summary>
        /// 核算批次号，有值即已核算
        /// </summary>
        public string BatchCode { get; set; }

        /// <summary>
        /// 付款方式代码，见 PayModeEnum
        /// </summary>
        public string PayModes { get; set; }

        public double? PayMoney { get; set; }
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
        /// 金额，两位小数
        /// </summary>
        public string PayMoneyAsString
        {
            get { return MathCalculateUtil.RoundAsStringWithDecimalExactly(PayMoney ?? 0, 2); }
        }

        /// <summary>
        /// 付款方式名称，由 PayModes 得出
        /// </summary>
        public string ZFFS
        {
            get { return PayModeName.Of(PayModes); }
        }
    }
}
