/*
 * One mutable document record, read from server JSON, sent as a request body and bound to views.
 * Every setter stores its backing field, then raises a notification for its own name and for each
 * computed property that reads it. CzMode refreshes IsGross, IsTareMode and IsShowCarNo; CarNo and
 * Seller refresh CarNoOrSeller; NetWeight refreshes both weight strings; PayModes refreshes ZFFS;
 * and the two sequence numbers refresh their string forms. HsWindow reads ProductId, NetWeight and
 * PayMoney to build product rows, and it sends CzUid for rows whose Selected is true.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;
using RenlaDex.Properties;
using RenlaDex.tenant.model;

namespace RenlaDex.sh.model
{
    /// <summary>
    /// 代收单据：开单、称重、付款共用一个记录（服务端 JSON，也作请求体）。
    /// 数值都可空，未设置的字段不发送；界面绑定它，所以每个属性都发通知。
    /// </summary>
    public class Sh : INotifyPropertyChanged
    {
        /// <summary>
        /// All backing fields are nullable, so a field the server omits stays null instead of
        /// becoming 0 or false.
        /// </summary>
        private string _id;
        private string _uid;
        private string _cjUid;
        private string _czUid;
        private int? _state;
        private int? _czMode;
        private string _batchCode;
        private string _vipId;
        private string _vipCode;
        private string _vipName;
        private int? _vipPx;
        private int? _cjPx;
        private string _productId;
        private string _productName;
        private string _carNo;
        private string _seller;
        private double? _price;
        private double? _weightMinusRatio;
        private double? _grossWeight;
        private double? _tareWeight;
        private double? _weight;
        private double? _minusWeight;
        private double? _netWeight;
        private double? _money;
        private double? _handingCostUnitFee;
        private double? _handingCost;
        private double? _payMoney;
        private double? _payDiscountMoney;
        private string _payModes;
        private string _description;
        private string _cjDesc;
        private string _czDesc;
        private string _fkDesc;
        private string _rejectedDesc;
        private string _employeeCode;
        private DateTime? _createdTime;
        private DateTime? _czTime;
        private DateTime? _fkTime;
        private DateTime? _modifiedTime;
        private DateTime? _cjModifiedTime;
        private DateTime? _vipModifiedTime;
        private DateTime? _rejectedTime;
        private int? _printState;
        /// <summary>
        /// Nullable, so a row the user never touched is null, which HsWindow treats the same as not
        /// selected.
        /// </summary>
        private bool? _selected;

        /// <summary>
        /// 付款单ID
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                // Notifications fire on every set, even when the value is unchanged, so bindings
                // re-read after any assignment.
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// 单据UID（开单、称重或付款，视接口而定）
        /// </summary>
        public string Uid
        {
            get { return _uid; }
            set
            {
                // Which record Uid names depends on the endpoint, so code should not assume it
                // matches CjUid or CzUid.
                _uid = value;
                OnPropertyChanged("Uid");
            }
        }

        /// <summary>
        /// 开单UID
        /// </summary>
        public string CjUid
        {
            get { return _cjUid; }
            set
            {
                _cjUid = value;
                OnPropertyChanged("CjUid");
            }
        }

        /// <summary>
        /// 称重UID
        /// </summary>
        public string CzUid
        {
            get { return _czUid; }
            set
            {
                // HsWindow.CalculateHs submits this value, not Id, for each selected row.
                _czUid = value;
                OnPropertyChanged("CzUid");
            }
        }

        /// <summary>
        /// 状态，见 ShStateEnum
        /// </summary>
        public int? State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// 称重方式，见 CzModeEnum
        /// </summary>
        public int? CzMode
        {
            get { return _czMode; }
            set
            {
                _czMode = value;
                // IsGross, IsTareMode and IsShowCarNo all derive from CzMode, so each is announced
                // here; otherwise bound views would keep the old value.
                OnPropertyChanged("CzMode");
                OnPropertyChanged("IsGross");
                OnPropertyChanged("IsTareMode");
                OnPropertyChanged("IsShowCarNo");
            }
        }

        /// <summary>
        /// 核算批次号，有值即已核算
        /// </summary>
        public string BatchCode
        {
            get { return _batchCode; }
            set
            {
                _batchCode = value;
                OnPropertyChanged("BatchCode");
            }
        }

        /// <summary>
        /// 会员ID
        /// </summary>
        public string VipId
        {
            get { return _vipId; }
            set
            {
                _vipId = value;
                OnPropertyChanged("VipId");
            }
        }

        public string VipCode
        {
            get { return _vipCode; }
            set
            {
                _vipCode = value;
                OnPropertyChanged("VipCode");
            }
        }

        public string VipName
        {
            get { return _vipName; }
            set
            {
                _vipName = value;
                OnPropertyChanged("VipName");
            }
        }

        /// <summary>
        /// 会员当日序号
        /// </summary>
        public int? VipPx
        {
            get { return _vipPx; }
            set
            {
                _vipPx = value;
                OnPropertyChanged("VipPx");
                // VipPxAsString is computed on read, so its name is announced along with VipPx.
                OnPropertyChanged("VipPxAsString");
            }
        }

        /// <summary>
        /// 开单序号
        /// </summary>
        public int? CjPx
        {
            get { return _cjPx; }
            set
            {
                _cjPx = value;
                OnPropertyChanged("CjPx");
                // CjPxAsString is announced alongside CjPx for the same reason.
                OnPropertyChanged("CjPxAsString");
            }
        }

        /// <summary>
        /// 品名ID
        /// </summary>
        public string ProductId
        {
            get { return _productId; }
            set
            {
                // SummarizeProducts groups pending documents by this value, and null values fall
                // into one shared row.
                _productId = value;
                OnPropertyChanged("ProductId");
            }
        }

        public string ProductName
        {
            get { return _productName; }
            set
            {
                _productName = value;
                OnPropertyChanged("ProductName");
            }
        }

        public string CarNo
        {
            get { return _carNo; }
            set
            {
                _carNo = value;
                OnPropertyChanged("CarNo");
                // CarNoOrSeller reads both CarNo and Seller, so either setter announces it.
                OnPropertyChanged("CarNoOrSeller");
            }
        }

        /// <summary>
        /// 卖方
        /// </summary>
        public string Seller
        {
            get { return _seller; }
            set
            {
                _seller = value;
                OnPropertyChanged("Seller");
                // A new Seller matters whenever CarNo is blank, so CarNoOrSeller is announced here
                // too.
                OnPropertyChanged("CarNoOrSeller");
            }
        }

        /// <summary>
        /// 单价
        /// </summary>
        public double? Price
        {
            get { return _price; }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
            }
        }

        /// <summary>
        /// 扣重比例
        /// </summary>
        public double? WeightMinusRatio
        {
            get { return _weightMinusRatio; }
            set
            {
                _weightMinusRatio = value;
                OnPropertyChanged("WeightMinusRatio");
            }
        }

        /// <summary>
        /// 毛重 kg
        /// </summary>
        public double? GrossWeight
        {
            get { return _grossWeight; }
            set
            {
                _grossWeight = value;
                OnPropertyChanged("GrossWeight");
            }
        }

        /// <summary>
        /// 皮重 kg
        /// </summary>
        public double? TareWeight
        {
            get { return _tareWeight; }
            set
            {
                _tareWeight = value;
                OnPropertyChanged("TareWeight");
            }
        }

        /// <summary>
        /// 数量 kg
        /// </summary>
        public double? Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                OnPropertyChanged("Weight");
            }
        }

        /// <summary>
        /// 扣重 kg
        /// </summary>
        public double? MinusWeight
        {
            get { return _minusWeight; }
            set
            {
                _minusWeight = value;
                OnPropertyChanged("MinusWeight");
            }
        }

        /// <summary>
        /// 净重 kg
        /// </summary>
        public double? NetWeight
        {
            get { return _netWeight; }
            set
            {
                // Stored in kg; the summary counts a null as 0 when adding weights.
                _netWeight = value;
                OnPropertyChanged("NetWeight");
                // Both display strings derive from NetWeight and are announced with it. A change
                // of tenant weight unit raises no notification, so they refresh only when
                // NetWeight is set again.
                OnPropertyChanged("NetWeightAsSj");
                OnPropertyChanged("NetWeightByWeightUnit");
            }
        }

        /// <summary>
        /// 金额
        /// </summary>
        public double? Money
        {
            get { return _money; }
            set
            {
                _money = value;
                OnPropertyChanged("Money");
            }
        }

        /// <summary>
        /// 处理费单价
        /// </summary>
        public double? HandingCostUnitFee
        {
            get { return _handingCostUnitFee; }
            set
            {
                _handingCostUnitFee = value;
                OnPropertyChanged("HandingCostUnitFee");
            }
        }

        /// <summary>
        /// 处理费
        /// </summary>
        public double? HandingCost
        {
            get { return _handingCost; }
            set
            {
                _handingCost = value;
                OnPropertyChanged("HandingCost");
            }
        }

        /// <summary>
        /// 付款金额
        /// </summary>
        public double? PayMoney
        {
            get { return _payMoney; }
            set
            {
                // Summed into the product rows and the total payment, with null counted as 0.
                _payMoney = value;
                OnPropertyChanged("PayMoney");
            }
        }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public double? PayDiscountMoney
        {
            get { return _payDiscountMoney; }
            set
            {
                _payDiscountMoney = value;
                OnPropertyChanged("PayDiscountMoney");
            }
        }

        /// <summary>
        /// 付款方式代码，见 PayModeEnum
        /// </summary>
        public string PayModes
        {
            get { return _payModes; }
            set
            {
                _payModes = value;
                OnPropertyChanged("PayModes");
                // ZFFS is derived from PayModes, so it is announced with it.
                OnPropertyChanged("ZFFS");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// 开单备注
        /// </summary>
        public string CjDesc
        {
            get { return _cjDesc; }
            set
            {
                _cjDesc = value;
                OnPropertyChanged("CjDesc");
            }
        }

        /// <summary>
        /// 称重备注
        /// </summary>
        public string CzDesc
        {
            get { return _czDesc; }
            set
            {
                _czDesc = value;
                OnPropertyChanged("CzDesc");
            }
        }

        /// <summary>
        /// 付款备注
        /// </summary>
        public string FkDesc
        {
            get { return _fkDesc; }
            set
            {
                _fkDesc = value;
                OnPropertyChanged("FkDesc");
            }
        }

        /// <summary>
        /// 作废原因
        /// </summary>
        public string RejectedDesc
        {
            get { return _rejectedDesc; }
            set
            {
                _rejectedDesc = value;
                OnPropertyChanged("RejectedDesc");
            }
        }

        public string EmployeeCode
        {
            get { return _employeeCode; }
            set
            {
                _employeeCode = value;
                OnPropertyChanged("EmployeeCode");
            }
        }

        public DateTime? CreatedTime
        {
            get { return _createdTime; }
            set
            {
                _createdTime = value;
                OnPropertyChanged("CreatedTime");
            }
        }

        /// <summary>
        /// 称重时间
        /// </summary>
        public DateTime? CzTime
        {
            get { return _czTime; }
            set
            {
                _czTime = value;
                OnPropertyChanged("CzTime");
            }
        }

        /// <summary>
        /// 付款时间
        /// </summary>
        public DateTime? FkTime
        {
            get { return _fkTime; }
            set
            {
                _fkTime = value;
                OnPropertyChanged("FkTime");
            }
        }

        public DateTime? ModifiedTime
        {
            get { return _modifiedTime; }
            set
            {
                _modifiedTime = value;
                OnPropertyChanged("ModifiedTime");
            }
        }

        /// <summary>
        /// 改开单时间
        /// </summary>
        public DateTime? CjModifiedTime
        {
            get { return _cjModifiedTime; }
            set
            {
                _cjModifiedTime = value;
                OnPropertyChanged("CjModifiedTime");
            }
        }

        /// <summary>
        /// 改会员时间
        /// </summary>
        public DateTime? VipModifiedTime
        {
            get { return _vipModifiedTime; }
            set
            {
                _vipModifiedTime = value;
                OnPropertyChanged("VipModifiedTime");
            }
        }

        /// <summary>
        /// 作废时间
        /// </summary>
        public DateTime? RejectedTime
        {
            get { return _rejectedTime; }
            set
            {
                _rejectedTime = value;
                OnPropertyChanged("RejectedTime");
            }
        }

        /// <summary>
        /// 打印状态，见 SHPrintState.EnumState
        /// </summary>
        public int? PrintState
        {
            get { return _printState; }
            set
            {
                _printState = value;
                OnPropertyChanged("PrintState");
            }
        }

        /// <summary>
        /// 核算时是否选中
        /// </summary>
        public bool? Selected
        {
            get { return _selected; }
            set
            {
                // Only a value of true puts this row's CzUid into the accounting request.
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }

        public string CjPxAsString
        {
            // Convert.ToString on a null CjPx returns an empty string, so a missing number
            // displays as blank.
            get { return Convert.ToString(CjPx); }
        }

        public string VipPxAsString
        {
            get { return Convert.ToString(VipPx); }
        }

        /// <summary>
        /// 皮重模式（称毛重再去皮）
        /// </summary>
        public bool IsGross
        {
            // True only when CzMode equals TareMode.Mode, which is 1; a null CzMode or NetMode's 2
            // gives false.
            get { return CzMode == CzModeEnum.TareMode.Mode; }
        }

        /// <summary>
        /// 同 IsGross
        /// </summary>
        public bool IsTareMode
        {
            // An alias of IsGross so views can bind under a separate name; the CzMode setter
            // announces it too.
            get { return IsGross; }
        }

        /// <summary>
        /// 皮重模式是车载过磅，显示车号
        /// </summary>
        public bool IsShowCarNo
        {
            // Another alias of IsGross, so the car number is shown exactly when the mode is
            // TareMode.
            get { return IsGross; }
        }

        /// <summary>
        /// 有车号时为车号，否则为卖方
        /// </summary>
        public string CarNoOrSeller
        {
            // A null, empty or whitespace-only CarNo falls back to Seller, which may itself be
            // null.
            get { return string.IsNullOrWhiteSpace(CarNo) ? Seller : CarNo; }
        }

        /// <summary>
        /// 重量单位为斤时净重的斤数，如 "300斤"；单位为公斤或没有净重时为空
        /// </summary>
        public string NetWeightAsSj
        {
            get
            {
                // Empty unless a weight is present and the tenant unit equals WeightUnitSj;
                // NetWeight 150.25 then gives 300.5 followed by 斤, with the doubled value rounded
                // to two places.
                if (NetWeight == null || TenantConfig.GetProductWeightUnit() != TenantConfig.WeightUnitSj)
                {
                    return "";
                }
                return MathCalculateUtil.Round(NetWeight.Value * 2, 2) + "斤";
            }
        }

        /// <summary>
        /// 按商户重量单位显示的净重，如 "300斤" 或 "150kg"；没有净重时为空
        /// </summary>
        public string NetWeightByWeightUnit
        {
            get
            {
                // Checked first, so a null weight yields an empty string instead of a bare "kg".
                if (NetWeight == null)
                {
                    return "";
                }
                var sj = NetWeightAsSj;
                // Relies on NetWeightAsSj returning exactly an empty string outside the 斤 case;
                // NetWeight 150 then gives "150kg", with the number formatted by double's ToString
                // under the current culture.
                return sj == "" ? NetWeight + "kg" : sj;
            }
        }

        /// <summary>
        /// 付款方式名称，由 PayModes 得出
        /// </summary>
        public string ZFFS
        {
            // Computed through PayModeName.Of on each read; no name is stored.
            get { return PayModeName.Of(PayModes); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising when nothing is subscribed; each setter
            // passes its name literally, which overrides CallerMemberName.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
