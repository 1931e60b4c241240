/*
 * Shows one payment record in a dialog and lets the user void it, print it, or open three kinds of
 * history list for it. The constructor builds a PageFkInfo view model from the record. ShowDialog
 * places a shade window between the opener and this dialog. Voiding takes this path:
 * ZFButton_OnClick checks state and permissions, then asks for confirmation, then DoZf sends an
 * HTTP DELETE. On success DoZf updates the list window and the main window, then closes. The three
 * history buttons share the _loading flag, so only one history request runs at a time.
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
using RenlaDex.common.utils;
using RenlaDex.result;

namespace RenlaDex.gh.window
{
    /// <summary>
    /// FkOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FkOrderWindow
    {
        /// <summary>
        /// Receives the removed record after a void; null when opened from a row of the main window.
        /// </summary>
        private readonly FkOrderListWindow _fkOrderListWindow;
        /// <summary>
        /// The record being shown; DoZf can overwrite its State with a value returned by the
        /// server, so later checks in this window see the newer state.
        /// </summary>
        private readonly model.Gh _fk;

        private readonly bool _isHs; //是否核算

        /// <summary>
        /// Created in ShowDialog and used as this window's Owner; DoClose closes it together with
        /// this window.
        /// </summary>
        private main.window.ShadeWindow _shadeWindow;
        /// <summary>
        /// Shared by LoadAndRenderHistory and KdVipHistoryButton_OnClick: a second click while a
        /// request is running is ignored.
        /// </summary>
        private volatile bool _loading;

        /// <summary>
        /// Keeps DoZf from running twice at once, for example if the confirmation submits again
        /// before the first request returns.
        /// </summary>
        private volatile bool _onFk = false;

        public FkOrderWindow(model.Gh fk, FkOrderListWindow fkOrderListWindow)
        {
            InitializeComponent();
            // Size follows the BasicWidth resource; with BasicWidth 20 the window is 600 wide and
            // 840 tall.
            double basicWidth = ((double)Application.Current.Resources[@"BasicWidth"]);
            this.Width = basicWidth * 30;
            this.Height = this.Width * 1.4;

            this._fkOrderListWindow = fkOrderListWindow;

            this._fk = fk;

            // A null PayMoney is shown as 0, rounded to two decimals; IsZf tells the view whether
            // the record is already voided.
            var pageModel = new model.PageFkInfo
            {
                Gh = fk,
                PayModes = fk.PayModes,
                PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(fk.PayMoney.GetValueOrDefault(), 2),
                Description = fk.Description,
                EmployeeCode = fk.EmployeeCode,
                IsZf = fk.State == model.GhStateEnum.RejectedState,
            };

            // _isHs is set from the record's state or from a non-blank BatchCode; it is computed
            // once and not refreshed when DoZf changes the state.
            if (this._fk.State == model.GhStateEnum.HsState || !String.IsNullOrWhiteSpace(this._fk.BatchCode))
            {
                this._isHs = true;
            }

            this.DataContext = pageModel;
        }


        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.DoClose();
        }

        private void ZFButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (this._fk.State == model.GhStateEnum.RejectedState)
            {
                new confirm.window.MessageWindow("作废单不能再次作废！", false, false, this, confirm.window.MessageType.Info)
                    .ShowDialog();
                return;
            }

            // Both the Fk and Zf permissions are needed; if Fk fails, Zf is not checked.
            if (!PermissionEnum.Check(PermissionEnum.Fk, this, true) || !PermissionEnum.Check(PermissionEnum.Zf, this, true)) return;

            // When CanFkZf refuses, state 5 gets its own message and any other refused state a
            // plain refusal; either way the confirmation is not opened.
            if (!gh.model.GhStateEnum.CanFkZf(this._fk.State.GetValueOrDefault()))
            {
                if (this._fk.State == model.GhStateEnum.HsState)
                {
                    new confirm.window.MessageWindow("该单据已核算！", false, false, this, confirm.window.MessageType.Info)
                        .ShowDialog();
                    return;
                }
                new confirm.window.MessageWindow("该单据不能作废！", false, false, this, confirm.window.MessageType.Info)
                    .ShowDialog();
                return;
            }

            // The void request is sent only from SubmitButtonClick, and the entered description
            // goes through to DoZf.
            var checkWindow = new confirm.window.ConfirmWithDescriptionWindow("确定作废付款单吗？", this);
            checkWindow.SubmitButtonClick += desc =>
            {
                this.DoZf(desc);
            };

            checkWindow.ShowDialog();
        }

        private async void DoZf(string desc)
        {
            // In the finally block this flag decides whether the other windows are updated and
            // this dialog closes.
            var success = false;
            if (this._onFk) return;
            this._onFk = true;
            try
            {
                // A blank description is sent as null, not as whitespace.
                var postGhFk = new model.PostGhFk
                {
                    Id = this._fk.Id,
                    Description = string.IsNullOrWhiteSpace(desc) ? null : desc
                };

                confirm.window.LoadingWindow.Current.Show(this);

                // The request runs on the thread pool so the UI stays responsive; the await
                // resumes on the UI thread before any window is shown.
                var result = await Task.Run(() => ByHttpClient.Delete<gh.model.Gh>(@"/tenant/gh/fk", postGhFk));

                confirm.window.LoadingWindow.Current.Hide();

                if (result.Code == @"1")
                {
                    success = true;
                    new confirm.window.MessageWindow("作废成功！", false, false, this, confirm.window.MessageType.Success)
                        .ShowDialog();
                }
                else if (ByHttpClient.IsSyncError(result))
                {
                    // On a sync error the server may report the record's current state. If that
                    // state is already voided, the void is treated as a success. Otherwise the
                    // local record takes the reported state. If parsing fails, the error is logged
                    // and the result is handled unchanged.
                    if (result.Others != null && result.Others.ContainsKey(@"state"))
                    {
                        var state = result.Others[@"state"];
                        try
                        {
                            var stateValue = Convert.ToInt32(Convert.ToString(state));
                            if (stateValue == model.GhStateEnum.RejectedState)
                            {
                                success = true;
                            }
                            else
                            {
                                this._fk.State = stateValue;
                            }

                            // The Code is replaced before HandleErrorMessage runs, so the message
                            // shown is the one for the rewritten code.
                            result.Code = @"sync.9999999";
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
            catch (Exception error)
            {
                // Any exception is logged and success stays false, so the dialog stays open and
                // the user can try again.
                App.log.Error(error.Source);
                App.log.Error(error.Message);
            }
            finally
            {
                // A second Hide covers the case where an exception was thrown before the first
                // Hide ran.
                confirm.window.LoadingWindow.Current.Hide();

                if (success)
                {
                    // The list window is null when this dialog was opened from the main window, so
                    // only the main window is told.
                    this._fkOrderListWindow?.RemoveAndReload(this._fk);
                    // 付款作废后回到待付款
                    GhMainWindow.Current?.UpdateByKdUid(new model.Gh { KdUid = this._fk.KdUid, State = model.GhStateEnum.WeighedState });

                    this.DoClose();
                }

                // The flag is cleared even after a failure; otherwise the void button would stop
                // working for this dialog.
                this._onFk = false;
            }
        }


        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            //已经作废的不能打印
            if (this._fk == null || this._fk.State == model.GhStateEnum.RejectedState) return;

            if (!print.utils.GhPrintUtils.CanPrint(this))
            {
                return;
            }

            //已付款
            this._fk.PrintState = model.PrintStateConstants.PrintStateFk;
            //付款描述
            this._fk.FkDesc = this._fk.Description;
            print.utils.GhPrintUtils.PrintGh(this._fk, false);
        }


        public new void ShowDialog()
        {
            // A shade window owned by the list (or the main window when opened from a row there) is
            // put in between and becomes this window's owner, so DoClose must also close that owner.
            this._shadeWindow =
                new main.window.ShadeWindow()
                {
                    Owner = (Window)_fkOrderListWindow ?? GhMainWindow.Current
                };
            this._shadeWindow.Show();

            this.Owner = this._shadeWindow;
            // Blocks until this dialog closes; the shade window stays shown behind it until then.
            base.ShowDialog();
        }

        private void DoClose()
        {
            // Clearing DataContext first detaches the bindings before the window goes away.
            this.DataContext = null;

            // The opener is activated before the windows close, so focus returns to it and not to
            // another application.
            Owner.Owner?.Activate();
            Close();
            // Closes the shade window created in ShowDialog, which is this dialog's Owner.
            Owner.Close();
        }

        private async void LoadAndRenderHistory(string uid, gh.model.GhStateEnum stateEnum)
        {
            if (this._loading) return;
            this._loading = true;
            try
            {
                // The default is the Kd history URL with order type 5. Weighted switches to the Cz
                // URL, with 6 for gross and 7 otherwise. For example, KdHistoryButton passes
                // WaitWeigh and gets the Kd URL with type 5.
                var url = @"/tenant/gh/kd/" + uid + @"/u/history";
                var orderType = 5;
                if (stateEnum == gh.model.GhStateEnum.Weighted)
                {
                    url = @"/tenant/gh/cz/" + uid + @"/u/history";
                    if (this._fk.IsGross)
                    {
                        orderType = 6;
                    }
                    else
                    {
                        orderType = 7;
                    }
                }
                confirm.window.LoadingWindow.Current.Show(this);

                var result = await Task.Run(() => ByHttpClient.Get<List<gh.model.Gh>>(url));

                confirm.window.LoadingWindow.Current.Hide();

                if (result.Code == @"1")
                {
                    System.Collections.Generic.List<model.Gh> ghList = result.Data;
                    // An empty or null list opens nothing and shows no message.
                    if (ghList != null && ghList.Count > 0)
                    {
                        ShGhUtil.ShowGhHistoryWindow(this, orderType, ghList);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                confirm.window.LoadingWindow.Current.Hide();

                this._loading = false;
            }
        }

        private void CzHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the record has no CzUid.
            if (this._fk != null && !string.IsNullOrWhiteSpace(this._fk.CzUid))
            {
                LoadAndRenderHistory(this._fk.CzUid, gh.model.GhStateEnum.Weighted);
            }
        }

        private void KdHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (this._fk != null && !string.IsNullOrWhiteSpace(this._fk.KdUid))
            {
                LoadAndRenderHistory(this._fk.KdUid, gh.model.GhStateEnum.WaitWeigh);
            }
        }


        private async void KdVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            Func<Result<List<gh.model.Gh>>> postCall = null;

            // Returns before _loading is set, so a missing KdUid never blocks later history loads.
            if (this._fk == null || string.IsNullOrWhiteSpace(this._fk.KdUid)) return;

            if (this._loading) return;
            this._loading = true;
            try
            {
                postCall = () =>
                    ByHttpClient.Get<List<gh.model.Gh>>(@"/tenant/gh/kd/vip/" + this._fk.KdUid + @"/u/history");

                confirm.window.LoadingWindow.Current.Show(this);

                var result = await Task.Run(postCall);

                confirm.window.LoadingWindow.Current.Hide();

                if (result.Code == @"1")
                {
                    System.Collections.Generic.List<gh.model.Gh> ghList = result.Data;
                    if (ghList != null && ghList.Count > 0)
                    {
                        // Uses a fixed order type, unlike LoadAndRenderHistory, which picks one by
                        // state.
                        ShGhUtil.ShowGhHistoryWindow(this, 8, ghList);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                confirm.window.LoadingWindow.Current.Hide();

                this._loading = false;
            }
        }
    }
}
