/*
 * A WPF dialog for editing an existing Gh record. Users can change its price, tare and gross
 * weights and descriptions, and can switch its buyer, with each change sent to the server. The
 * constructor copies the record into a PageCzInfo that serves as the binding source.
 * ConfirmButton_OnClick validates the fields, compares them with the original record, asks for
 * confirmation and hands a PostGhCz to DoUpdateCz, which PUTs it, may print, refreshes
 * GhMainWindow and closes. ShowDialog inserts a shade window as owner, which DoClose later closes.
 * Three volatile flags stop repeated clicks from starting overlapping requests.
 */
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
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
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Model = RenlaDex.gh.model;

namespace RenlaDex.gh.window
{
    public partial class ModifyGhCzMode2Window : Window
    {
        /// <summary>
        /// Binding source and editing state. The Confirm handler reads the entered text from it,
        /// and DoUpdateCz reads the displayed Weight from it. Its Gh is the same object as _cz.
        /// </summary>
        private readonly PageCzInfo _pageCzInfo;
        /// <summary>
        /// The record as it was when the dialog opened. Confirm compares edited values against it
        /// to detect changes, and DoSelectVip updates its buyer fields in place after a successful
        /// switch.
        /// </summary>
        private readonly Model.Gh _cz;

        /// <summary>
        /// Created in ShowDialog and made this window's Owner. DoClose closes it through
        /// Owner.Close.
        /// </summary>
        private ShadeWindow _shadeWindow;
        /// <summary>
        /// Layout unit from application resources. Window size and panel margins are multiples of
        /// it.
        /// </summary>
        private readonly double _basicWidth = 0;
        /// <summary>
        /// True while DoUpdateCz has a request in flight, so a second confirmation returns without
        /// sending again.
        /// </summary>
        private volatile bool _onCz = false;
        /// <summary>
        /// Shared by all three history loaders, so only one history request of any kind runs at a
        /// time.
        /// </summary>
        private volatile bool _loading;

        /// <summary>
        /// True while a buyer-change request runs, so a second selection is ignored.
        /// </summary>
        private volatile bool _onChangeVip = false;
        /// <summary>
        /// Set after a buyer change succeeds. It lets Confirm close quietly when nothing else was
        /// edited, because the buyer is already saved.
        /// </summary>
        private volatile bool _isVipChanged = false;

