/*
 * Holds the editable values of one form page as strings and keeps the derived values in step: net
 * Weight is gross minus tare, Sj is a text form of Weight, and Money is Weight times price.
 * Setting GrossWeight or TareWeight recomputes Weight, which refreshes Sj and Money; setting
 * Weight refreshes Sj and Money; setting Price refreshes Money only. Price and tare come from the
 * attached Gh when IsOnCz is true and from the typed strings otherwise. Most setters raise
 * PropertyChanged for binding; IsOnCz, IsZf and the Init setters do not.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.common;
using RenlaDex.common.utils;
using RenlaDex.Properties;
using RenlaDex.tenant.model;

namespace RenlaDex.gh.model {
    public class PageCzInfo : INotifyPropertyChanged {
        /// <summary>
        /// Upper bound for gross, tare and net weight; any input at or above it is replaced by this
        /// value, so 1200000 becomes 999999.9.
        /// </summary>
        private const double MaxWeight = 999999.9;
        private volatile bool _showOrder;
        private volatile bool _showBack;
        private Gh _gh;
        private string _grossWeight;
        private string _money;
        private bool _isOnModifying;
        private string _czDesc;
        private string _kdDesc;
        private string _sj;
        private string _price;
        private string _weight;
        private string _tareWeight;
        /// <summary>
        /// Only this string field starts empty; the other string fields start null until assigned.
        /// </summary>
        private string _description = "";
        private bool _isZf;
        #region public method
        /// <summary>
        /// Setting ShowOrder to false also sets ShowBack to true before the data is cleared.
        /// </summary>
        public void Reset() {
            ShowOrder = false;
            ResetData();
        }

        /// <summary>
        /// Goes through the public setters, so each assignment also runs its recalculation and
        /// notification. Gh is cleared first, so when IsOnCz is true the later recalculations find
        /// no tare or price. IsOnCz, IsZf, IsOnModifying and the show flags keep their values.
        /// </summary>
        public void ResetData() {
            Gh = null;
            GrossWeight = "";
            Sj = "";
            Money = "";
            Description = "";
            CzDesc = "";
            Price = "";
            Weight = "";
            TareWeight = "";
            KdDesc = "";
        }

        /// <summary>
        /// Only raises notifications; it changes no value, so bound views reread values written
        /// through the Init setters.
        /// </summary>
        public void ResetProperty() {
            OnPropertyChanged(nameof(Price));
            OnPropertyChanged(nameof(GrossWeight));
            OnPropertyChanged(nameof(TareWeight));
            OnPropertyChanged(nameof(Weight));
        }
        #endregion

        #region private method
        private double? GetPrice() {
            if (IsOnCz) {
                if (_gh == null) {
                    return null;
                }
                return _gh.Price;
            }
            if (!string.IsNullOrWhiteSpace(Price)) {
                return Convert.ToDouble(Price);
            }
            return null;
        }

        /// <summary>
        /// Same source rule as GetPrice, applied to the tare value.
        /// </summary>
        private double? GetTareWeight() {
            if (IsOnCz) {
                if (_gh == null) {
                    return null;
                }

                return _gh.TareWeight;
            }
            if (!string.IsNullOrWhiteSpace(TareWeight)) {
                return Convert.ToDouble(TareWeight);
            }
            return null;
        }
        #endregion

        #region properties
        /// <summary>
        /// The Init setters write the fields directly, with no clamping, recalculation or
        /// notification.
        /// </summary>
        public string InitGrossWeight {
            set => _grossWeight = value;
        }
        public string InitTareWeight {
            set => _tareWeight = value;
        }
        public string InitPrice {
            set => _price = value;
        }
        public string InitWeight {
            set {
                _weight = value;
                // The one Init setter with a side effect: it refreshes Sj, which does notify.
                CalcSj();
            }
        }
        /// <summary>
        /// Chooses where price and tare are read from; changing it neither recomputes nor notifies.
        /// </summary>
        public bool IsOnCz { get; set; }
        public Gh Gh {
            get => _gh;
            set {
                _gh = value;
                OnPropertyChanged(nameof(Gh));
            }
        }
        /// <summary>
        /// save up ticket isShow
        /// </summary>
        public bool ShowOrder {
            get => _showOrder;
            set {
                _showOrder = value;
                // Setting ShowOrder always sets ShowBack to the opposite; setting ShowBack
                // directly leaves ShowOrder unchanged.
                ShowBack = !_showOrder;
                OnPropertyChanged(nameof(ShowOrder));
            }
        }
        /// <summary>
        /// btn_back isShow
        /// </summary>
        public bool ShowBack {
            get => _showBack;
            set {
                _showBack = value;
                OnPropertyChanged(nameof(ShowBack));
            }
        }
        public string GrossWeight {
            get => _grossWeight;
            set {
                value = InputCheck.MakeDoubleValue(value);
                double currentNum = 0;
                if (!string.IsNullOrWhiteSpace(value)) {
                    currentNum = Convert.ToDouble(value);
                    // Clamping example: "1500000" is stored as "999999.9" before the recalculation
                    // runs.
                    if (currentNum >= MaxWeight) {
                        value = Convert.ToString(MaxWeight);
                    }
                }
                _grossWeight = value;
                CalculateWithGrossWeight();
                OnPropertyChanged(nameof(GrossWeight));
            }
        }

        /// <summary>
        /// Clears Weight, Sj and Money first, so they stay empty when gross is blank, tare is
        /// missing, or tare exceeds gross.
        /// </summary>
        private void CalculateWithGrossWeight() {
            // Writes the field, not the Weight setter, so clamping and CalculateWithWeight do not
            // run again; the notification is raised by hand.
            _weight = "";
            OnPropertyChanged(nameof(Weight));
            Sj = "";
            Money = "";
            var tareWeight = GetTareWeight();
            if (string.IsNullOrWhiteSpace(GrossWeight) || !tareWeight.HasValue) {
                return;
            }
            var grossWeight = Convert.ToDouble(GrossWeight);
            // Tare equal to gross is allowed and gives a net weight of 0.
            if (tareWeight > grossWeight) {
                return;
            }
            // Example: gross 120.5 and tare 20 give Weight "100.5", rounded to two decimals.
            _weight = MathCalculateUtil.Round(grossWeight - tareWeight.GetValueOrDefault(), 2).ToString();
            OnPropertyChanged(nameof(Weight));
            CalcSj();
            Calculate();
        }

        /// <summary>
        /// Leaves Sj untouched when Weight is blank, so callers clear it first. Example: Weight
        /// 100.5 gives "201斤/0.1005t" in the 斤 unit and "0.1005t" otherwise.
        /// </summary>
        private void CalcSj() {
            if (string.IsNullOrWhiteSpace(Weight)) {
                return;
            }

            double weightDouble = Convert.ToDouble(_weight);
            if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) {
                var jin = MathCalculateUtil.Round(weightDouble * 2, 2);
                Sj = jin + "斤/" + MathCalculateUtil.Round(weightDouble / 1000, 4) + "t";
            } else {
                Sj = MathCalculateUtil.Round(weightDouble / 1000, 4) + "t";
            }
        }

        private void CalculateWithWeight() {
            Money = "";
            Sj = "";
            CalcSj();
            Calculate();
        }

        /// <summary>
        /// Money stays empty when Weight is blank or no price is found. Example: Weight 100.5 and
        /// price 3 give 301.5. In the 斤 unit, Money is recomputed from 201 × 3 = 603, so the price
        /// applies per 斤.
        /// </summary>
        public void Calculate() {
            Money = "";//Init
            if (string.IsNullOrWhiteSpace(Weight)) {
                return;
            }
            var price = GetPrice();
            if (price.HasValue) {
                double weightDouble = Convert.ToDouble(Weight);
                var money = MathCalculateUtil.Round(weightDouble * price.GetValueOrDefault(), 2);
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) {
                    var jin = MathCalculateUtil.Round(weightDouble * 2, 2);
                    money = MathCalculateUtil.Round(jin * price.GetValueOrDefault(), 2);
                }
                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(money, 2);
            }
        }

        public string Sj {
            get => _sj;
            set {
                _sj = value;
                OnPropertyChanged(nameof(Sj));
            }
        }

        public string Money {
            get => _money;
            set {
                _money = value;
                OnPropertyChanged(nameof(Money));
            }
        }

        public string KdDesc {
            get => _kdDesc;
            set {
                _kdDesc = value;
                OnPropertyChanged(nameof(KdDesc));
            }
        }

        /// <summary>
        /// No change notification is raised for this flag.
        /// </summary>
        public bool IsZf {
            get=>_isZf;
            set => _isZf=value;
        }
        public bool IsOnModifying {
            get => _isOnModifying;
            set {
                _isOnModifying = value;
                OnPropertyChanged(nameof(IsOnModifying));
            }
        }

        public string CzDesc {
            get => _czDesc;
            set {
                _czDesc = value;
                OnPropertyChanged(nameof(CzDesc));
            }
        }

        public string Weight {
            get => _weight;
            set {
                value = InputCheck.MakeDoubleValue(value);
                double currentNum = 0;
                if (!string.IsNullOrWhiteSpace(value)) {
                    currentNum = Convert.ToDouble(value);
                    if (currentNum >= MaxWeight) {
                        value = Convert.ToString(MaxWeight);
                    }
                }
                _weight = value;
                CalculateWithWeight();
                OnPropertyChanged(nameof(Weight));
            }
        }

        public string Price {
            get => _price;
            set {
                value = InputCheck.MakeDoubleValue(value);
                double currentNum = 0;
                if (!string.IsNullOrWhiteSpace(value)) {
                    currentNum = Convert.ToDouble(value);
                    const double maxNum = 9999.999;
                    // Strictly greater than the limit, so 12000 becomes "9999.999". A price change
                    // only reruns Calculate because Weight does not depend on price.
                    if (currentNum > maxNum) {
                        value = "9999.999";
                    }
                }
                _price = value;
                Calculate();
                OnPropertyChanged(nameof(Price));
            }
        }

        public string TareWeight {
            get => _tareWeight;
            set {
                value = InputCheck.MakeDoubleValue(value);
                double currentNum = 0;
                if (!string.IsNullOrWhiteSpace(value)) {
                    currentNum = Convert.ToDouble(value);
                    if (currentNum >= MaxWeight) {
                        value = Convert.ToString(MaxWeight);
                    }
                }
                _tareWeight = value;
                // Runs the same path as GrossWeight, so a new tare recomputes Weight, Sj and
                // Money.
                CalculateWithGrossWeight();
                OnPropertyChanged(nameof(TareWeight));
            }
        }

        public string Description {
            get => _description;
            set {
                _description = value;
                // Removes leading whitespace only; trailing spaces stay, and null stays null.
                _description = value?.TrimStart();
                OnPropertyChanged(nameof(Description));
            }
        }
        #endregion

        #region OnPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // Does nothing when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


    }
}
