/*
 * A bindable summary of a selection: count, weight, total money, paid money and discount. Setters
 * store the value and raise PropertyChanged, including the names of derived read-only properties.
 * WeightAsString and AveragePrice are computed on each read from Weight, PayMoney and the tenant's
 * weight unit. Setting Weight or PayMoney therefore refreshes the text and the price shown in
 * bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.common.utils;
using RenlaDex.Properties;
using RenlaDex.tenant.model;

namespace RenlaDex.sh.hs.model
{
    public class HsSelectSummaryModel : INotifyPropertyChanged
    {
        private int _count;
        private double _money;
        private double _payMoney;
        private double _payDiscountMoney;
        private double _weight;

        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                OnPropertyChanged("Count");
            }
        }

        public double Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                // Only the two derived names are raised, not Weight itself, so a binding on Weight
                // does not refresh when it changes.
                OnPropertyChanged("WeightAsString");
                OnPropertyChanged("AveragePrice");
            }
        }

        public string WeightAsString
        {
            get
            {
                var weightAsString = string.Empty;

                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    // One kg is two jin. With 12.5 kg the text begins "12.5kg/25斤/", followed by
                    // the result of Round(0.0125, 4) and "t".
                    var weightInJin = Weight * 2;
                    weightAsString = Weight + "kg/" + weightInJin +
                           "斤/" +
                             MathCalculateUtil.Round(Weight / 1000, 4) + "t";
                }
                else
                {
                    // Without the jin unit, the text holds only kilograms and tonnes.
                    weightAsString = Weight + "kg/" +
                             MathCalculateUtil.Round(Weight / 1000, 4) + "t";
                }

                return weightAsString;


            }
        }


        public double AveragePrice
        {
            get
            {
                // Returning 0 avoids dividing by zero, which with doubles would give Infinity or
                // NaN.
                if (Weight <= 0)
                    return 0;
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    // In jin mode the price is per jin: PayMoney 100 and Weight 25 kg gives 100 /
                    // 50 = 2 before rounding, against 100 / 25 = 4 per kg in the other branch.
                    return MathCalculateUtil.Round(PayMoney / (Weight * 2), 4);
                }

                return MathCalculateUtil.Round(PayMoney / Weight, 4);
            }
        }

        public double Money
        {
            get { return _money; }
            set
            {
                _money = value;
                OnPropertyChanged("Money");
            }
        }

        public double PayMoney
        {
            get { return _payMoney; }
            set
            {
                _payMoney = value;
                OnPropertyChanged("PayMoney");
                OnPropertyChanged("AveragePrice");
            }
        }

        public double PayDiscountMoney
        {
            get { return _payDiscountMoney; }
            set
            {
                _payDiscountMoney = value;
                OnPropertyChanged("PayDiscountMoney");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate first means a subscriber leaving between the null check and the
            // call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
