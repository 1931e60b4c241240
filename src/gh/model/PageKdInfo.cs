/*
 * Holds the bindable state of an entry form for a weighed record: seller, car number, product,
 * price, tare weight, weight, money and the text Sj. Whether car numbers are shown is read from a
 * system parameter in the constructor and passed back to Set whenever ShowCarNo is assigned. When
 * car numbers are hidden, setting Weight recomputes Sj and Money, and setting Price recomputes
 * Money. When they are shown, these setters only clamp and store the value. Numeric fields are
 * kept as strings and clamped to fixed maxima before they are stored.
 */
using System;
using RenlaDex.common.cache;
using static RenlaDex.common.cache.TenantInfoCache;
using static RenlaDex.common.InputCheck;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.Properties;
using RenlaDex.vip.model;
using RenlaDex.product.model;
using static RenlaDex.system.model.SystemParam;
using RenlaDex.common.utils;
using RenlaDex.tenant.model;

namespace RenlaDex.gh.model
{
    public class PageKdInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the upper bound for TareWeight and Weight. An input at or above it is stored as
        /// Convert.ToString(MaxWeight), whose decimal separator follows the current culture.
        /// </summary>
        private const double MaxWeight = 999999.9;
        /// <summary>
        /// Starts true, unlike in PageFkInfo; Reset sets it to false.
        /// </summary>
        private volatile bool _showOrder = true;

        public PageKdInfo()
        {
            // Any returned value other than "0" shows car numbers.
            if (Get("gh_kd_show_car_no") == "0")
            {
                // The field is assigned directly, so construction neither calls Set nor raises a
                // notification.
                _showCarNo = false;
            }
            else
            {
                _showCarNo = true;
            }
        }

        public void Reset()
        {
            Seller = "";
            CarNo = "";
            // Clearing goes through the setters, so when car numbers are hidden Price and Weight
            // each rerun their calculation. Money and Sj are then set to "" explicitly afterwards.
            Price = "";
            TareWeight = "";
            Weight = "";
            Money = "";
            Sj = "";
            Description = "";
            KdDesc = "";
            Product = null;
            ShowOrder = false;
        }

        private string _seller;
        private string _carNo;
        private string _tareWeight;
        private string _price;
        private string _weight;
        private string _money;
        private string _description;
        private bool _isOnModifying;
        private Gh _gh;
        private string _employeeCode = TenantInfoCache.Employee.EmployeeCode;
        private Vip _vip;
        
        private Product _product;
        private bool _showCarNo;
        private string _sj;
        private string _kdDesc;
        private bool _isOnWaitWeigh;

        public string EmployeeCode
        {
            get { return _employeeCode; }
            set
            {
                _employeeCode = value;
                OnPropertyChanged();
            }
        }

        public string Seller
        {
            get { return _seller; }
            set
            {
                _seller = value;
                OnPropertyChanged();
            }
        }

        public string CarNo
        {
            get { return _carNo; }
            set {
                _carNo = value;
                if (_carNo != null)
                {
                    // Only leading whitespace is removed; trailing spaces stay.
                    _carNo = _carNo.TrimStart();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// InitTareWeight and InitPrice write the fields directly. They skip clamping, calculation
        /// and notification, so a bound view does not see these values until some later
        /// notification.
        /// </summary>
        public string InitTareWeight
        {
            set { _tareWeight = value; }
        }
        public string InitPrice
        {
            set { _price = value; }
        }

        public string TareWeight
        {
            get { return _tareWeight; }
            set
            {
                // Uses the same clamp pattern as Weight, so "1000000" becomes MaxWeight's text. A
                // tare change triggers no recalculation.
                value = MakeDoubleValue(value);
                double valueDouble = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    valueDouble = Convert.ToDouble(value);
                    if (valueDouble >= MaxWeight)
                    {
                        value = Convert.ToString(MaxWeight);
                    }
                }
                _tareWeight = value; 
                OnPropertyChanged();
            }
        }

        public string Price
        {
            get { return _price; }
            set
            {
                value = MakeDoubleValue(value);
                double valueDouble = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    valueDouble = Convert.ToDouble(value);
                    // Prices above 9999.999 become "9999.999", and the stored text then feeds
                    // Calculate.
                    if (valueDouble > 9999.999)
                    {
                        value = "9999.999";
                    }
                }
                _price = value;
                // Calculate runs before OnPropertyChanged, so Money's notification comes before
                // Price's.
                Calculate();
                OnPropertyChanged();
            }
        }

        private bool _isZf;
        public bool IsZf
        {
            get => _isZf;
            set => _isZf = value;
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                if (_description != null)
                {
                    _description = _description.TrimStart();
                }
                OnPropertyChanged();
            }
        }
        
