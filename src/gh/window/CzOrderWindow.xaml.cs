/*
 * A WPF window that shows one Gh record for viewing and editing. It supports voiding it, changing
 * its weight, price and description, reassigning the Vip of its linked Kd record, printing it, and
 * opening two history lists. The constructor sizes and places the window and builds a PageCzInfo
 * that is bound as DataContext, so edits live there while _cz keeps the server values. Each server
 * call runs through ByHttpClient on Task.Run with LoadingWindow shown, and a volatile flag blocks
 * re-entry: _onCz for void and update, _loading for both histories, and _onChangeVip. Results are
 * pushed as partial Gh objects to CzOrderListWindow (only when it is the owner) and to
 * GhMainWindow.Current. DoClose assumes the window was opened through the hiding ShowDialog, which
 * puts a shade window between this window and the original owner.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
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
using RenlaDex.tenant.model;
using RenlaDex.vip.model;
using RenlaDex.vip.window;

namespace RenlaDex.gh.window
{
    public partial class CzOrderWindow
    {
        /// <summary>
        /// Size unit read from the "BasicWidth" application resource. Width, the header offset and
        /// the SjPanel margin are all multiples of it.
        /// </summary>
        private readonly double _basicWidth = 0.0;

        /// <summary>
        /// Shared by DoZf and DoUpdateCz, so only one void or update request is in flight. It is
        /// set before the first await and cleared in finally.
        /// </summary>
        private volatile bool _onCz = false;

        /// <summary>
        /// Bound view model holding the edited strings. _cz stays untouched until the server
        /// accepts a change, so CancelButton_OnClick can restore from it.
        /// </summary>
        private readonly PageCzInfo _pageCzInfo;

        /// <summary>
        /// The record being shown. It is mutated in place when a sync error reports a new state or
        /// batch code, and when the Vip change succeeds.
        /// </summary>
        private readonly Gh _cz;

        /// <summary>
        /// Non-null only when the owner passed in is a CzOrderListWindow. Every list update and
        /// removal is skipped when it is null.
        /// </summary>
        private readonly CzOrderListWindow _czOrderListWindow;

        /// <summary>
        /// Fixed at construction: true when the state is HsState or BatchCode is non-blank. It
        /// blocks the Vip picker.
        /// </summary>
        private readonly bool _isHs;

        /// <summary>
        /// Fixed at construction from IsZf, which is true for RejectedState. Later state changes
        /// from sync errors do not update it.
        /// </summary>
        private readonly bool _isRejected;

        /// <summary>
        /// Semi-covering window shown behind this dialog. It becomes this window's owner and is
        /// closed by DoClose.
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// Re-entry guard for DoSelectVip. It is set before the PATCH and cleared in finally,
        /// including on the same-Vip early return.
        /// </summary>
        private volatile bool _onChangeVip = false;

        /// <summary>
        /// Set after a successful Vip change, so Confirm with no field edits closes the window
        /// instead of reporting that nothing changed.
        /// </summary>
        private volatile bool _isVipChanged = false;

        /// <summary>
        /// Shared by both history buttons, so only one history query of either kind runs at a time.
        /// </summary>
        private volatile bool _loading;

        /// <summary>
        /// Owner decides placement: centred on screen for the list window, otherwise to the right
        /// of a fixed header area.
        /// </summary>
        public CzOrderWindow(Gh cz, Window owner)
        {
            InitializeComponent();

            // The direct cast throws if the resource is missing or is not a double.
            _basicWidth = (double)Application.Current.Resources["BasicWidth"];
            // Height is 1.5 times width. For example, BasicWidth 20 gives a 560 by 840 window.
            Width = _basicWidth * 28;
            Height = Width * 1.5;
            Owner = owner;
            if (owner is CzOrderListWindow)
            {
                _czOrderListWindow = (CzOrderListWindow)owner;
                // Centred on the primary screen using the size just computed.
                Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
                Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            }
            else
            {
                // Takes 78% of the screen width and centres the window in the right three-fifths
                // of it. For example, with screen 1920 and Width 560: rightWidth 1497.6, Left =
                // 599.04 + (898.56 - 560) / 2 = 768.32.
                double rightWidth = SystemParameters.PrimaryScreenWidth * 0.78;
                Left = (rightWidth * 2 / 5) + (rightWidth * 3 / 5 - Width) / 2;
                // Top clears two ProductTypeButtonHeight rows plus three BasicWidth units.
                double header = (double)Application.Current.Resources["ProductTypeButtonHeight"] * 2 +
                                (double)Application.Current.Resources["BasicWidth"] * 3;
                Top = header;
            }

            _cz = cz;

            // Null weight, price and money become 0 before formatting. Money is rounded to exactly
            // two decimals, so 12.5 shows as 12.50.
            _pageCzInfo = new PageCzInfo
            {
                Gh = cz,
                InitWeight = Convert.ToString(cz.Weight ?? 0),
                InitPrice = MathCalculateUtil.ConvertToPriceString(cz.Price ?? 0),
                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(cz.Money ?? 0, 2),
                Description = cz.Description,
                IsZf = cz.State == GhStateEnum.RejectedState
            };

            // A non-blank BatchCode is treated like HsState even when the state differs. The same
            // rule is applied again in ZFButton_OnClick and XGButton_OnClick.
            if (cz.State == GhStateEnum.HsState || !string.IsNullOrWhiteSpace(_cz.BatchCode))
            {
                _isHs = true;
            }

            _isRejected = _pageCzInfo.IsZf;

            // The unit lookup runs off the UI thread. The label is written back through
            // Dispatcher.Invoke because WeightUnitTextBox belongs to the UI thread. A unit
            // matching neither constant is shown as returned.
            Task.Run(() =>
            {
                string unit = TenantConfig.GetProductWeightUnit();
                if (unit == TenantConfig.WeightUnitSj)
                {
                    unit = "市斤价";
                }
                else if (unit == TenantConfig.WeightUnitGj)
                {
                    unit = "公斤价";
                }
                Dispatcher.Invoke(() =>
                {
                    WeightUnitTextBox.Text = unit;
                });
            });

            // Assigned after the background task starts, so the unit label may arrive before or
            // after bindings are attached.
            DataContext = _pageCzInfo;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marks the event handled without setting CanExecute, which defaults to false.
            // Commands routed here therefore stay disabled and the empty Executed handler is never
            // reached through them.
            e.Handled = true;
        }

        /// <summary>
        /// Hides Window.ShowDialog rather than overriding it, so a caller holding a plain Window
        /// reference gets the base dialog without the shade.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            // The shade is shown modelessly over the original owner. It then becomes this dialog's
            // owner, giving the chain original owner, shade, this window.
            _shadeWindow.Show();

            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // Bindings are detached before closing. Owner.Owner is the original owner, activated
            // first so focus returns there once this window and then the shade are closed.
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
            // DragMove needs the left mouse button to be down while it runs.
            DragMove();
        }

        private void ZFButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A voided record cannot be voided again. The permission checks are not reached in
            // that case.
            if (_cz.State == GhStateEnum.RejectedState)
            {
                new MessageWindow("作废单不能再次作废！", false, false, this, MessageType.Info)
                    .ShowDialog();
            }
            else
            {
                // Both the Cz and the Zf permission must pass. Short-circuiting means Zf is not
                // checked when Cz fails.
                if (!PermissionEnum.Check(PermissionEnum.Cz, this) || !PermissionEnum.Check(PermissionEnum.Zf, this))
                {
                    return;
                }

                // Builds the reason that blocks voiding. Paid and Hs states each set a label, and
                // a non-blank BatchCode overrides it with the Hs label. An empty msg means voiding
                // may proceed.
                string msg = "";
                if (GhStateEnum.PaidState == _cz.State)
                {
                    msg = "已付款";
                }
                else if (_cz.State == GhStateEnum.HsState)
                {
                    msg = "已核算";
                }

                if (!string.IsNullOrWhiteSpace(_cz.BatchCode))
                {
                    msg = "已核算";
                }

                if (!string.IsNullOrWhiteSpace(msg))
                {
                    new MessageWindow("该单据" + msg + "  不能作废！", false, false, this, MessageType.Info)
                        .ShowDialog();
                }
                else
                {
                    // Voiding only proceeds from the dialog's SubmitButtonClick, which passes the
                    // entered description to DoZf.
                    ConfirmWithDescriptionWindow descWindow =
                        new ConfirmWithDescriptionWindow("作废称重单据  一并作废开单单据", this);
                    descWindow.SubmitButtonClick += desc =>
                    {
                        DoZf(desc);
                    };
                    descWindow.ShowDialog();
                }
            }
        }

        private async void DoZf(string desc)
        {
            bool isSuccess = false;
            // The flag is tested and set before the first await, so a second call while the
            // request runs returns here.
            if (_onCz) return;
            try
            {
                if (!_onCz)
                {
                    _onCz = true;
                    Result<Gh> result = null;

                    LoadingWindow.Current.Show(this);

                    // A blank description is sent as null rather than as whitespace.
                    var postCz = new PostGhCz
                    {
                        Uid = _cz.Uid,
                        Description = string.IsNullOrWhiteSpace(desc) ? null : desc
                    };
                    // The DELETE runs on a worker thread. The await resumes on the UI thread, so
                    // the window calls after it are made there.
                    result = await Task.Run(() => ByHttpClient.Delete<Gh>("/tenant/gh/cz", postCz));

                    LoadingWindow.Current.Hide();
                    // Only code "1" counts as success. Any other code goes to the sync check or to
                    // HandleErrorMessage.
                    if ("1".Equals(result.Code))
                    {
                        isSuccess = true;
                        new MessageWindow("作废成功！", false, false, this, MessageType.Success)
                            .ShowDialog();
                    }
                    else if (ByHttpClient.IsSyncError(result))
                    {
                        // The server says the slip has already changed. A reported state of 0
                        // means it is already void, so the local outcome counts as success. Any
                        // other state is pushed into the list window as the new State, together
                        // with the batch code.
                        if (result.Others != null && result.Others.ContainsKey("state"))
                        {
                            object state = result.Others["state"];
                            string batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;
                            try
                            {
                                // The state is converted through its string form, so a boxed
                                // number or numeric text both work, for example "3" becomes 3.
                                // Non-numeric text throws and is logged below, and the code is
                                // then left unchanged.
                                var stateValue = Convert.ToInt32(Convert.ToString(state));
                                if (stateValue == GhStateEnum.RejectedState)
                                {
                                    isSuccess = true;
                                }
                                else
                                {
                                    if (_czOrderListWindow != null)
                                    {
                                        var gh = new Gh
                                        {
                                            Uid = postCz.Uid
                                        };
                                        // The batch code is copied when it is non-blank or when
                                        // the new state is HsState, so an Hs state without a batch
                                        // code clears the local BatchCode to null.
                                        if (!string.IsNullOrWhiteSpace(batchCode) || stateValue == GhStateEnum.HsState)
                                        {
                                            _cz.BatchCode = batchCode;
                                            gh.BatchCode = batchCode;
                                        }
                                        _cz.State = stateValue;
                                        gh.State = stateValue;
                                        _czOrderListWindow.UpdateCzOrder(gh);
                                    }
                                }

                                // The code is replaced only after the state was parsed, so
                                // HandleErrorMessage receives "sync.9999999" instead of the
                                // server's sync code. When parsing fails, the original code is
                                // kept.
                                result.Code = "sync.9999999";
                            }
                            catch (Exception e)
                            {
                                App.log.Error(e.Message);
                                App.log.Error(e.StackTrace);
                            }
                        }

                        // The message is shown even when isSuccess was set. The window closes
                        // afterwards in finally.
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
                // Exceptions are only logged. finally still hides the loading window and clears
                // the guard.
                App.log.Error(e.Source);
                App.log.Error(e.Message);
            }
            finally
            {
                // Hiding again covers exits that skipped the hide after the await.
                LoadingWindow.Current.Hide();
                if (isSuccess)
                {
                    // On success the list drops the record, the main window gets RejectedState for
                    // the record's KdUid, and the window closes.
                    if (_czOrderListWindow != null) _czOrderListWindow.RemoveAndReload(_cz);
                    GhMainWindow.Current?.UpdateByKdUid(new Gh { KdUid = _cz.KdUid, State = GhStateEnum.RejectedState });
                    DoClose();
                }
                // Cleared last, after DoClose, so no new request can start while the window is
                // closing.
                _onCz = false;
            }
        }

        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Voided records are not printed, and a null _cz is ignored.
            if (_cz == null || _cz.State == GhStateEnum.RejectedState)
            {
                return;
            }

            if (!GhPrintUtils.CanPrint(this))
            {
                return;
            }

            // Prints the local _cz directly, so PrintState and CzDesc stay set on it afterwards.
            // DoUpdateCz prints the server record with true as the second argument instead.
            _cz.PrintState = PrintStateConstants.PrintStateCz;
            _cz.CzDesc = _cz.Description;
            GhPrintUtils.PrintGh(_cz, false);
        }

        private void XGButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz.State == GhStateEnum.RejectedState)
            {
                new MessageWindow("该单据已作废！", false, false, this, MessageType.Info)
                    .ShowDialog();
            }
            else
            {
                // Both the Cz and the OrderEdit permission are required.
                if (!PermissionEnum.Check(PermissionEnum.Cz, this) || !PermissionEnum.Check(PermissionEnum.OrderEdit, this))
                {
                    return;
                }

                if (_cz.State == GhStateEnum.RejectedState)
                {
                    new MessageWindow("该单据已作废！", false, false, this, MessageType.Info)
                        .ShowDialog();
                }
                else if (GhStateEnum.HsState == _cz.State || !string.IsNullOrWhiteSpace(_cz.BatchCode))
                {
                    new MessageWindow("该单据已核算  不能修改！", false, false, this, MessageType.Info)
                        .ShowDialog();
                }
                else
                {
                    // Entering edit mode also styles VipNameTextBlock as clickable, because
                    // VipNameTextBlock_OnClick only opens the picker while IsOnModifying is true.
                    _pageCzInfo.IsOnModifying = true;
                    VipNameTextBlock.Foreground = Constants.ModifyColor;
                    VipNameTextBlock.MouseOverForeground = Constants.ModifyColor;
                    VipNameTextBlock.Cursor = Cursors.Hand;

                    WeightTextBox.Focus();
                }
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Also called from DoUpdateCz with null arguments, so it must not use sender or e.
            _pageCzInfo.IsOnModifying = false;
            VipNameTextBlock.Foreground = Brushes.Black;
            VipNameTextBlock.MouseOverForeground = Brushes.Black;
            VipNameTextBlock.Cursor = Cursors.Arrow;

            // Restores the page strings from _cz with the same formatting as the constructor,
            // discarding any unsent edits.
            _pageCzInfo.InitWeight = Convert.ToString(_cz.Weight ?? 0);
            _pageCzInfo.InitPrice = MathCalculateUtil.ConvertToPriceString(_cz.Price ?? 0);
            _pageCzInfo.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(_cz.Money ?? 0, 2);
            _pageCzInfo.Description = _cz.Description;
            _pageCzInfo.ResetProperty();
        }

        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            // 数量,单价有变化判断
            var description =
                !string.IsNullOrWhiteSpace(_pageCzInfo.Description) ? _pageCzInfo.Description.Trim() : null;
            double price = 0;
            // Validation order is price blank, price not positive, weight blank, weight not
            // positive. The first failure shows a message and focuses its box. For example, price
            // "0" reports that the price cannot be 0.
            if (string.IsNullOrWhiteSpace(_pageCzInfo.Price))
            {
                new MessageWindow("请填写价格！", false, false, this, MessageType.Info)
                    .ShowDialog();
                PriceTextBox.Focus();
            }
            else
            {
                price = Convert.ToDouble(_pageCzInfo.Price.Trim());
                if (price <= 0)
                {
                    new MessageWindow("价格不能为0！", false, false, this, MessageType.Info)
                        .ShowDialog();
                    PriceTextBox.Focus();
                }
                else if (string.IsNullOrWhiteSpace(_pageCzInfo.Weight))
                {
                    new MessageWindow("请填写数量！", false, false, this, MessageType.Info)
                        .ShowDialog();
                    WeightTextBox.Focus();
                }
                else
                {
                    double weight = Convert.ToDouble(_pageCzInfo.Weight);
                    if (weight <= 0)
                    {
                        new MessageWindow("数量不能为0！", false, false, this, MessageType.Info)
                            .ShowDialog();
                        WeightTextBox.Focus();
                    }
                    else
                    {
                        // Compares the parsed values with the nullable fields on _cz. A null
                        // _cz.Weight or _cz.Price never equals a number. For example, weight 12.5
                        // against a stored 12.5 counts as unchanged.
                        if (weight == _cz.Weight && price == _cz.Price && description == _cz.Description)
                        {
                            // With no field change, a prior Vip change lets the window simply
                            // close. Otherwise the user is told nothing was modified.
                            if (_isVipChanged)
                            {
                                DoClose();
                            }
                            else
                                new MessageWindow("没有修改称重单内容！", false, false, this, MessageType.Info)
                                    .ShowDialog();
                        }
                        else
                        {
                            // Money is taken from the page's Money string rather than recomputed
                            // here from price and weight.
                            var postGhCz = new PostGhCz
                            {
                                Uid = _pageCzInfo.Gh.Uid,
                                Price = price,
                                Weight = weight,
                                Money = Convert.ToDouble(_pageCzInfo.Money),
                                Description = description
                            };
                            MessageWindow mw = new MessageWindow("系统提示", "确认修改称重单吗？", true, false, this,
                                MessageType.Choice);
                            // The update is sent only when the user confirms the choice dialog.
                            mw.ConfirmButtonClick += () =>
                            {
                                DoUpdateCz(postGhCz);
                            };
                            mw.ShowDialog();
                        }
                    }
                }
            }
        }

        private async void DoUpdateCz(PostGhCz postCz)
        {
            bool isSuccess = false;
            // refresh closes the window without removing the record from the list. isSuccess
            // closes it and also removes it.
            bool refresh = false;
            if (_onCz) return;
            try
            {
                if (!_onCz)
                {
                    Result<Gh> result = null;
                    Func<Result<Gh>> func = null;

                    _onCz = true;
                    LoadingWindow.Current.Show(this);
                    // The PUT carries the whole PostGhCz built in ConfirmButton_OnClick.
                    func = () => ByHttpClient.Put<Gh>("/tenant/gh/cz", postCz);
                    result = await Task.Run(func);

                    LoadingWindow.Current.Hide();
                    if ("1".Equals(result.Code))
                    {
                        var gh = result.Data;
                        try
                        {
                            // Auto-printing is enabled by the "print_cz" setting. The server
                            // record is filled with display fields from _cz and the posted numbers
                            // before printing. Print failures are only logged and do not stop the
                            // updates below.
                            if (PrintConfig.IsDoAutoPrint("print_cz") && gh != null)
                            {
                                gh.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                                gh.KdPx = _cz.KdPx;
                                gh.VipPx = _cz.VipPx;
                                gh.ProductName = _cz.ProductName;
                                gh.VipName = _cz.VipName;
                                gh.CarNo = _cz.CarNo;
                                gh.Seller = _cz.Seller;
                                gh.KdDesc = _cz.KdDesc;
                                gh.Weight = postCz.Weight;
                                gh.Price = postCz.Price;
                                gh.Money = postCz.Money;
                                gh.CzDesc = postCz.Description;
                                gh.CreatedTime = _cz.CreatedTime;
                                gh.PrintState = PrintStateConstants.PrintStateCz;
                                GhPrintUtils.PrintGh(gh, true);
                            }
                        }
                        catch (Exception e)
                        {
                            App.log.Error(e.Message);
                            App.log.Error(e.StackTrace);
                        }

                        // The list gets a partial Gh carrying only Uid and the new numbers.
                        if (_czOrderListWindow != null) _czOrderListWindow.UpdateCzOrder(new Gh
                        {
                            Uid = postCz.Uid,
                            Price = postCz.Price,
                            Weight = postCz.Weight,
                            Money = postCz.Money
                        });
                        // The main window is updated by KdUid, keeping the existing state and
                        // applying the new price and weight.
                        GhMainWindow.Current.UpdateByKdUid(new Gh
                        {
                            KdUid = _pageCzInfo.Gh.KdUid,
                            State = _pageCzInfo.Gh.State,
                            Price = postCz.Price,
                            Weight = postCz.Weight
                        });
                        refresh = true;
                    }
                    else if (ByHttpClient.IsSyncError(result))
                    {
                        // After a sync error the window closes only when it was not opened from
                        // the list and the code is not "sync.000002". For example, from the list
                        // with any sync code, refresh stays false and the fields are reset
                        // instead.
                        if (result.Code != "sync.000002" && _czOrderListWindow == null)
                        {
                            refresh = true;
                        }

                        // Same state handling as DoZf, except the main window is also told the new
                        // state and batch code. A reported RejectedState counts as success.
                        if (result.Others != null && result.Others.ContainsKey("state"))
                        {
                            object state = result.Others["state"];
                            string batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;
                            try
                            {
                                var stateValue = Convert.ToInt32(Convert.ToString(state));
                                if (stateValue == GhStateEnum.RejectedState)
                                {
                                    isSuccess = true;
                                }
                                else
                                {
                                    if (_czOrderListWindow != null)
                                    {
                                        var gh = new Gh
                                        {
                                            Uid = postCz.Uid
                                        };
                                        if (!string.IsNullOrWhiteSpace(batchCode) || stateValue == GhStateEnum.HsState)
                                        {
                                            _cz.BatchCode = batchCode;
                                            gh.BatchCode = batchCode;
                                        }
                                        _cz.State = stateValue;
                                        gh.State = stateValue;
                                        _czOrderListWindow.UpdateCzOrder(gh);
                                    }
                                }

                                GhMainWindow.Current.UpdateByKdUid(new Gh
                                {
                                    KdUid = _pageCzInfo.Gh.KdUid,
                                    State = stateValue,
                                    BatchCode = batchCode
                                });
                                result.Code = "sync.9999999";
                            }
                            catch (Exception e)
                            {
                                App.log.Error(e.Message);
                                App.log.Error(e.StackTrace);
                            }
                        }

                        ByHttpClient.HandleErrorMessage(result, this, false);
                        // Unless the record turned out to be void, edit mode is left and the
                        // fields are restored from _cz, which may now hold the server's new state.
                        if (!isSuccess)
                        {
                            CancelButton_OnClick(null, null);
                        }
                    }
                    else
                    {
                        ByHttpClient.HandleErrorMessage(result, this, false);
                    }
                }
            }
            catch (Exception e)
            {
                App.log.Error(e.Source);
                App.log.Error(e.Message);
                // An unexpected exception leaves the window open with an error message, unless
                // isSuccess or refresh was already set.
                LoadingWindow.Current.Hide();
                new MessageWindow("修改异常  请核对称重单！", false, false, this, MessageType.Error).ShowDialog();
            }
            finally
            {
                LoadingWindow.Current.Hide();
                if (isSuccess)
                {
                    // isSuccess here means the server reported the record void, so the list
                    // removes it.
                    if (_czOrderListWindow != null) _czOrderListWindow.RemoveAndReload(_cz);
                    DoClose();
                }
                else if (refresh)
                {
                    DoClose();
                }
                _onCz = false;
            }
        }

        private void CzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // ActualHeight is known only after layout, hence the Loaded handler. For example,
            // height 30 and BasicWidth 20 give a left margin of 12 and a top margin of 50.
            double height = WeightTextBox.ActualHeight;
            Thickness marginRow = new Thickness(_basicWidth * 0.6, height + _basicWidth * 1,
                0,
                0);
            SjPanel.Margin = marginRow;
        }

        private void HistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens when there is no record or its Uid is blank.
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.Uid))
            {
                LoadAndRenderHistory(_cz.Uid);
            }
        }

        private async void LoadAndRenderHistory(string uid)
        {
            // Tested and set before the await. It shares _loading with KdVipHistoryButton_OnClick.
            if (_loading) return;
            try
            {
                if (!_loading)
                {
                    Func<Result<List<Gh>>> func = null;
                    Result<List<Gh>> result = null;
                    _loading = true;

                    // History of this record, addressed by its Uid.
                    string url = "/tenant/gh/cz/" + uid + "/u/history";
                    // This history type is passed to ShGhUtil. The buyer history passes 8 instead.
                    int historyType = 7;
                    LoadingWindow.Current.Show(this);
                    func = () => ByHttpClient.Get<List<Gh>>(url);
                    result = await Task.Run(func);

                    //判断是否查询成功
                    LoadingWindow.Current.Hide();
                    // An empty or null list shows nothing and gives no message.
                    if ("1".Equals(result.Code))
                    {
                        if (result.Data != null && result.Data.Count > 0)
                        {
                            //跳转到历史单据页面
                            ShGhUtil.ShowGhHistoryWindow(this, historyType, result.Data);
                        }
                    }
                    else ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var tb = (System.Windows.Controls.TextBox)sender;
                // Reads the live key state instead of e.Key. Focus cycles weight, price,
                // description and back to weight. Handled stops Enter from reaching the focused
                // box.
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    e.Handled = true;
                    switch (tb.Name)
                    {
                        case "WeightTextBox":
                            PriceTextBox.Focus();
                            break;
                        case "PriceTextBox":
                            DescriptionTextBox.Focus();
                            // The description text is selected on arrival, so typing replaces it.
                            DescriptionTextBox.SelectAll();
                            break;
                        case "DescriptionTextBox":
                            WeightTextBox.Focus();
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

        private void VipNameTextBlock_OnClick(object sender, RoutedEventArgs e)
        {
            // The picker opens only in edit mode, and never for Hs or rejected records as fixed at
            // construction.
            if (_isHs || _isRejected || !_pageCzInfo.IsOnModifying)
            {
                return;
            }

            new VipListPopupWindow(this)
            {
                DoSelectVip = DoSelectVip
            }.ShowDialog();
        }

        private async void DoSelectVip(Vip vip)
        {
            // A Vip change needs the record's KdUid, because the PATCH targets the Kd record
            // rather than this one.
            if (this._cz != null && vip != null && !string.IsNullOrWhiteSpace(_cz.KdUid))
            {
                if (_onChangeVip) return;
                try
                {
                    if (!_onChangeVip)
                    {
                        _onChangeVip = true;
                        // Choosing the current Vip returns without a request, and finally still
                        // clears the guard.
                        if (vip.Id == _cz.VipId)
                        {
                            return;
                        }

                        Result<Gh> result = null;
                        Func<Result<Gh>> func = null;
                        LoadingWindow.Current.Show(this);
                        // The PATCH body uses KdUid as its Uid and carries only the new VipId.
                        func = () => ByHttpClient.Patch<Gh>("/tenant/gh/kd/vip", new Gh
                        {
                            Uid = _cz.KdUid,
                            VipId = vip.Id
                        });
                        result = await Task.Run(func);

                        LoadingWindow.Current.Hide();
                        if ("1".Equals(result.Code))
                        {
                            var gh = result.Data;
                            // Local and window updates happen only when the server returns a
                            // VipModifiedTime. The flag and the success message follow either way.
                            if (gh != null && gh.VipModifiedTime != null)
                            {
                                _cz.VipId = vip.Id;
                                _cz.VipCode = vip.VipCode;
                                _cz.VipName = vip.VipName;
                                _cz.VipModifiedTime = gh.VipModifiedTime;
                                _cz.VipPx = gh.VipPx;
                                // The same partial Gh goes to the list, matched by Uid, and to the
                                // main window, matched by KdUid.
                                var ghChanged = new Gh
                                {
                                    Uid = _cz.Uid,
                                    KdUid = _cz.KdUid,
                                    VipId = vip.Id,
                                    VipCode = vip.VipCode,
                                    VipName = vip.VipName,
                                    VipModifiedTime = gh.VipModifiedTime,
                                    VipPx = gh.VipPx
                                };
                                if (_czOrderListWindow != null) _czOrderListWindow.UpdateCzOrder(ghChanged);
                                GhMainWindow.Current.UpdateByKdUid(ghChanged);
                            }

                            _isVipChanged = true;
                            new MessageWindow("买方修改成功！", false, false, this, MessageType.Info)
                                .ShowDialog();
                        }
                        else ByHttpClient.HandleErrorMessage(result, this, false);
                    }
                }
                finally
                {
                    LoadingWindow.Current.Hide();
                    _onChangeVip = false;
                }
            }
        }

        private async void KdVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cz != null && !string.IsNullOrWhiteSpace(_cz.KdUid))
            {
                // Shares _loading with the record history, so either query blocks the other until
                // it finishes.
                if (_loading) return;
                try
                {
                    if (!_loading)
                    {
                        Func<Result<List<Gh>>> func = null;
                        Result<List<Gh>> result = null;
                        _loading = true;

                        LoadingWindow.Current.Show(this);
                        // Query reads _cz.KdUid when it runs on the worker thread, not when the
                        // button was clicked.
                        func = Query;
                        result = await Task.Run(func);

                        //判断是否查询成功
                        LoadingWindow.Current.Hide();
                        if ("1".Equals(result.Code))
                        {
                            if (result.Data != null && result.Data.Count > 0)
                            {
                                //跳转到历史单据页面
                                ShGhUtil.ShowGhHistoryWindow(this, 8, result.Data);
                            }
                        }
                        else ByHttpClient.HandleErrorMessage(result, this, false);
                    }
                }
                finally
                {
                    LoadingWindow.Current.Hide();
                    _loading = false;
                }
            }
        }

        private Result<List<Gh>> Query()
        {
            // Vip history of the linked Kd record. The list is shown with history type 8.
            return ByHttpClient.Get<List<Gh>>("/tenant/gh/kd/vip/" + _cz.KdUid + "/u/history");
        }

        private void SellerTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallows the Space key before the seller box sees it, so typed spaces never reach
            // the text. Pasted text is not filtered here.
            if (e.Key == Key.Space)
                e.Handled = true;
        }
    }
}
