/*
 * Backs a payment page for one order. It holds the attached Sh, a discount, the amount to pay and
 * the pay modes. Setting the discount recomputes the amount to pay as the order's Money minus the
 * discount. The employee code starts from TenantInfoCache when the object is created. Setting Sh
 * notifies both Sh and ExistHandingCost, and ShowOrder keeps ShowBack its opposite.
 */
using System;
using System.ComponentModel;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.Properties;

namespace RenlaDex.sh.model
{
    public class PageFkInfo : INotifyPropertyChanged
    {

        private string _payMoney = "0.00";

        private string _payDiscountMoney = "0.00";

        /// <summary>
        /// Read from TenantInfoCache.Employee once, at construction; later changes in the cache do
        /// not reach this field.
        /// </summary>
        private string _employeeCode = TenantInfoCache.Employee.EmployeeCode;

        /// <summary>
        /// 用来控制订单页面是否显示
        /// </summary>
        private volatile bool _showOrder;

        /// <summary>
        /// 销售单
        /// </summary>
        private Sh _sh;

        /// <summary>
        /// 备注
        /// </summary>
        private string _description;

        private string _payModes;

        private volatile bool _showBack;

        /// <summary>
        /// Computed on each read: true only when an order is attached and its handling-cost unit
        /// fee, with null counted as 0, is above 0. Having no backing field, it relies on the Sh
        /// setter to raise its notification.
        /// </summary>
        public bool ExistHandingCost
        {
            get
            {
                if (_sh != null)
                {
                    return _sh.HandingCostUnitFee.GetValueOrDefault() > 0.0;
                }
                return false;
            }
        }

        public void Reset()
        {
            ShowOrder = false;
            ResetData();
        }

        /// <summary>
        /// 重置数据
        /// </summary>
        public void ResetData()
        {
            // Sh is cleared first, so the discount setter below sees an order total of 0. Then
            // 0.00 is not below 0, the stored discount becomes "0", and Calculate returns early,
            // leaving PayMoney at the "0.00" set just before.
            Sh = null;
            Description = "";
            PayMoney = "0.00";
            PayDiscountMoney = "0.00";
            PayModes = "";
        }

        /// <summary>
        /// 销售单
        /// </summary>
        public Sh Sh
        {
            get
            {
                return _sh;
            }
            set
            {
                _sh = value;
                OnPropertyChanged("Sh");
                OnPropertyChanged("ExistHandingCost");
            }
        }

        /// <summary>
        /// 营业员编号, 为null时不会被自动补全
        /// </summary>
        public string EmployeeCode
        {
            get
            {
                return _employeeCode;
            }
            set
            {
                _employeeCode = value;
                OnPropertyChanged("EmployeeCode");
            }
        }


        /// <summary>
        /// 订单界面是否显示
        /// </summary>
        public bool ShowOrder
        {
            get
            {
                return _showOrder;
            }
            set
            {
                _showOrder = value;

                ShowBack = !_showOrder;

                OnPropertyChanged("ShowOrder");
            }
        }

        /// <summary>
        /// 是否可返回收费功能页面
        /// </summary>
        public bool ShowBack
        {
            get
            {
                return _showBack;
            }
            set
            {
                _showBack = value;
                OnPropertyChanged("ShowBack");
            }
        }

        /// <summary>
        /// 支付金额
        /// </summary>
        public string PayMoney
        {
            get
            {
                return _payMoney;
            }
            set
            {
                _payMoney = value;
                OnPropertyChanged("PayMoney");
            }
        }

        /// <summary>
        /// 支付优惠金额
        /// </summary>
        public string PayDiscountMoney
        {
            get
            {
                return _payDiscountMoney;
            }
            set
            {
                value = InputCheck.MakeDoubleValue(value);

                double discount = 0.0;
                double orderMoney = 0;
                // With no order the cap is 0, so any discount of 0 or more is replaced by "0".
                if (_sh != null)
                {
                    orderMoney = _sh.Money ?? 0;
                }
                if (!string.IsNullOrWhiteSpace(value))
                {
                    discount = Convert.ToDouble(value);
                    // The discount may not exceed the order amount: Money 100 with a discount of
                    // 150 stores "100", so PayMoney becomes 0.
                    if (discount >= orderMoney)
                    {
                        value = orderMoney.ToString();
                    }
                }

                _payDiscountMoney = value;

                // Runs after the field is stored, because Calculate reads PayDiscountMoney.
                Calculate();

                OnPropertyChanged("PayDiscountMoney");
            }
        }

        public string PayModes
        {
            get
            {
                return _payModes;
            }
            set
            {
                _payModes = value;
                OnPropertyChanged("PayModes");
            }
        }

        private bool _isZf = false;

        public bool IsZf
        {
            get => _isZf;
            set => _isZf = value;
        }

        /// <summary>
        /// 销售单备注
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Amount to pay is the order Money (null as 0) minus the discount, e.g. 100 − 15 = 85,
        /// formatted with two digits. With no order, PayMoney is left unchanged.
        /// </summary>
        private void Calculate()
        {
            if (_sh == null) return;

            double money = _sh.Money ?? 0;
            double pdMoney = 0;
            if (!string.IsNullOrWhiteSpace(PayDiscountMoney))
            {
                pdMoney = Convert.ToDouble(PayDiscountMoney);
            }

            PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly((money - pdMoney), 2);

        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
        {
            // Copying the handler first means an unsubscribe between the check and the call cannot
            // leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
