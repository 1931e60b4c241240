/*
 * Holds the bindable state of a settlement screen: the goods-receipt product rows, the customer's
 * income/expense entries, running totals, display flags, the chosen customer and delivery details.
 * The three totals (receipt payable, income/expense and collected-on-behalf) feed HsMoney, which
 * is recomputed whenever any of them is set. The collected amount can be typed as text through
 * TotalDsMoneyAsString, which parses and caps it before storing the number. Changing HsMode clears
 * the collected amounts and stores the mode in SystemParam. Reset returns everything except HsMode
 * to its empty state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using RenlaDex.common;
using RenlaDex.common.utils;
using RenlaDex.Properties;
using RenlaDex.system.model;
using RenlaDex.vip.model;

namespace RenlaDex.sh.hs.model
{
    public class HsSummaryModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Text shown in VipName while no customer is chosen; it is also the initial value of
        /// _vipName.
        /// </summary>
        public const string SelectVipText = "选择客户"; //默认选择客户名称

        /// <summary>
        /// Readonly so bound views keep one collection instance; Reset clears it in place instead
        /// of replacing it.
        /// </summary>
        public readonly ObservableCollection<ShHsProduct> ObservedHsProducts = new ObservableCollection<ShHsProduct>(); //收货本次应用
        public readonly ObservableCollection<ShHsSz> ObservedVipSzs = new ObservableCollection<ShHsSz>(); //客户所有收支


        /// <summary>
        /// Plain property with no change notification; Reset sets it to null.
        /// </summary>
        public List<string> ShIds
        {
            get => _shIds;
            set => _shIds = value;
        }

        #region 属性 TotalShPayMoney 合计应付
        private double _totalShPayMoney;
        public double TotalShPayMoney
        {
            get { return _totalShPayMoney; }
            set
            {
                _totalShPayMoney = value;
                // Each of the three total setters recomputes HsMoney as the sum of all three,
                // rounded to 2 places, e.g. payable 100 + income/expense -20 + collected 5 gives
                // 85.
                HsMoney = MathCalculateUtil.Round((TotalShPayMoney + TotalSzMoney + TotalDsMoney), 2);
                OnPropertyChanged("TotalShPayMoney");
            }
        }
        #endregion

        #region 属性 TotalShWeight 合计实到
        private double _totalShWeight;
        public double TotalShWeight
        {
            get { return _totalShWeight; }
            set
            {
                _totalShWeight = value;
                OnPropertyChanged("TotalShWeight");
            }
        }
        #endregion



        #region 属性 TotalDsMoney 合计代收
        private double _totalDsMoney;
        public double TotalDsMoney
        {
            get { return _totalDsMoney; }
            set
            {
                _totalDsMoney = value;
                HsMoney = MathCalculateUtil.Round((TotalShPayMoney + TotalSzMoney + TotalDsMoney), 2);
                OnPropertyChanged("TotalDsMoney");
            }
        }
        #endregion

        #region 属性 TotalSzMoney 合计收支
        private double _totalSzMoney;
        public double TotalSzMoney
        {
            get { return _totalSzMoney; }
            set
            {
                _totalSzMoney = value;
                HsMoney = MathCalculateUtil.Round((TotalShPayMoney + TotalSzMoney + TotalDsMoney), 2);
                OnPropertyChanged("TotalSzMoney");
            }
        }
        #endregion

        #region 属性 HsMoney 最终应收
        private double _hsMoney;
        /// <summary>
        /// Setting HsMoney directly is overwritten the next time any of the three totals is
        /// assigned.
        /// </summary>
        public double HsMoney
        {
            get { return _hsMoney; }
            set
            {
                _hsMoney = value;
                OnPropertyChanged("HsMoney");
            }
        }
        #endregion

        #region 属性 TotalDsMoney 字符串
        private string _totalDsMoneyAsString;
        public string TotalDsMoneyAsString
        {
            get { return _totalDsMoneyAsString; }
            set
            {
                // Input is first normalised by InputCheck.MakeDoubleValue; a blank result leaves v
                // at 0, so clearing the field zeroes TotalDsMoney.
                value = InputCheck.MakeDoubleValue(value);
                double v = 0.0;
                if (!String.IsNullOrWhiteSpace(value))
                {
                    v = Convert.ToDouble(value);
                    // Caps the amount and rewrites the text to match, e.g. an input of 123456 is
                    // stored as 99999.99 and shown as "99999.99". No lower bound is applied here.
                    if (v > 99999.99)
                    {
                        v = 99999.99;
                        value = "99999.99";
                    }
                }
                // The numeric total is set before the text field, so HsMoney is already updated
                // when TotalDsMoneyAsString is announced.
                TotalDsMoney = v;
                _totalDsMoneyAsString = value;
                OnPropertyChanged("TotalDsMoneyAsString");
            }
        }
        #endregion

        #region 属性 HsMode 结算模式一 0：常规模式  1：客户结算汇总模式 2：合计代收模式

        private int _hsMode;

        public int HsMode
        {
            get { return _hsMode; }
            set
            {
                // Assigning the current mode returns at once, so clearing and persistence happen
                // only on a real change; because the field starts at 0, setting mode 0 at startup
                // does nothing.
                if (_hsMode == value) return;
                _hsMode = value;
                // Mode 2 shows the per-product collected column and clears both the total and
                // every row's DsFee.
                if (_hsMode == 2)
                { //到合计代收模式中，清空合计代收金额，且表格中将显示代收项
                    ShowProductForFillDs = true;
                    // Going through the string property also resets TotalDsMoney to 0, which
                    // recomputes HsMoney.
                    TotalDsMoneyAsString = "";
                    foreach (var model in ObservedHsProducts)
                    {
                        model.DsFee = "";
                    }
                }
                else
                {
                    // Any other mode hides the per-product column and clears the collected total,
                    // but leaves the rows' DsFee values as they are.
                    ShowProductForFillDs = false;
                    TotalDsMoneyAsString = "";
                }
                // The new mode is saved under the key "sh_hs_mode" as its decimal text on every
                // change.
                SystemParam.Set("sh_hs_mode", Convert.ToString(_hsMode));
                OnPropertyChanged("HsMode");
            }
        }
        #endregion



        #region 属性 ShowProductForFillDs 是否在合计代收模式下
        private bool _showProductForFillDs;

        public bool ShowProductForFillDs
        {
            get { return _showProductForFillDs; }
            // Private, so it changes only through HsMode.
            private set
            {
                _showProductForFillDs = value;
                OnPropertyChanged("ShowProductForFillDs");
            }
        }
        #endregion

        #region 属性 ShowNoResource 是否显示无货源
        private bool _showNoResource = true;
        public bool ShowNoResource
        {
            get { return _showNoResource; }
            set
            {
                _showNoResource = value;
                OnPropertyChanged("ShowNoResource");
            }
        }
        #endregion

        #region 属性 ShowSelectVip 是否显示选择客户
        private bool _showSelectVip = true;//默认显示选择客户
        public bool ShowSelectVip
        {
            get { return _showSelectVip; }
            set
            {
                _showSelectVip = value;
                OnPropertyChanged("ShowSelectVip");
            }
        }
        #endregion

        #region 属性 ShowHsInfo 是否显示结算信息
        private bool _showHsInfo;
        public bool ShowHsInfo
        {
            get { return _showHsInfo; }
            set
            {
                _showHsInfo = value;
                OnPropertyChanged("ShowHsInfo");
            }
        }
        #endregion

        #region 属性 ShowNoData 是否显示无数据
        private bool _showNoData;
        public bool ShowNoData
        {
            get { return _showNoData; }
            set
            {
                _showNoData = value;
                OnPropertyChanged("ShowNoData");
            }
        }
        #endregion

        #region 属性 ShowExistNotPay 是否显示存在欠款标识
        private bool _showExistNotPay;
        public bool ShowExistNotPay
        {
            get { return _showExistNotPay; }
            set
            {
                _showExistNotPay = value;
                OnPropertyChanged("ShowExistNotPay");
            }
        }
        #endregion

        #region 属性 Vip 客户
        private Vip _vip;

        public Vip Vip
        {
            get { return _vip; }
            set
            {
                // Only VipName and VipNameForeground raise change notifications here; no
                // notification is raised for Vip itself.
                _vip = value;
                if (value == null)
                {
                    // With no customer, the name falls back to the placeholder text in gray; with
                    // a customer, it shows the customer's name in Constants.ModifyColor.
                    VipName = SelectVipText;
                    VipNameForeground = Brushes.DarkGray;
                }
                else
                {
                    VipName = value.VipName;
                    VipNameForeground = Constants.ModifyColor;
                }
            }
        }
        #endregion

        #region 属性 VipName 客户名称(显示)
        private string _vipName = SelectVipText;

        public string VipName
        {
            get { return _vipName; }
            private set
            {
                _vipName = value;
                OnPropertyChanged("VipName");
            }
        }
        #endregion

        #region 属性 VipNameForeground 客户名称颜色
        private Brush _vipNameForeground = Brushes.DarkGray;

        public Brush VipNameForeground
        {
            get { return _vipNameForeground; }
            private set
            {
                _vipNameForeground = value;
                OnPropertyChanged("VipNameForeground");
            }
        }
        #endregion

        #region 属性 CarNo 车牌号
        private string _carNo;

        public string CarNo
        {
            get { return _carNo; }
            set
            {
                _carNo = value;
                OnPropertyChanged("CarNo");
            }
        }
        #endregion

        #region 属性 CarPhone 司机电话
        private string _carPhone;

        public string CarPhone
        {
            get { return _carPhone; }
            set
            {
                _carPhone = value;
                OnPropertyChanged("CarPhone");
            }
        }
        #endregion

        #region 属性 Description 备注
        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        #endregion

        #region 属性 Receiver 收货人
        private string _receiver;

        public string Receiver
        {
            get { return _receiver; }
            set
            {
                _receiver = value;
                OnPropertyChanged("Receiver");
            }
        }
        #endregion

        #region 属性 ReceiverPhone 收货人电话
        private string _receiverPhone;

        public string ReceiverPhone
        {
            get { return _receiverPhone; }
            set
            {
                _receiverPhone = value;
                OnPropertyChanged("ReceiverPhone");
            }
        }
        #endregion

        #region 属性 TransportUnitFee 运输商
        private string _transportUnitFee;

        public string TransportUnitFee
        {
            get { return _transportUnitFee; }
            set
            {
                _transportUnitFee = value;
                OnPropertyChanged("TransportUnitFee");
            }
        }
        #endregion
        #region 重置
        /// <summary>
        /// Backing field for ShIds.
        /// </summary>
        private List<string> _shIds;
        public void Reset()
        {
            // Assigning null also resets the displayed name and colour to the placeholder.
            Vip = null;

            ObservedHsProducts.Clear();
            ObservedVipSzs.Clear();

            ShowNoResource = true;
            ShowSelectVip = true;
            ShowHsInfo = false;
            ShowNoData = false;
            ShowExistNotPay = false;

            // Clearing the text already zeroes TotalDsMoney; each later total assignment
            // recomputes HsMoney, and the explicit HsMoney = 0 comes last. HsMode and
            // ShowProductForFillDs are left unchanged.
            TotalDsMoneyAsString = "";
            TotalDsMoney = 0;
            TotalShPayMoney = 0;
            TotalSzMoney = 0;
            TotalShWeight = 0;
            HsMoney = 0;

            Description = "";
            CarNo = "";
            CarPhone = "";
            Receiver = "";
            ReceiverPhone = "";
            TransportUnitFee = "";
            ShIds = null;
        }
        #endregion
        #region 通知
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local first means a subscriber removed on another thread
            // between the null check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
