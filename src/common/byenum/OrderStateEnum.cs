namespace RenlaDex.common.byenum
{
    /// <summary>
    /// 单据状态（核算单、结算单、支出单、会员收付款单），编号同 GhStateEnum
    /// </summary>
    public class OrderStateEnum
    {
        /// <summary>
        /// 已作废
        /// </summary>
        public static readonly OrderStateEnum Rejected = new OrderStateEnum(0);

        /// <summary>
        /// 已核算
        /// </summary>
        public static readonly OrderStateEnum Hs = new OrderStateEnum(5);

        /// <summary>
        /// 已结算
        /// </summary>
        public static readonly OrderStateEnum Js = new OrderStateEnum(6);

        private readonly int _code;

        private OrderStateEnum(int code)
        {
            _code = code;
        }

        public int Code
        {
            get { return _code; }
        }
    }
}
