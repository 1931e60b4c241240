/*
 * Manages the locally stored Vips: a searchable list with totals, and a detail panel for the
 * selected Vip where it can be edited, given a deposit (HYYF) or refunded (HYTK). Every change is
 * posted to the server through Submit. On result code "1", Submit calls the current mode's sync
 * service so the local store can take up the server's state. The callback given to
 * RequestUtils.Send then runs LoadVips, which rereads all Vips, recomputes the totals and
 * reselects the affected Vip. The panel edits a VipDetailModel copy, so the listed Vip only
 * changes through a save and reload. Search text lives in VipListModel.Kw, and its change
 * notification refilters the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.login.window;
using RenlaDex.result;
using RenlaDex.sync.service;
using RenlaDex.vip.model;
using RenlaDex.vip.service;

namespace RenlaDex.vip.window
{
    /// <summary>
    /// 客户：本地客户列表（t_vip）与汇总，选中客户的资料编辑、预付与退款
    /// </summary>
    public partial class VipWindow : Window
    {
        /// <summary>
        /// DataContext of the summary panel. It holds the count, the two totals and the search word
        /// Kw.
        /// </summary>
        private readonly VipListModel _vipListModel = new VipListModel();

        /// <summary>
        /// Replaced as a whole by each LoadVips. ShowVips only filters it.
        /// </summary>
        private List<Vip> _vips = new List<Vip>();

        /// <summary>
        /// 右侧显示的客户
        /// </summary>
        private VipDetailModel _detail;

        /// <summary>
        /// Set while a post is in flight, so a second Save, Yf or Tk click meanwhile is ignored.
        /// </summary>
        private volatile bool _onSubmit;

        public VipWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            SummaryPanel.DataContext = _vipListModel;
            _vipListModel.PropertyChanged += (sender, e) =>
            {
                // Only Kw refilters; changes to the totals do not.
                if (e.PropertyName == "Kw") ShowVips();
            };
            // Only these four pay modes are offered, and index 0 (XJ) is preselected. That is why
            // DoPay can cast SelectedItem to PayModeEnum without a null check.
            PayModeComboBox.ItemsSource = new List<PayModeEnum> { PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK };
            PayModeComboBox.SelectedIndex = 0;
            // A null id matches no Vip, so the detail panel starts hidden.
            LoadVips(null);
        }

        /// <summary>
        /// 从 t_vip 读取客户并计算汇总，再选中指定客户
        /// </summary>
        private void LoadVips(string selectedVipId)
        {
            _vips = VipService.SelectAll();
            // The totals cover every Vip, not only the filtered ones. Null amounts count as 0, so
            // balances 12.5, null and 3.25 sum to 15.75 before rounding to 2 decimals.
            _vipListModel.VipCount = _vips.Count;
            _vipListModel.Yfye = MathCalculateUtil.RoundAsStringWithDecimalExactly(_vips.Sum(v => v.AccountBalance ?? 0), 2);
            _vipListModel.Ysqk = MathCalculateUtil.RoundAsStringWithDecimalExactly(_vips.Sum(v => v.TotalNotPayMoney ?? 0), 2);
            ShowVips();
            // Selecting the Vip raises SelectionChanged, which fills the panel. The handler
            // ignores a null selection, so when the id is missing the explicit ShowDetail(null)
            // hides the panel.
            VipListView.SelectedItem = _vips.FirstOrDefault(v => v.Id == selectedVipId);
            if (VipListView.SelectedItem == null) ShowDetail(null);
        }

        /// <summary>
        /// 按搜索词（编号、名称、拼音、手机）过滤列表
        /// </summary>
        private void ShowVips()
        {
            // Kw may be null before the user types. Matching works as in the popup list, with the
            // mobile phone added as a fourth field.
            var kw = (_vipListModel.Kw ?? string.Empty).Trim();
            VipListView.ItemsSource = kw == string.Empty
                ? _vips
                : _vips.Where(v => (v.VipCode ?? "").Contains(kw) || (v.VipName ?? "").Contains(kw)
                                   || (v.Pinyin ?? "").ToLower().Contains(kw.ToLower()) || (v.MobilePhone ?? "").Contains(kw)).ToList();
        }

        private void ShowDetail(Vip vip)
        {
            if (vip == null)
            {
                _detail = null;
            }
            else
            {
                _detail = new VipDetailModel();
                // The panel gets a copy, so typing in it never changes the Vip held in _vips.
                BeanUtils.CopyProperties(vip, _detail);
                // Refund is only offered while the balance is above 0; a null balance counts as 0.
                _detail.TkButtonVisibility = (vip.AccountBalance ?? 0) > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            DetailGrid.DataContext = _detail;
            // Hidden rather than Collapsed keeps the panel's space in the layout.
            DetailGrid.Visibility = _detail == null ? Visibility.Hidden : Visibility.Visible;
            // Pay inputs are cleared on every switch, so an amount typed for one Vip is not
            // carried over to another.
            PayMoneyTextBox.Text = string.Empty;
            PayDescriptionTextBox.Text = string.Empty;
        }

        private void VipListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vip = VipListView.SelectedItem as Vip;
            // A null selection leaves the panel as it is, which keeps the blank Vip from Add on
            // show.
            if (vip != null) ShowDetail(vip);
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.VipEdit, this, true)) return;
            // The selection is cleared first. The blank Vip has a null Id, so DoPay refuses it and
            // Save posts a null Id.
            VipListView.SelectedItem = null;
            ShowDetail(new Vip());
            _detail.ReadOnly = false;
        }

        /// <summary>
        /// 编辑 / 取消：取消时恢复为列表中的资料
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (_detail == null) return;
            if (_detail.ReadOnly)
            {
                if (!PermissionEnum.Check(PermissionEnum.VipEdit, this, true)) return;
                _detail.ReadOnly = false;
            }
            else
            {
                // Cancel rebuilds the copy from the listed Vip. For an unsaved new Vip the
                // selection is null, so the panel hides.
                ShowDetail(VipListView.SelectedItem as Vip);
            }
        }

        /// <summary>
        /// 保存客户资料（新增或修改）
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (_detail == null) return;
            // Only these fields are sent. Code, pinyin and balances come back through the sync.
            var postVip = new PostVip
            {
                Id = _detail.Id,
                VipName = _detail.VipName,
                MobilePhone = _detail.MobilePhone,
                Telephone = _detail.Telephone,
                Tag = _detail.Tag,
                Address = _detail.Address,
                Description = _detail.Description
            };
            // The Vip to reselect is the server's returned id. If Data is null it falls back to
            // the posted id, which for a new Vip is null, so nothing gets selected.
            Submit(() => ByHttpClient.Post<Vip>("/tenant/vips", postVip), result => result.Data == null ? postVip.Id : result.Data.Id);
        }

        private void Yf_Click(object sender, RoutedEventArgs e)
        {
            DoPay(DocumentTypeEnum.HYYF);
        }

        private void Tk_Click(object sender, RoutedEventArgs e)
        {
            DoPay(DocumentTypeEnum.HYTK);
        }

        /// <summary>
        /// 预付或退款：金额记到服务端，客户余额随后同步
        /// </summary>
        private void DoPay(DocumentTypeEnum documentType)
        {
            // The Vip must already be saved (non-null Id), and the VipJs permission is checked
            // after that.
            if (_detail == null || _detail.Id == null) return;
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this, true)) return;
            double money;
            // Only text that does not parse as a double is rejected, such as empty or "12a". "0"
            // passes this check.
            if (!double.TryParse(PayMoneyTextBox.Text.Trim(), out money))
            {
                new MessageWindow("请输入金额！", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }
            var postVipPay = new PostVipPay
            {
                VipId = _detail.Id,
                DocumentType = documentType.Code,
                PayModes = ((PayModeEnum)PayModeComboBox.SelectedItem).Code,
                PayMoney = money,
                Description = string.IsNullOrWhiteSpace(PayDescriptionTextBox.Text) ? null : PayDescriptionTextBox.Text.Trim()
            };
            // The same Vip is reselected after the reload, so its new balance shows.
            Submit(() => ByHttpClient.Post<VipPay>("/tenant/vips/pay", postVipPay), result => postVipPay.VipId);
        }

        /// <summary>
        /// 提交到服务端；成功后同步本地客户表，重新加载并选中该客户
        /// </summary>
        private async void Submit<T>(Func<Result<T>> post, Func<Result<T>, string> vipIdOf)
        {
            if (_onSubmit) return;
            _onSubmit = true;
            await RequestUtils.Send(this, () =>
            {
                var result = post();
                if (result.Code == "1")
                {
                    // GhMode syncs through GhSyncService and any other mode through SyncService.
                    if (LoginWindow.CurrentMode == Constants.GhMode) GhSyncService.DoSync(false);
                    else SyncService.DoSync(false);
                }
                return result;
            }, result => LoadVips(vipIdOf(result)));
            // Reset only after the awaited send, which keeps the guard up for the whole post, sync
            // and reload.
            _onSubmit = false;
        }
    }
}
