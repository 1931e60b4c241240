/*
 * A modal WPF dialog that edits a weighing record passed in by its owner. The constructor copies
 * the record into a `PageCzInfo` binding model, and `ShowDialog` places a shade window between
 * this dialog and its owner. The confirm handler validates the bound text fields for the record's
 * `CzMode`, checks that something differs from the original, and builds a `PostShCz` for
 * `DoUpdateCz`. `DoUpdateCz` PUTs it on a worker thread, copies the accepted values back into the
 * shared `_cz` object, may auto-print, refreshes the main window row and closes. Three history
 * buttons fetch lists for `ShGhUtil.ShowShHistoryWindow`, sharing one `_loading` guard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.confirm.window;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.customize;
using RenlaDex.main.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.sh.model;

namespace RenlaDex.sh.window
{
    /// <summary>
    /// ModifyCzOrderWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyCzOrderWindow2
    {

        /// <summary>
        /// Size unit read from the application resource "BasicWidth"; width, height, position and
        /// panel margins are all multiples of it.
        /// </summary>
        private readonly double _basicWidth = 0;

        /// <summary>
        /// Binding model used as `DataContext`; the validation and post-save code read the user's
        /// edits from it, not from the controls.
        /// </summary>
        private readonly PageCzInfo _pageCzInfo;
        /// <summary>
        /// The caller's record object, also used as the baseline for change detection; a successful
        /// save mutates it in place, so the caller sees the new values.
        /// </summary>
        private readonly Sh _cz;

        /// <summary>
        /// Intermediate owner created in `ShowDialog`; `DoClose` relies on `Owner` being this
        /// window.
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// Set while an update request is in flight, so a second confirm cannot post again before
        /// the first finishes.
        /// </summary>
        private volatile bool _onCz = false;

        /// <summary>
        /// Shared by both history loaders, so only one history request of either kind runs at a
        /// time.
        /// </summary>
        private volatile bool _loading = false;

        public ModifyCzOrderWindow2(Sh cz, Window owner)
        {
            InitializeComponent();

            // Fixed window size of 55 by 37 units.
            _basicWidth = (double)Application.Current.Resources["BasicWidth"];
            Width = _basicWidth * 55;
            Height = _basicWidth * 37;

            // `Left = designWidth*2/5 + designWidth*3/5 - Width`, which reduces to `designWidth -
            // Width`, so the right edge sits at 78% of the primary screen width. For a 1920-pixel
            // screen with a 1100-pixel window: 1497.6 - 1100 = 397.6.
            var designWidth = System.Windows.SystemParameters.PrimaryScreenWidth * 0.78;
            Left = (designWidth * 2/5) + ((designWidth * 3) / 5 - Width);
            // Top is placed below two product-type button heights plus four units.
            Top = (double) Application.Current.Resources["ProductTypeButtonHeight"] * 2 + _basicWidth * 4;

            Owner = owner;
            _cz = cz;

            // Null numeric fields become 0. The handling fee and minus weight are left blank when
            // the fee or the minus ratio is not positive, and money is rounded to exactly 2
            // decimals, for example 12.5 becomes "12.50".
            _pageCzInfo = new PageCzInfo
            {
                CanCjUpdate = true,
                Sh = cz,
                CjDesc = cz.CjDesc,
                InitPrice = Convert.ToString(cz.Price ?? 0),
                InitWeightMinusRatio = Convert.ToString(cz.WeightMinusRatio ?? 0),
                HandingUnitFee = (cz.HandingCostUnitFee ?? 0) <= 0 ? "" : Convert.ToString(cz.HandingCostUnitFee ?? 0),
                InitGrossWeight = Convert.ToString(cz.GrossWeight ?? 0),
                InitTareWeight = Convert.ToString(cz.TareWeight ?? 0),
                InitWeight = Convert.ToString(cz.Weight ?? 0),
                InitNetWeight = Convert.ToString(_cz.NetWeight ?? 0),
                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(cz.Money ?? 0, 2),
                MinusWeight = (cz.WeightMinusRatio ?? 0) <= 0 ? "" : Convert.ToString(cz.MinusWeight ?? 0),
                CzDesc = cz.CzDesc
            };
            // Runs once on the filled model before it is bound.
            _pageCzInfo.CalculateHandingFee();
            DataContext = _pageCzInfo;
        }

        // 禁用ctrl+c,ctrl+x,ctrl+v等
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Marking the event handled while `CanExecute` stays false disables the bound commands and
        /// stops the query from routing further.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// `new` hides `Window.ShowDialog`, so this shading only happens when called through this
        /// type. A shade window takes the original owner, this dialog is re-owned by the shade, and
        /// then it opens modally.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        /// <summary>
        /// Assumes `ShowDialog` above was used: `Owner` is the shade and `Owner.Owner` is the
        /// original owner. That owner is activated before anything closes, and the shade is closed
        /// last, after this dialog.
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

        /// <summary>
        /// Lets the window be dragged from the element this handler is attached to.
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// Validation is a nested chain: each failed check shows an info message, focuses the
        /// offending box and stops. Nothing is posted unless every check for the record's mode
        /// passes.
        /// </summary>
        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Blank descriptions are normalised to null, so a blank box matches a null original
            // and does not count as a change.
            var newDesc = string.IsNullOrWhiteSpace(_pageCzInfo.CzDesc)
                ? null
                : _pageCzInfo.CzDesc.Trim();

            var newCjDesc = string.IsNullOrWhiteSpace(_pageCzInfo.CjDesc)
                ? null
                : _pageCzInfo.CjDesc.Trim();

            bool isSomethingChanged = false;

            // Price must be present and greater than zero.
            if (string.IsNullOrWhiteSpace(_pageCzInfo.Price))
            {
                new MessageWindow("请填写价格！", false, false, this, MessageType.Info).ShowDialog();
                PriceTextBox.Focus();
            }
            else
            {
                double newPrice = Convert.ToDouble(_pageCzInfo.Price.Trim());
                if (newPrice <= 0)
                {
                    new MessageWindow("价格不能为0！", false, false, this, MessageType.Info).ShowDialog();
                    PriceTextBox.Focus();
                }
                else
                {
                    // An empty minus ratio is taken as 0.
                    double newWeightMinusRatio = 0;
                    if (!string.IsNullOrWhiteSpace(_pageCzInfo.WeightMinusRatio))
                    {
                        newWeightMinusRatio = Convert.ToDouble(_pageCzInfo.WeightMinusRatio.Trim());
                    }

                    // Comparisons against nullable originals count as changes when the original is
                    // null, because a double never equals null.
                    if (newDesc != _cz.CzDesc || newCjDesc != _cz.CjDesc ||
                        newPrice != _cz.Price || newWeightMinusRatio != _cz.WeightMinusRatio)
                    {
                        isSomethingChanged = true;
                    }


                    // Only the tare and net modes are handled; any other mode passes validation
                    // silently and does nothing.
                    if (_pageCzInfo.Sh.CzMode == CzModeEnum.TareMode.Mode)
                    {
                        #region "皮重模式", "手输皮重"

                        double newGrossWeight = 0;

                        if (string.IsNullOrWhiteSpace(_pageCzInfo.GrossWeight))
                        {
                            new MessageWindow("请填写毛重！", false, false, this, MessageType.Info).ShowDialog();
                            GrossWeightTextBox.Focus();
                        }
                        else
                        {
                            newGrossWeight = Convert.ToDouble(_pageCzInfo.GrossWeight.Trim());

                            if (newGrossWeight <= 0)
                            {
                                new MessageWindow("毛重不能为0！", false, false, this, MessageType.Info).ShowDialog();
                                GrossWeightTextBox.Focus();
                            }
                            else if (string.IsNullOrWhiteSpace(_pageCzInfo.TareWeight.Trim()))
                            {
                                new MessageWindow("请填写皮重！", false, false, this, MessageType.Info).ShowDialog();
                                TareWeightTextBox.Focus();
                            }
                            else
                            {
                                var newTareWeight = Convert.ToDouble(_pageCzInfo.TareWeight.Trim());
                                // Tare must be strictly below gross, for example gross 100 with
                                // tare 100 is rejected.
                                if (newTareWeight >= newGrossWeight)
                                {
                                    new MessageWindow("皮重不能大于等于毛重！", false, false, this, MessageType.Info).ShowDialog();
                                    TareWeightTextBox.Focus();
                                }
                                else
                                {
                                    // Weight changes are only checked when the common fields are
                                    // unchanged, since any single difference is enough.
                                    if (!isSomethingChanged && (newGrossWeight != _cz.GrossWeight || newTareWeight != _cz.TareWeight))
                                    {
                                        isSomethingChanged = true;
                                    }

                                    if (!isSomethingChanged)
                                    {
                                        new MessageWindow("没有修改单据内容！", false, false, this, MessageType.Info).ShowDialog();
                                    }
                                    else
                                    {
                                        // Money comes from the bound model's text rather than
                                        // being recomputed here.
                                        var postCz = new PostShCz
                                        {
                                            Price = newPrice,
                                            WeightMinusRatio = newWeightMinusRatio,
                                            CjDesc = newCjDesc,
                                            GrossWeight = newGrossWeight,
                                            TareWeight = newTareWeight,
                                            Uid = _cz.CzUid,
                                            Description = newDesc,
                                            Money = Convert.ToDouble(_pageCzInfo.Money)
                                        };


                                        // The post is deferred to the confirm button of a choice
                                        // dialog; cancelling it sends nothing.
                                        var confirmWindow = new MessageWindow("系统提示", "确认修改称重单吗？", true, false, this,
                                            MessageType.Choice);
                                        confirmWindow.ConfirmButtonClick += () => { DoUpdateCz(postCz); };
                                        confirmWindow.ShowDialog();
                                    }
                                }
                            }
                        }

                        #endregion
                    }
                    else if (_pageCzInfo.Sh.CzMode == CzModeEnum.NetMode.Mode)
                    {
                        #region "净重", "扣重"模式 ，扣重模式没有皮重

                        // In net mode only the single weight field is required, and no gross or
                        // tare is checked or posted.
                        if (string.IsNullOrWhiteSpace(_pageCzInfo.Weight.Trim()))
                        {
                            new MessageWindow("请填写数量！", false, false, this, MessageType.Info).ShowDialog();
                            WeightTextBox.Focus();
                        }
                        else
                        {
                            var newWeight = Convert.ToDouble(_pageCzInfo.Weight.Trim());
                            if (newWeight <= 0)
                            {
                                new MessageWindow("数量不能为0！", false, false, this, MessageType.Info).ShowDialog();
                                WeightTextBox.Focus();
                            }
                            else
                            {
                                if (!isSomethingChanged && newWeight != _cz.Weight)
                                {
                                    isSomethingChanged = true;
                                }

                                if (!isSomethingChanged)
                                {
                                    new MessageWindow("没有修改单据内容！", false, false, this, MessageType.Info).ShowDialog();
                                }
                                else
                                {
                                    var postCz = new PostShCz
                                    {
                                        Price = newPrice,
                                        WeightMinusRatio = newWeightMinusRatio,
                                        CjDesc = newCjDesc,
                                        Weight = newWeight,
                                        Uid = _cz.CzUid,
                                        Description = newDesc,
                                        Money = Convert.ToDouble(_pageCzInfo.Money)
                                    };


                                    var confirmWindow = new MessageWindow("系统提示", "确认修改称重单吗？", true, false, this,
                                        MessageType.Choice);
                                    confirmWindow.ConfirmButtonClick += () => { DoUpdateCz(postCz); };
                                    confirmWindow.ShowDialog();
                                }
                            }
                        }

                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// 修改称重单
        /// </summary>
        /// <param name="postCz"></param>
        private async void DoUpdateCz(PostShCz postCz)
        {
            // The flag is set on the UI thread before the first await, so a re-entrant call
            // returns at once.
            if(_onCz) return;
            _onCz = true;
            var isClose = false;
            try
            {
                LoadingWindow.Current.Show(this);
                // The blocking HTTP PUT runs on the thread pool so the loading window stays
                // responsive.
                var result = await System.Threading.Tasks.Task.Run(() => { return ByHttpClient.Put<Sh>("/tenant/sh/cz", postCz); });
                LoadingWindow.Current.Hide();
                // Code "1" is treated as success.
                if (result.Code == "1")
                {
                    // Copies the posted values into the shared record; `Description` and `CzDesc`
                    // both receive the new description, and net weight comes from the bound model.
                    _cz.Price = postCz.Price;
                    _cz.WeightMinusRatio = postCz.WeightMinusRatio;
                    _cz.Description = postCz.Description;
                    _cz.CjDesc = postCz.CjDesc;
                    _cz.NetWeight = Convert.ToDouble(_pageCzInfo.NetWeight);
                    _cz.Money = postCz.Money;
                    _cz.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                    _cz.CzDesc = postCz.Description;
                    var sh = result.Data;
                    // Modification times are only taken from the server when it returns a record.
                    if (sh != null)
                    {
                        _cz.ModifiedTime = sh.ModifiedTime;
                        _cz.CjModifiedTime = sh.ModifiedTime;
                    }


                    // Printing failures are logged and swallowed, so they never block the row
                    // refresh or the close.
                    try
                    {
                        // The returned record is filled with display fields from `_cz` and the
                        // posted values, then printed with a fixed print state.
                        if (PrintConfig.IsDoAutoPrint("print_cz") && sh != null) //自动打印
                        {
                            sh.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            sh.CjPx = _cz.CjPx;
                            sh.VipPx = _cz.VipPx;
                            sh.ProductName = _cz.ProductName;
                            sh.VipName = _cz.VipName;
                            sh.CarNo = _cz.CarNo;
                            sh.Seller = _cz.Seller;
                            sh.Price = postCz.Price;
                            sh.WeightMinusRatio = postCz.WeightMinusRatio;
                            sh.CjDesc = postCz.CjDesc;
                            sh.GrossWeight = postCz.GrossWeight;
                            sh.TareWeight = postCz.TareWeight;
                            sh.Weight = postCz.Weight;
                            sh.MinusWeight = string.IsNullOrWhiteSpace(_pageCzInfo.MinusWeight) ? 0 : Convert.ToDouble(_pageCzInfo.MinusWeight);
                            sh.NetWeight = Convert.ToDouble(_pageCzInfo.NetWeight);
                            sh.Money = postCz.Money;
                            sh.CzDesc = _cz.CzDesc;
                            sh.CreatedTime = _cz.CzTime;

                            sh.PrintState = (int)SHPrintState.EnumState.sz;
                            PrintUtils.PrintSh(sh, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }

                    // Pushes only UID, price, state and money to the main window's row, matched by
                    // `CjUid`.
                    ShMainWindow.Current.UpdateByCjUid(new Sh
                    {
                        CjUid = _pageCzInfo.Sh.CjUid,
                        Price = _cz.Price,
                        State = _cz.State,
                        Money = postCz.Money
                    });

                    isClose = true;
                }
                else if (ByHttpClient.IsSyncError(result))
                {
                    // Every sync error closes the dialog except code "sync.000002".
                    if (result.Code != "sync.000002")
                    {
                        isClose = true;
                    }
                    // When the server reports the record's current state, the main window row gets
                    // that state and an optional batch code.
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        var stateObj = result.Others["state"];
                        var batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;

                        try
                        {
                            if (stateObj != null)
                            {
                                var state = Convert.ToInt32(Convert.ToString(stateObj));
                                ShMainWindow.Current.UpdateByCjUid(new Sh { CjUid = _pageCzInfo.Sh.CjUid, State = state, BatchCode = batchCode });
                            }
                            // The code is replaced before the error handler sees it, but only when
                            // the state conversion above did not throw.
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
            catch (Exception ex)
            {
                App.log.Error(ex.Source);
                App.log.Error(ex.Message);

            }
            finally
            {
                // Runs on every path: hides the loading window again, closes only after success or
                // a closing sync error, and clears the guard last.
                LoadingWindow.Current.Hide();
                if (isClose)
                {
                    DoClose();
                }
                _onCz = false;
            }
        }

        /// <summary>
        /// Places four panels one text box height plus one unit below their anchor, because the
        /// tare box can have zero height.
        /// </summary>
        private void CzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var height = TareWeightTextBox.ActualHeight;
            // Falls back to the net weight box when the tare box has no measured height.
            if (height <= 0) height = NetWeightBox.ActualHeight;
            var thickness = new Thickness(_basicWidth * 0.6, height + _basicWidth, 0, 0);
            MinusWeightPanel.Margin = thickness;
            SjPanel1.Margin = thickness;
            SjPanel2.Margin = thickness;
            WeightPanel.Margin = thickness;
        }


        /// <summary>
        /// Record history uses the "cz" endpoint, passing view 2 for gross records and 3 otherwise.
        /// </summary>
        private void CzHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.CzUid))
            {
                LoadAndRenderHistory(_cz.CzUid, ShStateEnum.WaitPay);
            }
        }

        /// <summary>
        /// Uses the "cj" endpoint and view 1.
        /// </summary>
        private void CjHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.CjUid))
            {
                LoadAndRenderHistory(_cz.CjUid, ShStateEnum.WaitWeigh);
            }
        }

        /// <summary>
        /// Only `WaitPay` switches the endpoint and view; every other state keeps the "cj" URL and
        /// view 1.
        /// </summary>
        private async void LoadAndRenderHistory(string uid, ShStateEnum stateEnum)
        {
            if(_loading) return;
            _loading = true;
            try
            {
                var url = "/tenant/sh/cj/"+uid+"/u/history";
                int page = 1;
                if (stateEnum == ShStateEnum.WaitPay)
                {
                    url = "/tenant/sh/cz/" + uid + "/u/history";
                    if (_cz.IsGross)
                    {
                        page = 2;
                    }
                    else
                    {
                        page = 3;
                    }
                }
                LoadingWindow.Current.Show(this);
                // The GET runs off the UI thread, and an empty or null list shows nothing.
                var result = await System.Threading.Tasks.Task.Run(() => { return ByHttpClient.Get<List<Sh>>(url); });
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var list = result.Data;
                    if (list != null && list.Count>0)
                    {
                        ShGhUtil.ShowShHistoryWindow(this, page, list);
                    }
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
        /// Enter moves focus through a fixed cycle. Tare mode goes price, ratio, CjDesc, gross,
        /// tare, description, price; the other mode goes CjDesc, weight, `DescriptionTextBox1`,
        /// price.
        /// </summary>
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var textBox = (System.Windows.Controls.TextBox)sender;
                // Reads the live key state rather than `e.Key`.
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    // Swallows the Enter so the text box itself never receives it, even when the
                    // sender's name matches no case.
                    e.Handled = true;
                    switch (textBox.Name)
                    {
                        case "PriceTextBox":
                            WeightMinusRatioTextBox.Focus();
                            break;
                        case "WeightMinusRatioTextBox":
                            CjDescTextBox.Focus();
                            CjDescTextBox.SelectAll();
                            break;
                        case "CjDescTextBox":
                            // `IsShowCarNo` decides which of the two cycles is used after the
                            // CjDesc box.
                            if (_cz.IsShowCarNo)
                            {
                                GrossWeightTextBox.Focus();
                            }
                            else
                            {
                                WeightTextBox.Focus();
                            }
                            break;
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
                            PriceTextBox.Focus();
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
        /// Loads history for the `CjUid` and opens it in view 8, sharing the `_loading` guard with
        /// the other history buttons.
        /// </summary>
        private async void CjVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Returns early, without touching the guard or the loading window, when there is no
            // record or `CjUid`.
            if (_cz == null || string.IsNullOrWhiteSpace(_cz.CjUid))
            {
                return;
            }

            if(_loading) return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await System.Threading.Tasks.Task.Run(() => { return ByHttpClient.Get<List<Sh>>("/tenant/sh/cj/vip/" + _cz.CjUid + "/u/history"); });
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var list = result.Data;
                    if (list != null && list.Count>0)
                    {
                        ShGhUtil.ShowShHistoryWindow(this, 8, list);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                // Hides the loading window and releases the guard even if the request throws.
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

    }
}
