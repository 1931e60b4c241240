/*
 * Shows the details of one accounting record (ShHs) in a dialog that sits over the accounting
 * window, and lets the user void or print it. The constructor wraps the record in the nested
 * HsModel, which copies its products and turns its supplier fees into display text, all held in
 * observable collections that the list views bind to. DoClose closes Owner as well as this window,
 * so the dialog is expected to be opened through its own ShowDialog, which puts a shade window in
 * between as owner. Voiding passes permission and state checks and a confirmation dialog, then
 * DoZf sends an HTTP delete off the UI thread. When the delete succeeds, or when the server
 * reports the record as already rejected, HsWindow removes the record and the dialog closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.attachment.window;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.customize;
using RenlaDex.main.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.sh.control;
using RenlaDex.sh.hs.model;

namespace RenlaDex.sh.hs.window
{
    /// <summary>
    /// HsOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HsOrderWindow
    {
        /// <summary>
        /// 核算数据
        /// </summary>
        private readonly HsModel _hsModel;

        /// <summary>
        /// 核算窗口
        /// </summary>
        private readonly HsWindow _hsWindow;

        /// <summary>
        /// 遮罩窗体
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// 正在操作标志
        /// </summary>
        private volatile bool _isOnHsOrder;

        /// <summary>
        /// 核算详情
        /// </summary>
        /// <param name="hsOrder">核算详情</param>
        /// <param name="hsWindow">核算窗口</param>
        public HsOrderWindow(ShHs hsOrder, HsWindow hsWindow)
        {
            InitializeComponent();

            _hsWindow = hsWindow;
            _hsModel = new HsModel(hsOrder);

            ProductOverviewListView.ItemsSource = _hsModel.ObservedOverviewProducts;
            // The credit-item list is filled only when HsMode is not 1, which matches
            // ShowProductListWithDx. Both product lists share one collection.
            if (hsOrder.HsMode != 1) ProductWithDxListView.ItemsSource = _hsModel.ObservedOverviewProducts;
            SupplierZcListView.ItemsSource = _hsModel.ObservedSupplierSzs;

            // The panel binds to HsModel for the header fields: HsOrder, the two formatted times
            // and TenantName.
            MainPanel.DataContext = _hsModel;

            // All sizes come from the BasicWidth resource. For example, with BasicWidth 40 on a
            // 1920×1080 screen the window is 1200 wide, 680 high, 200 from the top and 360 from
            // the left.
            var basicWidth = (double) Application.Current.Resources["BasicWidth"];
            Width = basicWidth * 30;
            Height = SystemParameters.PrimaryScreenHeight - basicWidth * 10;
            Top = basicWidth * 5;
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
        }

        /// <summary>
        /// 核算详情窗口模型
        /// </summary>
        private class HsModel
        {
            /// <summary>
            /// 核算信息
            /// </summary>
            public ShHs HsOrder { get; private set; }

            /// <summary>
            /// 是否展示贷项列表
            /// </summary>
            public bool ShowProductListWithDx { get; private set; }

            /// <summary>
            /// 当前时间格式化
            /// </summary>
            public string CurrentTimeAsString
            {
                // HsModel raises no change notifications, so the text is whatever the current time
                // was when the binding read it.
                get
                {
                    return TimeInterval.GetInstance()
                                       .CurrentTime()
                                       .ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

            /// <summary>
            /// 核算时间格式化
            /// </summary>
            public string RecordedTimeAsString
            {
                get
                {
                    // A null CreatedTime is formatted as DateTime's default value, 0001-01-01
                    // 00:00:00.
                    return HsOrder.CreatedTime.GetValueOrDefault()
                                  .ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

            /// <summary>
            /// 承运商名
            /// </summary>
            public string TenantName
            {
                // The name comes from the shared tenant cache, not from the record.
                get { return TenantInfoCache.TenantInfo.TenantName; }
            }

            /// <summary>
            /// 品名概要
            /// </summary>
            public readonly ObservableCollection<ShHsProduct> ObservedOverviewProducts = new ObservableCollection<ShHsProduct>();

            /// <summary>
            /// 供方杂支
            /// </summary>
            public readonly ObservableCollection<ShHsSz> ObservedSupplierSzs = new ObservableCollection<ShHsSz>();

            /// <summary>
            /// 核算详情窗口模型
            /// </summary>
            /// <param name="hsOrder">核算信息</param>
            public HsModel(ShHs hsOrder)
            {
                HsOrder = hsOrder;
                // ProductList is enumerated without a null check, so the record must carry a list;
                // an empty list leaves both product views empty.
                foreach (var product in hsOrder.ProductList)
                {
                    ObservedOverviewProducts.Add(product);
                }

                // Supplier fees are optional. Each fee becomes a new ShHs used only for display,
                // whose SzNameWithMoney holds the fee type name, ": " and the money as text
                // rounded to two decimals by MathCalculateUtil.
                if (hsOrder.SzList != null && hsOrder.SzList.Count > 0)
                {
                    foreach (var sz in hsOrder.SzList)
                    {
                        ObservedSupplierSzs.Add(new ShHsSz
                        {
                            SzNameWithMoney = sz.SzTypeName + ": " + MathCalculateUtil.RoundAsStringWithDecimalExactly(sz.Money, 2)
                        });
                    }
                }

                ShowProductListWithDx = hsOrder.HsMode != 1;
            }
        }

        /// <summary>
        /// 显示方法重载
        /// </summary>
        public new void ShowDialog()
        {
            // The shade window is owned by the accounting window and becomes this dialog's owner,
            // so DoClose can close both.
            _shadeWindow = new ShadeWindow
            {
                Owner = _hsWindow
            };
            _shadeWindow.Show();
            
            Owner = _shadeWindow;

            base.ShowDialog();
        }

        /// <summary>
        /// 核算详情窗口关闭操作
        /// </summary>
        private void DoClose()
        {
            // The accounting window is activated first so that focus goes back to it. Then this
            // dialog closes, followed by its owner, the shade window.
            _hsWindow.Activate();

            Close();
            Owner.Close();
        }

        #region UI切换操作

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live keyboard state rather than e.Key, so Escape still held while another
            // key goes down also closes the dialog.
            if (Keyboard.IsKeyDown(Key.Escape)) DoClose();
        }

        /// <summary>
        /// 拖动窗体
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 关闭窗体事件
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// 作废事件
        /// </summary>
        private void Zf_OnClick(object sender, RoutedEventArgs e)
        {
            // Both the accounting permission and the void permission must pass, or nothing
            // happens.
            if (!PermissionEnum.Check(PermissionEnum.ShHs, this, true)
             || !PermissionEnum.Check(PermissionEnum.Zf, this, true)) return;

            // A record in the settled (Js) state cannot be voided; the message is shown and the
            // handler stops.
            if (OrderStateEnum.Js.Code == _hsModel.HsOrder.State)
            {
                new MessageWindow("该单据已结算 不能作废！", false, false, this, MessageType.Info).ShowDialog(false);
                return;
            }

            var confirmWithDescriptionWindow = new ConfirmWithDescriptionWindow("确认作废核算单据吗", this);
            // The void only runs if the user submits the confirm dialog, and it receives the
            // description typed there.
            confirmWithDescriptionWindow.SubmitButtonClick += desc =>
            {
                DoZf(desc);
            };
            confirmWithDescriptionWindow.ShowDialog();
        }

        /// <summary>
        /// 作废操作
        /// </summary>
        /// <param name="desc">描述说明</param>
        private async void DoZf(string desc)
        {
            // The flag stops a second void from starting while one request is in flight. The
            // finally block resets it whatever the outcome.
            if (_isOnHsOrder) return;

            _isOnHsOrder = true;
            var success = false;
            try
            {

                // A blank or whitespace-only description is sent as null.
                var postHs = new PostHs
                {
                    Id = _hsModel.HsOrder.Id,
                    Description = string.IsNullOrWhiteSpace(desc) ? null : desc,
                };

                LoadingWindow.Current.Show(this);
                // The delete runs on a thread-pool thread, so the UI stays responsive while the
                // loading window is shown.
                var hsResult = await Task.Run(() => ByHttpClient.Delete<ShHs>("/tenant/sh/hs", postHs));
                LoadingWindow.Current.Hide();

                if (hsResult.Code == "1")
                {
                    success = true;
                }
                else if (ByHttpClient.IsSyncError(hsResult))
                {
                    // For a sync error, the server's current state in Others decides the outcome.
                    // If that state is Rejected, the void counts as done; any other state replaces
                    // the local record's state; a value that cannot be converted to an int is
                    // ignored.
                    if (hsResult.Others != null && hsResult.Others.ContainsKey("state"))
                    {
                        var orderState = hsResult.Others["state"];
                        if (orderState != null)
                        {
                            try
                            {
                                var state = Convert.ToInt32(Convert.ToString(orderState));
                                if (OrderStateEnum.Rejected.Code == state)
                                {
                                    success = true;
                                }
                                else
                                {
                                    _hsModel.HsOrder.State = state;
                                }
                            }
                            catch (Exception)
                            {
                                //ignore
                            }
                        }
                        // Whenever Others has a "state" key, the code is rewritten to sync.9999999
                        // before the error message is shown, even when success has been set.
                        hsResult.Code = "sync.9999999";
                    }
                    ByHttpClient.HandleErrorMessage(hsResult, this);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(hsResult, this);
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, and success stays false, so the dialog stays open.
                App.log.Error(e.Source);
                App.log.Error(e.Message);
            }
            finally
            {
                // The loading window is hidden again here because an exception during the request
                // skips the hide that follows it.
                LoadingWindow.Current.Hide();
                if (success)
                {
                    // On success, the record is removed from the accounting window and that window
                    // reloads before this dialog closes.
                    _hsWindow?.RemoveAndReload(_hsModel.HsOrder);
                    DoClose();
                }
                _isOnHsOrder = false;
            }
        }

        /// <summary>
        /// 打印事件
        /// </summary>
        private void Print_OnClick(object sender, RoutedEventArgs e)
        {
            if (!PrintUtils.CanPrint(this)) return;
            // PrintState is set on the shared record itself, so anything else holding this ShHs
            // sees the change.
            _hsModel.HsOrder.PrintState = (int) SHPrintState.EnumState.hs;
            PrintUtils.PrintShHs(_hsModel.HsOrder, false);
        }

        /// <summary>
        /// 查看附件
        /// </summary>
        private void Attachment1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's Tag carries the Attachment. A null or non-Attachment tag does
                // nothing, and exceptions are swallowed, so a failing viewer leaves this window
                // open.
                var attachment = ((ByButton) sender).Tag as Attachment;
                if (attachment == null)
                {
                    return;
                }
                new AttachmentWindow(this, attachment.Url).ShowDialog();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion 
    }
}
