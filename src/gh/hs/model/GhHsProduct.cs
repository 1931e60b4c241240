/*
 * One goods line in the accounting panel, built by HsWindow from each loaded record. Only DsFee
 * raises PropertyChanged; HsWindow subscribes to it so that editing a line's fee recomputes the
 * collection total in per-line mode.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.common.utils;
using RenlaDex.Properties;
using RenlaDex.tenant.model;

namespace RenlaDex.gh.hs.model
{
    /// <summary>
    /// 核算单的一行货物；逐项代收时在行上填代收单价 DsFee
    /// </summary>
    public class GhHsProduct : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the raw text from the input box, so partial or invalid entries are kept until
        /// HsWindow parses them.
        /// </summary>
        private string _dsFee;

        public string ProductName { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// 重量 kg
        /// </summary>
        public double Weight { get; set; }

        /// <summary>
        /// 货款
        /// </summary>
        public double Money { get; set; }

        /// <summary>
        /// 代收金额
        /// </summary>
        public double DsMoney { get; set; }

        /// <summary>
        /// 代收单价（录入框文字）
        /// </summary>
        public string DsFee
        {
            get { return _dsFee; }
            set
            {
                _dsFee = value;
                // HsWindow listens for exactly this name to recompute the total collection money.
                OnPropertyChanged("DsFee");
            }
        }

        /// <summary>
        /// 按商户重量单位显示的重量，如 "300斤" 或 "150kg"
        /// </summary>
        public string WeightByWeightUnit
        {
            get
            {
                // The unit is read on every get, so the text follows the tenant's current setting.
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    // Weight is kg: 150 kg shows as "300斤".
                    return MathCalculateUtil.Round(Weight * 2, 2) + "斤";
                }
                return Weight + "kg";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
