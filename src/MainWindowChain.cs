/*
 * Holds the behaviour shared by both main windows, which pass in their own text blocks and their
 * StopServices and DoClose delegates. Methods that touch controls marshal onto the control's
 * dispatcher, so they can be called from timer or network threads. Exit and logout run in the same
 * order: stop services, then close the window, which marks it closed, then shut down or hand over
 * to the login window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.interval;
using RenlaDex.confirm.window;
using RenlaDex.employee.service;
using RenlaDex.login.window;
using RenlaDex.main.service;
using RenlaDex.upgrade;

namespace RenlaDex
{
    /// <summary>
    /// 代购、代收主窗口共用：时间、网络、公告、升级、职员、交班、退出和关闭
    /// </summary>
    internal static class MainWindowChain
    {
        /// <summary>
        /// 更新系统时间
        /// </summary>
        internal static void UpdateTime(TextBlock timeTextBlock, DateTime dateTime)
        {
            // The text is formatted on the calling thread, and Invoke blocks that thread until the
            // label is set.
            var time = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            timeTextBlock.Dispatcher.Invoke(() =>
            {
                timeTextBlock.Text = "北京时间:" + time;
            });
        }

        /// <summary>
        /// 显示网络状态
        /// </summary>
        internal static void SetNetWorkStatus(TextBlock netWorkTextBlock, bool isConnect)
        {
            netWorkTextBlock.Dispatcher.Invoke(() =>
            {
                netWorkTextBlock.Text = isConnect ? "网络正常" : "网络异常";
                netWorkTextBlock.Foreground = isConnect ? Brushes.Green : Brushes.Red;
            });
        }

        /// <summary>
        /// 显示或隐藏新公告提示
        /// </summary>
        internal static void ShowOrHideNotice(TextBlock noticeTextBlock, bool show)
        {
            noticeTextBlock.Dispatcher.Invoke(() =>
            {
                noticeTextBlock.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        /// <summary>
        /// 查看公告：取公告列表（记下最新公告的时间），隐藏提示后显示
        /// </summary>
        internal static async void ShowNotice(Window owner, TextBlock noticeTextBlock)
        {
            // The query runs on a worker thread. A null result leaves the hint visible and shows
            // nothing.
            var announcements = await Task.Run(() => AnnouncementService.QueryAnnouncement());
            if (announcements == null) return;

            // An empty list still hides the hint but opens no dialog.
            ShowOrHideNotice(noticeTextBlock, false);
            if (announcements.Count > 0)
            {
                // Each announcement shows its title and content on separate lines, and
                // announcements are separated by a blank line.
                new MessageWindow(string.Join("\r\n\r\n", announcements.ConvertAll(a => a.Title + "\r\n" + a.Content)), false, false, owner).ShowDialog();
            }
        }

        /// <summary>
        /// 提示升级：最低版本高于本版本时必须升级
        /// </summary>
        internal static void ShowUpgradeInfo(Window owner, UpgradeInfo upgradeInfo, Action doExit)
        {
            if (upgradeInfo == null) return;

            owner.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Muv is compared with the client version converted to an integer. A higher Muv
                // forces the upgrade; otherwise the user may decline it.
                if (upgradeInfo.Muv > Convert.ToInt32(ClientVersion.GetInstance().Version))
                {
                    new MessageWindow("发现新版本，请升级！", false, false, owner).ShowDialog(false);
                    OpenUpgradeAndExit(upgradeInfo.AppPath, doExit);
                }
                else
                {
                    var messageWindow = new MessageWindow("发现新版本，是否升级！", true, false, owner);
                    messageWindow.ConfirmButtonClick += () => { OpenUpgradeAndExit(upgradeInfo.AppPath, doExit); };
                    messageWindow.ShowDialog(false);
                }
            }));
        }

        private static void OpenUpgradeAndExit(string appPath, Action doExit)
        {
            try
            {
                // A failed launch is only logged; doExit still runs, so the application exits
                // either way.
                Process.Start(new ProcessStartInfo(appPath) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }

            doExit();
        }

        /// <summary>
        /// 账户已清空：清除本地数据，回到登录窗口
        /// </summary>
        internal static void ClearDataAndRestart(Window owner, Action doClose)
        {
            owner.Dispatcher.Invoke(() =>
            {
                ClearUtils.StopAndClearAll();
                var loginWindow = new LoginWindow();
                loginWindow.Show();
                // The main window closes only after the login window is shown. The message is
                // owned by the login window because the old owner is gone.
                doClose();
                new MessageWindow("账户已清空  请重新登录！", false, false, loginWindow).ShowDialog();
            });
        }

        /// <summary>
        /// 重新显示当前职员
        /// </summary>
        internal static void ResetEmployeeInfo(TextBlock employeeTextBlock)
        {
            employeeTextBlock.Dispatcher.Invoke(() =>
            {
                employeeTextBlock.Text = "职员:" + TenantInfoCache.Employee?.EmployeeName;
            });
        }

        /// <summary>
        /// 退出登录并关闭窗口；登录窗口由调用方打开
        /// </summary>
        internal static void DoLogoutAndClose(Window owner, Action stopServices, Action doClose)
        {
            owner.Dispatcher.Invoke(() =>
            {
                ByHttpClient.SendWithoutResponse("/tenant/logout");
                stopServices();
                // 登录窗口可能已先打开：时钟和网络检查要为它和下一次登录接着走
                TimeInterval.GetInstance().Start();
                doClose();
            });
        }

        /// <summary>
        /// 交班：换成本模式库里启用的另一位职员
        /// </summary>
        internal static void ResetEmployee(Window owner, int mode)
        {
            var employees = EmployeeService.SelectAllEmployeeForLogin(mode).FindAll(x => x.EnableFlag == 1);
            new EmployeeResetWindow(owner, TenantInfoCache.Employee?.EmployeeCode, employees).ShowDialog();
        }

        /// <summary>
        /// 关闭窗口前确认；确认后退出应用
        /// </summary>
        internal static void ConfirmClose(Window owner, bool isClosed, CancelEventArgs e, Action doExit)
        {
            if (isClosed) return;

            // Any close not yet marked as done is cancelled; the application exits only when the
            // user confirms, through doExit.
            e.Cancel = true;
            var messageWindow = new MessageWindow("您确定要关闭应用吗？", true, true, owner, MessageType.Choice);
            messageWindow.ConfirmButtonClick += () => doExit();
            messageWindow.ShowDialog();
        }

        /// <summary>
        /// 停止服务、关闭窗口并退出应用
        /// </summary>
        internal static void DoExit(Window owner, Action stopServices, Action doClose)
        {
            // Queued on the dispatcher, so it runs after the current handler, such as a confirm
            // dialog, returns. doClose marks the window closed before Shutdown, so no second
            // confirmation appears.
            owner.Dispatcher.BeginInvoke(new Action(() =>
            {
                stopServices();
                doClose();
                Application.Current.Shutdown();
            }));
        }
    }
}
