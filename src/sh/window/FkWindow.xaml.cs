/*
 * Lets the operator pay a selected weighing record: the form fills from that record, the confirm
 * button checks the amounts and builds a payment request, and DoFk posts it to the server off the
 * UI thread. On success the result may be auto-printed with the record's local details, and the
 * main window row is marked paid. Sync errors can push a server-side state into that row. Two
 * flags serve as re-entry guards, one for the payment and one shared by all the history lookups.
 * The window must be opened through its own ShowDialog, which puts a shade window between it and
 * the real owner so that DoClose can close both.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDex.app;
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
using RenlaDex.sh.model;

namespace RenlaDex.sh.window
{
    /// <summary>
    /// 付款窗口
    /// </summary>
    public partial class FkWindow : Window
    {
        /// <summary>
        /// Set while a payment request is in flight so a second click returns at once instead of
        /// posting the same payment twice.
        /// </summary>
        private volatile bool _onFk = false;

        private readonly PageFkInfo _pageFkInfo;//绑定的付款页面数据

        /// <summary>
        /// Shared by every history button, so only one history request can run at a time across all
        /// of them.
        /// </summary>
        private volatile bool _loading = false;

        /// <summary>
        /// Created in ShowDialog and closed in DoClose through Owner, since it becomes this
        /// window's owner.
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// 付款窗口
        /// </summary>
        /// <param name="sh">选中的过皮数据</param>
        /// <param name="owner">窗口管理者</param>
        public FkWindow(Sh sh, Window owner)
        {
            InitializeComponent();
            _pageFkInfo = new PageFkInfo
            {
                Sh = sh
            };

            // The size scales from the shared BasicWidth resource, and the height is always 1.5
            // times the width.
            var basicWidth = (double)Application.Current.Resources["BasicWidth"];
            Width = basicWidth * 28;
            Height = Width * 1.5;
            Owner = owner;

            // The window is centred in the right three fifths of a region 0.78 of the screen wide;
            // for example a 1920 screen gives 1497.6, so with a width of 560 Left is 599.04 +
            // (898.56 − 560) / 2 = 768.32.
            var mainContentWidth = SystemParameters.PrimaryScreenWidth * 0.78;
            Left = mainContentWidth * 2 / 5 + (mainContentWidth * 3 / 5 - Width) / 2;
            Top = (double)Application.Current.Resources["ProductTypeButtonHeight"] * 2 + basicWidth * 3;
        }


        private void FkWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // With SelectedValuePath set to Code, SelectedValue later yields the chosen mode's
            // Code, and that is what goes into PayModes.
            PayModeComboBox.SelectedValuePath = "Code";
            PayModeComboBox.DisplayMemberPath = "Name";
            PayModeComboBox.ItemsSource = new List<PayModeEnum>
            {
                PayModeEnum.XJ,
                PayModeEnum.WZF,
                PayModeEnum.ZFB,
                PayModeEnum.YLK
            };
            // The first entry in the list, XJ, is the default mode.
            PayModeComboBox.SelectedIndex = 0;

            // The payment amount starts as the record's Money with exactly two decimals, and a
            // null Money becomes 0.
            _pageFkInfo.PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(_pageFkInfo.Sh.Money ?? 0, 2);

            // The binding is set only after PayMoney is filled, so the form shows the prepared
            // amount.
            FkPanel.DataContext = _pageFkInfo;
        }

        /// <summary>
        /// 确认按钮点击
        /// </summary>
        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            // With no record there is nothing to pay, so the click does nothing.
            if (_pageFkInfo.Sh == null)
                return;

            if (string.IsNullOrWhiteSpace(_pageFkInfo.PayMoney))
            {
                new MessageWindow("无付款金额！", false, false, this).ShowDialog();
                return;
            }

            var money = Convert.ToDouble(_pageFkInfo.PayMoney);
            // A zero or negative amount is refused before any request is built.
            if (money <= 0)
            {
                new MessageWindow("付款不能为0！", false, false, this).ShowDialog();
                return;
            }

            // An empty discount becomes 0 and an empty description becomes null, while a non-empty
            // description is trimmed.
            var postShFk = new PostShFk
            {
                CzUid = _pageFkInfo.Sh.CzUid,
                PayMoney = Convert.ToDouble(_pageFkInfo.PayMoney),
                PayDiscountMoney = string.IsNullOrWhiteSpace(_pageFkInfo.PayDiscountMoney) ? 0 : Convert.ToDouble(_pageFkInfo.PayDiscountMoney),
                PayModes = (string)PayModeComboBox.SelectedValue,
                Description = string.IsNullOrWhiteSpace(_pageFkInfo.Description) ? null : _pageFkInfo.Description.Trim()
            };

            DoFk(postShFk);
        }

        /// <summary>
        /// 付款操作
        /// </summary>
        private async void DoFk(PostShFk postShFk)
        {
            // Closing is put off until the finally block so the loading window is hidden first and
            // the guard is cleared on every path.
            var isClose = false;
            if (_onFk)
                return;
            _onFk = true;
            try
            {
                LoadingWindow.Current.Show(this);
                // The HTTP post runs on a worker thread, and the UI resumes after the await.
                Result<Sh> result = await Task.Run(() => ByHttpClient.Post<Sh>("/tenant/sh/fk", postShFk));
                // Hidden here so the message dialogs below are not covered, and hidden again in
                // finally in case of an exception.
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    // Printing has its own try, so a print failure is only logged and the row
                    // update, the success message and the close still happen.
                    try
                    {
                        var printSh = result.Data;
                        if (PrintConfig.IsDoAutoPrint("print_fk") && printSh != null)
                        {
                            // The record the server returns is filled with the selected record's
                            // display and weight fields and with the submitted payment values, so
                            // the printout shows both.
                            printSh.ProductName = _pageFkInfo.Sh.ProductName;
                            printSh.VipName = _pageFkInfo.Sh.VipName;
                            printSh.CarNo = _pageFkInfo.Sh.CarNo;
                            printSh.Seller = _pageFkInfo.Sh.Seller;
                            printSh.Price = _pageFkInfo.Sh.Price;
                            printSh.WeightMinusRatio = _pageFkInfo.Sh.WeightMinusRatio;
                            printSh.CjDesc = _pageFkInfo.Sh.CjDesc;
                            printSh.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            printSh.GrossWeight = _pageFkInfo.Sh.GrossWeight; //尾磅毛重
                            printSh.TareWeight = _pageFkInfo.Sh.TareWeight; //尾磅皮重
                            printSh.Weight = _pageFkInfo.Sh.Weight; //尾磅净重
                            printSh.MinusWeight = Convert.ToDouble(_pageFkInfo.Sh.MinusWeight); //计扣磅数
                            printSh.NetWeight = Convert.ToDouble(_pageFkInfo.Sh.NetWeight);
                            printSh.Money = _pageFkInfo.Sh.Money;
                            printSh.CzDesc = _pageFkInfo.Sh.CzDesc;
                            printSh.PayMoney = postShFk.PayMoney;
                            printSh.PayDiscountMoney = postShFk.PayDiscountMoney;
                            printSh.PayModes = postShFk.PayModes;
                            printSh.FkDesc = postShFk.Description;
                            printSh.VipPx = _pageFkInfo.Sh.VipPx;
                            printSh.CjPx = _pageFkInfo.Sh.CjPx;
                            // The fk print state marks this printout as the payment stage.
                            printSh.PrintState = (int)SHPrintState.EnumState.fk;
                            PrintUtils.PrintSh(printSh, true);
                        }
                    }
                    catch (Exception e)
                    {
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }

                    //客户端显示已完成
                    ShMainWindow.Current.UpdateByCjUid(new Sh
                    {
                        CjUid = _pageFkInfo.Sh.CjUid,
                        State = ShStateEnum.PaidState,
                        Money = _pageFkInfo.Sh.Money,
                        PayMoney = postShFk.PayMoney
                    });
                    new MessageWindow("付款成功！", false, false, this, MessageType.Success).ShowDialog();
                    isClose = true; //关闭窗口
                }
                else
                {
                    if (ByHttpClient.IsSyncError(result))
                    {
                        // For any sync error except the code sync.000002 the window is closed
                        // after the message.
                        if (result.Code != "sync.000002") //重新加载订单数据
                        {
                            isClose = true;
                        }

                        //同步记录已过账,则不可过账操作,客户端显示已完成
                        if (result.Others != null && result.Others.ContainsKey("state"))
                        {
                            // When the server sends a state, the main window row takes that state
                            // and the optional batchCode, so it shows the server's status.
                            var stateObj = result.Others["state"];
                            var batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;
                            try
                            {
                                if (stateObj != null)
                                {
                                    // The state is turned into a string and then parsed as an int,
                                    // and if that fails the catch below only logs it and the
                                    // result code stays as it was.
                                    int state = Convert.ToInt32(Convert.ToString(stateObj));
                                    ShMainWindow.Current.UpdateByCjUid(new Sh
                                    {
                                        CjUid = _pageFkInfo.Sh.CjUid,
                                        State = state,
                                        BatchCode = batchCode,
                                    });
                                }

                                //改变结果结果码显示原先结果
                                result.Code = "sync.9999999";
                            }
                            catch (Exception e)
                            {
                                App.log.Error(e.Message);
                                App.log.Error(e.StackTrace);
                            }
                        }

                        ByHttpClient.HandleErrorMessage(result, this, false);
                    }
                    else
                    {
                        ByHttpClient.HandleErrorMessage(result, this, false);
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception from the request or the handling is logged, and the finally
                // block still runs.
                App.log.Error(e.Source);
                App.log.Error(e.Message);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                if (isClose)
                {
                    // DoClose runs before _onFk is cleared, so no new payment can start while the
                    // window is closing.
                    DoClose();
                }
                _onFk = false;
            }
        }

        /// <summary>
        /// 查看单价标准窗口
        /// </summary>
        private void HandingCost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A PayMoney that fails to convert throws here, and the catch below only logs it,
                // so no window opens.
                var payMoney = Convert.ToDouble(_pageFkInfo.PayMoney);
                // The weight is divided by 1000 and rounded to four places for the formula text; a
                // weight of 2500 shows as 2.5.
                var weight = MathCalculateUtil.Round((_pageFkInfo.Sh.Weight ?? 0) / 1000, 4);
                new HandingCostWindow(this, new HandingCost
                {
                    Seller = _pageFkInfo.Sh.CarNoOrSeller,
                    Hk = payMoney,
                    Zxf = _pageFkInfo.Sh.HandingCost ?? 0,
                    Jy = MathCalculateUtil.Round(payMoney - (_pageFkInfo.Sh.HandingCost ?? 0), 2),
                    ZxfAsString = (weight) + "×" + MathCalculateUtil.RoundAsStringWithDecimalExactly((_pageFkInfo.Sh.HandingCostUnitFee ?? 0), 2) + " = " + MathCalculateUtil.RoundAsStringWithDecimalExactly((_pageFkInfo.Sh.HandingCost ?? 0), 2)
                }).ShowDialog();
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// 抹零优惠
        /// </summary>
        private void Ml_OnClick(object sender, RoutedEventArgs e)
        {
            var money = _pageFkInfo.Sh.Money ?? 0;
            // Money is cut to a multiple of 10 toward zero: 1234.56 floors 123.456 to 123, giving
            // 1230, while −1234.56 takes the ceiling of −123.456, which is −123, giving −1230.
            money = MathCalculateUtil.Round(((money > 0 ? Math.Floor(money / 10) : Math.Ceiling(money / 10)) * 10), 2);
            // The discount is the part cut off, so 1234.56 gives 4.56 and −1234.56 gives −4.56;
            // zero or null Money gives 0.00.
            _pageFkInfo.PayDiscountMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly((_pageFkInfo.Sh.Money ?? 0) - money, 2);
        }

        /// <summary>
        /// 采集历史称重记录
        /// </summary>
        private async void CjVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The lookup needs the record's CjUid, so without a record or a CjUid the click does
            // nothing.
            if (_pageFkInfo.Sh != null && _pageFkInfo.Sh.CjUid != null)
            {
                if (_loading)
                    return;
                _loading = true;
                try
                {
                    LoadingWindow.Current.Show(this);
                    Result<List<Sh>> result = await Task.Run(() => ByHttpClient.Get<List<Sh>>("/tenant/sh/cj/vip/" + _pageFkInfo.Sh.CjUid + "/u/history", null, true));
                    LoadingWindow.Current.Hide();
                    if (result.Code == "1")
                    {
                        var shList = result.Data;
                        // An empty or null list opens no window and shows no message.
                        if (shList != null && shList.Count > 0)
                        {
                            // Page code 8 is passed to the history window for this member history
                            // list, unlike the codes LoadAndRenderHistory picks.
                            ShGhUtil.ShowShHistoryWindow(this, 8, shList);
                        }
                    }
                    else
                    {
                        ByHttpClient.HandleErrorMessage(result, this, false);
                    }
                }
                finally
                {
                    LoadingWindow.Current.Hide();
                    _loading = false;
                }
            }
        }

        /// <summary>
        /// 称重决算记录
        /// </summary>
        private void CzHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_pageFkInfo.Sh != null && !string.IsNullOrWhiteSpace(_pageFkInfo.Sh.CzUid))
            {
                // WaitPay here does not filter anything; it makes LoadAndRenderHistory use the cz
                // URL and page code 2 or 3.
                LoadAndRenderHistory(_pageFkInfo.Sh.CzUid, ShStateEnum.WaitPay);
            }
        }

        /// <summary>
        /// 采集决算记录
        /// </summary>
        private void CjHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_pageFkInfo.Sh != null && !string.IsNullOrWhiteSpace(_pageFkInfo.Sh.CjUid))
            {
                // Any state other than WaitPay keeps the cj URL and page code 1.
                LoadAndRenderHistory(_pageFkInfo.Sh.CjUid, ShStateEnum.WaitWeigh);
            }
        }

        /// <summary>
        /// 加载历史记录并且渲染
        /// </summary>
        /// <param name="uid">车辆采集uid或者称重uid</param>
        /// <param name="stateEnum">状态枚举</param>
        private async void LoadAndRenderHistory(string uid, ShStateEnum stateEnum)
        {
            if (_loading)
                return;
            _loading = true;
            try
            {
                string url = "/tenant/sh/cj/" + uid + "/u/history";
                int pageFrom = 1;
                if (stateEnum == ShStateEnum.WaitPay)
                {
                    url = "/tenant/sh/cz/" + uid + "/u/history";
                    // Gross records use page code 2, and all other records use page code 3.
                    if (_pageFkInfo.Sh.IsGross)
                        pageFrom = 2;
                    else
                        pageFrom = 3;
                }
                LoadingWindow.Current.Show(this);
                // url is a local that is not changed after this point, so the lambda reads the
                // value built above.
                var result = await Task.Run(() => ByHttpClient.Get<List<Sh>>(url, null, true));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var shList = result.Data;
                    if (shList != null && shList.Count > 0)
                    {
                        ShGhUtil.ShowShHistoryWindow(this, pageFrom, shList);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        /// <summary>
        /// 鼠标按下拖拽窗口
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must be called while the left mouse button is down.
            DragMove();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute is left at its default of false, so the bound command is reported as
            // unavailable, and marking the event handled stops it routing further.
            e.Handled = true;
        }

        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                TextBox textBox = (TextBox)sender;
                // The live keyboard state is checked, not e.Key, so the switch runs whenever Enter
                // is held down during any key event.
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    e.Handled = true;
                    // Enter moves focus between the discount and description boxes; the
                    // description text is selected when it gets focus.
                    switch (textBox.Name)
                    {
                        case "PayDiscountMoneyTextBox":
                            DescriptionTextBox.Focus();
                            DescriptionTextBox.SelectAll();
                            break;
                        case "DescriptionTextBox":
                            PayDiscountMoneyTextBox.Focus();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Source);
                App.log.Error(ex.Message);
            }
        }

        /// <summary>
        /// 显示窗口
        /// </summary>
        public new void ShowDialog()
        {
            // The owner chain becomes original owner, then shade, then this window, and DoClose
            // relies on that chain.
            _shadeWindow = new ShadeWindow();
            _shadeWindow.Owner = Owner;
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            DataContext = null;

            // Owner is the shade window here, so Owner.Owner is the window this one was opened
            // from, and it is activated before the two windows close.
            Owner.Owner.Activate(); //激活上上个窗口

            // This window is closed before its shade owner so that the shade closes last.
            Close();

            Owner.Close();
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Cancel uses the same path as a successful payment, closing both this window and the
            // shade and reactivating the first window.
            DoClose();
        }
    }
}
