/*
 * Runs the collection desk: an order entry form plus two card lists for orders waiting to be
 * weighed or paid, bound to collections changed on the UI thread. The lists are rebuilt from the
 * sync cache on load and after each sync, and updated in place from MQTT pushes and dialog
 * callbacks through Arrange, which keeps a card in at most one list. Cards removed by hand are
 * remembered in _removedCjUids for the life of the window, so sync and pushes do not bring them
 * back. Shared window chores go through MainWindowChain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common;
using RenlaDex.common.interval;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.login.window;
using RenlaDex.product.model;
using RenlaDex.sh.cache;
using RenlaDex.sh.control;
using RenlaDex.sh.hs.window;
using RenlaDex.sh.model;
using RenlaDex.sh.window;
using RenlaDex.sync.service;
using RenlaDex.sz.window;
using RenlaDex.upgrade;
using RenlaDex.vip.model;
using RenlaDex.vip.window;

namespace RenlaDex
{
    /// <summary>
    /// 代收主窗口
    /// </summary>
    public partial class ShMainWindow : Window
    {
        /// <summary>
        /// Set in the constructor and cleared in DoClose.
        /// </summary>
        public static ShMainWindow Current { get; private set; }

        /// <summary>
        /// 待称重的单据（状态1、2）
        /// </summary>
        private readonly ObservableCollection<Sh> _waitCzShs = new ObservableCollection<Sh>();

        /// <summary>
        /// 待付款的单据（状态3）
        /// </summary>
        private readonly ObservableCollection<Sh> _waitFkShs = new ObservableCollection<Sh>();

        /// <summary>
        /// 在桌面上移除的单据，同步后不再显示
        /// </summary>
        private readonly HashSet<string> _removedCjUids = new HashSet<string>();

        /// <summary>
        /// 开单选择的买方
        /// </summary>
        private Vip _cjVip;

        /// <summary>
        /// 退出登录、清空重启或确认关闭后为true，关闭时不再询问
        /// </summary>
        private bool _isClosed;

        /// <summary>
        /// Unlike the purchasing desk, this window hooks the sync and push events in its
        /// constructor; DoClose unhooks them.
        /// </summary>
        public ShMainWindow()
        {
            InitializeComponent();
            Current = this;
            ClearUtils.IsShWindowOn = true;
            WaitCzItemsControl.ItemsSource = _waitCzShs;
            WaitFkItemsControl.ItemsSource = _waitFkShs;
            SyncService.SyncComplete += OnSyncComplete;
            ShMqttClient.MessageDealer += DealMqttMessage;
        }

        private void ShMainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Products and cached orders are shown first. The background sync then raises
            // SyncComplete, and OnSyncComplete rebuilds both again.
            LoadProducts();
            LoadCachedShs();
            // 定时同步五分钟后才第一次执行，这里先拉一次待称重、待付款的单据
            Task.Run(() => SyncService.DoSync(true));

            ResetEmployeeInfo();
            SetNetWorkStatus(TimeInterval.GetInstance().NetWorkStatus);
        }

        /// <summary>
        /// 更新系统时间
        /// </summary>
        public void UpdateTime(DateTime dateTime)
        {
            MainWindowChain.UpdateTime(TimeTextBlock, dateTime);
        }

        /// <summary>
        /// 显示网络状态
        /// </summary>
        public void SetNetWorkStatus(bool isConnect)
        {
            MainWindowChain.SetNetWorkStatus(NetWorkTextBlock, isConnect);
        }

        /// <summary>
        /// 显示或隐藏新公告提示
        /// </summary>
        public void ShowOrHideNotice(bool show)
        {
            MainWindowChain.ShowOrHideNotice(NoticeTextBlock, show);
        }

        private void Notice_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainWindowChain.ShowNotice(this, NoticeTextBlock);
        }

        /// <summary>
        /// 提示升级：最低版本高于本版本时必须升级
        /// </summary>
        public void ShowUpgradeInfo(UpgradeInfo upgradeInfo)
        {
            MainWindowChain.ShowUpgradeInfo(this, upgradeInfo, DoExit);
        }

        /// <summary>
        /// 账户已清空：清除本地数据，回到登录窗口
        /// </summary>
        public void ClearDataAndRestart()
        {
            MainWindowChain.ClearDataAndRestart(this, DoClose);
        }

        /// <summary>
        /// 重新显示当前职员
        /// </summary>
        public void ResetEmployeeInfo()
        {
            MainWindowChain.ResetEmployeeInfo(EmployeeTextBlock);
        }

        /// <summary>
        /// 退出登录并关闭窗口；登录窗口由调用方打开
        /// </summary>
        public void DoLogoutAndClose()
        {
            MainWindowChain.DoLogoutAndClose(this, StopServices, DoClose);
        }

        /// <summary>
        /// 按采集单号更新单据，只写入非空字段
        /// </summary>
        public void UpdateByCjUid(Sh sh)
        {
            // Orders with an unknown CjUid are ignored here, so a new order has to go through
            // TryAddShToObserved.
            if (sh == null || string.IsNullOrWhiteSpace(sh.CjUid)) return;

            var observed = FindObserved(sh.CjUid);
            if (observed == null) return;
            BeanUtils.CopyProperties(sh, observed);
            // Copies the new values into the existing card object, then moves the card only if its
            // state now belongs to the other list or to none.
            Arrange(observed, true);
        }

        /// <summary>
        /// 单据不在列表中时加到最前
        /// </summary>
        public void TryAddShToObserved(Sh sh)
        {
            if (sh == null || string.IsNullOrWhiteSpace(sh.CjUid) || FindObserved(sh.CjUid) != null) return;

            // Adding an order clears any earlier hand removal of its CjUid.
            _removedCjUids.Remove(sh.CjUid);
            // A card whose state fits neither list is not added.
            Arrange(sh, true);
        }

        /// <summary>
        /// Linear search through the weighing list, then the payment list.
        /// </summary>
        private Sh FindObserved(string cjUid)
        {
            foreach (var observed in _waitCzShs)
            {
                if (observed.CjUid == cjUid) return observed;
            }

            foreach (var observed in _waitFkShs)
            {
                if (observed.CjUid == cjUid) return observed;
            }

            return null;
        }

        /// <summary>
        /// 按状态放进待称重（1、2）或待付款（3）列表，其他状态（已付款、已核算、作废）移出桌面
        /// </summary>
        private void Arrange(Sh sh, bool atFront)
        {
            // WaitWeighState and the literal state 2 both map to the weighing list, WeighedState
            // maps to the payment list, and any other state maps to null.
            var target = sh.State == ShStateEnum.WaitWeighState || sh.State == 2 ? _waitCzShs : sh.State == ShStateEnum.WeighedState ? _waitFkShs : null;
            // A card already in its target list keeps its position, so updates that do not change
            // its state do not reorder it.
            if (target != null && target.Contains(sh)) return;

            // Example: a weighing card whose state becomes WeighedState is removed from the
            // weighing list and inserted into the payment list, at the front when atFront is true.
            _waitCzShs.Remove(sh);
            _waitFkShs.Remove(sh);
            if (target == null) return;
            if (atFront)
            {
                target.Insert(0, sh);
            }
            else
            {
                target.Add(sh);
            }
        }

        /// <summary>
        /// 用同步缓存（GET /tenant/sh/d/1-2-3）重建待称重、待付款列表
        /// </summary>
        private void LoadCachedShs()
        {
            _waitCzShs.Clear();
            _waitFkShs.Clear();
            // Iterates a copy of the cached list and appends each order in cache order.
            foreach (var sh in new List<Sh>(ShCache2.GetCachedShList()))
            {
                // Hand-removed orders stay hidden even though the cache still contains them.
                if (_removedCjUids.Contains(sh.CjUid)) continue;
                Arrange(sh, false);
            }
        }

        private void LoadProducts()
        {
            var products = new List<Product>();
            foreach (var product in SqliteHelper.Instance.Query<Product>(Constants.ShMode, "select * from t_product order by px asc"))
            {
                // Only rows whose EnableFlag is non-zero are offered.
                if (product.EnableFlag != 0) products.Add(product);
            }

            // 同步、推送后重新加载时保留已选的品名
            var selectedId = ProductComboBox.SelectedValue;
            ProductComboBox.ItemsSource = products;
            // If the remembered product is no longer among the items, nothing ends up selected.
            ProductComboBox.SelectedValue = selectedId;
        }

        private void OnSyncComplete()
        {
            // Queued because a sync may complete off the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadProducts();
                LoadCachedShs();
            }));
        }

        /// <summary>
        /// MQTT推送：单据变化更新桌面（不在桌面上的新单据加入），品名变化重新加载
        /// </summary>
        private void DealMqttMessage(string key, object o)
        {
            if (key == "Cj")
            {
                // The payload is cast directly, so a Cj message must carry a List<Sh>.
                var shs = (List<Sh>) o;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var sh in shs)
                    {
                        // Known cards are updated in place. Unknown cards are added unless they
                        // were removed by hand on this desk, so a removed order stays off even
                        // when it changes.
                        if (FindObserved(sh.CjUid) != null)
                        {
                            UpdateByCjUid(sh);
                        }
                        else if (!_removedCjUids.Contains(sh.CjUid))
                        {
                            TryAddShToObserved(sh);
                        }
                    }
                }));
            }
            else if (key == "Product")
            {
                Dispatcher.BeginInvoke(new Action(LoadProducts));
            }
        }

        private void CjVip_Click(object sender, RoutedEventArgs e)
        {
            new VipListPopupWindow(this)
            {
                DoSelectVip = vip =>
                {
                    // Selecting no buyer clears _cjVip and resets the button text.
                    _cjVip = vip;
                    CjVipButton.Content = vip == null ? "选择买方" : vip.VipName;
                }
            }.ShowDialog();
        }

        /// <summary>
        /// 开单：新单据交给服务器，成功后放进待称重列表
        /// </summary>
        private async void PostShCj_Click(object sender, RoutedEventArgs e)
        {
            // The product combo's SelectedValue must be a non-blank string.
            var productId = ProductComboBox.SelectedValue as string;
            if (string.IsNullOrWhiteSpace(productId))
            {
                new MessageWindow("请选择品名！", false, false, this).ShowDialog();
                return;
            }

            double price;
            // The price must parse as a positive number; on failure the price box receives focus.
            if (!double.TryParse(PriceTextBox.Text.Trim(), out price) || price <= 0)
            {
                new MessageWindow("请填写单价！", false, false, this).ShowDialog();
                PriceTextBox.Focus();
                return;
            }

            double ratio;
            // The buyer is optional here. The weight ratio is sent only when it parses as a
            // positive number; otherwise it is null.
            var postShCj = new PostShCj
            {
                // 重发同一单时服务器按Uid认出，不会重复开单
                Uid = Guid.NewGuid().ToString("N"),
                VipId = _cjVip == null ? null : _cjVip.Id,
                ProductId = productId,
                CarNo = string.IsNullOrWhiteSpace(CarNoTextBox.Text) ? null : CarNoTextBox.Text.Trim(),
                Seller = string.IsNullOrWhiteSpace(SellerTextBox.Text) ? null : SellerTextBox.Text.Trim(),
                Price = price,
                WeightMinusRatio = double.TryParse(WeightMinusRatioTextBox.Text.Trim(), out ratio) && ratio > 0 ? ratio : (double?) null,
                Description = string.IsNullOrWhiteSpace(CjDescTextBox.Text) ? null : CjDescTextBox.Text.Trim()
            };

            await RequestUtils.Send(this, () => ByHttpClient.Post<Sh>("/tenant/sh/cj", postShCj), result =>
            {
                // TryAddShToObserved returns early when Data is null or when a push has already
                // added the card.
                TryAddShToObserved(result.Data);
                if (result.Data != null)
                {
                    result.Data.PrintState = (int) print.model.SHPrintState.EnumState.cj;
                    print.utils.PrintUtils.PrintSh(result.Data, true);
                }
                // Only car number, seller and description are cleared; buyer, product and price
                // are kept for the next order.
                CarNoTextBox.Text = "";
                SellerTextBox.Text = "";
                CjDescTextBox.Text = "";
            });
        }

        /// <summary>
        /// 点待称重的单据称重，点待付款的单据付款
        /// </summary>
        private void WaitCzFkWidget_Click(object sender, RoutedEventArgs e)
        {
            var sh = ((WaitCzFkWidget) sender).Sh;
            // WeighedState cards open payment; every other state opens weighing.
            if (sh.State == ShStateEnum.WeighedState)
            {
                new FkWindow(sh, this).ShowDialog();
            }
            else
            {
                new CzWindow(sh, this).ShowDialog();
            }
        }

        /// <summary>
        /// 修改：已称重的单据修改称重单，待称重的单据重新称重
        /// </summary>
        private void WaitCzFkWidget_ModifyClick(object sender, RoutedEventArgs e)
        {
            var sh = ((WaitCzFkWidget) sender).Sh;
            if (sh.State == ShStateEnum.WeighedState)
            {
                new ModifyCzOrderWindow2(sh, this).ShowDialog();
            }
            else
            {
                new CzWindow(sh, this).ShowDialog();
            }
        }

        /// <summary>
        /// 从桌面移除（只在本机，不改单据）
        /// </summary>
        private void WaitCzFkWidget_RemoveClick(object sender, RoutedEventArgs e)
        {
            var sh = ((WaitCzFkWidget) sender).Sh;
            // Recording the CjUid keeps sync and pushes from adding the card back; the order
            // itself is not changed.
            _removedCjUids.Add(sh.CjUid);
            _waitCzShs.Remove(sh);
            _waitFkShs.Remove(sh);
        }

        private void FkHelp_Click(object sender, RoutedEventArgs e)
        {
            new FkHelpWindow(this).ShowDialog();
        }

        private void CzOrderList_Click(object sender, RoutedEventArgs e)
        {
            new CzOrderListWindow(this).Show();
        }

        private void FkOrderList_Click(object sender, RoutedEventArgs e)
        {
            new FkOrderListWindow(this).Show();
        }

        private void Hs_Click(object sender, RoutedEventArgs e)
        {
            new HsWindow(this).Show();
        }

        private void Vip_Click(object sender, RoutedEventArgs e)
        {
            new VipWindow(this).Show();
        }

        private void VipRechargeOrderList_Click(object sender, RoutedEventArgs e)
        {
            new VipRechargeOrderListWindow(this).Show();
        }

        private void Sz_Click(object sender, RoutedEventArgs e)
        {
            new SzWindow(this).Show();
        }

        /// <summary>
        /// 重打上一张小票
        /// </summary>
        private void RepeatPrint_Click(object sender, RoutedEventArgs e)
        {
            if (print.utils.PrintUtils.CanPrint(this))
            {
                print.utils.PrintUtils.RepeatPrint();
            }
        }

        private void PrintSettings_Click(object sender, RoutedEventArgs e)
        {
            new settings.window.GhSettingsWindow(this).ShowDialog();
        }

        private void Lock_Click(object sender, RoutedEventArgs e)
        {
            new LockWindow(this).ShowDialog();
        }

        /// <summary>
        /// 交班：换成本模式库里启用的另一位职员
        /// </summary>
        private void EmployeeReset_Click(object sender, RoutedEventArgs e)
        {
            MainWindowChain.ResetEmployee(this, Constants.ShMode);
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            new LoginWindow().Show();
            DoLogoutAndClose();
        }

        private void ShMainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            MainWindowChain.ConfirmClose(this, _isClosed, e, DoExit);
        }

        /// <summary>
        /// 停止代收的同步、推送和时钟；登录窗口加载时重新启动时钟
        /// </summary>
        private void StopServices()
        {
            // Stops the sync timer here and the clock below; DoLogoutAndClose starts the clock
            // again.
            SyncService.CloseInterval();
            // 在后台断开，MQTT消息线程可能正等着界面线程
            Task.Run(() => ShMqttClient.Disconnect());
            TimeInterval.GetInstance().Close();
        }

        private void DoClose()
        {
            // The static events are unhooked first, and _isClosed is set before Close so that
            // ConfirmClose lets this close through.
            SyncService.SyncComplete -= OnSyncComplete;
            ShMqttClient.MessageDealer -= DealMqttMessage;
            _isClosed = true;
            ClearUtils.IsShWindowOn = false;
            Current = null;
            Close();
        }

        private void DoExit()
        {
            MainWindowChain.DoExit(this, StopServices, DoClose);
        }
    }
}
