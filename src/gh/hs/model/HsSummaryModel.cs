/*
 * Holds the customer summary shown in a bindable UI: totals, display flags and the entered
 * delivery details, and each setter raises PropertyChanged so bound controls refresh. Setting any
 * of TotalGhMoney, TotalDsMoney or TotalSzMoney recomputes HsMoney as their sum rounded to 2
 * decimals. TotalDsMoneyAsString turns typed text into TotalDsMoney. Changing HsMode switches the
 * product list on or off, clears the entered amounts and stores the mode through SystemParam.
 * Setting Vip drives VipName and VipNameForeground, and Reset returns the model to its starting
 * state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.Properties;
using RenlaDex.common;
using RenlaDex.common.utils;
using RenlaDex.system.model;
using RenlaDex.tenant.model;
using RenlaDex.vip.model;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

namespace RenlaDex.gh.hs.model {
    /// <summary>
    /// 配送汇总数据
    /// </summary>
    public class HsSummaryModel : INotifyPropertyChanged {
        /// <summary>
        /// 选择客户文字
        /// </summary>
        public const string SelectVipText = "选择客户";

        /// <summary>
        /// 已观察的提货产品
        /// </summary>
        public readonly ObservableCollection<GhHsProduct> ObservedHsProducts = new ObservableCollection<GhHsProduct>();

        /// <summary>
        /// 已观察的配送送装数据
        /// </summary>
        public readonly ObservableCollection<GhHsSz> ObservedVipSzs = new ObservableCollection<GhHsSz>();

        /// <summary>
        /// 提货金额
        /// </summary>
        private double _totalGhMoney;

        /// <summary>
        /// Backing fields for the properties below; each setter writes its field and raises
        /// PropertyChanged, except GhIds, which raises nothing.
        /// </summary>
        private double _totalDsMoney;
        private double _totalSzMoney;
        private double _hsMoney;
        /// <summary>
        /// Starts at 0, so a first assignment of 0 to HsMode hits the equality guard and neither
        /// clears amounts nor stores the mode.
        /// </summary>
        private int _hsMode;
        private bool _showHsInfo;
        private bool _showNoData;
        private bool _showExistNotPay;
        private bool _showProductForFillDs;
        /// <summary>
        /// Starts null and afterwards holds the text as normalized and capped by its setter, which
        /// can differ from what was typed.
        /// </summary>
        private string _totalDsMoneyAsString;
        private double _totalGhWeight;
        private Vip _vip;
        private string _carNo;
        private string _carPhone;
        private string _description;
        private string _receiver;
        private string _receiverPhone;
        private string _transportUnitFee;
        private List<string> _ghIds;

        /// <summary>
        /// 是否显示无货可办
        /// </summary>
        private bool _showNoResource = true;

        /// <summary>
        /// 是否显示选择客户
        /// </summary>
        private bool _showSelectVip = true;

        /// <summary>
        /// 客户名称
        /// </summary>
        private string _vipName = SelectVipText;

        /// <summary>
        /// 客户名称颜色
        /// </summary>
        private Brush _vipNameForeground = Brushes.DarkGray;

        /// <summary>
        /// These free-text fields are only stored and announced; Reset sets each one to the empty
        /// string, not null.
        /// </summary>
        public string Description {
            get { return _description; }
            set {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public string CarNo {
            get { return _carNo; }
            set {
                _carNo = value;
                OnPropertyChanged("CarNo");
            }
        }

        public string CarPhone {
            get { return _carPhone; }
            set {
                _carPhone = value;
                OnPropertyChanged("CarPhone");
            }
        }

        public string Receiver {
            get { return _receiver; }
            set {
                _receiver = value;
                OnPropertyChanged("Receiver");
            }
        }

        public string ReceiverPhone {
            get { return _receiverPhone; }
            set {
                _receiverPhone = value;
                OnPropertyChanged("ReceiverPhone");
            }
        }

        /// <summary>
        /// Kept as raw text with no parsing or range check, unlike TotalDsMoneyAsString.
        /// </summary>
        public string TransportUnitFee {
            get { return _transportUnitFee; }
            set {
                _transportUnitFee = value;
                OnPropertyChanged("TransportUnitFee");
            }
        }

        /// <summary>
        /// 是否显示提货产品(填写配送单价或者金额时使用)
        /// </summary>
        public bool ShowProductForFillDs {
            get { return _showProductForFillDs; }
            // Private: only the HsMode setter changes it.
            private set {
                _showProductForFillDs = value;
                OnPropertyChanged("ShowProductForFillDs");
            }
        }

        /// <summary>
        /// 是否显示无货可办
        /// </summary>
        public bool ShowNoResource {
            get { return _showNoResource; }
            set {
                _showNoResource = value;
                OnPropertyChanged("ShowNoResource");
            }
        }

        /// <summary>
        /// 是否显示选择客户
        /// </summary>
        public bool ShowSelectVip {
            get { return _showSelectVip; }
            set {
                _showSelectVip = value;
                OnPropertyChanged("ShowSelectVip");
            }
        }

        /// <summary>
        /// 是否显示核算信息
        /// </summary>
        public bool ShowHsInfo {
            get { return _showHsInfo; }
            set {
                _showHsInfo = value;
                OnPropertyChanged("ShowHsInfo");
            }
        }

        /// <summary>
        /// 是否显示无数据信息
        /// </summary>
        public bool ShowNoData {
            get { return _showNoData; }
            set {
                _showNoData = value;
                OnPropertyChanged("ShowNoData");
            }
        }

        /// <summary>
        /// 是否显示客户存在未缴款记录
        /// </summary>
        public bool ShowExistNotPay {
            get { return _showExistNotPay; }
            set {
                _showExistNotPay = value;
                OnPropertyChanged("ShowExistNotPay");
            }
        }

        /// <summary>
        /// 提货总金额
        /// </summary>
        public double TotalGhMoney {
            get { return _totalGhMoney; }
            set {
                _totalGhMoney = value;
                // HsMoney is recomputed and announced before TotalGhMoney's own notification, e.g.
                // 120.5 + 30 + 15.25 gives 165.75.
                HsMoney = MathCalculateUtil.Round((TotalGhMoney + TotalSzMoney + TotalDsMoney), 2);
                OnPropertyChanged("TotalGhMoney");
            }
        }

        /// <summary>
        /// 提货总重量
        /// </summary>
        public double TotalGhWeight {
            get { return _totalGhWeight; }
            set {
                _totalGhWeight = value;
                OnPropertyChanged("TotalGhWeight");
                // TotalGhWeightWithT has no setter, so raising its name here is what makes bound
                // views of it refresh.
                OnPropertyChanged("TotalGhWeightWithT");
            }
        }

        public string TotalGhWeightWithT {
            get {
                double v = TotalGhWeight;
                // With the WeightUnitSj unit the first part is doubled, so 1500 shows 3000 before
                // the slash and 1500 otherwise; the part after the slash always uses the raw
                // weight, 1500 / 1000 = 1.5 rounded to 4 decimals.
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) {
                    v = MathCalculateUtil.Round((TotalGhWeight * 2.0), 2);
                }

                return v + "/" + MathCalculateUtil.RoundAsString(TotalGhWeight / 1000.0, 4);
            }
        }

        /// <summary>
        /// 提货总配送费
        /// </summary>
        public double TotalDsMoney {
            get { return _totalDsMoney; }
            set {
                _totalDsMoney = value;
                // Same sum as in TotalGhMoney; each setter reads all three current values, so the
                // order they are set in does not change the final HsMoney.
                HsMoney = MathCalculateUtil.Round((TotalGhMoney + TotalSzMoney + TotalDsMoney), 2);
                OnPropertyChanged("TotalDsMoney");
            }
        }

        /// <summary>
        /// 销账总费用
        /// </summary>
        public double TotalSzMoney {
            get { return _totalSzMoney; }
            set {
                _totalSzMoney = value;
                HsMoney = MathCalculateUtil.Round((TotalGhMoney + TotalSzMoney + TotalDsMoney), 2);
                OnPropertyChanged("TotalSzMoney");
            }
        }

        /// <summary>
        /// 实际核算金额
        /// </summary>
        public double HsMoney {
            get { return _hsMoney; }
            set {
                _hsMoney = value;
                OnPropertyChanged("HsMoney");
            }
        }

        /// <summary>
        /// 配送总费用(字符显示)
        /// </summary>
        public string TotalDsMoneyAsString {
            get { return _totalDsMoneyAsString; }
            set {
                value = InputCheck.MakeDoubleValue(value);
                double dsMoney = 0;
                if (!string.IsNullOrWhiteSpace(value)) {
                    dsMoney = Convert.ToDouble(value);

                    // Caps only the upper end: "123456" becomes 99999.99 in both the number and
                    // the stored text. Negative values pass through unchanged.
                    if (dsMoney > 99999.99) {
                        dsMoney = 99999.99;
                        value = "99999.99";
                    }
                }
                // The number is pushed first, so HsMoney is updated before this text property
                // announces its change.
                TotalDsMoney = dsMoney;
                _totalDsMoneyAsString = value;
                OnPropertyChanged("TotalDsMoneyAsString");
            }
        }

        /// <summary>
        /// 核算类型
        /// </summary>
        public int HsMode {
            get { return _hsMode; }
            set {
                // Reassigning the current mode returns early: nothing is cleared and nothing is
                // stored.
                if (_hsMode == value) {
                    return;
                }
                _hsMode = value;
                // Mode 2 shows the product list and blanks the total and every product's DsFee.
                // Any other mode hides the list and blanks only the total, so products keep their
                // DsFee.
                if (_hsMode == 2) {
                    ShowProductForFillDs = true;
                    TotalDsMoneyAsString = "";

                    foreach (GhHsProduct hsProduct in ObservedHsProducts) {
                        hsProduct.DsFee = "";
                    }
                }
                else {
                    ShowProductForFillDs = false;
                    TotalDsMoneyAsString = "";
                }
                // Each actual mode change is stored under the key "gh_hs_mode" as its decimal
                // string.
                SystemParam.Set("gh_hs_mode", Convert.ToString(_hsMode));
                OnPropertyChanged("HsMode");
            }
        }

        /// <summary>
        /// 客户
        /// </summary>
        public Vip Vip {
            get { return _vip; }
            // No PropertyChanged is raised for Vip itself; only VipName and VipNameForeground
            // notify. Null restores the placeholder text in dark gray.
            set {
                _vip = value;
                if (value == null) {
                    VipName = SelectVipText;
                    VipNameForeground = Brushes.DarkGray;
                }
                else {
                    VipName = value.VipName;
                    VipNameForeground = Constants.ModifyColor;
                }
            }
        }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string VipName {
            get { return _vipName; }
            private set {
                _vipName = value;
                OnPropertyChanged("VipName");
            }
        }

        /// <summary>
        /// 客户名称颜色
        /// </summary>
        public Brush VipNameForeground {
            get { return _vipNameForeground; }
            private set {
                _vipNameForeground = value;
                OnPropertyChanged("VipNameForeground");
            }
        }

        /// <summary>
        /// 重置数据
        /// </summary>
        public void Reset() {
            // Clearing Vip first restores the placeholder. Setting TotalDsMoneyAsString to ""
            // already zeroes TotalDsMoney, and HsMoney is zeroed last. HsMode, TotalGhWeight and
            // ShowProductForFillDs are left as they are.
            Vip = null;
            ObservedHsProducts.Clear();
            ObservedVipSzs.Clear();
            ShowNoResource = true;
            ShowSelectVip = true;
            ShowHsInfo = false;
            ShowNoData = false;
            ShowExistNotPay = false;
            TotalDsMoneyAsString = "";
            TotalDsMoney = 0.0;
            TotalGhMoney = 0.0;
            TotalSzMoney = 0.0;
            HsMoney = 0.0;
            Description = "";
            CarNo = "";
            CarPhone = "";
            Receiver = "";
            ReceiverPhone = "";
            TransportUnitFee = "";
            GhIds = null;
        }

        /// <summary>
        /// Plain property with no change notification; Reset sets it to null rather than to an
        /// empty list.
        /// </summary>
        public List<string> GhIds {
            get { return _ghIds; }
            set { _ghIds = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call here passes the name explicitly; when it is omitted, CallerMemberName fills
        /// in the calling member's name.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
