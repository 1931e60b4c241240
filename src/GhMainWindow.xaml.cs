/*
 * Runs the purchasing desk: an order entry panel plus three card lists for orders waiting to be
 * weighed, paid or settled, all changed only on the UI thread. Cards come from the cached pending
 * list, which is rebuilt on load, after each sync and after each server re-fetch, and from MQTT
 * pushes. Every insertion goes through Place, so one order sits in at most one list. Card actions
 * open dialogs that report back through UpdateByKdUid, which moves the card and starts a coalesced
 * background re-fetch. Closing goes through MainWindowChain, and DoClose unhooks the static sync
 * and push events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.interval;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.gh.cache;
using RenlaDex.gh.control;
using RenlaDex.gh.hs.window;
using RenlaDex.gh.model;
using RenlaDex.gh.window;
using RenlaDex.login.window;
using RenlaDex.product.model;
using RenlaDex.sync.service;
using RenlaDex.tenant.model;
using RenlaDex.sz.window;
using RenlaDex.upgrade;
using RenlaDex.vip.service;
using RenlaDex.vip.window;

namespace RenlaDex
{
    /// <summary>
    /// 代购主窗口
    /// </summary>
    public partial class GhMainWindow : Window
    {
        /// <summary>
        /// Set in the constructor and cleared in DoClose, so other code can reach the open desk or
        /// see null once it has closed.
        /// </summary>
        public static GhMainWindow Current { get; private set; }

        /// <summary>
        /// 待称重(1)、待付款(3)、待核算(4)的单据
        /// </summary>
        private readonly ObservableCollection<Gh> _observedDczs = new ObservableCollection<Gh>();

        /// <summary>
        /// Holds WeighedState orders; Place alone decides membership, so the three collections
        /// never share an order.
        /// </summary>
        private readonly ObservableCollection<Gh> _observedDfks = new ObservableCollection<Gh>();

        /// <summary>
        /// Holds PaidState orders that have no batch code; once BatchCode is set, Place drops the
        /// order from the desk.
        /// </summary>
        private readonly ObservableCollection<Gh> _observedDhss = new ObservableCollection<Gh>();

        /// <summary>
        /// 开单面板
        /// </summary>
        private PageKdInfo _pageKdInfo;

        /// <summary>
        /// Set while an order-creation or cancellation request is in flight; DoKd and DoKdZf return
        /// at once when it is already set, so a repeated click during the request is ignored.
        /// </summary>
        private volatile bool _onKd;

        /// <summary>
        /// 退出登录、清空重启或确认关闭后为true，关闭时不再询问
        /// </summary>
        private bool _isClosed;

        /// <summary>
        /// 待处理单据的重取：是否有人要求、是否正在取
        /// </summary>
        private readonly object _refreshLock = new object();
        private bool _refreshRequested;
        /// <summary>
        /// Both flags are read and written only under _refreshLock, and only the caller that finds
        /// _refreshing false starts a fetch loop, so at most one loop runs at a time.
        /// </summary>
        private bool _refreshing;

        /// <summary>
        /// The item sources are bound once because the three collections are readonly and only
        /// changed in place; IsGhWindowOn is set here and cleared again in DoClose.
        /// </summary>
        public GhMainWindow()
        {
            InitializeComponent();
            Current = this;
            ClearUtils.IsGhWindowOn = true;
            DczItemsControl.ItemsSource = _observedDczs;
            DfkItemsControl.ItemsSource = _observedDfks;
            DhsItemsControl.ItemsSource = _observedDhss;
        }

        /// <summary>
        /// The panel model must exist before LoadProducts, which reads its Product. The static
        /// event subscriptions made here are removed in DoClose. The network label starts from the
        /// clock's last known status instead of waiting for the next change.
        /// </summary>
        private void GhMainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            _pageKdInfo = new PageKdInfo();
            KdPanel.DataContext = _pageKdInfo;
            // Labels the price per jin when the tenant weight unit equals WeightUnitSj, and per
            // kilogram otherwise.
            KdPriceLabel.Text = TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj ? "单价(元/斤)" : "单价(元/公斤)";
            LoadProducts();
            ReloadFromCache();
            GhSyncService.SyncComplete += OnSyncComplete;
            GhMqttClient.MessageDealer += DealMessage;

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
        /// 按开单号更新单据，只写入非空字段
        /// </summary>
        public void UpdateByKdUid(Gh gh)
        {
            // Without an order key there is nothing to match, since cards are found by KdUid
            // alone.
            if (gh == null || string.IsNullOrWhiteSpace(gh.KdUid)) return;

            // Invoke, not BeginInvoke: the caller may be a dialog or a network callback on another
            // thread, and it waits here until the card has been updated.
            Dispatcher.Invoke(() =>
            {
                var observed = FindByKdUid(gh.KdUid);
                if (observed == null) return;

                // The old state is kept so that a state change can be detected after the copy.
                var state = observed.State;
                BeanUtils.CopyProperties(gh, observed);
                // 状态变了或已核算时换到对应的列表；再从服务端补全金额等称重、付款后的字段
                if (observed.State != state || observed.BatchCode != null)
                {
                    Place(observed);
                }
                RefreshDczs();
            });
        }

        /// <summary>
        /// 重新取待处理的单据并显示；取数期间再次要求时只在这次之后再取一次（核算多张单据时不逐张重取）
        /// </summary>
        internal void RefreshDczs()
        {
            // Every call records a request, but only a call that finds no loop running starts one.
            // Example: three calls during one fetch set the flag three times and cause just one
            // more fetch after it, because the loop clears the flag before each fetch and stops
            // only when it finds the flag still clear.
            lock (_refreshLock)
            {
                _refreshRequested = true;
                if (_refreshing) return;
                _refreshing = true;
            }
            Task.Run(() =>
            {
                while (true)
                {
                    lock (_refreshLock)
                    {
                        // The flag is checked and cleared under the same lock that callers use. A
                        // request made after this check therefore either triggers another pass or
                        // starts a new loop once _refreshing is false, and is never lost.
                        if (!_refreshRequested)
                        {
                            _refreshing = false;
                            return;
                        }
                        _refreshRequested = false;
                    }
                    try
                    {
                        var result = ByHttpClient.Get<List<Gh>>("/tenant/gh/dcz?sortType=desc", null, true);
                        // Only a success code with data replaces the cache; a failed or empty
                        // response leaves the current cards as they are.
                        if (result.Code == "1" && result.Data != null)
                        {
                            GhCache.CacheDczs(result.Data);
                            // The cache is written on the worker thread, but the rebuild of the
                            // bound collections is queued to the UI thread.
                            Dispatcher.BeginInvoke(new Action(ReloadFromCache));
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are only logged; the loop then checks for a newer request, so
                        // one failed fetch does not stop later ones.
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }
                }
            });
        }

        /// <summary>
        /// Linear search through the three lists in turn, returning the first card with this KdUid,
        /// or null.
        /// </summary>
        private Gh FindByKdUid(string kdUid)
        {
            foreach (var list in new[] { _observedDczs, _observedDfks, _observedDhss })
            {
                foreach (var observed in list)
                {
                    if (observed.KdUid == kdUid) return observed;
                }
            }
            return null;
        }

        /// <summary>
        /// 按状态放到待称重、待付款、待核算列表的最前面；其它状态或已核算的单据不显示
        /// </summary>
        private void Place(Gh gh, bool atTop = true)
        {
            // Removing the order from all three lists first keeps it in at most one of them,
            // whichever list held it before.
            _observedDczs.Remove(gh);
            _observedDfks.Remove(gh);
            _observedDhss.Remove(gh);
            // A non-blank batch code hides the order whatever its state.
            if (!string.IsNullOrWhiteSpace(gh.BatchCode)) return;

            ObservableCollection<Gh> list = null;
            // States other than these three, such as RejectedState, leave list null, so the order
            // just disappears from the desk.
            switch (gh.State)
            {
                case GhStateEnum.WaitWeighState:
                    list = _observedDczs;
                    break;
                case GhStateEnum.WeighedState:
                    list = _observedDfks;
                    break;
                case GhStateEnum.PaidState:
                    list = _observedDhss;
                    break;
            }
            if (list == null) return;
            // Live updates go to the top; cache rebuilds pass false to keep the cached order.
            if (atTop)
            {
                list.Insert(0, gh);
            }
            else
            {
                list.Add(gh);
            }
        }

        /// <summary>
        /// 按同步下来的单据重新显示
        /// </summary>
        private void ReloadFromCache()
        {
            // The lists are rebuilt from scratch, so a card added by a push but not yet in the
            // cache is dropped until the cache next includes it.
            _observedDczs.Clear();
            _observedDfks.Clear();
            _observedDhss.Clear();
            // Enumerates a copy of the cached list and appends each order in cache order.
            foreach (var gh in new List<Gh>(GhCache.GetCachedDczs()))
            {
                Place(gh, false);
            }
        }

        /// <summary>
        /// 加载启用的品名；同步、推送后重新加载时保留已选的品名
        /// </summary>
        private void LoadProducts()
        {
            // The chosen product's Id is remembered first. If no enabled product has that Id after
            // the reload, Find returns null and the choice is cleared.
            var selectedId = _pageKdInfo.Product?.Id;
            // Reads the local product table for Constants.AutoMode ordered by px and keeps only
            // rows whose EnableFlag is non-zero.
            var products = SqliteHelper.Instance.Query<Product>(Constants.AutoMode, "select * from t_product order by px asc").FindAll(p => p.EnableFlag != 0);
            ProductComboBox.ItemsSource = products;
            _pageKdInfo.Product = products.Find(p => p.Id == selectedId);
        }

        /// <summary>
        /// 同步完成（可能在定时器线程）
        /// </summary>
        private void OnSyncComplete()
        {
            // Queued rather than run inline because the event may fire on a timer thread, and both
            // steps touch bound controls.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadProducts();
                ReloadFromCache();
            }));
        }

        /// <summary>
        /// MQTT推送（在MQTT线程）：开单、称重、付款、核算后的单据；品名变化时重新加载品名
        /// </summary>
        private void DealMessage(string key, object o)
        {
            // A product push only reloads the product list and touches no cards.
            if (key == "Product")
            {
                Dispatcher.BeginInvoke(new Action(LoadProducts));
                return;
            }
            var kds = o as List<Gh>;
            // Any other key, or a payload that is not a List<Gh>, is ignored.
            if (key != "Kd" || kds == null) return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var kd in kds)
                {
                    // The pushed object replaces the existing card object instead of being copied
                    // into it, so the card shows exactly the pushed fields.
                    var observed = FindByKdUid(kd.KdUid);
                    if (observed != null)
                    {
                        _observedDczs.Remove(observed);
                        _observedDfks.Remove(observed);
                        _observedDhss.Remove(observed);
                    }
                    // An MqttOpt of 3 only takes the card off. Any other value places the pushed
                    // order at the top according to its state and batch code.
                    if (kd.MqttOpt != 3)
                    {
                        Place(kd);
                    }
                }
            }));
        }

        private void KdVip_Click(object sender, RoutedEventArgs e)
        {
            // The chosen buyer is written into the panel model; the dialog is modal.
            new VipListPopupWindow(this) { DoSelectVip = vip => _pageKdInfo.Vip = vip }.ShowDialog();
        }

        private void Kd_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first failure, each with its own message:
            // permission, buyer, product, then a positive unit price.
            if (!PermissionEnum.Check(PermissionEnum.Kd, this)) return;
            if (_pageKdInfo.Vip == null)
            {
                new MessageWindow("请选择买方！", false, false, this).ShowDialog();
                return;
            }
            if (_pageKdInfo.Product == null)
            {
                new MessageWindow("请选择品名！", false, false, this).ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(_pageKdInfo.Price) || Convert.ToDouble(_pageKdInfo.Price) <= 0)
            {
                new MessageWindow("请填写单价！", false, false, this).ShowDialog();
                return;
            }
            // A fresh Uid is generated for each submission. Blank optional text is sent as null,
            // and other text is trimmed.
            var postKd = new PostGhKd
            {
                Uid = Guid.NewGuid().ToString("N"),
                VipId = _pageKdInfo.Vip.Id,
                ProductId = _pageKdInfo.Product.Id,
                Seller = string.IsNullOrWhiteSpace(_pageKdInfo.Seller) ? null : _pageKdInfo.Seller.Trim(),
                Price = string.IsNullOrWhiteSpace(_pageKdInfo.Price) ? (double?)null : Convert.ToDouble(_pageKdInfo.Price),
                Description = string.IsNullOrWhiteSpace(_pageKdInfo.Description) ? null : _pageKdInfo.Description.Trim()
            };
            if (_pageKdInfo.ShowCarNo)
            {
                // 按车过磅：称重时再录毛重
                postKd.CarNo = string.IsNullOrWhiteSpace(_pageKdInfo.CarNo) ? null : _pageKdInfo.CarNo.Trim();
                // A blank tare weight is sent as 0.
                postKd.TareWeight = string.IsNullOrWhiteSpace(_pageKdInfo.TareWeight) ? 0 : Convert.ToDouble(_pageKdInfo.TareWeight);
            }
            else
            {
                // 按数量：开单即称重
                if (string.IsNullOrWhiteSpace(_pageKdInfo.Weight) || Convert.ToDouble(_pageKdInfo.Weight) <= 0)
                {
                    new MessageWindow("请填写重量！", false, false, this).ShowDialog();
                    return;
                }
                // Only this mode sends Weight and Money; Money stays null when left blank.
                postKd.Weight = Convert.ToDouble(_pageKdInfo.Weight);
                postKd.Money = string.IsNullOrWhiteSpace(_pageKdInfo.Money) ? (double?)null : Convert.ToDouble(_pageKdInfo.Money);
            }
            DoKd(postKd);
        }

        private async void DoKd(PostGhKd postKd)
        {
            // Returns at once while another create or cancel request is pending; the flag is
            // cleared only after the awaited request finishes.
            if (_onKd) return;
            _onKd = true;
            await RequestUtils.Send(this, () => ByHttpClient.Post<Gh>("/tenant/gh/kd", postKd), result =>
            {
                // A push for the new order may already have placed it, so the order is added only
                // when no card with its KdUid exists yet.
                if (result.Data != null && FindByKdUid(result.Data.KdUid) == null)
                {
                    Place(result.Data);
                }
                if (result.Data != null)
                {
                    // 打印开单；开单即称重（按数量）的打称重单
                    result.Data.PrintState = result.Data.State == GhStateEnum.WeighedState ? PrintStateConstants.PrintStateCz : PrintStateConstants.PrintStateKd;
                    print.utils.GhPrintUtils.PrintGh(result.Data, true);
                }
                // The entry panel is reset in this callback, after the print.
                _pageKdInfo.Reset();
            });
            _onKd = false;
        }

        /// <summary>
        /// 待称重：称重（可改买方）
        /// </summary>
        private void DczWidget_OnClick(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.Cz, this)) return;
            // The weighing dialog gets the card's own order object.
            new CzWindow(((WaitCzWidget)sender).Gh, this).ShowDialog();
        }

        /// <summary>
        /// 待称重：作废开单
        /// </summary>
        private void DczWidget_OnRemoveClick(object sender, RoutedEventArgs e)
        {
            var gh = ((WaitCzWidget)sender).Gh;
            // Cancelling requires both the order-entry permission and the cancel permission.
            if (!PermissionEnum.Check(PermissionEnum.Kd, this)) return;
            if (!PermissionEnum.Check(PermissionEnum.Zf, this)) return;
            var confirmWindow = new ConfirmWithDescriptionWindow("确认作废该开单吗", this);
            // The entered description is passed on; DoKdZf turns a blank one into null.
            confirmWindow.SubmitButtonClick += desc => DoKdZf(gh, desc);
            confirmWindow.ShowDialog();
        }

        private async void DoKdZf(Gh gh, string desc)
        {
            if (_onKd) return;
            _onKd = true;
            // On success the order is marked rejected through UpdateByKdUid, and its Place call
            // drops the card because RejectedState has no list. On failure, if ByHttpClient
            // reports a sync error and the response carries a state, that state is applied instead
            // so the card matches the server.
            await RequestUtils.Send(this, () => ByHttpClient.Delete<Gh>("/tenant/gh/kd", new PostGhKd { Uid = gh.KdUid, Description = string.IsNullOrWhiteSpace(desc) ? null : desc }),
                result => UpdateByKdUid(new Gh { KdUid = gh.KdUid, State = GhStateEnum.RejectedState }),
                result =>
                {
                    if (ByHttpClient.IsSyncError(result) && result.Others != null && result.Others.ContainsKey("state"))
                    {
                        UpdateByKdUid(new Gh { KdUid = gh.KdUid, State = Convert.ToInt32(result.Others["state"]) });
                    }
                });
            _onKd = false;
        }

        /// <summary>
        /// 待付款：付款
        /// </summary>
        private void DfkWidget_OnClick(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.Fk, this)) return;
            // The payment dialog gets a null second argument, unlike the other dialogs, which are
            // given this window.
            new DfkOrderWindow(((WaitFkWidget)sender).Gh, null).ShowDialog();
        }

        /// <summary>
        /// 待付款：修改称重（按数量或按毛重皮重）
        /// </summary>
        private void DfkWidget_OnModifyClick(object sender, RoutedEventArgs e)
        {
            var gh = ((WaitFkWidget)sender).Gh;
            if (!PermissionEnum.Check(PermissionEnum.Cz, this)) return;
            if (!PermissionEnum.Check(PermissionEnum.OrderEdit, this)) return;
            // Both permissions must pass first. IsGross then picks the gross/tare editor;
            // otherwise the quantity editor opens.
            if (gh.IsGross)
            {
                new ModifyGhCzMode2Window(gh, this).ShowDialog();
            }
            else
            {
                new ModifyGhCzMode1Window(gh, this).ShowDialog();
            }
        }

        /// <summary>
        /// 待付款：打开称重单（作废、补打）
        /// </summary>
        private void DfkWidget_OnRemoveClick(object sender, RoutedEventArgs e)
        {
            var gh = ((WaitFkWidget)sender).Gh;
            if (gh.IsGross)
            {
                new CzOrderWindow2(gh, this).ShowDialog();
            }
            else
            {
                new CzOrderWindow(gh, this).ShowDialog();
            }
        }

        /// <summary>
        /// 待核算：核算该买方的单据
        /// </summary>
        private void DhsWidget_OnClick(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.GhHs, this)) return;
            var hsWindow = new HsWindow(this);
            hsWindow.Show();
            // The settlement window opens non-modally, and the card's buyer, looked up by VipId,
            // is then selected in it.
            hsWindow.SelectVip(VipService.SelectVipById(((WaitHsWidget)sender).Gh.VipId));
        }

        /// <summary>
        /// 待核算：打开付款单（作废、补打）
        /// </summary>
        private void DhsWidget_OnModifyClick(object sender, RoutedEventArgs e)
        {
            new FkOrderWindow(((WaitHsWidget)sender).Gh, null).ShowDialog();
        }

        private void KdHelp_Click(object sender, RoutedEventArgs e)
        {
            new KdHelpWindow(this).Show();
        }

        private void FkHelp_Click(object sender, RoutedEventArgs e)
        {
            new FkHelpWindow(this).Show();
        }

        private void CzOrderList_Click(object sender, RoutedEventArgs e)
        {
            new CzOrderListWindow(this).Show();
        }

        private void DfkOrderList_Click(object sender, RoutedEventArgs e)
        {
            new DfkOrderListWindow(this).Show();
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
            // Reprints only when the print helper reports that printing is possible.
            if (print.utils.GhPrintUtils.CanPrint(this))
            {
                print.utils.GhPrintUtils.RepeatPrint();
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
            MainWindowChain.ResetEmployee(this, Constants.GhMode);
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            // The login window is shown before logging out, so it is already open when this window
            // closes.
            new LoginWindow().Show();
            DoLogoutAndClose();
        }

        private void GhMainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // _isClosed is passed so that a close started by DoClose is not questioned again.
            MainWindowChain.ConfirmClose(this, _isClosed, e, DoExit);
        }

        /// <summary>
        /// 停止代购的同步、推送和时钟；登录窗口加载时重新启动时钟
        /// </summary>
        private void StopServices()
        {
            GhSyncService.CloseInterval();
            // 在后台断开，MQTT消息线程可能正等着界面线程
            Task.Run(() => GhMqttClient.Disconnect());
            // Stops the shared clock; DoLogoutAndClose starts it again afterwards.
            TimeInterval.GetInstance().Close();
        }

        private void DoClose()
        {
            // The static events are unhooked first so that later syncs and pushes no longer reach
            // this closed window.
            GhSyncService.SyncComplete -= OnSyncComplete;
            GhMqttClient.MessageDealer -= DealMessage;
            // Must be set before Close, because Close raises Closing, and ConfirmClose lets the
            // close through only when this is true.
            _isClosed = true;
            ClearUtils.IsGhWindowOn = false;
            Current = null;
            Close();
        }

        private void DoExit()
        {
            // The shared exit queues stop, close and shutdown on the dispatcher, in that order.
            MainWindowChain.DoExit(this, StopServices, DoClose);
        }
    }
}
