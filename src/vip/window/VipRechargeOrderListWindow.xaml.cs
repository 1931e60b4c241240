/*
 * Shows the server's member payment orders (VipPay) in a list view and, on double-click, opens the
 * detail window that matches each order's document type. Loading goes through
 * RequestUtils.LoadFirstPage into one ObservableCollection, which the view is bound to in the
 * constructor, so the view follows changes to that collection. Reload runs when the window loads,
 * from the reload button and from the public RemoveAndReload. RemoveAndReload first drops the
 * given order locally.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;
using RenlaDex.login.window;
using RenlaDex.vip.model;

namespace RenlaDex.vip.window
{
    /// <summary>
    /// 充值单列表
    /// </summary>
    public partial class VipRechargeOrderListWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        /// <summary>
        /// The view is bound to this one instance, so its contents must change in place. Assigning
        /// a new collection would leave the view showing the old one.
        /// </summary>
        private readonly ObservableCollection<VipPay> _observedVipPays = new ObservableCollection<VipPay>();

        /// <summary>
        /// Set while a first-page load is in flight, so overlapping reloads are dropped.
        /// </summary>
        private volatile bool _loading;

        public VipRechargeOrderListWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            VipPayListView.ItemsSource = _observedVipPays;
        }

        private void VipRechargeOrderListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 移除充值单并重新加载
        /// </summary>
        public void RemoveAndReload(VipPay vipPay)
        {
            // Orders match by Id, not by reference. A removal shows even when the Reload below
            // returns early because a load is already running.
            if (vipPay != null) RequestUtils.Remove(_observedVipPays, observed => observed.Id == vipPay.Id);

            Reload();
        }

        /// <summary>
        /// 加载第一页充值单
        /// </summary>
        private async void Reload()
        {
            // A call made while loading is ignored rather than queued, so a reload click during a
            // load has no effect.
            if (_loading) return;
            _loading = true;
            // With PageSize 50 this asks for pageNum=1&pageSize=50.
            await RequestUtils.LoadFirstPage(this, "/tenant/vips/pay?pageNum=1&pageSize=" + PageSize, _observedVipPays);
            _loading = false;
        }

        /// <summary>
        /// 结算帮助：代收、代购各有一页
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // ShMode opens one help window and any other mode opens the other.
            if (LoginWindow.CurrentMode == Constants.ShMode)
            {
                new VipJsHelpWindow(this).Show();
            }
            else
            {
                new VipJsGhHelpWindow(this).Show();
            }
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void VipPayListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vipPay = VipPayListView.SelectedItem as VipPay;
            if (vipPay == null) return;
            // Document types other than these three codes open nothing.
            switch (vipPay.DocumentType)
            {
                case DocumentTypeEnum.HYJS_CODE:
                    new VipJsOrderWindow(vipPay, this).ShowDialog();
                    break;
                case DocumentTypeEnum.HYYF_CODE:
                    new VipYfOrderWindow(vipPay, this).ShowDialog();
                    break;
                case DocumentTypeEnum.HYTK_CODE:
                    new VipTkOrderWindow(vipPay, this).ShowDialog();
                    break;
            }
        }
    }
}