        public ModifyGhCzMode2Window(Model.Gh cz, Window owner)
        {
            InitializeComponent();
            _basicWidth = (double)Application.Current.Resources["BasicWidth"];
            Width = _basicWidth * 55;
            Height = _basicWidth * 37;
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            // The window's right edge lands at 78% of the primary screen width: Left + Width = x +
            // windowWidth*3/5 = windowWidth. For example, with a 1920 screen and BasicWidth 20:
            // windowWidth = 1497.6, Width = 1100, Left = 599.04 + 898.56 - 1100 = 397.6.
            double windowWidth = screenWidth * 0.78;
            double x = windowWidth * 2 / 5;
            Left = x + (windowWidth * 3 / 5 - Width);
            // Places the top below two product-type button heights plus four layout units.
            Top = (double)Application.Current.Resources["ProductTypeButtonHeight"] * 2 + _basicWidth * 4;
            Owner = owner;
            _cz = cz;
            // Missing numeric values become 0 in the initial strings. IsZf is true only when State
            // equals RejectedState.
            _pageCzInfo = new PageCzInfo()
            {
                IsOnModifying = true,
                Gh = cz,
                InitTareWeight = Convert.ToString(_cz.TareWeight.GetValueOrDefault()),//皮重
                InitGrossWeight = Convert.ToString(cz.GrossWeight.GetValueOrDefault()),//毛重
                InitPrice = MathCalculateUtil.ConvertToPriceString(cz.Price.GetValueOrDefault()),
                InitWeight = Convert.ToString(cz.Weight.GetValueOrDefault()),
                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(cz.Money.GetValueOrDefault(), 2),
                KdDesc = cz.KdDesc,
                CzDesc = cz.CzDesc,
                Description = cz.Description,
                IsZf = cz.State == GhStateEnum.RejectedState && cz.State != null
            };

            // Calculate runs on the fully initialised model before it is bound, so the first
            // render already shows its results.
            _pageCzInfo.Calculate();
            DataContext = _pageCzInfo;

            // 获取重量单位
            Task.Run(() =>
            {
                // Reads the tenant's weight unit on a worker thread. If the unit matches neither
                // constant, the raw unit text is shown unchanged.
                string weightUnit = TenantConfig.GetProductWeightUnit();
                if (TenantConfig.WeightUnitSj.Equals(weightUnit))
                    weightUnit = "市斤价";
                else if (TenantConfig.WeightUnitGj.Equals(weightUnit))
                    weightUnit = "公斤价";
                // WPF controls can only be touched from their own thread, so the label is set
                // through the Dispatcher.
                Dispatcher.Invoke(() => WeightUnitTextBox.Text = weightUnit);
            });
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Marks every routed command as handled while leaving CanExecute at its default false.
        /// Commands bound here therefore report as unavailable and stop routing at this window.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Hides Window.ShowDialog with new, so only calls made through this type get the shade
        /// window. The shade is shown with the original owner first and then becomes this window's
        /// owner. That makes Owner.Owner in DoClose the original owner.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow() { Owner = Owner };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        /// <summary>
        /// Depends on ShowDialog having put the shade window in between. DataContext is cleared to
        /// detach bindings, the original owner is activated, and then this window and the shade are
        /// closed in that order.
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
            // Lets the borderless window be dragged by the element that raised the event.
            DragMove();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Blank descriptions become null and others are trimmed. This way a field left empty
            // compares equal to an original null value.
            string czDesc = !string.IsNullOrWhiteSpace(_pageCzInfo.CzDesc) ? _pageCzInfo.CzDesc.Trim() : null;
            string kdDesc = !string.IsNullOrWhiteSpace(_pageCzInfo.KdDesc) ? _pageCzInfo.KdDesc.Trim() : null;
            bool isDescOrPriceChanged = false;
            double price = 0.0;
            if (string.IsNullOrWhiteSpace(_pageCzInfo.Price))
            {
                new MessageWindow("请填写价格！", false, false, this, MessageType.Info).ShowDialog();
                PriceTextBox.Focus();
                return;
            }
            // Validation runs in order: price, tare, gross, then the weight relation. Each failure
            // shows a message, focuses the offending box and stops.
            price = Convert.ToDouble(_pageCzInfo.Price.Trim());
            if (price <= 0.0)
            {
                new MessageWindow("价格不能为0！", false, false, this, MessageType.Info).ShowDialog();
                PriceTextBox.Focus();
                return;
            }
            // Price is compared as an exact double against the original. A missing original price
            // counts as 0.
            if (czDesc != _cz.CzDesc || kdDesc != _cz.KdDesc || price != _cz.Price.GetValueOrDefault())
            {
                isDescOrPriceChanged = true;
            }
            if (string.IsNullOrWhiteSpace(_pageCzInfo.TareWeight))
            {
                new MessageWindow("请填写皮重！", false, false, this, MessageType.Info).ShowDialog();
                TareWeightTextBox.Focus();
                return;
            }
            double tareWeight = Convert.ToDouble(_pageCzInfo.TareWeight);
            if (string.IsNullOrWhiteSpace(_pageCzInfo.GrossWeight))
            {
                new MessageWindow("请填写毛重！", false, false, this, MessageType.Info).ShowDialog();
                GrossWeightTextBox.Focus();
                return;
            }
            double grossWeight = Convert.ToDouble(_pageCzInfo.GrossWeight);
            if (grossWeight <= 0.0)
            {
                new MessageWindow("毛重不能为0！", false, false, this, MessageType.Info).ShowDialog();
                GrossWeightTextBox.Focus();
                return;
            }
            // The tare must be strictly below the gross. For example, tare 10 with gross 10 is
            // rejected, while tare 9.5 with gross 10 passes.
            if (tareWeight >= grossWeight)
            {
                new MessageWindow("皮重不能大于等于毛重！", false, false, this, MessageType.Info).ShowDialog();
                GrossWeightTextBox.Focus();
                return;
            }
            // The edit counts as unchanged only when descriptions, price, gross and tare all equal
            // the original values.
            bool isUnchanged = (true != isDescOrPriceChanged) && (grossWeight == _cz.GrossWeight.GetValueOrDefault()) && (tareWeight == _cz.TareWeight.GetValueOrDefault());
            if (isUnchanged)
            {
                // A buyer switch is saved on its own by DoSelectVip, so a buyer-only edit just
                // closes.
                if (_isVipChanged)
                {
                    // 只修改了买方，则直接退出称重单
                    DoClose();
                }
                else
                {
                    // 提示意外情况→已修改内容与原称重单内容相同，无需保存！
                    new MessageWindow("没有修改称重单内容！", false,
                        false, this, MessageType.Info).ShowDialog();
                }
                return;
            }

            // Money is taken from the model's text rather than recomputed here.
            double money = Convert.ToDouble(_pageCzInfo.Money);
            // The trimmed czDesc is sent in the Description field.
            PostGhCz postCz = new PostGhCz()
            {
                Price = price,
                TareWeight = tareWeight,
                KdDesc = kdDesc,
                Uid = _pageCzInfo.Gh.CzUid,
                GrossWeight = grossWeight,
                Money = money,
                Description = czDesc              
            };
            MessageWindow messageWindow = new MessageWindow("系统提示", "确认修改称重单吗？", true, false, this, MessageType.Choice);
            messageWindow.ConfirmButtonClick += () =>
            {
                // The update runs only if the user confirms. Cancelling leaves the dialog open
                // with its edits.
                DoUpdateCz(postCz);
            };
            messageWindow.ShowDialog();
        }

