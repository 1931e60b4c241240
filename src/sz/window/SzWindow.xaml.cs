/*
 * Lists expense orders and creates new ones. The constructor binds the list, fills the
 * expense-type choices from local t_sz_type rows, and offers five pay modes with the first
 * preselected. The page loads when the window opens, on reload, and after a save or removal.
 * Save_Click checks permission and input, posts a PostSz to the server, and on success clears the
 * amount and description before reloading. A double-click opens the selected order in a modal
 * SzOrderWindow.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.sz.model;
using RenlaDex.vip.model;
using RenlaDex.vip.window;

namespace RenlaDex.sz.window
{
    /// <summary>
    /// 支出单列表
    /// </summary>
    public partial class SzWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        private readonly ObservableCollection<SzOrder> _observedSzOrders = new ObservableCollection<SzOrder>();

        private volatile bool _loading;

        /// <summary>
        /// Guards Save_Click the way _loading guards Reload, so a second click while a post is in
        /// flight sends nothing.
        /// </summary>
        private volatile bool _saving;

        /// <summary>
        /// 新支出单的客户，可不选
        /// </summary>
        private Vip _vip;

        public SzWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            SzListView.ItemsSource = _observedSzOrders;
            SzWidget.SzTypeComboBox.DisplayMemberPath = "SzTypeName";
            SzWidget.SzTypeComboBox.ItemsSource = SqliteHelper.Instance.Query<SzType>(Constants.AutoMode, "select * from t_sz_type");
            PayModeComboBox.ItemsSource = new List<PayModeEnum> { PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK, PayModeEnum.SZ };
            // Preselecting index 0 keeps SelectedItem non-null, which Save_Click relies on when it
            // casts the item to PayModeEnum.
            PayModeComboBox.SelectedIndex = 0;
        }

        private void SzWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 移除支出单并重新加载
        /// </summary>
        public void RemoveAndReload(SzOrder szOrder)
        {
            // The local removal comes before Reload, so the row is gone even if a load already in
            // progress makes Reload return early.
            if (szOrder != null) RequestUtils.Remove(_observedSzOrders, observed => observed.Id == szOrder.Id);

            Reload();
        }

        /// <summary>
        /// 加载第一页支出单
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            await RequestUtils.LoadFirstPage(this, "/tenant/sz?pageNum=1&pageSize=" + PageSize, _observedSzOrders);
            _loading = false;
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 选择支出的客户
        /// </summary>
        private void VipButton_Click(object sender, RoutedEventArgs e)
        {
            new VipListPopupWindow(this)
            {
                DoSelectVip = vip =>
                {
                    // The chosen customer stays in _vip for every later save, since nothing in
                    // this window clears it.
                    _vip = vip;
                    VipButton.Content = vip.VipName;
                }
            }.ShowDialog();
        }

        /// <summary>
        /// 保存新的支出单，成功后清空输入并重新加载
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.Sz, this, true)) return;
            var szType = SzWidget.SzTypeComboBox.SelectedItem as SzType;
            double money;
            // The amount is parsed after trimming; text that is not a number, such as "12元", fails
            // TryParse and shows the prompt.
            if (szType == null || !double.TryParse(SzWidget.SzJe.Text.Trim(), out money))
            {
                new MessageWindow("请选择支出类型并输入金额！", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }
            // This check comes after validation, so the prompt can still appear while a save is
            // running.
            if (_saving) return;
            _saving = true;
            // VipId is null when no customer was chosen; a blank or whitespace-only description is
            // sent as null, otherwise it is trimmed.
            var postSz = new PostSz
            {
                VipId = _vip == null ? null : _vip.Id,
                SzTypeId = szType.Id,
                PayModes = ((PayModeEnum)PayModeComboBox.SelectedItem).Code,
                PayMoney = money,
                Description = string.IsNullOrWhiteSpace(SzWidget.DescriptionText.Text) ? null : SzWidget.DescriptionText.Text.Trim()
            };
            await RequestUtils.Send(this, () => ByHttpClient.Post<SzOrder>("/tenant/sz", postSz), result =>
            {
                // The expense type, pay mode and selected customer are left as they are; only the
                // amount and description are cleared.
                SzWidget.SzJe.Text = string.Empty;
                SzWidget.DescriptionText.Text = string.Empty;
                Reload();
            });
            // Cleared only after the request and its callback have finished.
            _saving = false;
        }

        private void SzListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var szOrder = SzListView.SelectedItem as SzOrder;
            if (szOrder == null) return;
            new SzOrderWindow(szOrder, this).ShowDialog();
        }
    }
}
