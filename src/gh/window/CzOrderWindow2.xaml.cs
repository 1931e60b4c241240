/*
 * Shows one weighing ticket (a Gh) in a dialog where the user can edit its price, tare, gross
 * weight and notes, change its buyer, void it, print it or open its history lists. The constructor
 * copies the ticket into a PageCzInfo that is bound as the DataContext, and edits flow through
 * that model. ConfirmButton_OnClick validates the edits and DoUpdateCz sends them. After a save,
 * or after the server reports a sync conflict, the local Gh is updated and the change is pushed to
 * the owning CzOrderListWindow (when the owner is one) and to GhMainWindow.Current. Volatile flags
 * stop a second click from starting an overlapping request.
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
using RenlaDex.product.model;
using RenlaDex.result;
using RenlaDex.tenant.model;
using RenlaDex.vip.model;
using RenlaDex.vip.window;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
namespace RenlaDex.gh.window
{
    /// <summary>
    /// CzOrderWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class CzOrderWindow2: Window
    {
        /// <summary>
        /// View model bound as DataContext. It holds the editable text values, the Init* starting
        /// values, Money, the notes, IsZf and the IsOnModifying edit-mode switch.
        /// </summary>
        private readonly PageCzInfo _pageCzInfo;

        /// <summary>
        /// The ticket being shown. It is updated in place after successful saves, so later change
        /// detection and the cancel reset both work from the last saved values.
        /// </summary>
        private readonly Gh _cz;

        /// <summary>
        /// Set only when the owner passed in is a CzOrderListWindow, otherwise null. Every list
        /// update below is skipped when it is null.
        /// </summary>
        private readonly CzOrderListWindow _czOrderListWindow;

        /// <summary>
        /// Fixed at construction from the ticket's state and batch code. Later state changes in _cz
        /// do not update it.
        /// </summary>
        private readonly bool _isHs;

        /// <summary>
        /// Created in ShowDialog. It becomes this window's owner, and DoClose closes it.
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// Size unit read from application resources. The window is 55 by 37 of these units, and
        /// margins are multiples of it.
        /// </summary>
        private readonly double _basicWidth = 0;

        /// <summary>
        /// Shared by DoUpdateCz and DoZf, so only one save or void request can be in flight at a
        /// time.
        /// </summary>
        private volatile bool _onCz = false;
        /// <summary>
        /// Shared by both history loaders and the buyer-history button, so only one history request
        /// runs at a time.
        /// </summary>
        private volatile bool _loading;

        /// <summary>
        /// Blocks a second buyer change while a PATCH from DoSelectVip is pending.
        /// </summary>
        private volatile bool _onChangeVip = false;

        /// <summary>
        /// Set after any successful buyer change. It lets Confirm close the window even when no
        /// ticket fields were edited.
        /// </summary>
        private volatile bool _isVipChanged = false;

        public CzOrderWindow2(Gh cz, Window owner)
        {
            this.InitializeComponent();

            // The resource must exist and be a boxed double, or this cast throws.
            _basicWidth = (double)Application.Current.Resources["BasicWidth"];

            Width = _basicWidth * 55;
            Height = _basicWidth * 37;

            Owner = owner;

            // Under a list window the dialog is centred on the primary screen.
            if(owner is CzOrderListWindow)
            {
                _czOrderListWindow = (CzOrderListWindow) owner;

                Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
                Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            }
            else
            {
                // Otherwise the right edge is placed at 78% of the screen width, because Left =
                // 2/5·total + 3/5·total − Width = total − Width. Example: a 1920 px screen gives
                // total 1497.6; with Width 1100, Left is 397.6.
                var totalWidth = SystemParameters.PrimaryScreenWidth * 0.78;

                Left = totalWidth * 2 / 5 + (totalWidth * 3 / 5 - Width);

                double buttonHeight = (double)Application.Current.Resources["ProductTypeButtonHeight"];
                // Places the top below two product-type button rows plus four size units.
                Top = buttonHeight * 2 + _basicWidth * 4;
            }

            _cz = cz;

            // Null numbers are shown as 0. Price and Money go through ConvertToPriceString, while
            // the weights use plain Convert.ToString.
            _pageCzInfo = new PageCzInfo
            {
                Gh = cz,
                InitGrossWeight = Convert.ToString(cz.GrossWeight ?? 0D),
                InitTareWeight = Convert.ToString(_cz.TareWeight ?? 0D),
                InitPrice = MathCalculateUtil.ConvertToPriceString(cz.Price ?? 0),
                InitWeight = Convert.ToString(cz.Weight ?? 0D),
                Money = MathCalculateUtil.ConvertToPriceString(cz.Money ?? 0),
                KdDesc = cz.KdDesc,
                Description = cz.Description,
                IsZf = cz.State == GhStateEnum.RejectedState
            };

            // Runs once, after every initial value has been assigned.
            _pageCzInfo.Calculate();

            this.DataContext = _pageCzInfo;

            // A ticket already in HsState, or one carrying any batch code, counts as settled. A
            // settled ticket's buyer cannot be changed.
            if(_cz.State == GhStateEnum.HsState ||
                !string.IsNullOrWhiteSpace(_cz.BatchCode))
            {
                _isHs = true;
            }

            // The tenant weight unit is read off the UI thread. The label is then written through
            // Dispatcher.Invoke because WeightUnitTextBox belongs to the UI thread. A unit
            // matching neither constant is shown as returned.
            Task.Run(() =>
            {
                var weightType = TenantConfig.GetProductWeightUnit();
                if (weightType == TenantConfig.WeightUnitSj)
                {
                    weightType = "市斤价";
                }
                else if (weightType == TenantConfig.WeightUnitGj)
                {
                    weightType = "公斤价";
                }
                this.Dispatcher.Invoke(() =>
                {
                    WeightUnitTextBox.Text = weightType;
                });
            });
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// This parameterless ShowDialog must be the entry point. A shade window, owned by the
        /// original owner, is shown first, and this window is then re-parented onto it. DoClose
        /// relies on that chain: this window → shade → original owner.
        /// </summary>
        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow
            {
                Owner = this.Owner
            };
            _shadeWindow.Show();
            this.Owner = _shadeWindow;
            base.ShowDialog();
        }

        /// <summary>
        /// Clearing the DataContext first detaches the bindings. Focus is handed back to the
        /// original owner (Owner.Owner) before this window and the shade window are closed.
        /// </summary>
        private void DoClose()
        {
            this.DataContext = null;
            this.Owner.Owner.Activate();
            this.Close();
            this.Owner.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Blank notes become null so they compare equal to a ticket whose stored note is null.
            var description = !string.IsNullOrWhiteSpace(_pageCzInfo.Description) ? _pageCzInfo.Description.Trim() : null;
            var kdDesc = !string.IsNullOrWhiteSpace(_pageCzInfo.KdDesc) ? _pageCzInfo.KdDesc.Trim() : null;
            bool isPriceOrDescChanged = false;
            double price = 0;

            // The checks run in field order, and each failure focuses the offending box and stops.
            // The price text must parse as a number under the current culture.
            if (string.IsNullOrWhiteSpace(_pageCzInfo.Price))
            {
                new MessageWindow("请填写价格！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                PriceTextBox.Focus();
                return;
            }
            
            price = Convert.ToDouble(_pageCzInfo.Price.Trim());
            if (price <= 0)
            {
                new MessageWindow("价格不能为0！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                PriceTextBox.Focus();
                return;
            }

            // A price differs from a null stored price by plain comparison, so a ticket with no
            // saved price always counts as changed.
            if (description != _cz.Description ||
                kdDesc != _cz.KdDesc ||
                price != _cz.Price)
            {
                isPriceOrDescChanged = true;
            }

            if (string.IsNullOrWhiteSpace(_pageCzInfo.TareWeight))
            {
                new MessageWindow("请填写皮重！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                TareWeightTextBox.Focus();
                return;
            }
                
            // A tare of 0 is allowed; only blank tare text is rejected.
            var tareWeight = Convert.ToDouble(_pageCzInfo.TareWeight);
            if(string.IsNullOrWhiteSpace(_pageCzInfo.GrossWeight))
            {
                new MessageWindow("请填写毛重！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                GrossWeightTextBox.Focus();
                return;
            }

            var grossWeight = Convert.ToDouble(_pageCzInfo.GrossWeight);
            if (grossWeight <= 0)
            {
                new MessageWindow("毛重不能为0！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                GrossWeightTextBox.Focus();
                return;
            }
            
            // Example: tare 12 with gross 12 is rejected, while tare 2 with gross 12 passes.
            if (tareWeight >= grossWeight)
            {
                new MessageWindow("皮重不能大于等于毛重！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                GrossWeightTextBox.Focus();
                return;
            }

            // Gross weight is compared directly, but a null stored tare counts as 0. When nothing
            // changed and only the buyer was edited, the window just closes.
            if (isPriceOrDescChanged == false &&
                grossWeight == _cz.GrossWeight &&
                tareWeight == (_cz.TareWeight ?? 0D)
                )
            {
                if(_isVipChanged)
                {
                    DoClose();
                }
                else
                    new MessageWindow("没有修改称重单内容！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                return;
            }

            // Money is sent as the model's current Money text, converted to double; it is not
            // recomputed here.
            var postCz = new PostGhCz
            {
                Price = price,
                TareWeight = tareWeight,
                KdDesc = kdDesc,
                Uid = _pageCzInfo.Gh.Uid,
                GrossWeight = grossWeight,
                Money = Convert.ToDouble(_pageCzInfo.Money),
                Description = description
            };

            // Nothing is sent until the user confirms. DoUpdateCz runs from the ConfirmButtonClick
            // callback.
            MessageWindow confirmWindow = new MessageWindow("系统提示", "确认修改称重单吗？", true, false, this, MessageType.Choice);
            confirmWindow.ConfirmButtonClick += () =>
            {
                DoUpdateCz(postCz);
            };
            confirmWindow.ShowDialog(queue: true);
        }

        /// <summary>
        /// Sends the edited values as a PUT and then reconciles local state with the outcome.
        /// isRejected and closeWin are only decided in the body; the finally block acts on them, so
        /// the window closes even if a later step throws.
        /// </summary>
        private async void DoUpdateCz(PostGhCz postCz)
        {
            Result<Gh> result = null;
            bool closeWin = false;
            bool isRejected = false;

            // This check and the set below both run on the UI thread before the first await, so a
            // second call started by a quick click returns here.
            if (_onCz == true)
                return;

            _onCz = true;
            try
            {
                LoadingWindow.Current.Show(this);
                // The HTTP call runs on a worker thread. The continuation resumes on the UI
                // thread, which allows the window updates that follow.
                result = await Task.Run(() =>
                {
                    return ByHttpClient.Put<Gh>("/tenant/gh/cz", postCz);
                });

                LoadingWindow.Current.Hide();
                // "1" is the success code. On success _cz takes the posted values, so
                // CancelButton_OnClick and the next change check see the saved ticket. Weight
                // comes from the page model because it is not part of PostGhCz.
                if (result.Code == "1")
                {
                    _cz.Price = postCz.Price;
                    _cz.TareWeight = postCz.TareWeight;
                    _cz.Description = postCz.Description;
                    _cz.KdDesc = postCz.KdDesc;
                    _cz.Weight = Convert.ToDouble(_pageCzInfo.Weight);
                    _cz.GrossWeight = Convert.ToDouble(_pageCzInfo.GrossWeight);
                    _cz.Money = postCz.Money;
                    _cz.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;

                    // Server timestamps are copied only when the response carries a ticket.
                    var gh = result.Data;
                    if(gh != null)
                    {
                        _cz.ModifiedTime = gh.ModifiedTime;
                        _cz.KdModifiedTime = gh.KdModifiedTime;
                    }

                    // Print failures are only logged. The list update, main-window update and
                    // close still follow.
                    try
                    {
                        var autoPrint = PrintConfig.IsDoAutoPrint("print_cz");

                        // Auto-print needs both the tenant setting and a returned ticket. The
                        // returned ticket is filled with the display fields from _cz and the newly
                        // saved values before printing.
                        if (autoPrint == true && gh != null )
                        {
                            gh.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            gh.KdPx = _cz.KdPx;
                            gh.VipPx = _cz.VipPx;
                            gh.ProductName = _cz.ProductName;
                            gh.VipName = _cz.VipName;
                            gh.CarNo = _cz.CarNo;
                            gh.Seller = _cz.Seller;
                            gh.Price = postCz.Price;
                            gh.TareWeight = postCz.TareWeight;
                            gh.KdDesc = postCz.KdDesc;
                            gh.GrossWeight = postCz.GrossWeight;
                            gh.Weight = Convert.ToDouble(_pageCzInfo.Weight);
                            gh.Money = postCz.Money;
                            gh.CzDesc = postCz.Description;
                            gh.CreatedTime = _cz.CreatedTime;
                            gh.PrintState = PrintStateConstants.PrintStateCz;

                            GhPrintUtils.PrintGh(gh, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }

                    // The list receives a partial Gh holding only Uid, Price, Weight and Money.
                    if (_czOrderListWindow != null)
                    {
                        _czOrderListWindow.UpdateCzOrder(new Gh
                        {
                            Uid = postCz.Uid,
                            Price = postCz.Price,
                            Weight = Convert.ToDouble(_pageCzInfo.Weight),
                            Money = postCz.Money
                        });
                    }

                    // The main window is matched by KdUid, and the ticket's state is passed
                    // through unchanged.
                    GhMainWindow.Current.UpdateByKdUid(new Gh
                    {
                        KdUid = _pageCzInfo.Gh.KdUid,
                        State = _pageCzInfo.Gh.State,
                        Price = postCz.Price,
                        Weight = Convert.ToDouble(_pageCzInfo.Weight),
                    });

                    closeWin = true;
                }
                else if (ByHttpClient.IsSyncError(result))
                {
                    // The window stays open for code sync.000002, and also whenever a list owner
                    // exists.
                    if (result.Code != "sync.000002" &&
                        _czOrderListWindow == null)
                    {
                        closeWin = true;
                    }

                    // The server's current state is applied locally. State 0 means the ticket was
                    // voided elsewhere, so it is removed from the list and the window closes. A
                    // batch code or state 5 marks it settled; the state is copied as is.
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        // The state goes through ToString before ToInt32, so both a boxed number
                        // and a numeric string parse. A parse failure is logged, and the code is
                        // left as the server sent it.
                        var stateObj = result.Others["state"];
                        var batchCode = result.Others.ContainsKey("batchCode")? result.Others["batchCode"] as string : null;

                        try
                        {
                            var state = Convert.ToInt32(Convert.ToString(stateObj));

                            if (state == GhStateEnum.RejectedState)
                            {
                                isRejected = true;
                            }
                            else
                            {
                                if (_czOrderListWindow != null)
                                {
                                    var currentUpdateCz = new Gh
                                    {
                                        Uid = postCz.Uid
                                    };
                                    // The batch code is overwritten only when it is non-empty or
                                    // the state is HsState; otherwise the existing _cz.BatchCode
                                    // is kept. _cz.State itself is only updated in this branch,
                                    // that is, when a list owner exists.
                                    if (!string.IsNullOrWhiteSpace(batchCode) || state == GhStateEnum.HsState)
                                    {
                                        _cz.BatchCode = batchCode;
                                        currentUpdateCz.BatchCode = batchCode;
                                    }
                                    _cz.State = state;
                                    currentUpdateCz.State = state;

                                    _czOrderListWindow.UpdateCzOrder(currentUpdateCz);
                                }
                            }

                            // Unlike the list update, the main window gets the state and batch
                            // code whether or not a list owner exists.
                            GhMainWindow.Current.UpdateByKdUid(new Gh
                            {
                                KdUid = _pageCzInfo.Gh.KdUid,
                                State = state,
                                BatchCode = batchCode,
                            });

                            // Set only after the state parsed, so HandleErrorMessage receives this
                            // code instead of the server's one.
                            result.Code = "sync.9999999";
                        }
                        catch (Exception ex)
                        {
                            App.log.Error(ex.Message);
                            App.log.Error(ex.StackTrace);
                        }
                    }

                    ByHttpClient.HandleErrorMessage(result, this, false);

                    // When the ticket is not rejected, the window leaves edit mode and redisplays
                    // _cz. By this point _cz may carry the server's state.
                    if (!isRejected)
                        CancelButton_OnClick(null, null);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Source);
                App.log.Error(ex.Message);
                LoadingWindow.Current.Hide();
                new MessageWindow("修改异常  请核对称重单！", false, false, this, MessageType.Error).ShowDialog(queue: true);
            }
            finally
            {
                // The list removes the rejected ticket before the window closes. _onCz is cleared
                // last, after every close path.
                LoadingWindow.Current.Hide();
                if (isRejected)
                {
                    if (_czOrderListWindow != null)
                        _czOrderListWindow.RemoveAndReload(_cz);

                    DoClose();
                }
                else if(closeWin == true)
                {
                    DoClose();
                }

                _onCz = false;
            }
        }

        /// <summary>
        /// The tare box's ActualHeight is only known after layout, which is why this runs on
        /// Loaded. Example: height 30 with unit 20 gives a top margin of 50 and a left margin of
        /// 12.
        /// </summary>
        private void CzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            double tareWeightTextBoxHeight = this.TareWeightTextBox.ActualHeight;
            Thickness margin = new Thickness(_basicWidth * 0.6, tareWeightTextBoxHeight + _basicWidth * 1, 0, 0);
            this.SjPanel1.Margin = margin;
        }

        /// <summary>
        /// Passing Weighted selects the weighing-record history URL in LoadAndRenderHistory.
        /// </summary>
        private void CzHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if(_cz != null && !string.IsNullOrWhiteSpace(_cz.Uid))
            {
                LoadAndRenderHistory(_cz.Uid, GhStateEnum.Weighted);
            }
        }

        /// <summary>
        /// Any state other than Weighted selects the order (kd) history URL.
        /// </summary>
        private void KdHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.KdUid))
            {
                LoadAndRenderHistory(_cz.KdUid, GhStateEnum.WaitWeigh);
            }
        }

        /// <summary>
        /// Chooses the URL and the pageType passed to ShowGhHistoryWindow from the state: Weighted
        /// gives the cz URL with 6, anything else the kd URL with 5. An empty result opens nothing
        /// and shows no message. There is no catch block, but the finally still hides the loader
        /// and clears _loading.
        /// </summary>
        private async void LoadAndRenderHistory(string uid, GhStateEnum stateEnum)
        {
            if (_loading == true)
                return;

            _loading = true;
            try
            {
                string url = "/tenant/gh/kd/" + uid + "/u/history";

                int pageType = 5;
                if (stateEnum == GhStateEnum.Weighted)
                {
                    url = "/tenant/gh/cz/" + uid + "/u/history";
                    pageType = 6;
                }

                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Get<List<Gh>>(url);
                });

                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var results = result.Data;
                    if (results != null && results.Count > 0)
                    {
                        ShGhUtil.ShowGhHistoryWindow(this, pageType, results);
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
        /// Enter moves focus in a cycle: price → CjDesc → tare → gross → description → price.
        /// Handled stops the default Enter handling. A sender that is not a TextBox makes the cast
        /// throw, and that is logged.
        /// </summary>
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var textbox = (TextBox)sender;
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    e.Handled = true;
                    switch (textbox.Name)
                    {
                        case "PriceTextBox":
                            CjDescTextBox.Focus();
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
        /// Buyer history for the order, shown with pageType 8. It shares _loading with the other
        /// history loaders, so only one of them runs at a time.
        /// </summary>
        private async void KdVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz == null || string.IsNullOrWhiteSpace(_cz.KdUid))
            {
                return;
            }

            if (_loading == true)
                return;

            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Get<List<Gh>>("/tenant/gh/kd/vip/" + _cz.KdUid + "/u/history");
                });

                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var results = result.Data;
                    if (results != null && results.Count > 0)
                    {
                        ShGhUtil.ShowGhHistoryWindow(this, 8, results);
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
        /// A buyer change is allowed only in edit mode, and only for tickets that were not settled
        /// when the window opened and are not currently rejected.
        /// </summary>
        private void VipNameTextBlock_OnClick(object sender, RoutedEventArgs e)
        {
            if (_isHs || _cz.State == GhStateEnum.RejectedState || !_pageCzInfo.IsOnModifying)
            {
                return;
            }

            var vipQuickSearchWindow = new VipListPopupWindow(this)
            {
                DoSelectVip = DoSelectVip
            };
            vipQuickSearchWindow.ShowDialog();
        }

        /// <summary>
        /// Changes the order's buyer with a PATCH keyed by KdUid. Selecting the current buyer
        /// returns inside the try, so the finally still clears _onChangeVip.
        /// </summary>
        private async void DoSelectVip(Vip vip)
        {
            if (_pageCzInfo.Gh == null || vip == null ||
                string.IsNullOrWhiteSpace(_pageCzInfo.Gh.KdUid))
            {
                return;
            }

            if (_onChangeVip == true)
                return;

            _onChangeVip = true;
            try
            {
                if (vip.Id == _pageCzInfo.Gh.VipId)
                    return;

                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Patch<Gh>("/tenant/gh/kd/vip", new Gh
                    {
                        Uid = _pageCzInfo.Gh.KdUid,
                        VipId = vip.Id
                    });
                });


                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    // Local copies are updated only when the server returns a VipModifiedTime.
                    // _isVipChanged is set on any success, even without that.
                    if (result.Data != null && result.Data.VipModifiedTime != null)
                    {
                        _cz.VipId = vip.Id;
                        _cz.VipCode = vip.VipCode;
                        _cz.VipName = vip.VipName;
                        _cz.VipModifiedTime = result.Data.VipModifiedTime;
                        _cz.VipPx = result.Data.VipPx;

                        var updateCz = new Gh
                        {
                            Uid = _cz.Uid,
                            KdUid = _cz.KdUid,
                            VipId = vip.Id,
                            VipCode = vip.VipCode,
                            VipName = vip.VipName,
                            VipModifiedTime = result.Data.VipModifiedTime,
                            VipPx = result.Data.VipPx
                        };

                        if (_czOrderListWindow != null)
                            _czOrderListWindow.UpdateCzOrder(updateCz);
                        GhMainWindow.Current.UpdateByKdUid(updateCz);
                    }
                    _isVipChanged = true;
                    new MessageWindow("买方修改成功！", false, false, this, MessageType.Info).ShowDialog(queue: true);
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

        /// <summary>
        /// The checks run in order: already rejected, then both the Cz and Zf permissions, then
        /// paid or settled. A batch code labels the ticket as settled even when it is paid.
        /// </summary>
        private void ZFButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz.State == GhStateEnum.RejectedState)
            {
                new MessageWindow("作废单不能再次作废！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                return;
            }
            if (!PermissionEnum.Check(PermissionEnum.Cz, this) || !PermissionEnum.Check(PermissionEnum.Zf, this))
                return;

            var haveUsedState = "";
            if (GhStateEnum.PaidState == _cz.State)
            {
                haveUsedState = "已付款";
            }
            else if (_cz.State == GhStateEnum.HsState)
            {
                haveUsedState = "已核算";
            }

            if(!string.IsNullOrWhiteSpace(_cz.BatchCode))
            {
                haveUsedState = "已核算";
            }


            if (!string.IsNullOrWhiteSpace(haveUsedState))
            {
                new MessageWindow("该单据" + haveUsedState + "  不能作废！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                return;
            }

            var confirmWindow = new ConfirmWithDescriptionWindow("作废称重单据  一并作废开单单据", this);
            confirmWindow.SubmitButtonClick += DoZf;
            confirmWindow.ShowDialog();
        }

        /// <summary>
        /// Voids the ticket with a DELETE carrying its Uid and an optional reason. It shares _onCz
        /// with DoUpdateCz, so a void cannot overlap a save.
        /// </summary>
        private async void DoZf(string desc)
        {
            bool zfKd = false;

            if (_onCz == true)
                return;

            _onCz = true;
            try
            {
                var postCz = new PostGhCz
                {
                    Uid = _cz.Uid,
                    Description = string.IsNullOrWhiteSpace(desc)? null : desc
                };
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Delete<Gh>("/tenant/gh/cz", postCz);
                });

                LoadingWindow.Current.Hide();

                // zfKd becomes true on success, and also when a sync error reports the ticket as
                // already rejected. Both cases take the same cleanup path in finally.
                if (result.Code == "1")
                {
                    zfKd = true;
                }
                else if (ByHttpClient.IsSyncError(result))
                {
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        var stateObj = result.Others["state"];
                        var batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;

                        try
                        {
                            var state = Convert.ToInt32(Convert.ToString(stateObj));

                            if (state == GhStateEnum.RejectedState)
                            {
                                zfKd = true;
                            }
                            else
                            {
                                // Only the list is updated for other states. This branch does not
                                // notify the main window and does not close the window.
                                if (_czOrderListWindow != null)
                                {
                                    var currentUpdateCz = new Gh
                                    {
                                        Uid = postCz.Uid
                                    };
                                    if (!string.IsNullOrWhiteSpace(batchCode) || state == GhStateEnum.HsState)
                                    {
                                        _cz.BatchCode = batchCode;
                                        currentUpdateCz.BatchCode = batchCode;
                                    }
                                    _cz.State = state;
                                    currentUpdateCz.State = state;

                                    _czOrderListWindow.UpdateCzOrder(currentUpdateCz);
                                }
                            }

                            result.Code = "sync.9999999";
                        }
                        catch (Exception ex)
                        {
                            App.log.Error(ex.Message);
                            App.log.Error(ex.StackTrace);
                        }
                    }

                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Source);
                App.log.Error(ex.Message);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                // On a void, the list drops the ticket, the main window marks the order rejected,
                // and the window closes.
                if (zfKd)
                {
                    if (_czOrderListWindow != null)
                        _czOrderListWindow.RemoveAndReload(_cz);
                    GhMainWindow.Current?.UpdateByKdUid(new Gh { KdUid = _cz.KdUid, State = GhStateEnum.RejectedState });
                    DoClose();
                }
                _onCz = false;
            }
        }

        /// <summary>
        /// Rejected tickets are never printed. PrintState and CzDesc are written onto _cz itself
        /// before the print call.
        /// </summary>
        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (null == _cz || GhStateEnum.RejectedState == _cz.State)
                return;
            if (!GhPrintUtils.CanPrint(this))
                return;
            _cz.PrintState = PrintStateConstants.PrintStateCz;
            _cz.CzDesc = _cz.Description;
            GhPrintUtils.PrintGh(_cz, false);
        }

        /// <summary>
        /// Enters edit mode. This requires the Cz and OrderEdit permissions and a ticket that, by
        /// its current state and batch code, is not settled. The buyer name is restyled to show
        /// that VipNameTextBlock_OnClick will now open the buyer picker.
        /// </summary>
        private void XGButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz.State == GhStateEnum.RejectedState)
            {
                new MessageWindow("该单据已作废！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                return;
            }
            if (!PermissionEnum.Check(PermissionEnum.Cz, this) || !PermissionEnum.Check(PermissionEnum.OrderEdit, this))
                return;

            if (_cz.State == GhStateEnum.RejectedState)
            {
                new MessageWindow("该单据已作废！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                return;
            }
            if (GhStateEnum.HsState == _cz.State || !string.IsNullOrWhiteSpace(_cz.BatchCode))
            {
                new MessageWindow("该单据已核算  不能修改！", false, false, this, MessageType.Info).ShowDialog(queue: true);
                return;
            }

            _pageCzInfo.IsOnModifying = true;
            VipNameTextBlock.Foreground = Constants.ModifyColor;
            VipNameTextBlock.MouseOverForeground = Constants.ModifyColor;
            VipNameTextBlock.Cursor = System.Windows.Input.Cursors.Hand;

            TareWeightTextBox.Focus();
        }

        /// <summary>
        /// Leaves edit mode and restores every displayed value from _cz, then calls ResetProperty.
        /// DoUpdateCz also calls this with null arguments, so it must not use sender or e.
        /// </summary>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            _pageCzInfo.IsOnModifying = false;
            VipNameTextBlock.Foreground = Brushes.Black;
            VipNameTextBlock.MouseOverForeground = Brushes.Black;
            VipNameTextBlock.Cursor = System.Windows.Input.Cursors.Arrow;

            _pageCzInfo.InitGrossWeight = Convert.ToString(_cz.GrossWeight ?? 0D);
            _pageCzInfo.InitTareWeight = Convert.ToString(_cz.TareWeight ?? 0D);
            _pageCzInfo.InitPrice = MathCalculateUtil.ConvertToPriceString(_cz.Price ?? 0);
            _pageCzInfo.InitWeight = Convert.ToString(_cz.Weight ?? 0D);
            _pageCzInfo.Money = MathCalculateUtil.ConvertToPriceString(_cz.Money ?? 0);
            _pageCzInfo.KdDesc = _cz.KdDesc;
            _pageCzInfo.Description = _cz.Description;

            _pageCzInfo.ResetProperty();
        }
    }
}
