/*
 * Wraps a few order-state numbers in a class whose constructor is private, so the only instances
 * are the three static fields, and each converts back to its number through the explicit int cast.
 * The int constants serve code that compares raw state values, as CanFkZf does.
 */
namespace RenlaDex.sh.model
{
    /// <summary>
    /// 代收单状态：0已作废、1已开单待称重、2已称毛重、3已称重待付款、4已付款、5已核算。
    /// 用 (int) 取编号。
    /// </summary>
    public class ShStateEnum
    {
        public static readonly ShStateEnum Exception = new ShStateEnum(RejectedState);
        public static readonly ShStateEnum WaitWeigh = new ShStateEnum(WaitWeighState);
        /// <summary>
        /// WaitPay carries 3, so (int)ShStateEnum.WaitPay equals WeighedState.
        /// </summary>
        public static readonly ShStateEnum WaitPay = new ShStateEnum(WeighedState);

        public const int RejectedState = 0;
        public const int WaitWeighState = 1;
        public const int WeighedState = 3;
        public const int PaidState = 4;

        private readonly int _state;

        private ShStateEnum(int state)
        {
            _state = state;
        }

        public static explicit operator int(ShStateEnum stateEnum)
        {
            return stateEnum._state;
        }

        /// <summary>
        /// 只有已付款（4）的付款单可以作废
        /// </summary>
        public static bool CanFkZf(int state)
        {
            return state == PaidState;
        }
    }
}
