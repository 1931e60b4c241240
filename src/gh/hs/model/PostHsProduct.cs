/*
 * Carries a product ID with an optional delivery unit price and has no logic beyond get and set.
 */
namespace RenlaDex.gh.hs.model {
    /// <summary>
    /// 提货核算产品数据
    /// </summary>
    public class PostHsProduct {
        private string _czId;
        /// <summary>
        /// Nullable, so null can stand for no price, kept apart from 0.
        /// </summary>
        private double? _dsUnitMoney;

        /// <summary>
        /// 车位产品ID
        /// </summary>
        public string CzId {
            get { return _czId; }
            set { _czId = value; }
        }

        /// <summary>
        /// 配送单价
        /// </summary>
        public double? DsUnitMoney {
            get { return _dsUnitMoney; }
            set { _dsUnitMoney = value; }
        }
    }
}
