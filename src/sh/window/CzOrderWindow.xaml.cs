/*
 * Shows a detail dialog for one weighing order (Sh), opened from CzOrderListWindow. The
 * constructor copies the order into a PageCzInfo that is bound as the DataContext. The custom
 * ShowDialog puts a shade window over the list window and makes it this dialog's owner, and
 * DoClose closes both windows together. The buttons print the order, open the modify window (only
 * for WaitPay orders), or fetch history lists over HTTP on a background thread. The shared
 * _loading flag lets only one history request run at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.main.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.sh.model;
using Button = RenlaDex.customize.ByButton;
using TextBox = RenlaDex.customize.ByTextBox;

namespace RenlaDex.sh.window
{
    public partial class CzOrderWindow : Window
    {
        /// <summary>
        /// 当前界面数据
        /// </summary>
        private readonly PageCzInfo _pageCzInfo;

        /// <summary>
        /// 采购单数据
        /// </summary>
        private readonly Sh _cz;

        /// <summary>
        /// The list window that opened this dialog. It owns the shade window and is activated again
        /// when this dialog closes.
        /// </summary>
        private readonly CzOrderListWindow _czOrderListWindow;

        /// <summary>
        /// Layout unit read from the "BasicWidth" application resource. The window size and the
        /// panel margins are multiples of it; for example, a unit of 10 gives a 550 x 370 window.
        /// </summary>
        private readonly double _basicWidth = 0;

        /// <summary>
        /// Set only in ShowDialog. DoClose closes it through Owner.
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// 是否开启加载弹窗
        /// </summary>
        private volatile bool _loading;

        public CzOrderWindow(Sh cz, CzOrderListWindow czOrderListWindow)
        {
            InitializeComponent();

            _basicWidth = (double) Application.Current.Resources["BasicWidth"];
            Width = _basicWidth * 55;
            Height = _basicWidth * 37;

            _czOrderListWindow = czOrderListWindow;

            _cz = cz;

            // Snapshot of the order for binding. Null numbers become "0". HandingUnitFee is empty
            // when the fee is zero or less. MinusWeight is empty when the ratio is zero or less,
            // even if the order has a MinusWeight, so a ratio of 0 shows a blank box.
            _pageCzInfo = new PageCzInfo
            {
                CanCjUpdate = cz.State == (int) ShStateEnum.WaitWeigh,
                Sh = cz,

                CjDesc = cz.CjDesc,
                InitPrice = Convert.ToString(cz.Price ?? 0),
                InitWeightMinusRatio = Convert.ToString(cz.WeightMinusRatio ?? 0),
                HandingUnitFee = (cz.HandingCostUnitFee ?? 0) <= 0 ? "" : Convert.ToString(cz.HandingCostUnitFee ?? 0),

                InitGrossWeight = Convert.ToString(cz.GrossWeight ?? 0),
                InitTareWeight = Convert.ToString(cz.TareWeight ?? 0),
                InitWeight = Convert.ToString(cz.Weight ?? 0),
                InitNetWeight = Convert.ToString(_cz.NetWeight ?? 0),

                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(cz.Money ?? 0),
                MinusWeight = (cz.WeightMinusRatio ?? 0) <= 0 ? "" : Convert.ToString(cz.MinusWeight ?? 0),
                Description = cz.CzDesc,

                IsZf = cz.State == (int) ShStateEnum.Exception
            };
            // Runs before the DataContext is set, so the first render already shows the derived
            // handling fee.
            _pageCzInfo.CalculateHandingFee();
            DataContext = _pageCzInfo;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marks the routed event as handled so it does not go on to other handlers.
            e.Handled = true;
        }

        /// <summary>
        /// 此ShowDialog()方法很特殊，在调用此方法前进行一些特殊处理
        /// </summary>
        public new void ShowDialog()
        {
            // The shade is shown modeless over the list window. This dialog then becomes modal
            // with the shade as its owner, so the shade stays between the two windows until
            // DoClose.
            _shadeWindow = new ShadeWindow
            {
                Owner = _czOrderListWindow
            };
            _shadeWindow.Show();

            Owner = _shadeWindow;
            base.ShowDialog();
        }

        /// <summary>
        /// 统一处理关闭事件
        /// </summary>
        private void DoClose()
        {
            // Clearing the binding first keeps the page model out of the UI while the window
            // closes. Owner is the shade set in ShowDialog, so closing it removes the overlay too.
            DataContext = null;
            _czOrderListWindow.Activate();
            Close();
            Owner.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A null order or an Exception (voided) order cannot be printed.
            if (_cz == null || _cz.State == (int) ShStateEnum.Exception)
            {
                return;
            }

            // CanPrint gets this window as context. When it returns false, the print state is left
            // unchanged.
            if (!PrintUtils.CanPrint(this))
            {
                return;
            }

            // PrintState 4 is set before printing.
            _cz.PrintState = (int) SHPrintState.EnumState.sz;
            PrintUtils.PrintSh(_cz, false);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// 修改称重单：只有已称重待付款的单据可以修改，修改窗口关闭后本窗口也关闭
        /// </summary>
        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz.State != (int) ShStateEnum.WaitPay)
            {
                new MessageWindow("只有待付款的称重单可以修改！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            // The modify window is modal. DoClose runs only after it has closed, whatever the user
            // did in it.
            new ModifyCzOrderWindow2(_cz, this).ShowDialog();
            DoClose();
        }

        private void CzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Panels are placed one text-box height plus one unit below the top. If
            // TareWeightTextBox has not been laid out or is collapsed, its ActualHeight is 0 and
            // NetWeightBox's height is used. For example, with a unit of 10 and a height of 30,
            // the margin is (6, 40, 0, 0).
            var netWeightBoxHeight = TareWeightTextBox.ActualHeight;
            if (netWeightBoxHeight <= 0)
            {
                netWeightBoxHeight = NetWeightBox.ActualHeight;
            }

            var margin = new Thickness(_basicWidth * 0.6, netWeightBoxHeight + _basicWidth, 0, 0);
            MinusWeightPanel.Margin = margin;
            SjPanel1.Margin = margin;
            SjPanel2.Margin = margin;
            WeightPanel.Margin = margin;
        }

        /// <summary>
        /// The handler is async void, so exceptions are not returned to a caller. The _loading
        /// check drops repeated clicks while a request is in flight.
        /// </summary>
        private async void LoadAndRenderHistory(string uid, ShStateEnum stateEnum)
        {
            if (_loading)
            {
                return;
            }

            _loading = true;
            try
            {
                var url = "/tenant/sh/cj/" + uid + "/u/history";
                // WaitWeigh keeps the cj URL and type 1. WaitPay switches to the cz URL, with type
                // 2 when IsGross and type 3 otherwise. Any other state keeps the cj values.
                var shType = 1;
                if (stateEnum == ShStateEnum.WaitPay)
                {
                    url = "/tenant/sh/cz/" + uid + "/u/history";
                    if (_cz.IsGross)
                    {
                        shType = 2;
                    }
                    else
                    {
                        shType = 3;
                    }
                }

                LoadingWindow.Current.Show(this);
                // The blocking HTTP call runs on the thread pool so the UI stays responsive. The
                // await returns to the UI thread, where the windows below are touched.
                var r = await Task.Run(() => ByHttpClient.Get<List<Sh>>(url));

                LoadingWindow.Current.Hide();
                if (r.Code == "1")
                {
                    var shs = r.Data;
                    // A null or empty list opens no window and shows no message.
                    if (shs != null && shs.Count > 0)
                    {
                        ShGhUtil.ShowShHistoryWindow(this, shType, shs);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(r, this);
                }
            }
            finally
            {
                // Hide is repeated here so the loading window also closes when the call throws.
                // _loading is reset on every path.
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        private void CzHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.CzUid))
            {
                LoadAndRenderHistory(_cz.CzUid, ShStateEnum.WaitPay);
            }
        }

        private void CjHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.CjUid))
            {
                LoadAndRenderHistory(_cz.CjUid, ShStateEnum.WaitWeigh);
            }
        }

        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The cast expects a WPF TextBox. Any other sender throws, and the catch below
                // logs it. The Return key is checked through the keyboard state, not e.Key.
                var control = (System.Windows.Controls.TextBox) sender;
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    e.Handled = true;
                    // Enter moves focus in a cycle: Price, WeightMinusRatio, CjDesc, then either
                    // Gross, Tare, Description or Weight, Description1, and back to Price. Text
                    // boxes not listed here keep their focus.
                    switch (control.Name)
                    {
                        case "PriceTextBox":
                            WeightMinusRatioTextBox.Focus();
                            break;
                        case "WeightMinusRatioTextBox":
                            CjDescTextBox.Focus();
                            CjDescTextBox.SelectAll();
                            break;
                        case "CjDescTextBox":
                        {
                            // 毛重采购，进到毛重录入框
                            if (_cz.IsShowCarNo)
                            {
                                GrossWeightTextBox.Focus();
                            }
                            // 净重采购，进到重量录入框
                            else
                            {
                                WeightTextBox.Focus();
                            }

                            break;
                        }
                        case "GrossWeightTextBox":
                            TareWeightTextBox.Focus();
                            break;
                        case "TareWeightTextBox":
                            DescriptionTextBox.Focus();
                            DescriptionTextBox.SelectAll();
                            break;
                        case "DescriptionTextBox":
                            PriceTextBox.Focus();
                            break;
                        case "WeightTextBox":
                            DescriptionTextBox1.Focus();
                            DescriptionTextBox1.SelectAll();
                            break;
                        case "DescriptionTextBox1":
                        {
                            PriceTextBox.Focus();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the source and the message are logged, without the stack trace.
                App.log.Error(ex.Source);
                App.log.Error(ex.Message);
            }
        }

        private Result<List<Sh>> GetCjVipHistory()
        {
            // A synchronous request for the member history. The click handler runs it through
            // Task.Run.
            return ByHttpClient.Get<List<Sh>>("/tenant/sh/cj/vip/" + _cz.CjUid + "/u/history");
        }

        private async void CjVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The method is held as a delegate so Task.Run can take it directly.
            Func<Result<List<Sh>>> func = GetCjVipHistory;

            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.CjUid))
            {
                // This uses the same _loading flag as LoadAndRenderHistory, so a member-history
                // request and an order-history request cannot overlap.
                if (_loading)
                {
                    return;
                }

                _loading = true;
                try
                {
                    LoadingWindow.Current.Show(this);
                    var r = await Task.Run(func);
                    LoadingWindow.Current.Hide();
                    if (r.Code == "1")
                    {
                        var shs = r.Data;
                        if (shs != null && shs.Count > 0)
                        {
                            // The type passed for the member history is fixed at 8, unlike the
                            // state-based types in LoadAndRenderHistory.
                            ShGhUtil.ShowShHistoryWindow(this, 8, shs);
                        }
                    }
                    else
                    {
                        ByHttpClient.HandleErrorMessage(r, this);
                    }
                }
                finally
                {
                    LoadingWindow.Current.Hide();
                    _loading = false;
                }
            }
        }
    }
}