        public string KdDesc
        {
            get { return _kdDesc; }
            set
            {
                _kdDesc = value;
                if (_kdDesc != null)
                {
                    _kdDesc = _kdDesc.TrimStart();
                }
                OnPropertyChanged();
            }
        }
        
        public string Weight
        {
            get { return _weight; }
            set
            {
                value = MakeDoubleValue(value);
                double valueDouble = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    valueDouble = Convert.ToDouble(value);
                    if (valueDouble >= MaxWeight)
                    {
                        value = Convert.ToString(MaxWeight);
                    }
                }
                _weight = value;
                // A weight change updates Sj as well as Money, while a price change only touches
                // Money.
                CalculateWithWeight();
                OnPropertyChanged();
            }
        }

        public string Money
        {
            get { return _money; }
            set
            {
                _money = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 不显示车牌时，修改单价/重量，都需要计算金额(单价乘以重量)
        /// </summary>
        private void CalculateWithWeight()
        {
            // When car numbers are shown, this method does nothing and Money and Sj keep their
            // values.
            if (!ShowCarNo)
            {
                // Both are cleared first, so a blank weight leaves them empty rather than holding
                // old values.
                Money = "";
                Sj = "";
                if (string.IsNullOrWhiteSpace(Weight)) return;
                double weight = Convert.ToDouble(_weight);
                // In WeightUnitSj mode the weight is doubled and shown with the tonne value, so
                // weight 500 gives "1000斤/0.5t". Otherwise only the tonne text "0.5t" is set.
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    double jin = MathCalculateUtil.Round(weight * 2, 2);
                    Sj = jin + "斤/" + MathCalculateUtil.Round(weight / 1000, 4) + "t";
                }
                else
                {
                    Sj = MathCalculateUtil.Round(weight / 1000, 4) + "t";
                }
                // Calculate would also return early on a blank price; this return only skips the
                // call.
                if (string.IsNullOrWhiteSpace(Price)) return;
                Calculate();
            }
        }

        private void Calculate()
        {
            if (!ShowCarNo)
            {
                Money = "";
                // Both inputs must be non-blank; if either is blank, Money stays "".
                if (string.IsNullOrWhiteSpace(Weight) || string.IsNullOrWhiteSpace(Price)) return;
                double weight = Convert.ToDouble(_weight);
                double price = Convert.ToDouble(_price);
                double moneyTemp = MathCalculateUtil.Round(weight * price, 2);
                // In WeightUnitSj mode the price applies to the doubled weight. Weight 500 at
                // price 1.2 gives jin 1000 and money 1200, where the other mode gives 500 × 1.2 =
                // 600. The first product is discarded in that mode, and the result goes to
                // RoundAsStringWithDecimalExactly with 2 decimals.
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    double jin = MathCalculateUtil.Round(weight * 2, 2);
                    moneyTemp = MathCalculateUtil.Round(jin * price, 2);
                }

                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(moneyTemp, 2);
            }
        }

        public string Sj
        {
            get { return _sj; }
            set
            {
                _sj = value;
                OnPropertyChanged();
            }
        }

        public Vip Vip
        {
            get { return _vip; }
            set { 
                _vip = value;
                OnPropertyChanged();
            }
        }

        public bool ShowOrder
        {
            get { return _showOrder; }
            set { 
                _showOrder = value;
                OnPropertyChanged();
            }
        }

        public Product Product
        {
            get { return _product; }
            set
            {
                _product = value;
                OnPropertyChanged();
            }
        }

        public bool ShowCarNo
        {
            get { return _showCarNo; }
            set { 
                _showCarNo = value;
                // Each assignment passes "1" or "0" to Set under the key the constructor reads.
                // Toggling does not recompute Money or Sj.
                Set("gh_kd_show_car_no", _showCarNo ? "1" : "0");
                OnPropertyChanged();
            }
        }

        public bool IsOnModifying
        {
            get { return _isOnModifying; }
            set { _isOnModifying = value;
                OnPropertyChanged();
            }
        }

        public bool IsOnWaitWeigh
        {
            get { return _isOnWaitWeigh; }
            set { _isOnWaitWeigh = value;
                OnPropertyChanged();
            }
        }

        public Gh Gh
        {
            get { return _gh; }
            // This setter raises no notification, unlike the other reference-typed properties
            // here.
            set { _gh = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The same local copy of the handler as in PageFkInfo guards the null check.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
