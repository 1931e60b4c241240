/*
 * A modal WPF dialog that shows one payment record (`Sh`) through a bound `PageFkInfo`, and lets
 * the user void it, print it, open related history lists and view a handling-cost breakdown.
 * `ShowDialog` places a `ShadeWindow` between the caller's owner and this dialog, and `DoClose`
 * depends on that chain to close both windows. Voiding sends a DELETE request on a worker thread.
 * On success it updates the list window, when that is the owner, and the main window, then resets
 * the record to the weighed state. Two volatile flags keep a second void request, or a second
 * history load, from starting while one is in flight.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using log4net;
using RenlaDex.confirm.window;
using RenlaDex.customize;
using RenlaDex.main.window;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.sh.model;

namespace RenlaDex.sh.window
{
    public partial class FkOrderWindow : Window
    {
        /// <summary>
        /// Set only when the owner is an `FkOrderListWindow` and null otherwise, which is why every
        /// call on it uses `?.`.
        /// </summary>
        private readonly FkOrderListWindow _fkOrderListWindow;
        private readonly Sh _fk;
        private readonly PageFkInfo _pageFkInfo;
        private ShadeWindow _shadeWindow;
        /// <summary>
        /// Shared by all three history buttons, so only one history request of any kind runs at a
        /// time.
        /// </summary>
        private volatile bool _loading;
        private volatile bool _onFk = false;

        public FkOrderWindow(Sh fk, Window owner)
        {
            InitializeComponent();

            // Size is 30 `BasicWidth` units wide and 1.4 times that tall; with `BasicWidth` 20 the
            // window is 600 by 840.
            Double basicWidth = (Double) Application.Current.Resources["BasicWidth"];
            Width = basicWidth * 30;
            Height = Width * 1.4;

            Owner = owner;
            if (owner is FkOrderListWindow)
            {
                _fkOrderListWindow = (FkOrderListWindow) owner;
                // Over a list window the dialog is centred on the primary screen.
                Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
                Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            }
            else
            {
                // Otherwise it is centred in the right three fifths of the left 78% of the screen
                // width. On a 1920 screen, mainContentWidth is 1497.6 and the region starts at 599.04, so a
                // 600-wide window gets Left 748.32.
                var mainContentWidth = SystemParameters.PrimaryScreenWidth * 0.78;
                Left = mainContentWidth * 2 / 5 + (mainContentWidth * 3 / 5 - Width) / 2;
                // Top sits below two product-type button heights plus three `BasicWidth` units.
                Top = (Double)Application.Current.Resources["ProductTypeButtonHeight"] * 2 +
                      basicWidth * 3;
            }

            _fk = fk;
            // Money fields become strings with exactly two decimals, and a null amount shows as 0.
            // `IsZf` is true only when the state has a value equal to `RejectedState`.
            _pageFkInfo = new PageFkInfo()
            {
                Sh = fk,
                PayModes = fk.PayModes,
                PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(fk.PayMoney.GetValueOrDefault(), 2),
                PayDiscountMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(fk.PayDiscountMoney.GetValueOrDefault(), 2),
                Description = fk.Description,
                EmployeeCode = fk.EmployeeCode,
                IsZf = fk.State == ShStateEnum.RejectedState && fk.State.HasValue
            };

            DataContext = _pageFkInfo;
        }

        private void UIElement_OnMouseDown(Object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Click(Object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void ZFButton_OnClick(Object sender, RoutedEventArgs e)
        {
            // A record that is already voided is refused with a message before any permission
            // check.
            if (_fk.State == ShStateEnum.RejectedState && _fk.State != null)
            {
                var win = new MessageWindow("作废单不能再次作废！", false, false, this);
                win.ShowDialog();
                return;
            }

            // Both the payment and the void permission must pass, in this order; a failed check
            // just returns.
            if (!PermissionEnum.Check(PermissionEnum.Fk, this, true)) return;
            if (!PermissionEnum.Check(PermissionEnum.Zf, this, true)) return;

            // The message appears only when `CanFkZf` rejects the state and the state's raw value
            // is also 5. Any other state goes on to the confirmation.
            if (!ShStateEnum.CanFkZf(_fk.State.GetValueOrDefault()) &&
                _fk.State.GetValueOrDefault() == 5)
            {
                var win = new MessageWindow("该单据已核算！", false, false, this);
                win.ShowDialog();
                return;
            }

            var confirmWindow = new ConfirmWithDescriptionWindow("确定作废付款单吗？", this);
            // `DoZf` runs only if the user submits the confirmation, and it receives the
            // description they typed.
            confirmWindow.SubmitButtonClick += desc => { DoZf(desc); };
            confirmWindow.ShowDialog();
        }

        private async void DoZf(string desc)
        {
            // Guards against a second void request while one is still in flight. The finally
            // block clears it.
            if (_onFk) return;
            _onFk = true;
            var success = false;
            try
            {

                // A blank or whitespace description is sent as null.
                var postShFk = new PostShFk
                {
                    Id = _fk.Id,
                    Description = String.IsNullOrWhiteSpace(desc) ? null : desc
                };
                LoadingWindow.Current.Show(this);
                // The request runs off the UI thread. The overlay is hidden here and again in
                // `finally`, so it also closes when the call throws.
                var result = await Task.Run(() =>
                    ByHttpClient.Delete<Sh>("/tenant/sh/fk", postShFk));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    success = true;
                }
                else if (ByHttpClient.IsSyncError(result))
                {
                    // On a sync error the server may send its current state in `Others["state"]`.
                    // If that state is already rejected, the void counts as done. Otherwise the
                    // local record, the list window and the main window take the server's state.
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        var stateObj = result.Others["state"];
                        try
                        {
                            // Going through a string accepts either a numeric or a text value. A
                            // value that is not numeric throws, the exception is logged, and
                            // `Code` stays unchanged.
                            var state = Convert.ToInt32(Convert.ToString(stateObj));
                            if (state == ShStateEnum.RejectedState)
                            {
                                success = true;
                            }
                            else
                            {
                                _fk.State = state;
                                _fkOrderListWindow?.UpdateFkOrder(new Sh
                                {
                                    Id = postShFk.Id,
                                    State = state
                                });
                                ShMainWindow.Current.UpdateByCjUid(new Sh
                                {
                                    CjUid = _fk.CjUid,
                                    State = state
                                });
                            }

                            // The code is replaced before `HandleErrorMessage` runs, so the
                            // handler gets `sync.9999999` instead of the server's sync code
                            // whenever the state was read.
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
            }
            finally
            {
                LoadingWindow.Current.Hide();
                // Success also covers the sync case where the server already had the record
                // rejected; the error message is shown first, then the dialog closes.
                if (success)
                {
                    _fkOrderListWindow?.RemoveAndReload(_fk);
                    // The main window's entry is matched by `CjUid` and set to `WeighedState`, the
                    // same state given to the local record before it is added back to the observed
                    // list.
                    ShMainWindow.Current.UpdateByCjUid(new Sh
                    {
                        CjUid = _fk.CjUid,
                        State = ShStateEnum.WeighedState
                    });
                    _fk.State = ShStateEnum.WeighedState;
                    ShMainWindow.Current.TryAddShToObserved(_fk);
                    DoClose();
                }

                // Cleared last, after any closing work, so a new void can start only once this one
                // has fully finished.
                _onFk = false;
            }
        }

        private void PrintButton_OnClick(Object sender, RoutedEventArgs e)
        {
            // Null or voided records are not printed.
            if (_fk == null || (_fk.State == ShStateEnum.RejectedState && _fk.State != null)) return;
            if (!PrintUtils.CanPrint(this)) return;
            // The print mode is set to payment and `FkDesc` is copied from `Description` before
            // `PrintSh` reads the record.
            _fk.PrintState = (int) SHPrintState.EnumState.fk;
            _fk.FkDesc = _fk.Description;
            PrintUtils.PrintSh(_fk, false);
        }

        /// <summary>
        /// `new` hides `Window.ShowDialog`, so the shade appears only when the call is made through
        /// this type. The shade is owned by the original owner and then becomes this window's
        /// owner, which makes `Owner.Owner` the original owner.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // The original owner is activated before this window and its shade close; both closes
            // need the chain built by `ShowDialog`.
            DataContext = null;
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }

        private void CzHistoryButton_OnClick(Object sender, RoutedEventArgs e)
        {
            // Weighing-record history needs a non-blank `CzUid`.
            if (_fk != null && !String.IsNullOrWhiteSpace(_fk.CzUid))
            {
                LoadAndRenderHistory(_fk.CzUid, ShStateEnum.WaitPay);
            }
        }

        private void CjHistoryButton_OnClick(Object sender, RoutedEventArgs e)
        {
            if (_fk != null && !String.IsNullOrWhiteSpace(_fk.CjUid))
            {
                LoadAndRenderHistory(_fk.CjUid, ShStateEnum.WaitWeigh);
            }
        }

        private async void LoadAndRenderHistory(String uid, ShStateEnum stateEnum)
        {
            if (_loading) return;
            _loading = true;
            try
            {
                // The history type defaults to 1 for the `cj` path. The `cz` path uses 2 when
                // `IsGross` is true and 3 otherwise, and the history window gets this number.
                var type = 1;
                var url = $"/tenant/sh/cj/{uid}/u/history";
                if (stateEnum == ShStateEnum.WaitPay)
                {
                    url = $"/tenant/sh/cz/{uid}/u/history";
                    if (_fk.IsGross)
                    {
                        type = 2;
                    }
                    else
                    {
                        type = 3;
                    }
                }

                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Get<List<Sh>>(url));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var history = result.Data;
                    // A null or empty history opens nothing and shows no message.
                    if (history != null && history.Count > 0)
                    {
                        ShGhUtil.ShowShHistoryWindow(this, type, history);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                // Runs even when the request throws, so the overlay closes and the shared flag is
                // always released.
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        private async void CjVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // This null and `CjUid` check runs before the `_loading` check. `GetVipHistory` reads
            // `_fk.CjUid` only when the worker thread calls it.
            if (this._fk == null || String.IsNullOrWhiteSpace(this._fk.CjUid)) return;
            Result<List<Sh>> GetVipHistory()
            {
                 return ByHttpClient.Get<List<Sh>>($"/tenant/sh/cj/vip/{_fk.CjUid}/u/history");
            }
            if (this._loading) return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(new Func<Result<List<Sh>>>(GetVipHistory));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var history = result.Data;
                    if (history != null && history.Count > 0)
                    {
                        // VIP history opens with type 8.
                        ShGhUtil.ShowShHistoryWindow(this, 8, history);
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

        private void HandingCost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // `PayMoney` is the two-decimal string built in the constructor, converted back to
                // a number here.
                double payMoney = System.Convert.ToDouble(_pageFkInfo.PayMoney) ;
                //计算过磅数重量
                var weight = MathCalculateUtil.Round(_pageFkInfo.Sh.Weight.GetValueOrDefault() / 1000, 4);
                // `Jy` is the payment minus the handling cost, rounded to two places; 500.00 minus
                // 24.69 gives 475.31. `ZxfAsString` shows the weight times the unit fee, then the
                // stored handling cost, for example "12.345×2.00 = 24.69".
                var cost = new HandingCost
                {
                    Seller = _pageFkInfo.Sh.CarNoOrSeller,
                    Hk = payMoney,
                    Zxf = _pageFkInfo.Sh.HandingCost.GetValueOrDefault(),
                    Jy = MathCalculateUtil.Round(payMoney - _pageFkInfo.Sh.HandingCost.GetValueOrDefault(), 2),
                    ZxfAsString = weight.ToString()+"×"+MathCalculateUtil.RoundAsStringWithDecimalExactly(_pageFkInfo.Sh.HandingCostUnitFee.GetValueOrDefault(), 2) + " = " + MathCalculateUtil.RoundAsStringWithDecimalExactly(_pageFkInfo.Sh.HandingCost.GetValueOrDefault(), 2),
                };
                new HandingCostWindow(this, cost).ShowDialog();

            }
            catch (Exception exception)
            {
                // Any failure, such as a `PayMoney` that cannot be parsed, is logged and the cost
                // window does not open.
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
          
        }
    }
}
