/*
 * Shows a payment dialog for one weighed order (`Gh`) and submits the payment. The constructor
 * binds a `PageFkInfo` holding the order and its amount. The public `ShowDialog` puts a shade
 * window between the opener and this dialog, and `DoClose` later closes both. Three history
 * buttons fetch record lists on a background thread and pass them to
 * `ShGhUtil.ShowGhHistoryWindow`; the shared `_loading` flag keeps them to one request at a time.
 * Confirming builds a `PostGhFk` and `DoFk` posts it, may print a receipt, updates the main
 * window, and on success or some sync errors closes the dialog and reloads the list.
 */
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.customize;
using RenlaDex.gh.model;
using RenlaDex.main.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenlaDex.gh.window
{
    /// <summary>
    /// 付款订单窗口
    /// </summary>
    public partial class DfkOrderWindow
    {
        /// <summary>
        /// 关闭付款订单窗口时的回调
        /// </summary>
        private readonly DfkOrderListWindow _dfkOrderListWindow;
        /// <summary>
        /// 付款单信息
        /// </summary>
        private readonly Gh _dfk;
        /// <summary>
        /// 页面绑定的付款信息
        /// </summary>
        private readonly PageFkInfo _pageFkInfo;
        /// <summary>
        /// 遮罩窗口
        /// </summary>
        private ShadeWindow _shadeWindow;
        /// <summary>
        /// 是否正在加载历史记录
        /// </summary>
        private volatile bool _loading;
        /// <summary>
        /// 构造
        /// </summary>
        public DfkOrderWindow(Gh dfk, DfkOrderListWindow dfkOrderListWindow)
        {
            InitializeComponent();
            // The `BasicWidth` resource must hold a double, or the cast throws. The window is 30
            // units wide and 1.4 times as tall, so a `BasicWidth` of 10 gives 300 by 420.
            var basicWidth = (double)Application.Current.Resources["BasicWidth"];
            Width = basicWidth * 30;
            Height = Width * 1.4;
            _dfkOrderListWindow = dfkOrderListWindow;
            _dfk = dfk;
            // The amount starts as the order money rounded to two decimals as text. A null `Money`
            // becomes 0 before rounding.
            _pageFkInfo = new PageFkInfo
            {
                Gh = _dfk,
                PayMoney = _dfk.Money.GetValueOrDefault().RoundAsStringWithDecimalExactly(2)
            };
            // Everything on the page binds to this object, and `ConfirmButton_OnClick` reads the
            // edited amount and description back from it.
            DataContext = _pageFkInfo;
        }
        /// <summary>
        /// 载入后事件
        /// </summary>
        private void DfkOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // With `Code` as the value path, `SelectedValue` is the chosen entry's `Code`, which
            // `ConfirmButton_OnClick` casts to string for `PayModes`.
            PayModeComboBox.SelectedValuePath = "Code";
            PayModeComboBox.DisplayMemberPath = "Name";
            PayModeComboBox.ItemsSource = new List<PayModeEnum>
            {
                PayModeEnum.XJ,
                PayModeEnum.WZF,
                PayModeEnum.ZFB,
                PayModeEnum.YLK
            };
            // Selecting the first entry (`XJ`) means a pay mode is already chosen when the dialog
            // opens.
            PayModeComboBox.SelectedIndex = 0;
            // Focus starts on the amount box so the user can type it and press Enter to reach the
            // description, as handled in `TextBox_OnKeyDown`.
            PayMoneyTextBox.Focus();
        }
        /// <summary>
        /// 拖动
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e) => DragMove();
        /// <summary>
        /// 关闭付款订单窗口
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e) => DoClose();
        /// <summary>
        /// 显示窗口
        /// </summary>
        public void ShowDialog()
        {
            // The shade is owned by the list window (or the main window when opened from a row there)
            // and this dialog by the shade, so the mask sits between them and DoClose can close it
            // through Owner.
            _shadeWindow = new ShadeWindow { Owner = (Window)_dfkOrderListWindow ?? GhMainWindow.Current };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            // This method hides `Window.ShowDialog`, so a caller holding the dialog as a plain
            // `Window` reference would skip the shade setup. The base call blocks until `DoClose`
            // closes the dialog.
            base.ShowDialog();
        }
        /// <summary>
        /// 关闭付款单窗口
        /// </summary>
        private void DoClose()
        {
            // The binding is cleared before closing, then the opener is activated. Closing the shade
            // owner last removes the mask this dialog was shown over.
            DataContext = null;
            // `Owner` here is the shade set in `ShowDialog`, so `DoClose` relies on `ShowDialog`
            // having run first.
            Owner.Owner?.Activate();
            Close();
            Owner.Close();
        }

        /// <summary>
        /// 称重历史记录鼠标按下事件，展示该订单对应的称重记录
        /// </summary>
        private void CzHistoryButton_OnClick(object sender, RoutedEventArgs e) {
            // An order with no weighing uid has no weighing history to show, so the click does
            // nothing.
            if (_dfk == null || string.IsNullOrWhiteSpace(_dfk.Uid)) {
                return;
            }
            // `Weighted` selects the weighing endpoint in `LoadAndRenderHistory`.
            LoadAndRenderHistory(_dfk.Uid, GhStateEnum.Weighted);
        }
        /// <summary>
        /// 空单历史记录鼠标按下事件，展示该订单对应的空单记录
        /// </summary>
        private void KdHistoryButton_OnClick(object sender, RoutedEventArgs e) {
            if (_dfk == null || string.IsNullOrWhiteSpace(_dfk.KdUid)) {
                return;
            }
            // Any state other than `Weighted`, here `WaitWeigh`, keeps the empty-order endpoint
            // and type 5.
            LoadAndRenderHistory(_dfk.KdUid, GhStateEnum.WaitWeigh);
        }
        /// <summary>
        /// 加载并展示历史记录
        /// </summary>
        /// <param name="uid">称重记录和空单记录都会有一个共同的Uid字段，称重记录是用“称重Uid”查询，空单记录是用“空单Uid”查询</param>
        /// <param name="stateEnum">需要查询的记录状态</param>
        async void LoadAndRenderHistory(string uid, GhStateEnum stateEnum)
        {
            // `_loading` is shared with the member history handler, so a click while any history
            // request is pending is ignored without a message.
            if (_loading) return;
            try
            {
                _loading = true;
                var url = $"/tenant/gh/kd/{uid}/u/history";
                var historyType = 5;//空单历史记录
                if (stateEnum == GhStateEnum.Weighted)
                {
                    url = $"/tenant/gh/cz/{uid}/u/history";
                    // `IsGross` is nullable; both null and false pick the tare history type.
                    if (_dfk.IsGross == true)
                    {
                        historyType = 6;//称毛历史记录
                    }
                    else
                    {
                        historyType = 7;//称皮历史记录
                    }
                }
                LoadingWindow.Current.Show(this);
                // The request runs on the thread pool so the window stays responsive. The await
                // resumes on the UI thread, where the window calls below must run.
                var result = await Task.Run(() => ByHttpClient.Get<List<Gh>>(url));

                // The overlay is hidden before a history window or error message opens over it;
                // the `finally` block hides it again when an exception skips this line.
                LoadingWindow.Current.Hide();
                // Code "1" means success. An empty or null list opens nothing and shows no
                // message.
                if (result.Code == "1")
                {
                    var ghList = result.Data;
                    if (ghList != null && ghList.Count > 0)
                        ShGhUtil.ShowGhHistoryWindow(this, historyType, ghList);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                // Resetting the flag in `finally` means a failed request does not leave the
                // history buttons blocked.
                _loading = false;
            }
        }
        /// <summary>
        /// 会员历史记录鼠标按下事件
        /// </summary>
        private async void KdVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Member history is looked up by the empty-order uid, and this handler shares the
            // `_loading` guard with `LoadAndRenderHistory`.
            if (_dfk == null || string.IsNullOrWhiteSpace(_dfk.KdUid)) return;
            if (_loading) return;
            try
            {
                _loading = true;
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(
                    () => ByHttpClient.Get<List<Gh>>("/tenant/gh/kd/vip/" + _dfk.KdUid + "/u/history"));

                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var ghList = result.Data;
                    if (ghList != null && ghList.Count > 0)
                        ShGhUtil.ShowGhHistoryWindow(this, 8, ghList);//会员历史记录
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        /// <summary>
        /// 快捷键执行完成
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
        }
        /// <summary>
        /// 快捷键是否可执行
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) => e.Handled = true;

        /// <summary>
        /// 文本框按下键盘事件
        /// </summary>
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                TextBox txt = (TextBox)sender;
                // The key state is read from `Keyboard` rather than `e.Key`. Enter moves focus
                // back and forth between the amount and description boxes, and `e.Handled` stops
                // the key from being processed further.
                if (Keyboard.IsKeyDown(Key.Return))//回车
                {
                    e.Handled = true;
                    // The switch matches the XAML `x:Name` values, so renaming either box in XAML
                    // silently turns off this navigation.
                    switch (txt.Name)
                    {
                        case "PayMoneyTextBox"://付款金额文本框
                            DescriptionTextBox.Focus();//焦点进入备注文本框
                            DescriptionTextBox.SelectAll();//全选
                            break;
                        case "DescriptionTextBox"://备注输入文本框
                            PayMoneyTextBox.Focus();//焦点进入付款金额文本框
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception's source and message are logged.
                App.log.Error(ex.Source);
                App.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// 立刻付款按钮鼠标按下事件
        /// </summary>
        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Without an order there is nothing to pay, so the click does nothing.
            if (_pageFkInfo.Gh == null) return;
            if (string.IsNullOrWhiteSpace(_pageFkInfo.PayMoney))
            {
                new MessageWindow("请填写实付金额！", false, false, this, MessageType.Info).ShowDialog(false, true, 0);
                PayMoneyTextBox.Focus();
                return;
            }

            var payMoney = string.IsNullOrWhiteSpace(_pageFkInfo.PayMoney) ? 0 : Convert.ToDouble(_pageFkInfo.PayMoney);
            // `Money` carries the order's amount, and `PayMoney` carries what the user entered. A
            // blank description is sent as null, and any other is trimmed.
            var postGhFk = new PostGhFk
            {
                CzUid = _pageFkInfo.Gh.Uid,
                Money = _pageFkInfo.Gh.Money,
                PayMoney = payMoney,
                PayModes = (string)PayModeComboBox.SelectedValue,
                Description = string.IsNullOrWhiteSpace(_pageFkInfo.Description) ? null : _pageFkInfo.Description.Trim()
            };
            DoFk(postGhFk);
        }
        /// <summary>
        /// 进行付款
        /// </summary>
        private volatile bool _onFk = false;
        async void DoFk(PostGhFk postGhFk)
        {
            // These flags are set inside the `try` and acted on in `finally`, so closing and
            // reloading happen only after every message box has been dismissed.
            var needReload = false;
            var needClose = false;
            // `_onFk` blocks a second submission while a payment post is still pending.
            if (_onFk) return;
            try
            {
                #region 付款
                _onFk = true;
                LoadingWindow.Current.Show(this);//显示加载等待动画
                var result = await Task.Run(
                    () => ByHttpClient.Post<Gh>("/tenant/gh/fk", postGhFk));
                LoadingWindow.Current.Hide(); //关闭加载等待动画
                if (result.Code == "1")//成功
                {
                    try
                    {
                        var dfk = result.Data;
                        // Printing happens only when auto print is enabled for `print_fk` and the
                        // server returned the record. The returned record is first filled with
                        // order fields from the page and the posted payment values, then used as
                        // the print source.
                        var autoPrint = PrintConfig.IsDoAutoPrint("print_fk");
                        if (autoPrint && dfk != null)
                        {
                            dfk.ProductName = _pageFkInfo.Gh!.ProductName;
                            dfk.VipName = _pageFkInfo.Gh.VipName;
                            dfk.CarNo = _pageFkInfo.Gh.CarNo;
                            dfk.Seller = _pageFkInfo.Gh.Seller;
                            dfk.Price = _pageFkInfo.Gh.Price;
                            dfk.KdDesc = _pageFkInfo.Gh.KdDesc;
                            // `TenantInfoCache.Employee` is assumed non-null here. Any exception
                            // from this block is caught just below and only logged, so the payment
                            // is still reported as successful.
                            dfk.EmployeeCode = TenantInfoCache.Employee!.EmployeeCode;
                            dfk.GrossWeight = _pageFkInfo.Gh.GrossWeight;
                            dfk.TareWeight = _pageFkInfo.Gh.TareWeight;
                            dfk.Weight = _pageFkInfo.Gh.Weight;
                            dfk.Money = _pageFkInfo.Gh.Money;
                            dfk.CzDesc = _pageFkInfo.Gh.Description;
                            dfk.PayMoney = postGhFk.PayMoney;
                            dfk.PayModes = postGhFk.PayModes;
                            dfk.FkDesc = postGhFk.Description;
                            dfk.VipPx = _pageFkInfo.Gh.VipPx;
                            dfk.PrintState = PrintStateConstants.PrintStateFk;
                            GhPrintUtils.PrintGh(dfk, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }
                    new MessageWindow("付款成功！", false, false, this, MessageType.Success).ShowDialog(false, true, 0);
                    // The main window is updated from the returned record, and only when a main
                    // window currently exists.
                    if (result.Data != null) GhMainWindow.Current?.UpdateByKdUid(result.Data);
                    needClose = true;
                    needReload = true;
                }
                else
                {
                    if (ByHttpClient.IsSyncError(result))//如果是同步错误码，则表示该订单已经在本地库存在，可以直接使用（返回的结果应包含该订单的信息）
                    {
                        // For sync errors other than `sync.000002` the dialog closes without a
                        // reload, unless the state check below also asks for one.
                        if (result.Code != "sync.000002") //离线账号不需要刷新列表
                        {
                            needClose = true;
                        }
                        // The reported state decides whether to reload. If it differs from
                        // `WeighedState`, or a batch code is present, the list is reloaded and the
                        // dialog closed. A weighed state with a blank batch code leaves the flags
                        // as set above.
                        if (result.Others != null && result.Others.ContainsKey("state"))
                        {
                            var state = result.Others["state"];
                            var batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;
                            try
                            {
                                var stateValue = Convert.ToInt32(Convert.ToString(state));
                                if (stateValue != GhStateEnum.WeighedState || !string.IsNullOrWhiteSpace(batchCode))
                                {
                                    needReload = true;
                                    needClose = true;
                                }
                                // The code is rewritten before `HandleErrorMessage` only when the
                                // state parsed. If parsing fails, the original sync code is passed
                                // on.
                                result.Code = "sync.9999999";
                            }
                            catch (Exception ex)
                            {
                                App.log.Error(ex.Message);
                                App.log.Error(ex.StackTrace);
                            }
                        }

                        ByHttpClient.HandleErrorMessage(result, this);
                    }
                    else
                    {
                        ByHttpClient.HandleErrorMessage(result, this);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception during the post, such as a network failure, is logged and answered
                // with an error telling the user to check the payment records. The flags keep
                // whatever values they had reached by then.
                App.log.Error(ex.Source);
                App.log.Error(ex.Message);
                LoadingWindow.Current.Hide();//关闭加载等待动画
                new MessageWindow("付款异常  请核对付款记录！", false, false, this, MessageType.Error).ShowDialog(false, true, 0);
            }
            finally
            {
                LoadingWindow.Current.Hide();//关闭加载等待动画
                if (needClose)
                {
                    // The order is removed from the list only when a reload was requested and the
                    // dialog was opened from a list window. When opened from the main window, the
                    // dialog only closes.
                    if (needReload && _dfkOrderListWindow != null) _dfkOrderListWindow.RemoveAndReload(_dfk);
                    DoClose();
                }
                // The guard is released after any close, so a new payment can start only after
                // this one has fully finished.
                _onFk = false;
            }
        }
    }
}
