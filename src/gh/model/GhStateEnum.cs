/*
 * Models states as a closed set of singleton instances, each pairing a numeric code with a
 * description, plus int constants for switch matching and raw comparisons. GetState maps a stored
 * code back to its instance, and the Can* predicates check a raw code directly to decide which
 * operations it allows.
 */
namespace RenlaDex.gh.model
{
    /// <summary>
    /// 状态,0已作废、1已开单待称重(未支付)、3已称重(未支付)、4已称重(已支付)、5已核算、9已修改
    /// </summary>
    public class GhStateEnum
    {
        public static readonly GhStateEnum WaitWeigh = new GhStateEnum(1, "待称重");
        public static readonly GhStateEnum Weighted = new GhStateEnum(3, "已称重");
        public static readonly GhStateEnum Paid = new GhStateEnum(4, "已称重");
        public static readonly GhStateEnum Hs = new GhStateEnum(5, "已核算");
        public static readonly GhStateEnum Modified = new GhStateEnum(9, "已修改");
        public static readonly GhStateEnum Rejected = new GhStateEnum(0, "已作废");
        public const string ParamDcz = "Dcz";

        public const int WaitWeighState = 1;
        public const int WeighedState = 3;
        public const int PaidState = 4;
        public const int HsState = 5;
        public const int JqState = 6;
        public const int ModifiedState = 9;
        public const int RejectedState = 0;
        private readonly int _state;
        private readonly string _desc;

        /// <summary>
        /// Private, so callers cannot create instances beyond the static fields above.
        /// </summary>
        private GhStateEnum(int state, string desc)
        {
            _state = state;
            _desc = desc;
        }

        public int State()
        {
            return _state;
        }

        public string Desc()
        {
            return _desc;
        }

        public static GhStateEnum GetState(int state)
        {
            switch (state)
            {
                case WaitWeighState:
                    return WaitWeigh;
                case WeighedState:
                    return Weighted;
                case PaidState:
                    return Paid;
                case HsState:
                    return Hs;
                case ModifiedState:
                    return Modified;
                case RejectedState:
                    return Rejected;
                // Codes with no instance, such as JqState's 6 or any unknown value, return null,
                // so callers must check the result before calling State or Desc.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Takes the raw code rather than an instance, so stored values need no GetState lookup;
        /// true only for 1 and 3.
        /// </summary>
        public static bool CanEdit(int state)
        {
            return state == WaitWeighState || state == WeighedState;
        }

        /// <summary>
        /// CanKdZf, CanCzZf and CanFkZf each accept exactly one code: 1, 3 and 4 respectively.
        /// </summary>
        public static bool CanKdZf(int state)
        {
            return state == WaitWeighState;
        }
        public static bool CanCzZf(int state)
        {
            return state == WeighedState;
        }
        public static bool CanFkZf(int state)
        {
            return state == PaidState;
        }



    }
}
