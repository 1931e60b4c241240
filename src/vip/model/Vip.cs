/*
 * Holds one customer row mapped column by column to t_vip through ByTable attributes, with Id as
 * the primary key. It also implements INotifyPropertyChanged through OnPropertyChanged. SzWindow
 * reads Id and VipName when a customer is picked.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.common.annotation;
using RenlaDex.Properties;

namespace RenlaDex.vip.model
{
    /// <summary>
    /// 会员（客户），对应 t_vip。DelFlag、MqttOpt 没有列。
    /// 金额列是 DECIMAL，这里用 double?，Query 能填。
    /// </summary>
    [ByTable(Table = "t_vip")]
    public class Vip : INotifyPropertyChanged
    {
        /// <summary>
        /// Primary key for the ByTable mapping; SzWindow sends it as PostSz.VipId.
        /// </summary>
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        [ByTable(Column = "px")]
        public int? Px { get; set; }

        [ByTable(Column = "vip_code")]
        public string VipCode { get; set; }

        [ByTable(Column = "vip_name")]
        public string VipName { get; set; }

        [ByTable(Column = "pinyin")]
        public string Pinyin { get; set; }

        [ByTable(Column = "mobile_phone")]
        public string MobilePhone { get; set; }

        /// <summary>
        /// 账户余额
        /// </summary>
        [ByTable(Column = "account_balance")]
        public double? AccountBalance { get; set; }

        /// <summary>
        /// Like the other double? amounts, this can hold null for a NULL column rather than reading
        /// as 0.
        /// </summary>
        [ByTable(Column = "predict_account_balance")]
        public double? PredictAccountBalance { get; set; }

        [ByTable(Column = "tag")]
        public string Tag { get; set; }

        [ByTable(Column = "wechat")]
        public string Wechat { get; set; }

        [ByTable(Column = "qq")]
        public string Qq { get; set; }

        [ByTable(Column = "address")]
        public string Address { get; set; }

        [ByTable(Column = "email")]
        public string Email { get; set; }

        [ByTable(Column = "telephone")]
        public string Telephone { get; set; }

        /// <summary>
        /// DateTime? lets a row without this time keep null instead of DateTime.MinValue.
        /// </summary>
        [ByTable(Column = "last_balance_time")]
        public DateTime? LastBalanceTime { get; set; }

        [ByTable(Column = "last_balance_clear_time")]
        public DateTime? LastBalanceClearTime { get; set; }

        [ByTable(Column = "total_not_pay_money")]
        public double? TotalNotPayMoney { get; set; }

        [ByTable(Column = "today_sh_weight")]
        public double? TodayShWeight { get; set; }

        [ByTable(Column = "today_sh_money")]
        public double? TodayShMoney { get; set; }

        [ByTable(Column = "today_pay_money")]
        public double? TodayPayMoney { get; set; }

        [ByTable(Column = "today_pay_discount_money")]
        public double? TodayPayDiscountMoney { get; set; }

        [ByTable(Column = "today_gh_weight")]
        public double? TodayGhWeight { get; set; }

        [ByTable(Column = "today_gh_money")]
        public double? TodayGhMoney { get; set; }

        [ByTable(Column = "today")]
        public DateTime? Today { get; set; }

        /// <summary>
        /// Nullable int, so a row without an enable flag can hold null rather than 0.
        /// </summary>
        [ByTable(Column = "enable_flag")]
        public int? EnableFlag { get; set; }

        [ByTable(Column = "created_time")]
        public DateTime? CreatedTime { get; set; }

        [ByTable(Column = "description")]
        public string Description { get; set; }

        /// <summary>
        /// 1 服务端已删除
        /// </summary>
        public int? DelFlag { get; set; }

        /// <summary>
        /// 推送操作：1 新增 2 修改 3 删除 0 仅通知
        /// </summary>
        public int MqttOpt { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills propertyName with the calling member's name when a setter
            // calls this without arguments, and the null-conditional Invoke does nothing when no
            // handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
