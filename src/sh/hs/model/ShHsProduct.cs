/*
 * One product row of the accounting summary. HsWindow.SummarizeProducts adds each pending
 * document's kilogram weight and payment into a row, and the user types a unit fee into DsFee. The
 * change notification from that setter is what lets HsWindow recompute the total in per-item mode.
 * The display properties double the weight when the tenant unit equals TenantConfig.WeightUnitSj.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.common.utils;
using RenlaDex.Properties;
using RenlaDex.tenant.model;

namespace RenlaDex.sh.hs.model
{
    /// <summary>
    /// 核算单按商品汇总的一行；逐项代收时在行上填代收单价 DsFee
    /// </summary>
    public class ShHsProduct : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept as raw text so partial input survives; HsWindow parses it with double.TryParse and
        /// skips values that fail.
        /// </summary>
        private string _dsFee;

        /// <summary>
        /// 品名ID，逐项代收时随代收单价提交
        /// </summary>
        public string ProductId { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// 净重 kg
        /// </summary>
        public double Weight { get; set; }

        /// <summary>
        /// 货款
        /// </summary>
        public double PayMoney { get; set; }

        /// <summary>
        /// 代收金额
        /// </summary>
        public double DsMoney { get; set; }

        /// <summary>
        /// 核算单上的代收单价（服务端）
        /// </summary>
        public double? DsUnitMoney { get; set; }

        /// <summary>
        /// 代收单价（录入框文字）
        /// </summary>
        public string DsFee
        {
            get { return _dsFee; }
            set
            {
                _dsFee = value;
                // Only DsFee raises a notification, and HsWindow's listener matches on the exact
                // name "DsFee".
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
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    // A weight of 150.25 kg becomes 300.5 followed by 斤.
                    return MathCalculateUtil.Round(Weight * 2, 2) + "斤";
                }
                return Weight + "kg";
            }
        }

        /// <summary>
        /// 均价：货款除以重量（单位为斤时按斤），重量为 0 时为 0
        /// </summary>
        public double AveragePrice
        {
            get
            {
                // Guards the division: a zero or negative weight yields 0.
                if (Weight <= 0)
                    return 0;
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    // PayMoney 600 over 150 kg gives 2 per 斤 here, or 4 per kg below, rounded to
                    // four places.
                    return MathCalculateUtil.Round(PayMoney / (Weight * 2), 4);
                }
                return MathCalculateUtil.Round(PayMoney / Weight, 4);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
