/*
 * Edits one weighing record of a receipt: the form is filled from the given Gh, and on confirm the
 * new price, weight and description are checked, sent with a PUT, printed if auto-print is on, and
 * pushed to the main window by KdUid. The buyer can be changed separately with a PATCH, which is
 * saved at once and only flagged so that a later confirm with no other edits just closes. Two
 * buttons load history lists. ShowDialog puts a shade window between this window and its real
 * owner, and DoClose relies on that chain. Volatile flags stop a second request of the same kind
 * while one is running.
 */
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.customize;
using RenlaDex.gh.model;
using RenlaDex.main.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.tenant.model;
using RenlaDex.vip.model;
using RenlaDex.vip.window;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenlaDex.gh.window
{
    /// <summary>
    /// 收货单 - 修改
    /// </summary>
    public partial class ModifyGhCzMode1Window : Window
    {
        /// <summary>
        /// Serves as the DataContext; ConfirmButton_OnClick reads the entered Price, Weight, Money
        /// and CzDesc strings from it.
        /// </summary>
        private readonly PageCzInfo _pageCzInfo;
        /// <summary>
        /// The record as it was when opened. Confirm compares against it to detect edits, and a
        /// buyer change updates its buyer fields in place.
        /// </summary>
        private readonly Gh _cz;
        /// <summary>
        /// Created in ShowDialog and made this window's Owner, so Owner.Owner is the window passed
        /// to the constructor.
        /// </summary>
        private ShadeWindow _shadeWindow;
        /// <summary>
        /// Shared by both history loaders, so only one history request runs at a time across both
        /// buttons.
        /// </summary>
        private volatile bool _loading;
        private readonly double _basicWidth = 0d;
        /// <summary>
        /// Stops DoUpdateCz from sending a second PUT while one is still in flight.
        /// </summary>
        private volatile bool _onCz = false;
        /// <summary>
        /// 是否正在更改会员中
        /// </summary>
        private volatile bool _onChangeVip = false;
        /// <summary>
        /// 是否有修改会员
        /// </summary>
        private volatile bool _isVipChanged = false;
        public ModifyGhCzMode1Window(Gh cz, Window owner)
        {
            InitializeComponent();

            _basicWidth = (double)Application.Current.Resources["BasicWidth"];

            var basicWidth = (double)Application.Current.Resources["BasicWidth"];
            Width = basicWidth * 28;
            Height = Width * 1.5;

            //窗体定位到屏幕二分之一处
            var mainWidth = SystemParameters.PrimaryScreenWidth * 0.78;
            // Centres the window in the right three-fifths of 78% of the primary screen width. For
            // example, a 1920 screen gives mainWidth 1497.6; with Width 280, Left = 599.04 +
            // (898.56 − 280) / 2 = 908.32.
            Left = (mainWidth * 2 / 5) + ((mainWidth * 3 / 5) - Width) / 2;

            // Top sits below two product-type button heights plus three basic widths.
            var titleHeight = ((double)Application.Current.Resources["ProductTypeButtonHeight"]) * 2 + basicWidth * 3;
            Top = titleHeight;

            Owner = owner;

            _cz = cz;

            // Starting values are formatted as strings: the price uses the price formatter and the
            // money is rounded to exactly two decimals. IsZf is true only for a rejected record.
            _pageCzInfo = new PageCzInfo()
            {
                IsOnModifying = true,
                Gh = _cz,
                InitWeight = Convert.ToString(_cz.Weight.GetValueOrDefault()),
                InitPrice = MathCalculateUtil.ConvertToPriceString(_cz.Price.GetValueOrDefault()),
                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(_cz.Money.GetValueOrDefault(), 2),
                CzDesc = _cz.CzDesc,
                IsZf = cz.State == GhStateEnum.RejectedState
            };
            DataContext = _pageCzInfo;

            // The unit lookup runs off the UI thread. The two known unit constants are turned into
            // a price label, and any other value is shown as returned.
            _ = Task.Run(() =>
            {
                var unit = TenantConfig.GetProductWeightUnit();
                if (unit == TenantConfig.WeightUnitSj)
                {
                    unit = "市斤价";
                }
                else if (unit == TenantConfig.WeightUnitGj)
                {
                    unit = "公斤价";
                }
                // The text box belongs to the UI thread, so the label is set through the
                // Dispatcher.
                Dispatcher.Invoke(() =>
                {
                    WeightUnitTextBox.Text = unit;
                });
            });
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Marks the query handled so it stops routing; CanExecute is not set here.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Hides Window.ShowDialog with new rather than override, so a call through a Window-typed
        /// reference skips the shade. The shade must be shown and made Owner before the modal loop
        /// starts, because DoClose closes Owner and activates Owner.Owner.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow();
            _shadeWindow.Owner = Owner;
            _shadeWindow.Show();

            Owner = _shadeWindow;

            base.ShowDialog();
        }


        /// <summary>
        /// The real owner is activated before both windows close, so focus goes back to it. The
        /// shade (Owner) is closed after this window.
        /// </summary>
        private void DoClose()
        {
            DataContext = null;
            Owner.Owner.Activate();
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

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {

            // A blank or whitespace-only description becomes null and anything else is trimmed,
            // and that value is what gets compared and sent.
            var desc = !string.IsNullOrWhiteSpace(_pageCzInfo.CzDesc) ? _pageCzInfo.CzDesc.Trim() : null;


            double price = 0;
            if (string.IsNullOrWhiteSpace(_pageCzInfo.Price))
            {
                new MessageWindow("请填写价格！", false, false, this, MessageType.Info).ShowDialog();
                PriceTextBox.Focus();
                return;
            }
            else
            {
                // The price must be above zero, so "0" and negative values are rejected and focus
                // returns to the price box.
                price = Convert.ToDouble(_pageCzInfo.Price.Trim());
                if (price <= 0)
                {
                    new MessageWindow("价格不能为0！", false, false, this, MessageType.Info).ShowDialog();
                    PriceTextBox.Focus();
                    return;
                }
            }

            if (string.IsNullOrWhiteSpace(_pageCzInfo.Weight))
            {
                new MessageWindow("请填写数量！", false, false, this, MessageType.Info).ShowDialog();
                WeightTextBox.Focus();
                return;
            }
            // Weight is checked after price and follows the same rule: present and above zero.
            var weight = Convert.ToDouble(_pageCzInfo.Weight);
            if (weight <= 0)
            {
                new MessageWindow("数量不能为0！", false, false, this, MessageType.Info).ShowDialog();
                WeightTextBox.Focus();
                return;
            }

            // Values are compared as numbers, so "3.00" and 3 count as equal; money is not
            // compared. When nothing changed but the buyer was changed, that change is already
            // saved, so the window just closes. Otherwise the user is told nothing was modified.
            if (weight == _cz.Weight.GetValueOrDefault() &&
                price == _cz.Price.GetValueOrDefault() &&
                desc == _cz.CzDesc)
            {
                if (_isVipChanged)
                {
                    DoClose();
                }
                else 
                    new MessageWindow("没有修改称重单内容！", false, false, this, MessageType.Info).ShowDialog();

                return;
            }

            // The PUT is keyed by CzUid. Money is taken from the page's Money string rather than
            // recomputed here.
            var postCz = new PostGhCz()
            {
                Uid = _pageCzInfo.Gh.CzUid,
                Price = price,
                Weight = weight,
                Money = Convert.ToDouble(_pageCzInfo.Money),
                Description = desc
            };

            //确认修改称重单
            var messageWindow = new MessageWindow("系统提示", $"确认修改称重单吗？", true, false, this, MessageType.Choice);
            // The update is sent only when the user confirms the choice dialog.
            messageWindow.ConfirmButtonClick += () =>
            {
                DoUpdateCz(postCz);
            };
            messageWindow.ShowDialog();
        }

        /// <summary>
        /// Sends the edited record on a worker thread. The result decides whether the window
        /// closes: success stays false unless the server accepted the edit or returned a sync error
        /// other than sync.000002. Closing and resetting the guard both happen in finally, so every
        /// path releases _onCz.
        /// </summary>
        private async void DoUpdateCz(PostGhCz postCz)
        {
            bool success = false;

            if (_onCz)
            {
                return;
            }
            _onCz = true;
            try
            {
                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Put<Gh>("/tenant/gh/cz", postCz);
                });

                LoadingWindow.Current.Hide();

                // "1" is the success code checked by every request in this window.
                if (result.Code == "1")
                {
                    var gh = result.Data;
                    try
                    {
                        // The returned Gh is filled for printing with display fields from the
                        // original record and the new values from postCz. The print time is the
                        // original CzTime. A print failure is only logged, so the main-window
                        // update and closing still happen.
                        var isAutoPrint = PrintConfig.IsDoAutoPrint("print_cz");
                        if (isAutoPrint && gh != null)
                        {
                            gh.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            gh.KdPx = _cz.KdPx;
                            gh.VipPx = _cz.VipPx;
                            gh.ProductName = _cz.ProductName;
                            gh.VipName = _cz.VipName;
                            gh.Seller = _cz.Seller;
                            gh.Price = postCz.Price;
                            gh.Weight = postCz.Weight;
                            gh.Money = postCz.Money;
                            gh.CzDesc = postCz.Description;
                            gh.CreatedTime = _cz.CzTime;

                            //修改完成重新打印值=4
                            gh.PrintState = PrintStateConstants.PrintStateCz;
                            GhPrintUtils.PrintGh(gh, true);
                        }
                    }
                    catch (Exception e)
                    {
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }

                    //更新界面显示
                    GhMainWindow.Current.UpdateByKdUid(new Gh()
                    {
                        KdUid = _pageCzInfo.Gh.KdUid,
                        State = _pageCzInfo.Gh.State,
                        Price = postCz.Price,
                        Weight = postCz.Weight
                    });

                    success = true;
                }
                else if (ByHttpClient.IsSyncError(result))
                {
                    //只有当已发送成功，服务端更新成功，但收货收据状态已被更新，状态存在改变，则关闭窗体
                    if (result.Code != "sync.000002")
                    {
                        success = true;
                    }
                    // When the server reports the current state, the main window is updated with
                    // it and with the batch code if one was sent.
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        var state = result.Others["state"];
                        var batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;
                        try
                        {
                            if (state != null)
                            {
                                // Going through a string lets both a boxed number and a numeric
                                // string convert. A value that does not parse goes to the catch,
                                // and the code is then left unchanged.
                                var intState = Convert.ToInt32(Convert.ToString(state));
                                GhMainWindow.Current.UpdateByKdUid(new Gh()
                                {
                                    KdUid = _pageCzInfo.Gh.KdUid,
                                    State = intState,
                                    BatchCode = batchCode
                                });
                            }
                            // The code is replaced only after a successful state update, so
                            // HandleErrorMessage gets the replaced code and not the server's.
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
            catch (Exception e)
            {
                App.log.Error(e.Source);
                App.log.Error(e.Message);
                LoadingWindow.Current.Hide();
                // Any exception shows a generic error. success stays false, so the window stays
                // open for checking.
                new MessageWindow("修改异常  请核对称重单！", false, false, this, MessageType.Error).ShowDialog();
            }
            finally
            {
                // Hide is called again here so the loading window is gone on every path, including
                // exceptions thrown before the earlier Hide calls.
                LoadingWindow.Current.Hide();

                if(success)
                {
                    DoClose();
                }
                _onCz = false;
            }

        }

        /// <summary>
        /// Positions SjPanel under the weight box. ActualHeight is only known after layout, which
        /// is why this runs on Loaded. For example, box height 40 and basic width 10 give a margin
        /// of left 6, top 50.
        /// </summary>
        private void CzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var weightTextBoxHeight = WeightTextBox.ActualHeight;
            var footerMargin = new Thickness(_basicWidth * 0.6, weightTextBoxHeight + _basicWidth, 0, 0);
            SjPanel.Margin = footerMargin;

            WeightTextBox.Focus();
        }

        /// <summary>
        /// 回车事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var tb = (TextBox)sender;
                // Enter moves focus in a loop: weight, then price, then description (with its text
                // selected), then back to weight. Handling the event keeps the text boxes from
                // acting on the Enter key.
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    e.Handled = true;
                    switch (tb.Name)
                    {
                        case "WeightTextBox":
                            PriceTextBox.Focus();
                            break;
                        case "PriceTextBox":
                            DescriptionTextBox.Focus();
                            DescriptionTextBox.SelectAll();
                            break;
                        case "DescriptionTextBox":
                            WeightTextBox.Focus();
                            break;

                    }
                }
            }
            catch (Exception exp)
            {
                App.log.Error(exp.Source);
                App.log.Error(exp.Message);
            }
        }

        /// <summary>
        /// Loads the buyer-change history of the receipt by KdUid. An empty or missing list shows
        /// nothing; a failed call shows the server message.
        /// </summary>
        private async void KdVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz == null || string.IsNullOrWhiteSpace(_cz.KdUid))
            {
                return;
            }

            if (_loading)
            {
                return;
            }
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Get<List<Gh>>("/tenant/gh/kd/vip/"+ _cz.KdUid+"/u/history");
                });
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var data = result.Data;
                    if (data != null && data.Count > 0)
                    {
                        // 8 selects this history view, while LoadAndRenderHistory passes 7.
                        ShGhUtil.ShowGhHistoryWindow(this, 8, data);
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
        /// Loads this record's own edit history by CzUid, provided the record has one.
        /// </summary>
        private void HistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.CzUid))
            {
                LoadAndRenderHistory(_cz.CzUid);
            }
        }

        /// <summary>
        /// Same flow as the buyer history, but for the record's edits. Both share _loading, so a
        /// click while either one is loading is ignored.
        /// </summary>
        private async void LoadAndRenderHistory(string uid)
        {
            if (_loading)
            {
                return;
            }
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Get<List<Gh>>("/tenant/gh/cz/" + uid + "/u/history");
                });
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var data = result.Data;
                    if (data != null && data.Count > 0)
                    {
                        ShGhUtil.ShowGhHistoryWindow(this, 7, data);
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
        /// The popup calls DoSelectVip with the chosen buyer.
        /// </summary>
        private void VipNameTextBlock_OnClick(object sender, RoutedEventArgs e)
        {
            var vipListPopupWindow = new VipListPopupWindow(this);
            vipListPopupWindow.DoSelectVip = DoSelectVip;
            vipListPopupWindow.ShowDialog();
        }

        /// <summary>
        /// Changes the buyer of the whole receipt (KdUid) at once, without waiting for Confirm.
        /// </summary>
        private async void DoSelectVip(Vip vip)
        {
            if (_pageCzInfo.Gh == null || vip == null || string.IsNullOrWhiteSpace(_pageCzInfo.Gh.KdUid))
            {
                return;
            }

            // Returns before the try block, so a call made while a change is running leaves the
            // flag untouched.
            if (_onChangeVip) return;

            _onChangeVip = true;
            try
            {
                // Choosing the current buyer sends nothing. This return is inside the try block,
                // so finally still clears the flag.
                if (vip.Id == _pageCzInfo.Gh.VipId)
                {
                    return;
                }

                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Patch<Gh>("/tenant/gh/kd/vip", new Gh() { Uid = _pageCzInfo.Gh.KdUid, VipId = vip.Id });
                });
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var gh = result.Data;
                    // Local and main-window buyer data are updated only when the server returns a
                    // Gh with VipModifiedTime. The success message and _isVipChanged are set on
                    // any "1" result.
                    if (gh != null && gh.VipModifiedTime.HasValue)
                    {
                        _cz.VipName = vip.VipName;
                        _cz.VipId = vip.Id;
                        _cz.VipCode = vip.VipCode;
                        _cz.VipModifiedTime = gh.VipModifiedTime;
                        _cz.VipPx = gh.VipPx;

                        GhMainWindow.Current.UpdateByKdUid(new Gh()
                        {
                            KdUid = _cz.KdUid,
                            State = _cz.State,
                            VipId = vip.Id,
                            VipName = vip.VipName,
                            VipCode = vip.VipCode,
                            VipPx = gh.VipPx
                        });
                    }

                    // Lets ConfirmButton_OnClick close quietly when price, weight and description
                    // are unchanged.
                    _isVipChanged = true;
                    new MessageWindow("买方修改成功！", false, false, this, MessageType.Info).ShowDialog();

                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }

            }
            finally
            {
                LoadingWindow.Current.Hide();

                _onChangeVip = false;
            }
        }

    }
}
