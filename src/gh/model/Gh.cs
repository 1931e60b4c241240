/*
 * Models one purchase record that is shared by the ordering, weighing and payment steps and by the
 * accounting window. Every settable property except MqttOpt stores its value and raises
 * PropertyChanged for its own name. Several also raise the names of read-only properties computed
 * from them, because those have no setters of their own to notify. The display strings and
 * gross-mode flags are recomputed on each read from the stored fields and the tenant's weight
 * unit. Selected and BatchCode are what HsWindow reads to pick records for a close-out.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;
using RenlaDex.Properties;
using RenlaDex.tenant.model;

namespace RenlaDex.gh.model
{
    /// <summary>
    /// 代购单据：开单、称重、付款共用一个记录（服务端 JSON，也作请求体）。
    /// 数值都可空，未设置的字段不发送；界面绑定它，所以每个属性都发通知。
    /// </summary>
    public class Gh : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying properties; they are read and written only through
        /// those properties' accessors.
        /// </summary>
        private string _id;
        private string _uid;
        private string _kdUid;
        private string _czUid;
        private int? _state;
        private string _batchCode;
        private string _vipId;
        private string _vipCode;
        private string _vipName;
        private int? _vipPx;
        private int? _kdPx;
        private string _productName;
        private string _carNo;
        private string _seller;
        private string _sellerName;
        private double? _price;
        private double? _grossWeight;
        private double? _tareWeight;
        private double? _weight;
        private double? _money;
        private double? _payMoney;
        private string _payModes;
        private string _description;
        private string _kdDesc;
        private string _czDesc;
        private string _fkDesc;
        private string _rejectedDesc;
        private string _employeeCode;
        private DateTime? _createdTime;
        private DateTime? _czTime;
        private DateTime? _modifiedTime;
        private DateTime? _kdModifiedTime;
        private DateTime? _vipModifiedTime;
        private DateTime? _rejectedTime;
        private int? _printState;
        /// <summary>
        /// Nullable; HsWindow treats only true as selected, so null and false both leave a record
        /// out.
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
                _uid = value;
                OnPropertyChanged("Uid");
            }
        }

        /// <summary>
        /// 开单UID
        /// </summary>
        public string KdUid
        {
            get { return _kdUid; }
            set
            {
                // CalculateHs uses this as the key when pushing accounted records to the main
                // window.
                _kdUid = value;
                OnPropertyChanged("KdUid");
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
                // BuildPostHs sends this value as the product line's CzId.
                _czUid = value;
                OnPropertyChanged("CzUid");
            }
        }

        /// <summary>
        /// 状态，见 GhStateEnum
        /// </summary>
        public int? State
        {
            get { return _state; }
            set
            {
                // CalculateHs pushes GhStateEnum.HsState here for records it has accounted.
                _state = value;
                OnPropertyChanged("State");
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
                // HsWindow's customer load skips any record whose batch code is not blank, and
                // CalculateHs sets it from the server reply.
                _batchCode = value;
                OnPropertyChanged("BatchCode");
            }
        }

        /// <summary>
        /// 买方会员ID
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
                // VipPxAsString is computed from VipPx, so its name is raised as well for bound
                // views.
                OnPropertyChanged("VipPxAsString");
            }
        }

        /// <summary>
        /// 开单序号
        /// </summary>
        public int? KdPx
        {
            get { return _kdPx; }
            set
            {
                _kdPx = value;
                OnPropertyChanged("KdPx");
                // Same pairing as VipPx: the string form is raised too.
                OnPropertyChanged("KdPxAsString");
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
            }
        }

        /// <summary>
        /// 卖方名称
        /// </summary>
        public string SellerName
        {
            get { return _sellerName; }
            set
            {
                _sellerName = value;
                OnPropertyChanged("SellerName");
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
                // Only Price itself is raised; Money is a separate stored value and is not
                // recomputed from Price and Weight here.
                _price = value;
                OnPropertyChanged("Price");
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
                // IsGross and IsTareMode depend on both weights, so a change to either weight
                // raises both names.
                OnPropertyChanged("IsGross");
                OnPropertyChanged("IsTareMode");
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
                // Same as GrossWeight: raising both derived flags keeps bound mode indicators
                // current.
                OnPropertyChanged("TareWeight");
                OnPropertyChanged("IsGross");
                OnPropertyChanged("IsTareMode");
            }
        }

        /// <summary>
        /// 净重或数量 kg
        /// </summary>
        public double? Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                OnPropertyChanged("Weight");
                // Both display strings derive from Weight and are raised with it.
                OnPropertyChanged("WeightAsSj");
                OnPropertyChanged("WeightByWeightUnit");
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
                // HsWindow adds this per record into the goods total, treating null as 0.
                _money = value;
                OnPropertyChanged("Money");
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
                _payMoney = value;
                OnPropertyChanged("PayMoney");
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
                // ZFFS is derived from PayModes, so it is re-notified here.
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
        public string KdDesc
        {
            get { return _kdDesc; }
            set
            {
                _kdDesc = value;
                OnPropertyChanged("KdDesc");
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

        public DateTime? ModifiedTime
        {
            get { return _modifiedTime; }
            set
            {
                _modifiedTime = value;
                OnPropertyChanged("ModifiedTime");
            }
        }

        public DateTime? KdModifiedTime
        {
            get { return _kdModifiedTime; }
            set
            {
                _kdModifiedTime = value;
                OnPropertyChanged("KdModifiedTime");
            }
        }

        /// <summary>
        /// 改买方时间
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
        /// 打印状态，见 PrintStateConstants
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
                // Set per record in the close-out selection; BuildPostHs and CalculateHs act only
                // on records where it is true.
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }

        /// <summary>
        /// 推送操作：1 新增 2 修改 3 删除 0 仅通知
        /// </summary>
        public int MqttOpt { get; set; }

        public string KdPxAsString
        {
            // Convert.ToString on a null int? returns an empty string, so an unset sequence shows
            // blank instead of "0".
            get { return Convert.ToString(KdPx); }
        }

        public string VipPxAsString
        {
            get { return Convert.ToString(VipPx); }
        }

        /// <summary>
        /// 毛重模式（开单时录了皮重，称重时录毛重）；否则是数量模式
        /// </summary>
        public bool IsGross
        {
            // Either weight above zero selects gross mode; both null or zero means quantity mode.
            // Example: tare 2 with gross unset gives true.
            get { return TareWeight.GetValueOrDefault() > 0 || GrossWeight.GetValueOrDefault() > 0; }
        }

        /// <summary>
        /// 同 IsGross
        /// </summary>
        public bool IsTareMode
        {
            // Raised alongside IsGross by both weight setters.
            get { return IsGross; }
        }

        /// <summary>
        /// 重量单位为斤时的斤数，如 "300斤"；单位为公斤或没有重量时为空
        /// </summary>
        public string WeightAsSj
        {
            get
            {
                // Empty both when there is no weight and when the tenant unit is kg, which
                // WeightByWeightUnit relies on.
                if (Weight == null || TenantConfig.GetProductWeightUnit() != TenantConfig.WeightUnitSj)
                {
                    return "";
                }
                // Stored weight is kg: 75.25 kg gives "150.5斤" after rounding to 2 decimals.
                return MathCalculateUtil.Round(Weight.Value * 2, 2) + "斤";
            }
        }

        /// <summary>
        /// 按商户重量单位显示的重量，如 "300斤" 或 "150kg"；没有重量时为空
        /// </summary>
        public string WeightByWeightUnit
        {
            get
            {
                // No weight gives an empty string in either unit.
                if (Weight == null)
                {
                    return "";
                }
                var sj = WeightAsSj;
                // Weight is non-null here, so an empty WeightAsSj can only mean the kg unit; the
                // kg text uses the double's default formatting without rounding.
                return sj == "" ? Weight + "kg" : sj;
            }
        }

        /// <summary>
        /// 付款方式名称，由 PayModes 得出
        /// </summary>
        public string ZFFS
        {
            // Computed on each read from PayModes; nothing is cached.
            get { return PayModeName.Of(PayModes); }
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