        /// <summary>
        /// Sends the edit on a worker thread, with _onCz blocking re-entry. A "1" code means
        /// success. Every exit passes through finally, which hides the loading window, closes the
        /// dialog when doClose is set, and clears _onCz.
        /// </summary>
        private async void DoUpdateCz(PostGhCz postCz)
        {
            bool doClose = false;
            Result<Model.Gh> result = null;
            Func<Result<Model.Gh>> doHttp = () =>
            {
                return ByHttpClient.Put<Model.Gh>("/tenant/gh/cz", postCz, null, true);
            };
            if (_onCz)
                return;
            _onCz = true;
            try
            {
                LoadingWindow.Current.Show(this);
                result = await Task.Run(doHttp);
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    // 本地打印
                    Model.Gh czPrint = result.Data;
                    try
                    {
                        // Printing happens only when auto-print is configured and the server
                        // returned a record. That record is filled with the submitted values and
                        // display fields from the original record before printing.
                        if (PrintConfig.IsDoAutoPrint("print_cz") && czPrint != null)
                        {
                            czPrint.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            czPrint.KdPx = _cz.KdPx;
                            czPrint.VipPx = _cz.VipPx;
                            czPrint.ProductName = _cz.ProductName;
                            czPrint.VipName = _cz.VipName;
                            czPrint.CarNo = _cz.CarNo;
                            czPrint.Seller = _cz.Seller;
                            czPrint.Price = postCz.Price;
                            czPrint.TareWeight = postCz.TareWeight;
                            czPrint.KdDesc = postCz.KdDesc;
                            czPrint.GrossWeight = postCz.GrossWeight;
                            czPrint.Weight = Convert.ToDouble(_pageCzInfo.Weight);
                            czPrint.Money = postCz.Money;
                            czPrint.CzDesc = postCz.Description;
                            // The print shows the original weighing time as the creation time.
                            czPrint.CreatedTime = _cz.CzTime;//称重时间
                            czPrint.PrintState = PrintStateConstants.PrintStateCz;
                            GhPrintUtils.PrintGh(czPrint, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A printing failure is only logged, so the list refresh and the close
                        // still happen.
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }
                    // 刷新当前内容
                    GhMainWindow.Current.UpdateByKdUid(new Model.Gh()
                    {
                        KdUid = _pageCzInfo.Gh.KdUid,
                        State = _pageCzInfo.Gh.State,
                        Price = postCz.Price,
                        Weight = Convert.ToDouble(_pageCzInfo.Weight)
                    });
                    // Returning inside try still runs finally, which performs the close.
                    doClose = true;
                    return;
                }
                else if (ByHttpClient.IsSyncError(result))
                {
                    // 同步异常，指示问题单有同步问题
                    if (result.Code != "sync.000002")
                        doClose = true;
                    // A sync error may carry the record's current state and batch code, which are
                    // pushed to the main window.
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        // 刷新
                        var stateObj = result.Others["state"];
                        string batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;
                        try
                        {
                            if (stateObj != null)
                            {
                                // The state goes through a string to reach an int, so both "3" and
                                // 3 give 3. A non-numeric value throws, is logged below and leaves
                                // result.Code unchanged.
                                int state = Convert.ToInt32(Convert.ToString(stateObj));
                                GhMainWindow.Current.UpdateByKdUid(new Model.Gh()
                                {
                                    KdUid = _pageCzInfo.Gh.KdUid,
                                    State = state,
                                    BatchCode = batchCode
                                });
                            }
                            // 转换本地异常提示
                            result.Code = "sync.9999999";
                        }
                        catch (Exception ex)
                        {
                            App.log.Error(ex.Message);
                            App.log.Error(ex.StackTrace);
                        }
                    }
                }
                // Reached for every non-success result, including sync errors with a rewritten
                // code.
                ByHttpClient.HandleErrorMessage(result, this, false);
            }
            catch (Exception ex)
            {
                // Any unexpected exception leaves the dialog open with a generic error message,
                // unless doClose was already set.
                App.log.Error(ex.Source);
                App.log.Error(ex.Message);
                LoadingWindow.Current.Hide();
                new MessageWindow("修改异常  请核对称重单！", false, false, this, MessageType.Error).ShowDialog();
            }
            finally
            {
                // Hide is repeated here so every path, including early exceptions, removes the
                // loading window.
                LoadingWindow.Current.Hide();
                if (doClose)
                    DoClose();
                _onCz = false;
            }
        }

