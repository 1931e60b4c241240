/*
 * Collects weights and a description for the Sh held in _pageCzInfo and checks them. It posts them
 * to the server off the UI thread, either as a gross-only entry (DoCzGross) or a full entry
 * (DoCz). On success it may auto-print, pushes the new values to
 * ShMainWindow.Current.UpdateByCjUid, shows a message and closes. The same window can also change
 * the Vip on the record and open three history lists. The volatile flags keep a second click from
 * starting a parallel request, and each request shows LoadingWindow.Current and hides it again.
 * The window must be opened through the ShowDialog override, because DoClose expects a shade
 * window between it and the original owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.confirm.window;
using RenlaDex.sh.model;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.main.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.vip.model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenlaDex.vip.window;
using System.Net.Http;
using System.Threading.Tasks;

namespace RenlaDex.sh.window
{
    /// <summary>
    /// CzWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CzWindow
    {
        /// <summary>
        /// Single source of truth for every handler: it carries the Sh being edited plus the user's
        /// entries as strings, and becomes CzPanel's DataContext in CzWindow_OnLoaded.
        /// </summary>
        private readonly PageCzInfo _pageCzInfo;

        /// <summary>
        /// Layout unit read from application resources; window size, position and panel margins are
        /// all multiples of it.
        /// </summary>
        private readonly double _basicWidth;

        /// <summary>
        /// Shared by the three history lookups, so only one of them can be in flight at a time
        /// across all three buttons.
        /// </summary>
        private volatile bool _loading;
        /// <summary>
        /// Shared by DoCzGross and DoCz, so a gross post and a full post can never overlap; it is
        /// set before the await and cleared in finally.
        /// </summary>
        private volatile bool _onCz = false;
        /// <summary>
        /// Guards DoSelectVip the same way, independent of the other two flags.
        /// </summary>
        private volatile bool _onChangeVip = false;

        /// <summary>
        /// Created in ShowDialog and made this window's Owner; DoClose closes it after closing this
        /// window.
        /// </summary>
        private ShadeWindow _shadeWindow;

        public CzWindow(Sh sh, Window owner)
        {
            InitializeComponent();

            // Owner is assigned again below and later replaced by the shade window in ShowDialog;
            // the value given here is what the shade window inherits.
            Owner = owner;

            _pageCzInfo = new PageCzInfo
            {
                Sh = sh,
                IsOnCz = true
            };

            // The resource must exist and hold a double, otherwise this unboxing cast throws and
            // the window is never built.
            _basicWidth = (double)Application.Current.Resources["BasicWidth"];
            // Width is 28 units and height 1.5 times that; for example BasicWidth 10 gives 280 by
            // 420.
            Width = _basicWidth * 28;
            this.Height = Width * 1.5;
            this.Owner = owner;
            //计算位置
            var mainContentWidth = System.Windows.SystemParameters.PrimaryScreenWidth * 0.78;
            // Centres the window inside the right three fifths of a band that is 78% of the
            // primary screen width. Example: screen 2000 gives a band of 1560, a left part of 624
            // and a right part of 936; with Width 280, Left = 624 + (936 - 280) / 2 = 952.
            Left = (mainContentWidth * 2 / 5) + ((mainContentWidth * 3 / 5) - Width) / 2;

            // Places the window below two product-type button heights plus three layout units.
            Top = (double)Application.Current.Resources["ProductTypeButtonHeight"] * 2 + _basicWidth * 3;
        }

        //加载时初始化数据和布局
        private void CzWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // State 2 is the value DoCzGross writes to the main window after a successful gross
            // post, so a record in that state reopens with its saved gross weight and description
            // prefilled; a null gross weight shows as "0".
            if (_pageCzInfo.Sh.State == 2)
            {
                _pageCzInfo.GrossWeight = Convert.ToString(_pageCzInfo.Sh.GrossWeight ?? 0);
                _pageCzInfo.CzDesc = _pageCzInfo.Sh.CzDesc;
            }

            // Panel offsets follow the height of whichever input box has been laid out: the tare
            // box first, then WeightTextBox when the tare box has no rendered height.
            var offset = TareWeightTextBox.ActualHeight;
            if (offset <= 0)
            {
                offset = WeightTextBox.ActualHeight;
            }

            // One Thickness is shared by all four panels: 0.6 units from the left and one box
            // height plus one unit from the top.
            var marginThickness = new Thickness(_basicWidth * 0.6,
               offset + _basicWidth,
                0, 0);
            MinusWeightPanel1.Margin = marginThickness;
            MinusWeightPanel2.Margin = marginThickness;
            SjPanel1.Margin = marginThickness;
            SjPanel2.Margin = marginThickness;
            // Bound after the prefill above, so the bindings read the prefilled values when they
            // attach.
            CzPanel.DataContext = _pageCzInfo;
        }



        //毛确认对应的事件
        private void GrossConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Without an Sh there is no record to post against, so the click does nothing.
            if (_pageCzInfo.Sh == null)
            {
                return;
            }

            // Blank descriptions become null rather than an empty string, which lets the unchanged
            // check below match a record whose CzDesc is null.
            var postCz = new PostShCz
            {
                Description = string.IsNullOrWhiteSpace(_pageCzInfo.CzDesc) ? null : _pageCzInfo.CzDesc.Trim()
            };

            if (string.IsNullOrWhiteSpace(_pageCzInfo.GrossWeight))
            {
                new MessageWindow("请填写毛重！", false, false, this).ShowDialog();
                this.GrossWeightTextBox.Focus();
                return;
            }
            var grossWeight = Convert.ToDouble(_pageCzInfo.GrossWeight);
            // Rejects zero and negative weights; for example "0" or "-5" keeps the dialog open
            // with focus back in the gross box.
            if (grossWeight <= 0)
            {
                new MessageWindow("毛重不能为0！", false, false, this).ShowDialog();
                this.GrossWeightTextBox.Focus();
                return;
            }

            //说明没有修改,直接关闭
            if (postCz.Description == _pageCzInfo.Sh.CzDesc && grossWeight == _pageCzInfo.Sh.GrossWeight)
            {
                DoClose();
                return;
            }

            // The gross endpoint takes the record key in Uid, whereas ConfirmButton_OnClick sends
            // the same Sh.CjUid in CjUid.
            postCz.Uid = _pageCzInfo.Sh.CjUid;
            postCz.GrossWeight = grossWeight;
            DoCzGross(postCz);
        }

        //确认对应的事件
        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_pageCzInfo.Sh == null)
            {
                return;
            }
            var postCz = new PostShCz
            {
                Description = string.IsNullOrWhiteSpace(_pageCzInfo.CzDesc) ? null : _pageCzInfo.CzDesc.Trim()
            };

            // The record's CzMode picks the form. Tare mode needs a gross and a tare weight, and
            // the tare must be strictly smaller (gross 100 with tare 100 is refused, tare 20 is
            // accepted). Any other mode needs a single positive Weight.
            if (_pageCzInfo.Sh.CzMode == CzModeEnum.TareMode.Mode)
            {
                if (string.IsNullOrWhiteSpace(_pageCzInfo.GrossWeight))
                {
                    new MessageWindow("请填写毛重！", false, false, this).ShowDialog();
                    this.GrossWeightTextBox.Focus();
                    return;
                }

                var grossWeight = Convert.ToDouble(_pageCzInfo.GrossWeight);
                if (grossWeight <= 0)
                {
                    new MessageWindow("毛重不能为0！", false, false, this).ShowDialog();
                    this.GrossWeightTextBox.Focus();
                    return;
                }

                if (string.IsNullOrWhiteSpace(_pageCzInfo.TareWeight))
                {
                    new MessageWindow("请填写皮重！", false, false, this).ShowDialog();
                    this.TareWeightTextBox.Focus();
                    return;
                }

                var tareWeight = Convert.ToDouble(_pageCzInfo.TareWeight);
                if (tareWeight >= grossWeight)
                {
                    new MessageWindow("皮重不能大于等于毛重！", false, false, this).ShowDialog();
                    this.TareWeightTextBox.Focus();
                    return;
                }

                postCz.GrossWeight = grossWeight;
                postCz.TareWeight = tareWeight;
                postCz.CjUid = _pageCzInfo.Sh.CjUid;
                // Money is optional: blank is sent as null, otherwise the parsed number.
                postCz.Money = string.IsNullOrWhiteSpace(_pageCzInfo.Money) ? (double?) null : Convert.ToDouble(_pageCzInfo.Money);
                if (!string.IsNullOrWhiteSpace(_pageCzInfo.HandingUnitFee))
                {
                    // A fee that fails to parse is dropped silently and HandingCostUnitFee is left
                    // unset, so the post still goes ahead.
                    try
                    {
                        postCz.HandingCostUnitFee = Convert.ToDouble(_pageCzInfo.HandingUnitFee);
                    }
                    catch (Exception ex)
                    {

                    }
                }

                DoCz(postCz);
            }
            else
            {
                // Non-tare modes send only Weight; GrossWeight and TareWeight stay unset on the
                // payload.
                if (string.IsNullOrWhiteSpace(_pageCzInfo.Weight))
                {
                    new MessageWindow("请填写数量！", false, false, this).ShowDialog();
                    this.WeightTextBox.Focus();
                    return;
                }

                var weight = Convert.ToDouble(_pageCzInfo.Weight);
                if (weight <= 0)
                {
                    new MessageWindow("数量不能为0！", false, false, this).ShowDialog();
                    this.WeightTextBox.Focus();
                    return;
                }

                postCz.Weight = weight;
                postCz.CjUid = _pageCzInfo.Sh.CjUid;
                postCz.Money = string.IsNullOrWhiteSpace(_pageCzInfo.Money) ? (double?) null : Convert.ToDouble(_pageCzInfo.Money);
                if (!string.IsNullOrWhiteSpace(_pageCzInfo.HandingUnitFee))
                {
                    try
                    {
                        postCz.HandingCostUnitFee = Convert.ToDouble(_pageCzInfo.HandingUnitFee);
                    }
                    catch (Exception ex)
                    {

                    }
                }

                DoCz(postCz);
            }
        }

        private async void DoCzGross(PostShCz postCz)
        {
            // Re-entry guard: a second confirm while a post is running returns at once and leaves
            // the first request untouched.
            if (_onCz)
            {
                return;
            }

            _onCz = true;
            var isClose = false;
            try
            {
                // The HTTP call runs on a pool thread through Task.Run; the await resumes on the
                // UI thread, which is why the window and dialogs can be touched afterwards.
                LoadingWindow.Current.Show(this);

                Func<Result<Sh>> function = () => ByHttpClient.Post<Sh>("/tenant/sh/cz/gross",
                    postCz, null, true);
                var result = await Task.Run(function);
                // Hidden before any message dialog so the spinner does not sit over it; finally
                // hides it again for the exception path.
                LoadingWindow.Current.Hide();

                // "1" is the only code treated as success; anything else goes to the error branch.
                if (result.Code == "1")
                {
                    //打印，打印员买家为空的情况
                    try
                    {
                        // The printout is assembled from the locally held record plus the posted
                        // gross weight and description. Only CreatedTime comes from the server,
                        // and only when the response carries data. A print failure is logged and
                        // does not stop the updates below.
                        var printSh = new Sh();
                        if (PrintConfig.IsDoAutoPrint("print_mz"))
                        {
                            //使用现有的数据进行打印
                            printSh.ProductName = _pageCzInfo.Sh.ProductName;
                            printSh.VipName = _pageCzInfo.Sh.VipName;
                            printSh.CarNo = _pageCzInfo.Sh.CarNo;
                            printSh.Seller = _pageCzInfo.Sh.Seller;
                            printSh.Price = _pageCzInfo.Sh.Price;
                            printSh.WeightMinusRatio = _pageCzInfo.Sh.WeightMinusRatio;
                            printSh.CzMode = _pageCzInfo.Sh.CzMode;
                            printSh.CjDesc = _pageCzInfo.Sh.CjDesc;
                            printSh.CreatedTime = result.Data != null ? result.Data.CreatedTime : _pageCzInfo.Sh.CreatedTime;
                            printSh.CjPx = _pageCzInfo.Sh.CjPx;
                            printSh.VipPx = _pageCzInfo.Sh.VipPx;//买方
                            printSh.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            printSh.GrossWeight = postCz.GrossWeight;
                            printSh.CzDesc = postCz.Description;
                            printSh.PrintState = (int)SHPrintState.EnumState.cz; //称重打印 


                            //打印称重成功的采集单
                            PrintUtils.PrintSh(printSh, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }

                    //修改采集信息对应的值
                    ShMainWindow.Current.UpdateByCjUid(new Sh
                    {
                        CjUid = _pageCzInfo.Sh.CjUid,
                        State = 2,
                        GrossWeight = postCz.GrossWeight
                    });

                    new MessageWindow("称重成功！", false, false, this, MessageType.Success).ShowDialog();
                    // Closing is deferred to finally so the loading window is hidden and _onCz is
                    // cleared first.
                    isClose = true;
                }
                else
                {
                    // For sync errors the window closes after the message unless the code is
                    // "sync.000002", in which case the user stays on the form.
                    if (ByHttpClient.IsSyncError(result))
                    {
                        if (result.Code != "sync.000002")
                        {
                            isClose = true;
                        }

                        // When the server reports the record's current state, that state and any
                        // batchCode are pushed to the main list before the message is shown.
                        if (result.Others != null && result.Others.ContainsKey("state"))
                        {
                            //自动修改
                            var stateObj = result.Others["state"];
                            // A batchCode value that is not a string becomes null through the
                            // as-cast.
                            var batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;
                            try
                            {
                                if (stateObj != null)
                                {
                                    // Going through Convert.ToString accepts a state sent either
                                    // as a number or as a numeric string, e.g. 3 or "3" both give
                                    // 3.
                                    var state = Convert.ToInt32(Convert.ToString(stateObj));
                                    ShMainWindow.Current.UpdateByCjUid(new Sh
                                    {
                                        CjUid = _pageCzInfo.Sh.CjUid,
                                        State = state,
                                        BatchCode = batchCode
                                    });
                                }

                                // The code is replaced only after the state was parsed and
                                // applied; if parsing throws, the catch logs it and
                                // HandleErrorMessage receives the original code.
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
            }
            catch (Exception e)
            {
                // Errors here are only logged. isClose keeps whatever value it had reached, so the
                // window closes only if the failure came after success was confirmed.
                App.log.Error(e.Source);
                App.log.Error(e.Message);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                if (isClose)
                {
                    DoClose();
                }
                // Cleared last so no new post can start while the close is still in progress.
                _onCz = false;
            }
        }

        /// <summary>
        /// Same flow and error handling as DoCzGross, but against the full endpoint, with different
        /// print content and a different state pushed to the main list.
        /// </summary>
        private async void DoCz(PostShCz postCz)
        {
            if (_onCz)
            {
                return;
            }

            _onCz = true;
            var isClose = false;
            try
            {
                LoadingWindow.Current.Show(this);

                Func<Result<Sh>> function = () => ByHttpClient.Post<Sh>("/tenant/sh/cz",
                    postCz, null, true);
                var result = await Task.Run(function);
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    // Unlike DoCzGross, the printout starts from the server's returned record, so
                    // printing is skipped when the response has no data.
                    var respSh = result.Data;
                    //打印
                    try
                    {
                        //组装称重单的基础信息
                        if (PrintConfig.IsDoAutoPrint("print_cz") && respSh != null)
                        {
                            respSh.ProductName = _pageCzInfo.Sh.ProductName;
                            respSh.CjPx = _pageCzInfo.Sh.CjPx;
                            respSh.VipName = _pageCzInfo.Sh.VipName;
                            respSh.CarNo = _pageCzInfo.Sh.CarNo;
                            respSh.Seller = _pageCzInfo.Sh.Seller;
                            respSh.Price = _pageCzInfo.Sh.Price;
                            respSh.WeightMinusRatio = _pageCzInfo.Sh.WeightMinusRatio;
                            respSh.CjDesc = _pageCzInfo.Sh.CjDesc;
                            respSh.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            respSh.GrossWeight = postCz.GrossWeight;
                            respSh.TareWeight = postCz.TareWeight;
                            respSh.Weight = postCz.Weight;
                            // A blank deduction prints as 0.
                            respSh.MinusWeight = string.IsNullOrWhiteSpace(_pageCzInfo.MinusWeight) ?
                                0 : Convert.ToDouble(_pageCzInfo.MinusWeight);
                            respSh.NetWeight = Convert.ToDouble(_pageCzInfo.NetWeight);
                            respSh.Money = postCz.Money;
                            respSh.CzDesc = postCz.Description;
                            respSh.VipPx = _pageCzInfo.Sh.VipPx; //买方
                            respSh.PrintState = (int)SHPrintState.EnumState.sz; //销售打印  

                            //打印采集单对应的销售信息
                            PrintUtils.PrintSh(respSh, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }
                    //修改采集信息对应的值
                    ShMainWindow.Current.UpdateByCjUid(new Sh
                    {
                        CjUid = _pageCzInfo.Sh.CjUid,
                        State = ShStateEnum.WeighedState, //修改为销售状态
                        Money = postCz.Money
                    });

                    new MessageWindow("称重成功！", false, false, this, MessageType.Success).ShowDialog();
                    isClose = true;
                }
                else
                {
                    // Sync-error handling matches DoCzGross: close unless "sync.000002", apply any
                    // reported state and batchCode, and swap the code only when that succeeds.
                    if (ByHttpClient.IsSyncError(result))
                    {
                        if (result.Code != "sync.000002")
                        {
                            isClose = true;
                        }

                        if (result.Others != null && result.Others.ContainsKey("state"))
                        {
                            //自动修改
                            var stateObj = result.Others["state"];
                            var batchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;
                            try
                            {
                                if (stateObj != null)
                                {
                                    var state = Convert.ToInt32(Convert.ToString(stateObj));
                                    ShMainWindow.Current.UpdateByCjUid(new Sh
                                    {
                                        CjUid = _pageCzInfo.Sh.CjUid,
                                        State = state,
                                        BatchCode = batchCode
                                    });
                                }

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
            }
            catch (Exception e)
            {
                App.log.Error(e.Source);
                App.log.Error(e.Message);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                if (isClose)
                {
                    DoClose();
                }
                _onCz = false;
            }
        }

        //弹框选择买家
        private void VipName_OnClick(object sender, RoutedEventArgs e)
        {
            // The popup is given DoSelectVip as its callback; ShowDialog blocks until the popup
            // closes.
            var vipListPopupWindow = new VipListPopupWindow(this)
            {
                DoSelectVip = DoSelectVip
            };
            vipListPopupWindow.ShowDialog();
        }

        //买方选择之后的回调
        private async void DoSelectVip(Vip vip)
        {
            // Both the record and the chosen Vip are required; a cancelled selection arriving as
            // null does nothing.
            if (_pageCzInfo.Sh == null || vip == null)
            {
                return;
            }

            if (_onChangeVip)
            {
                return;
            }

            _onChangeVip = true;
            try
            {

                //说明选择的是同一个，直接返回
                if (vip.Id == _pageCzInfo.Sh.VipId)
                {
                    return;
                }


                LoadingWindow.Current.Show(this);


                // The PATCH identifies the record by Uid set to Sh.CjUid and sends only the new
                // VipId.
                Func<Result<Sh>> function = () => ByHttpClient.Patch<Sh>("/tenant/sh/cj/vip", new Sh
                {
                    Uid = _pageCzInfo.Sh.CjUid,
                    VipId = vip.Id
                }, null, true);
                var result = await Task.Run(function);
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var data = result.Data;
                    // The local record and the main list are updated only when the response
                    // carries VipModifiedTime, yet any "1" response still shows the success
                    // message.
                    if (data != null && data.VipModifiedTime != null)
                    {
                        _pageCzInfo.Sh.VipId = vip.Id;
                        _pageCzInfo.Sh.VipCode = vip.VipCode;
                        _pageCzInfo.Sh.VipName = vip.VipName;
                        _pageCzInfo.Sh.VipModifiedTime = data.VipModifiedTime;
                        _pageCzInfo.Sh.VipPx = data.VipPx;

                        //修改采集信息对应的值
                        ShMainWindow.Current.UpdateByCjUid(new Sh
                        {
                            CjUid = _pageCzInfo.Sh.CjUid,
                            VipId = vip.Id,
                            VipName = vip.VipName,
                            VipCode = vip.VipCode,
                            State = _pageCzInfo.Sh.State,
                            VipPx = data.VipPx
                        });
                    }
                    new MessageWindow("买方修改成功！", false, false, this).ShowDialog();
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onChangeVip = false;
            }
        }


        //买方修改的历史记录
        private async void CjVipHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Only null is checked here, whereas the two other history buttons also reject blank
            // CjUid values.
            if (_pageCzInfo.Sh == null || _pageCzInfo.Sh.CjUid == null)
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


                Func<Result<List<Sh>>> function = () => ByHttpClient.Get<List<Sh>>("/tenant/sh/cj/vip/" +
                    _pageCzInfo.Sh.CjUid + "/u/history",
                    null, true);
                var result = await Task.Run(function);
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var data = result.Data;
                    // An empty or missing list opens no window and shows no message.
                    if (data == null || data.Count <= 0)
                    {
                        return;
                    }

                    // Each history request passes its own number (8, 1 or 4) to
                    // ShGhUtil.ShowShHistoryWindow along with the list.
                    ShGhUtil.ShowShHistoryWindow(this, 8, data);

                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }
        //毛重的历史记录
        private void GwHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The lookup only starts for a record with a non-blank CjUid; otherwise the click does
            // nothing.
            if (_pageCzInfo.Sh != null && !string.IsNullOrWhiteSpace(_pageCzInfo.Sh.CjUid))
            {
                LoadAndRenderGwHistory(_pageCzInfo.Sh.CjUid);
            }
        }

        //采集的历史记录
        private void CjHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_pageCzInfo.Sh != null && !string.IsNullOrWhiteSpace(_pageCzInfo.Sh.CjUid))
            {
                LoadAndRenderCjHistory(_pageCzInfo.Sh.CjUid);
            }
        }

        /// <summary>
        /// Shares _loading with the other history requests, so clicking any history button while
        /// one is loading is ignored.
        /// </summary>
        private async void LoadAndRenderCjHistory(string cjUid)
        {
            if (_loading)
            {
                return;
            }

            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);


                // The record key is concatenated into the URL path unencoded.
                Func<Result<List<Sh>>> function = () => ByHttpClient.Get<List<Sh>>("/tenant/sh/cj/" + cjUid + "/u/history",
                    null, true);
                var result = await Task.Run(function);
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var data = result.Data;
                    if (data == null || data.Count <= 0)
                    {
                        return;
                    }

                    ShGhUtil.ShowShHistoryWindow(this, 1, data);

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
        /// Same flow as LoadAndRenderCjHistory but against the gw history path, and it passes 4 to
        /// the history window.
        /// </summary>
        private async void LoadAndRenderGwHistory(string cjUid)
        {
            if (_loading)
            {
                return;
            }

            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);

                Func<Result<List<Sh>>> function = () => ByHttpClient.Get<List<Sh>>("/tenant/sh/gw/" + cjUid + "/u/history",
                    null, true);
                var result = await Task.Run(function);
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var data = result.Data;
                    if (data == null || data.Count <= 0)
                    {
                        return;
                    }

                    ShGhUtil.ShowShHistoryWindow(this, 4, data);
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

        //支持按左键拖动移动
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the primary mouse button is held down.
            DragMove();
        }


        //键盘事件--回车换行（最后一个文本框执行确认）
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // A sender that is not a TextBox makes the cast throw; the catch only logs it.
            try
            {
                var textbox = (TextBox)sender;
                // Key.Return and Key.Enter are the same key, so this reacts to Enter; marking the
                // event handled keeps the box from processing the keystroke.
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    e.Handled = true;
                    // Enter cycles focus within each form: gross, tare, description and back to
                    // gross in tare mode; quantity, description and back in the other. Boxes not
                    // named here only get the event marked handled.
                    switch (textbox.Name)
                    {
                        case "GrossWeightTextBox":
                            this.TareWeightTextBox.Focus();
                            break;
                        case "TareWeightTextBox":
                            this.DescriptionTextBox.Focus();
                            this.DescriptionTextBox.SelectAll();
                            break;
                        case "DescriptionTextBox":
                            this.GrossWeightTextBox.Focus();
                            break;
                        case "WeightTextBox":
                            this.DescriptionTextBox1.Focus();
                            this.DescriptionTextBox1.SelectAll();
                            break;
                        case "DescriptionTextBox1":
                            this.WeightTextBox.Focus();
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

        //文本框中不允许换行，会执行确认事件，这样可以禁止其换行
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        //文本框中不允许换行，会执行确认事件，这样可以禁止其换行
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute is left at its default false while the event is marked handled, so the
            // bound command reports it cannot run and Executed above is never reached through it.
            e.Handled = true;
        }

        /// <summary>
        /// "new" hides Window.ShowDialog, so the shade only appears when the call goes through a
        /// CzWindow-typed reference.
        /// </summary>
        public new void ShowDialog()
        {
            // The shade takes the original owner and then becomes this window's owner, giving the
            // chain window, shade, original owner that DoClose relies on.
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.Show();

            Owner = _shadeWindow;
            base.ShowDialog();
        }
        //让窗口关闭
        private void DoClose()
        {
            // Clearing DataContext first detaches the window's bindings before it closes.
            this.DataContext = null;
            // Activates the original owner so focus returns there rather than to the shade, then
            // closes this window and finally the shade.
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }
    }
}
