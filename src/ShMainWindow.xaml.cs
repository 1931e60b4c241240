using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.interval;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.login.window;
using RenlaDex.sh.cache;
using RenlaDex.sh.hs.window;
using RenlaDex.sh.model;
using RenlaDex.sh.window;
using RenlaDex.sync.service;
using RenlaDex.sz.window;
using RenlaDex.upgrade;
using RenlaDex.vip.window;

namespace RenlaDex
{
    /// <summary>
    /// 代收主窗口
    /// </summary>
    public partial class ShMainWindow : Window
    {
        public static ShMainWindow Current { get; private set; }

        /// <summary>
        /// 待称重、待付款的单据
        /// </summary>
        private readonly ObservableCollection<Sh> _observedShs = new ObservableCollection<Sh>();

        /// <summary>
        /// 退出登录、清空重启或确认关闭后为true，关闭时不再询问
        /// </summary>
        private bool _isClosed;

        public ShMainWindow()
        {
            InitializeComponent();
            Current = this;
            ClearUtils.IsShWindowOn = true;
            ShListView.ItemsSource = _observedShs;
        }

        private void ShMainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (var sh in new List<Sh>(ShCache2.GetCachedShList()))
            {
                _observedShs.Add(sh);
            }

            ResetEmployeeInfo();
            SetNetWorkStatus(TimeInterval.GetInstance().NetWorkStatus);
        }

        /// <summary>
        /// 更新系统时间
        /// </summary>
        public void UpdateTime(DateTime dateTime)
        {
            var time = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            Dispatcher.Invoke(() =>
            {
                TimeTextBlock.Text = "北京时间:" + time;
            });
        }

        /// <summary>
        /// 显示网络状态
        /// </summary>
        public void SetNetWorkStatus(bool isConnect)
        {
            Dispatcher.Invoke(() =>
            {
                NetWorkTextBlock.Text = isConnect ? "网络正常" : "网络异常";
                NetWorkTextBlock.Foreground = isConnect ? Brushes.Green : Brushes.Red;
            });
        }

        /// <summary>
        /// 显示或隐藏新公告提示
        /// </summary>
        public void ShowOrHideNotice(bool show)
        {
            Dispatcher.Invoke(() =>
            {
                NoticeTextBlock.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        /// <summary>
        /// 提示升级：最低版本高于本版本时必须升级
        /// </summary>
        public void ShowUpgradeInfo(UpgradeInfo upgradeInfo)
        {
            if (upgradeInfo == null) return;

            Dispatcher.Invoke(() =>
            {
                if (upgradeInfo.Muv > Convert.ToInt32(ClientVersion.GetInstance().Version))
                {
                    new MessageWindow("发现新版本，请升级！", false, false, this).ShowDialog(false);
                    OpenUpgradeAndExit(upgradeInfo.AppPath);
                }
                else
                {
                    var messageWindow = new MessageWindow("发现新版本，是否升级！", true, false, this);
                    messageWindow.ConfirmButtonClick += () => { OpenUpgradeAndExit(upgradeInfo.AppPath); };
                    messageWindow.ShowDialog(false);
                }
            });
        }

        private void OpenUpgradeAndExit(string appPath)
        {
            try
            {
                Process.Start(new ProcessStartInfo(appPath) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }

            DoExit();
        }

        /// <summary>
        /// 账户已清空：清除本地数据，回到登录窗口
        /// </summary>
        public void ClearDataAndRestart()
        {
            Dispatcher.Invoke(() =>
            {
                ClearUtils.StopAndClearAll();
                var loginWindow = new LoginWindow();
                loginWindow.Show();
                DoClose();
                new MessageWindow("账户已清空  请重新登录！", false, false, loginWindow).ShowDialog();
            });
        }

        /// <summary>
        /// 重新显示当前职员
        /// </summary>
        public void ResetEmployeeInfo()
        {
            Dispatcher.Invoke(() =>
            {
                EmployeeTextBlock.Text = "职员:" + TenantInfoCache.Employee?.EmployeeName;
            });
        }

        /// <summary>
        /// 退出登录并关闭窗口；登录窗口由调用方打开
        /// </summary>
        public void DoLogoutAndClose()
        {
            Dispatcher.Invoke(() =>
            {
                ByHttpClient.SendWithoutResponse("/tenant/logout");
                StopServices();
                DoClose();
            });
        }

        /// <summary>
        /// 按采集单号更新单据，只写入非空字段
        /// </summary>
        public void UpdateByCjUid(Sh sh)
        {
            if (sh == null || string.IsNullOrWhiteSpace(sh.CjUid)) return;

            foreach (var observed in _observedShs)
            {
                if (observed.CjUid == sh.CjUid)
                {
                    BeanUtils.CopyProperties(sh, observed);
                    return;
                }
            }
        }

        /// <summary>
        /// 单据不在列表中时加到最前
        /// </summary>
        public void TryAddShToObserved(Sh sh)
        {
            if (sh == null || string.IsNullOrWhiteSpace(sh.CjUid)) return;

            foreach (var observed in _observedShs)
            {
                if (observed.CjUid == sh.CjUid) return;
            }

            _observedShs.Insert(0, sh);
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

        private void VipRechargeOrderList_Click(object sender, RoutedEventArgs e)
        {
            new VipRechargeOrderListWindow(this).Show();
        }

        private void Sz_Click(object sender, RoutedEventArgs e)
        {
            new SzWindow(this).Show();
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            new LoginWindow().Show();
            DoLogoutAndClose();
        }

        private void ShMainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (_isClosed) return;

            e.Cancel = true;
            var messageWindow = new MessageWindow("您确定要关闭应用吗？", true, true, this, MessageType.Choice);
            messageWindow.ConfirmButtonClick += DoExit;
            messageWindow.ShowDialog();
        }

        /// <summary>
        /// 停止代收的同步、推送和时钟；登录窗口加载时重新启动时钟
        /// </summary>
        private void StopServices()
        {
            SyncService.CloseInterval();
            // 在后台断开，MQTT消息线程可能正等着界面线程
            Task.Run(() => ShMqttClient.Disconnect());
            TimeInterval.GetInstance().Close();
        }

        private void DoClose()
        {
            _isClosed = true;
            ClearUtils.IsShWindowOn = false;
            Current = null;
            Close();
        }

        private void DoExit()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                StopServices();
                DoClose();
                Application.Current.Shutdown();
            }));
        }
    }
}