        /// <summary>
        /// ActualHeight is known only after layout, so this margin is set on Loaded rather than in
        /// the constructor.
        /// </summary>
        private void CzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            double tareWeightTextBoxHeight = TareWeightTextBox.ActualHeight;
            SjPanel1.Margin = new Thickness(_basicWidth * 0.6, tareWeightTextBoxHeight + _basicWidth * 1.0, 0, 0);
            TareWeightTextBox.Focus();
        }

        private void CzHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.CzUid))
            {
                // Record history uses CzUid with the Weighted state, which selects the cz endpoint
                // and history type 6.
                LoadAndRenderHistory(_cz.CzUid, GhStateEnum.Weighted);
            }
        }

        /// <summary>
        /// Weighted selects the cz history URL and type 6. Any other state uses the kd URL and type
        /// 5. An empty or missing list shows nothing, and exceptions are only logged.
        /// </summary>
        private async void LoadAndRenderHistory(string uid, GhStateEnum stateEnum)
        {
            string url = "/tenant/gh/kd/" + uid + "/u/history";
            int type = 5;
            if (GhStateEnum.Weighted == stateEnum)
            {
                url = "/tenant/gh/cz/" + uid + "/u/history";
                type = 6;
            }
            Result<List<Model.Gh>> result = null;
            Func<Result<List<Model.Gh>>> doHttp = () =>
            {
                return ByHttpClient.Get<List<Model.Gh>>(url);
            };
            // This check comes after the URL is built, so an ignored call does nothing else.
            if (_loading)
                return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                result = await Task.Run(doHttp);
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var ghList = result.Data;
                    if (ghList != null && ghList.Count > 0)
                    {
                        ShGhUtil.ShowGhHistoryWindow(this, type, ghList);//称重单历史
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        private void KdHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.KdUid))
            {
                // Uses KdUid with WaitWeigh, which selects the kd endpoint and history type 5.
                LoadAndRenderHistory(_cz.KdUid, GhStateEnum.WaitWeigh);
            }
        }

        /// <summary>
        /// Enter moves focus around a fixed cycle: Price, CjDesc, Tare, Gross, Description, then
        /// back to Price. Setting Handled stops the TextBox from processing the key itself. Boxes
        /// not listed are only marked handled.
        /// </summary>
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                TextBox senderTextBox = (TextBox)sender;
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    // 处理回车键事件
                    e.Handled = true;
                    switch (senderTextBox.Name)
                    {
                        case "PriceTextBox":
                            CjDescTextBox.Focus();
                            // Selecting all lets the next typing replace the existing text.
                            CjDescTextBox.SelectAll();
                            break;
                        case "CjDescTextBox":
                            TareWeightTextBox.Focus();
                            break;
                        case "TareWeightTextBox":
                            GrossWeightTextBox.Focus();
                            break;
                        case "GrossWeightTextBox":
                            DescriptionTextBox.Focus();
                            DescriptionTextBox.SelectAll();
                            break;
                        case "DescriptionTextBox":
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
        /// 买方历史
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void KdVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The uid is checked before the shared _loading guard, so an invalid record never
            // blocks or sets the flag.
            if (_cz == null || string.IsNullOrWhiteSpace(_cz.KdUid))
                return;
            string url = "/tenant/gh/kd/vip/" + _cz.KdUid + "/u/history";
            Result<List<Model.Gh>> result = null;
            Func<Result<List<Model.Gh>>> doHttp = () =>
            {
                return ByHttpClient.Get<List<Model.Gh>>(url);
            };
            if (_loading)
                return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                result = await Task.Run(doHttp);
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var ghList = result.Data;
                    if (ghList != null && ghList.Count > 0)
                    {
                        // Type 8 selects the buyer-history view in the shared history window.
                        ShGhUtil.ShowGhHistoryWindow(this, 8, ghList); // 买方历史
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        /// <summary>
        /// 切换买方
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VipNameTextBlock_OnClick(object sender, RoutedEventArgs e)
        {
            // The popup calls DoSelectVip with the chosen buyer. ShowDialog blocks until the popup
            // closes.
            new VipListPopupWindow(this)
            {
                DoSelectVip = DoSelectVip
            }.ShowDialog();
        }

        /// <summary>
        /// 选择买方
        /// </summary>
        /// <param name="vip"></param>
        private async void DoSelectVip(Vip vip)
        {
            // Saves a buyer switch immediately and independently of the Confirm button, by
            // PATCHing the kd uid with the new vip id.
            if (_pageCzInfo.Gh == null || vip == null || string.IsNullOrWhiteSpace(_pageCzInfo.Gh.KdUid))
                return;
            Func<Result<Model.Gh>> doChangeVip = () =>
            {
                Model.Gh kdObj = new Model.Gh()
                {
                    Uid = _pageCzInfo.Gh.KdUid,
                    VipId = vip.Id
                };
                return ByHttpClient.Patch<Model.Gh>("/tenant/gh/kd/vip", kdObj);
            };
            Model.Gh czVipInfo = null;
            Result<Model.Gh> result = null;
            if (_onChangeVip)
                return;
            _onChangeVip = true;
            try
            {
                // 未修改买方，直接跳出
                if (vip.Id == _pageCzInfo.Gh.VipId)
                    return;
                // 显示加载框
                LoadingWindow.Current.Show(this);
                result = await Task.Run(doChangeVip);
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    czVipInfo = result.Data;
                    // Local fields and the main window are updated only when the server returns a
                    // modification time.
                    if (czVipInfo != null && czVipInfo.VipModifiedTime != null)
                    {
                        // 更新买方场内码
                        _cz.VipName = vip.VipName;
                        _cz.VipId = vip.Id;
                        _cz.VipCode = vip.VipCode;
                        _cz.VipModifiedTime = czVipInfo.VipModifiedTime;
                        _cz.VipPx = czVipInfo.VipPx;
                        // 刷新
                        GhMainWindow.Current.UpdateByKdUid(new Model.Gh()
                        {
                            KdUid = _cz.KdUid,
                            State = _cz.State,
                            VipId = vip.Id,
                            VipName = vip.VipName,
                            VipCode = vip.VipCode,
                            VipPx = czVipInfo.VipPx
                        });
                    }
                    // Set on any "1" result, even one without data, so Confirm can close a
                    // buyer-only edit quietly.
                    _isVipChanged = true;
                    new MessageWindow("买方修改成功！", false,
                            false, this, MessageType.Info).ShowDialog(false, true);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            finally
            {
                // Clearing the flag here covers early returns and exceptions alike.
                LoadingWindow.Current.Hide();
                _onChangeVip = false;
            }
        }

    }
}
