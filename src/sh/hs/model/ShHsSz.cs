/*
 * One income/expense entry attached to a settlement, with its type, amount, display text and
 * payment modes. SzTypeName is the only setter that raises a change notification; the others just
 * store their value. ZFFS derives a payment-mode name from PayModes.
 */
using RenlaDex.common.annotation;
using RenlaDex.common.byenum;
using RenlaDex.common.model;

namespace RenlaDex.sh.hs.model
{
    public class ShHsSz : NotifyPropertyChangedModel
    {
        #region 主键  SzId 收支ID
        private string _szId;
        public string SzId
        {
            get { return _szId; }
            set { _szId = value; }
        }
        #endregion
        #region  收支代码   SzTypeId 收支ID
        private string _szTypeId;
        public string SzTypeId
        {
            get { return _szTypeId; }
            set { _szTypeId = value; }
        }
        #endregion
        #region  收支代码   SzTypeName 收支名称
        private string _szTypeName;
        public string SzTypeName
        {
            get { return _szTypeName; }
            set
            {
                // This is the only property in the class that raises OnPropertyChanged, so a bound
                // view refreshes on changes to the type name only.
                _szTypeName = value;
                OnPropertyChanged("SzTypeName");
            }
        }
        #endregion
        #region 金额 Money
        private double _money;

        public double Money
        {
            get { return _money; }
            set
            {
                _money = value;
            }
        }
        #endregion
        #region 金额和名称 SzNameWithMoney
        private string _szNameWithMoney;

        public string SzNameWithMoney
        {
            get { return _szNameWithMoney; }
            set { _szNameWithMoney = value; }
        }
        #endregion

        #region 支付方式ID,多种方式用逗号分割 PayModes
        /// <summary>
        /// The property stores the raw text as given and does not split or check it.
        /// </summary>
        private string _payModes;

        public string PayModes
        {
            get { return _payModes; }
            set { _payModes = value; }
        }
        #endregion

        #region 支付方式名称 支付方式名称
        /// <summary>
        /// Read-only and derived; it has no setter.
        /// </summary>
        [IgnoreCopy]
        public string ZFFS
        {
            get
            {
                try
                {
                    // Looks up the name through PayModeEnum.FromCode. It returns null when
                    // PayModes is null, and any exception thrown by the lookup is swallowed, so it
                    // also returns null in that case.
                    if (PayModes != null) return PayModeEnum.FromCode(PayModes).Name;
                }
                catch (System.Exception)
                {
                }
                return null;
            }
        }
        #endregion
    }
}
