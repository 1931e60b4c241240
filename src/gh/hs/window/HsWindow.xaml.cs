/*
 * Shows the tenant's accounting records page by page and runs the close-out for one customer at a
 * time. Picking a customer loads their paid records that have no batch code, plus open expenses,
 * into _dhsList and the summary model, with one product row per record at the same index. The
 * selection window gets _dhsList and marks records Selected; CalculateHs then builds the request
 * with BuildPostHs, posts it, prints, pushes the new state to the main window and reloads. Two
 * volatile flags keep a second reload, or a second load or submission, from starting while one is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.gh.hs.model;
using RenlaDex.gh.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.system.model;
using RenlaDex.sz.model;
using RenlaDex.tenant.model;
using RenlaDex.vip.model;
using RenlaDex.vip.window;

namespace RenlaDex.gh.hs.window
{
    /// <summary>
    /// 核算：选择客户的待核算单据结束核算，以及核算单列表
    /// </summary>
    public partial class HsWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        /// <summary>
        /// Rows of the list view; RemoveAndReload drops an entry by Id before the server reload
        /// refills it.
        /// </summary>
        private readonly ObservableCollection<GhHs> _observedHss = new ObservableCollection<GhHs>();

        /// <summary>
        /// 核算单列表的合计
        /// </summary>
        private readonly GhHsPageInfo _pageInfo = new GhHsPageInfo();

        /// <summary>
        /// 结束核算的数据
        /// </summary>
        private readonly HsSummaryModel _hsSummaryModel = new HsSummaryModel();

        /// <summary>
        /// Set while Reload is awaiting; a Reload call during that time is dropped, not queued.
        /// </summary>
        private volatile bool _loading;

        /// <summary>
        /// Shared by SelectVip and CalculateHs, so loading a customer and submitting cannot
        /// overlap; the later call simply returns.
        /// </summary>
        private volatile bool _onHs;

        /// <summary>
        /// 客户的待核算单据，与 ObservedHsProducts 一一对应；Selected 为核算选择窗口中选中
        /// </summary>
        private List<Gh> _dhsList = new List<Gh>();

        public HsWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            HsListView.ItemsSource = _observedHss;
            PageInfoPanel.DataContext = _pageInfo;
            HsPanel.DataContext = _hsSummaryModel;
            // The item controls bind to the summary's own collections, so rows appear as SelectVip
            // adds products and expenses.
            ProductsItemsControl.ItemsSource = _hsSummaryModel.ObservedHsProducts;
            SzsItemsControl.ItemsSource = _hsSummaryModel.ObservedVipSzs;
            // 沿用上次的核算方式
            _hsSummaryModel.HsMode = SystemParam.Get("gh_hs_mode") == "2" ? 2 : 1;
            HsMode1RadioButton.IsChecked = _hsSummaryModel.HsMode == 1;
            HsMode2RadioButton.IsChecked = _hsSummaryModel.HsMode == 2;
        }

        private void HsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 移除核算单并重新加载
        /// </summary>
        public void RemoveAndReload(GhHs hs)
        {
            // Removing locally first takes the row off the list at once; a null record skips this
            // and only refreshes.
            if (hs != null) RequestUtils.Remove(_observedHss, observed => observed.Id == hs.Id);
            // 作废核算后单据回到待核算
            GhMainWindow.Current?.RefreshDczs();

            Reload();
        }

        /// <summary>
        /// 加载第一页核算单
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            // Always requests page 1 with PageSize rows; FillPageInfo receives the result to read
            // the list totals.
            await RequestUtils.LoadFirstPage(this, "/tenant/gh/hs?pageNum=1&pageSize=" + PageSize, _observedHss, FillPageInfo);
            _loading = false;
        }

        /// <summary>
        /// 从分页结果的 others 取条数和合计
        /// </summary>
        private void FillPageInfo(Result<List<GhHs>> result)
        {
            // Cleared first so that when Others is null or a key is absent, totals from the
            // previous load are not shown.
            _pageInfo.Reset();
            if (result.Others == null) return;
            object value;
            // Each total is read by its own key and converted with Convert, so any numeric type
            // the deserializer produced is accepted.
            if (result.Others.TryGetValue("count", out value)) _pageInfo.Count = Convert.ToInt32(value);
            if (result.Others.TryGetValue("totalGhMoney", out value)) _pageInfo.TotalGhMoney = Convert.ToDouble(value);
            if (result.Others.TryGetValue("totalSzMoney", out value)) _pageInfo.TotalSzMoney = Convert.ToDouble(value);
            if (result.Others.TryGetValue("totalDsMoney", out value)) _pageInfo.TotalDsMoney = Convert.ToDouble(value);
            if (result.Others.TryGetValue("totalHsMoney", out value)) _pageInfo.TotalHsMoney = Convert.ToDouble(value);
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void HsListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var hs = HsListView.SelectedItem as GhHs;
            if (hs == null) return;
            new HsOrderWindow(hs, this).ShowDialog();
        }

        private void HsHelp_Click(object sender, RoutedEventArgs e)
        {
            new HsHelpWindow(this).Show();
        }

        private void HsMode_Click(object sender, RoutedEventArgs e)
        {
            // Only the stored mode changes here; the totals are recomputed on the next DsFee edit
            // and by BuildPostHs at submit time.
            _hsSummaryModel.HsMode = HsMode2RadioButton.IsChecked == true ? 2 : 1;
        }

        /// <summary>
        /// 选择客户
        /// </summary>
        private void SelectVip_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.GhHs, this)) return;
            // SelectVip is handed to the popup as its DoSelectVip callback.
            new VipListPopupWindow(this) { DoSelectVip = SelectVip }.ShowDialog();
        }

        /// <summary>
        /// 加载客户已付款未核算的单据和未核算的支出
        /// </summary>
        public async void SelectVip(Vip vip)
        {
            // A null customer, or a load or submission already running, is ignored.
            if (vip == null || _onHs) return;
            _onHs = true;
            try
            {
                _hsSummaryModel.Reset();
                _hsSummaryModel.Vip = vip;
                _hsSummaryModel.ShowSelectVip = false;
                _hsSummaryModel.ShowExistNotPay = vip.TotalNotPayMoney.GetValueOrDefault() > 0;
                // A new list instance rather than clearing, so a list passed to an earlier
                // selection window is not changed under it.
                _dhsList = new List<Gh>();

                LoadingWindow.Current.Show(this);
                // Only page 1 is requested, so at most PageSize paid records are offered for one
                // close-out.
                var ghResult = await Task.Run(() => ByHttpClient.Get<List<Gh>>("/tenant/gh/cz?state=" + GhStateEnum.PaidState + "&vipId=" + vip.Id + "&pageNum=1&pageSize=" + PageSize));
                // Expenses are fetched only when the records call succeeded; szResult is null only
                // in that failed case, which returns before szResult is read.
                var szResult = ghResult.Code == "1"
                    ? await Task.Run(() => ByHttpClient.Get<List<SzOrder>>("/tenant/sz?state=1&vipId=" + vip.Id + "&pageNum=1&pageSize=" + PageSize))
                    : null;
                // Hidden before any error message; the finally block hides it again for the
                // exception path.
                LoadingWindow.Current.Hide();

                if (ghResult.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(ghResult, this);
                    return;
                }
                if (szResult.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(szResult, this);
                    return;
                }

                double weight = 0, money = 0, szMoney = 0;
                foreach (var gh in ghResult.Data ?? new List<Gh>())
                {
                    // A non-blank batch code means the record is already accounted, so it is
                    // skipped and never reaches _dhsList.
                    if (!string.IsNullOrWhiteSpace(gh.BatchCode)) continue;
                    // The record and its product row are appended in the same iteration, keeping
                    // index i of _dhsList and ObservedHsProducts on the same record, which
                    // BuildPostHs depends on.
                    _dhsList.Add(gh);
                    var product = new GhHsProduct
                    {
                        ProductName = gh.ProductName,
                        Price = gh.Price ?? 0,
                        Weight = gh.Weight ?? 0,
                        Money = gh.Money ?? 0
                    };
                    // Edits to this row's DsFee trigger HsProduct_OnPropertyChanged.
                    product.PropertyChanged += HsProduct_OnPropertyChanged;
                    _hsSummaryModel.ObservedHsProducts.Add(product);
                    // Each running sum is rounded to 2 decimals after every addition, as
                    // BuildPostHs also does.
                    weight = MathCalculateUtil.Round(weight + (gh.Weight ?? 0), 2);
                    money = MathCalculateUtil.Round(money + (gh.Money ?? 0), 2);
                }
                foreach (var sz in szResult.Data ?? new List<SzOrder>())
                {
                    _hsSummaryModel.ObservedVipSzs.Add(new GhHsSz
                    {
                        SzId = sz.Id,
                        SzTypeName = sz.SzTypeName,
                        Money = sz.PayMoney ?? 0,
                        PayModes = sz.PayModes,
                        SzNameWithMoney = sz.SzTypeName + ": " + MathCalculateUtil.RoundAsStringWithDecimalExactly(sz.PayMoney ?? 0, 2)
                    });
                    szMoney = MathCalculateUtil.Round(szMoney + (sz.PayMoney ?? 0), 2);
                }
                _hsSummaryModel.TotalGhWeight = weight;
                _hsSummaryModel.TotalGhMoney = money;
                _hsSummaryModel.TotalSzMoney = szMoney;
                // With no eligible records the empty-state flags are shown and the accounting
                // panel is hidden.
                _hsSummaryModel.ShowNoData = _dhsList.Count == 0;
                _hsSummaryModel.ShowNoResource = _dhsList.Count == 0;
                _hsSummaryModel.ShowHsInfo = _dhsList.Count > 0;
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user sees no message and the summary may be partly
                // filled.
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                // Released in finally so an exception does not block later loads or submissions.
                _onHs = false;
            }
        }

        /// <summary>
        /// 按单价代收：改了一行的代收单价就重算代收和核算金额
        /// </summary>
        private void HsProduct_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes and mode 1 are ignored. Every product row is summed, selected
            // or not, and a fee that is blank or does not parse adds nothing.
            if (e.PropertyName != "DsFee" || _hsSummaryModel.HsMode != 2) return;
            var isJin = TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj;
            double dsMoney = 0, dsUnitMoney;
            foreach (var product in _hsSummaryModel.ObservedHsProducts)
            {
                if (double.TryParse(InputCheck.MakeDoubleValue(product.DsFee), out dsUnitMoney))
                {
                    // Example: fee 0.5, weight 150 kg, unit 斤: 0.5 × 150 × 2 = 150.00 added to the
                    // total.
                    dsMoney = MathCalculateUtil.Round(dsMoney + LineDsMoney(dsUnitMoney, product.Weight, isJin), 2);
                }
            }
            _hsSummaryModel.TotalDsMoney = dsMoney;
        }

        /// <summary>
        /// 一行的代收费：代收单价按商户重量单位（斤或公斤）
        /// </summary>
        private static double LineDsMoney(double dsUnitMoney, double weight, bool isJin)
        {
            // Weight is held in kg and one kg is 2 斤, so a per-斤 price doubles the factor: 1.2 per
            // 斤 on 40 kg gives 96.00, while 1.2 per kg gives 48.00.
            return MathCalculateUtil.Round(dsUnitMoney * weight * (isJin ? 2 : 1), 2);
        }

        /// <summary>
        /// 结束核算：选择要核算的单据
        /// </summary>
        private void HsSelect_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.GhHs, this)) return;
            // Nothing to select when no customer is loaded or the customer has no eligible
            // records.
            if (_hsSummaryModel.Vip == null || _dhsList.Count == 0)
            {
                new MessageWindow("无核算单据", false, false, this, MessageType.Info).ShowDialog();
                return;
            }
            // The same list instance is passed, so Selected flags set in that window are seen by
            // BuildPostHs and CalculateHs.
            new GhHsSelectWindow(this, _dhsList, _hsSummaryModel.Vip.VipName).ShowDialog();
        }

        /// <summary>
        /// 核算：提交核算选择窗口中选中的单据、客户的支出和代收费
        /// </summary>
        public async void CalculateHs()
        {
            if (_onHs) return;
            _onHs = true;
            try
            {
                // BuildPostHs also writes the recomputed totals back into _hsSummaryModel before
                // posting.
                var postHs = BuildPostHs(_hsSummaryModel, _dhsList, TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj);

                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Post<GhHs>("/tenant/gh/hs", postHs));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    // A print failure is logged and does not undo the success path below.
                    try
                    {
                        // 打印核算单：选中的单据作详情（核算选择窗口中的"打印详情"）
                        if (result.Data != null)
                        {
                            // The printed record carries the whole _dhsList, selected or not, with
                            // the accounting print state.
                            result.Data.GhList = _dhsList;
                            result.Data.PrintState = PrintStateConstants.PrintStateGhHs;
                            GhPrintUtils.PrintGhHs(result.Data, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }
                    new MessageWindow("核算成功！", false, false, this, MessageType.Success).ShowDialog();
                    // Only selected records are pushed to the main window, keyed by KdUid, with
                    // the accounted state and the returned batch code.
                    foreach (var gh in _dhsList)
                    {
                        if (gh.Selected == true)
                        {
                            GhMainWindow.Current?.UpdateByKdUid(new Gh { KdUid = gh.KdUid, State = GhStateEnum.HsState, BatchCode = result.Data?.BatchCode });
                        }
                    }
                    // Cleared before Reload so the next customer starts from an empty summary and
                    // list.
                    _hsSummaryModel.Reset();
                    _dhsList = new List<Gh>();
                    Reload();
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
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
                _onHs = false;
            }
        }

        /// <summary>
        /// 由选中的单据算出货款、重量（按单价代收时还有代收费），写回汇总并组成核算请求
        /// </summary>
        internal static PostHs BuildPostHs(HsSummaryModel summary, List<Gh> dhsList, bool isJin)
        {
            var postHs = new PostHs
            {
                VipId = summary.Vip.Id,
                HsMode = summary.HsMode,
                CarNo = string.IsNullOrWhiteSpace(summary.CarNo) ? null : summary.CarNo.Trim(),
                CarPhone = string.IsNullOrWhiteSpace(summary.CarPhone) ? null : summary.CarPhone.Trim(),
                Receiver = string.IsNullOrWhiteSpace(summary.Receiver) ? null : summary.Receiver.Trim(),
                ReceiverPhone = string.IsNullOrWhiteSpace(summary.ReceiverPhone) ? null : summary.ReceiverPhone.Trim(),
                Description = string.IsNullOrWhiteSpace(summary.Description) ? null : summary.Description.Trim(),
                TransportUnitFee = string.IsNullOrWhiteSpace(summary.TransportUnitFee) ? (double?)null : Convert.ToDouble(InputCheck.MakeDoubleValue(summary.TransportUnitFee)),
                ProductList = new List<PostHsProduct>(),
                SzList = new List<PostHsSz>()
            };
            double weight = 0, money = 0, dsMoney = 0;
            // Index i addresses both _dhsList and ObservedHsProducts, relying on SelectVip having
            // filled them in step.
            for (int i = 0; i < dhsList.Count; i++)
            {
                var gh = dhsList[i];
                if (gh.Selected != true) continue;
                double? dsUnitMoney = null;
                var dsFee = summary.ObservedHsProducts[i].DsFee;
                // In mode 1, or with an empty fee, DsUnitMoney stays null for that line and adds
                // nothing to dsMoney.
                if (summary.HsMode == 2 && !string.IsNullOrWhiteSpace(dsFee))
                {
                    dsUnitMoney = Convert.ToDouble(InputCheck.MakeDoubleValue(dsFee));
                    dsMoney = MathCalculateUtil.Round(dsMoney + LineDsMoney(dsUnitMoney.Value, gh.Weight ?? 0, isJin), 2);
                }
                // The record's CzUid is sent as CzId.
                postHs.ProductList.Add(new PostHsProduct { CzId = gh.CzUid, DsUnitMoney = dsUnitMoney });
                weight = MathCalculateUtil.Round(weight + (gh.Weight ?? 0), 2);
                money = MathCalculateUtil.Round(money + (gh.Money ?? 0), 2);
            }
            // Every loaded expense is included, since expenses have no selection.
            foreach (var sz in summary.ObservedVipSzs)
            {
                postHs.SzList.Add(new PostHsSz { SzId = sz.SzId });
            }
            summary.TotalGhWeight = weight;
            summary.TotalGhMoney = money;
            // In mode 1 TotalDsMoney keeps the value already in the summary; in mode 2 it becomes
            // the sum over selected lines only, unlike the on-edit total.
            if (summary.HsMode == 2)
            {
                summary.TotalDsMoney = dsMoney;
            }
            postHs.DsMoney = summary.TotalDsMoney;
            postHs.SzMoney = summary.TotalSzMoney;
            // Read last, after the totals above have been written back.
            postHs.HsMoney = summary.HsMoney;
            return postHs;
        }
    }
}
