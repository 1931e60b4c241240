/*
 * Holds running totals of weight, money, paid money and pay discount money next to the paging
 * state inherited from ByPage, raising a change notification from each setter. The two weight
 * display properties have no backing field: they are computed on each read from TotalWeight and
 * the tenant's product weight unit, so the TotalWeight setter must notify them too.
 */
using RenlaDex.common;
using RenlaDex.common.annotation;
using RenlaDex.common.utils;
using RenlaDex.tenant.model;

namespace RenlaDex.gh.model
{
    public class GhPageInfo:ByPage
    {
        private double _totalWeight;
        private double _totalMoney;
        private double _totalPaidMoney;
        private double _totalPayDiscountMoney;
      
        public double TotalWeight
        {
            get
            {
                return _totalWeight;
            }
            set
            {
                _totalWeight = value;
                // The derived weight properties have no setter of their own, so without these two
                // extra notifications any display bound to them would stay stale after TotalWeight
                // changes.
                OnPropertyChanged(nameof(TotalWeight));
                OnPropertyChanged(nameof(TotalWeightByWeightUnit));
                OnPropertyChanged(nameof(TotalWeightByWeightUnitWithT));
            }
        }
        public double TotalPaidMoney
        {
            get
            {
                return _totalPaidMoney;
            }
            set
            {
                _totalPaidMoney = value;
                OnPropertyChanged(nameof(TotalPaidMoney));
            }


        }

        public double TotalPayDiscountMoney
        {
            get { return _totalPayDiscountMoney; }
            set
            {
                _totalPayDiscountMoney = value;
                OnPropertyChanged(nameof(TotalPayDiscountMoney));
            }
        }
        [IgnoreCopy]
        public double TotalWeightByWeightUnit
        {
            get
            {
                // When the tenant unit is WeightUnitSj the stored weight is doubled and rounded to
                // 2 places, e.g. 1500 reads as 3000; any other unit returns TotalWeight as is.
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    return MathCalculateUtil.Round(TotalWeight * 2, 2);
                }
                return TotalWeight;
            }
        }
        [IgnoreCopy]
        public string TotalWeightByWeightUnitWithT
        {
            get
            {
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    var t = MathCalculateUtil.Round(TotalWeight * 2, 2);
                    // Builds "value/ratio" text from the doubled weight, e.g. TotalWeight 1500
                    // gives t = 3000 and "3000/1.5".
                    return t + "/" + MathCalculateUtil.Round(t / 2000, 4);
                }
                // Same format with a divisor of 1000, e.g. 1500 gives "1500/1.5".
                return TotalWeight + "/" + MathCalculateUtil.Round(TotalWeight / 1000, 4);
            }
        }
        public double TotalMoney
        {
            get
            {
                return _totalMoney;
            }
            set
            {
                _totalMoney = value;
                OnPropertyChanged(nameof(TotalMoney));
            }


        }

        /// <summary>
        /// Only Count, TotalMoney and TotalWeight are zeroed, each through its setter, so
        /// notifications fire, including those for both derived weight properties.
        /// </summary>
        public void Reset()
        {
            Count = 0;
            TotalMoney = 0;
            TotalWeight = 0;
        }


    }
}
