/*
 * Runs one customer's accounting and lists past accounting records. Loading fills the
 * income/expense type box from local SQLite and fetches the first page of records. Choosing a
 * customer fetches their pending documents and open income/expense orders, groups the documents by
 * product in _hsSummaryModel and lists the orders. New expenses are posted at once and added to
 * that summary. HsSelectWindow receives _dhsList, whose items carry Selected. The public
 * CalculateHs then builds a PostHs from the summary and the selected rows, posts it, prints the
 * reply, clears _hsSummaryModel and _dhsList, and reloads.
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
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.sh.hs.model;
using RenlaDex.sh.model;
using RenlaDex.sz.model;
using RenlaDex.system.model;
using RenlaDex.tenant.model;
using RenlaDex.vip.model;
using RenlaDex.vip.window;

namespace RenlaDex.sh.hs.window
{
    /// <summary>
    /// 代收核算：左边选客户、填代收和收支后结束核算，右边是核算单列表
    /// </summary>
    public partial class HsWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        /// <summary>
        /// 客户的待核算单据、收支一次取的条数
        /// </summary>
        private const int DhsPageSize = 500;

        /// <summary>
        /// Bound to HsListView and passed to RequestUtils.LoadFirstPage to be filled;
        /// RemoveAndReload drops entries from it by Id.
        /// </summary>
        private readonly ObservableCollection<ShHs> _observedHss = new ObservableCollection<ShHs>();

        /// <summary>
        /// 正在核算的客户、品名、收支和合计
        /// </summary>
        private readonly HsSummaryModel _hsSummaryModel = new HsSummaryModel();

        /// <summary>
        /// 核算单列表的条数和合计
        /// </summary>
        private readonly ShHsPageInfo _shHsPageInfo = new ShHsPageInfo();

        /// <summary>
        /// Set before the awaited load and cleared after it, so Reload calls made while a page is
        /// loading return at once.
        /// </summary>
        private volatile bool _loading;

        /// <summary>
        /// True while a submit is in flight; CalculateHs returns immediately during that time, so
        /// the same documents cannot be posted twice.
        /// </summary>
        private volatile bool _onHs;

        /// <summary>
        /// 交给核算选择窗口的单据，Selected为选中
        /// </summary>
        private List<Sh> _dhsList = new List<Sh>();

        public HsWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            HsListView.ItemsSource = _observedHss;
            HsProductItemsControl.ItemsSource = _hsSummaryModel.ObservedHsProducts;
            VipSzItemsControl.ItemsSource = _hsSummaryModel.ObservedVipSzs;

            // 用上次选的核算方式
            int hsMode;
            // A missing or non-numeric parameter leaves hsMode at 0, which is neither 1 nor 2, so
            // CalculateHs then sends no DsMoney and no product fees.
            int.TryParse(SystemParam.Get("sh_hs_mode"), out hsMode);
            _hsSummaryModel.HsMode = hsMode;

            SummaryPanel.DataContext = _hsSummaryModel;
            PagePanel.DataContext = _shHsPageInfo;
        }

        private void HsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var szTypes = new List<SzType>();
            foreach (var szType in SqliteHelper.Instance.Query<SzType>(Constants.ShMode, "select * from t_sz_type"))
            {
                // Only types with a nonzero EnableFlag are offered.
                if (szType.EnableFlag != 0) szTypes.Add(szType);
            }

            NewSzWidget.SzTypeComboBox.ItemsSource = szTypes;
            Reload();
        }

        /// <summary>
        /// 移除核算单并重新加载
        /// </summary>
        public void RemoveAndReload(ShHs hs)
        {
            // Removed first so the row disappears even when Reload returns early because a load is
            // already running.
            if (hs != null) RequestUtils.Remove(_observedHss, observed => observed.Id == hs.Id);

            Reload();
        }

        /// <summary>
        /// 加载第一页核算单及合计
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            // FillPageInfo receives the result, so the count and totals come from its Others.
            await RequestUtils.LoadFirstPage(this, "/tenant/sh/hs?pageNum=1&pageSize=" + PageSize, _observedHss, FillPageInfo);
            _loading = false;
        }

        /// <summary>
        /// 从分页结果的 others 取条数和合计
        /// </summary>
        private void FillPageInfo(Result<List<ShHs>> result)
        {
            // Reset first so a key missing from Others leaves 0 rather than the previous page's
            // value.
            _shHsPageInfo.Reset();
            _shHsPageInfo.Count = (int) Other(result, "count");
            _shHsPageInfo.TotalShPayMoney = Other(result, "totalShPayMoney");
            _shHsPageInfo.TotalSzMoney = Other(result, "totalSzMoney");
            _shHsPageInfo.TotalDsMoney = Other(result, "totalDsMoney");
            _shHsPageInfo.TotalHsMoney = Other(result, "totalHsMoney");
        }

        private static double Other<T>(Result<T> result, string key)
        {
            return result.Others != null && result.Others.ContainsKey(key) && result.Others[key] != null
                ? Convert.ToDouble(result.Others[key])
                : 0;
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void HsListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var hs = HsListView.SelectedItem as ShHs;
            if (hs == null) return;
            new HsOrderWindow(hs, this).ShowDialog();
        }

        private void SelectVip_Click(object sender, RoutedEventArgs e)
        {
            // SelectVip is handed to the popup as its selection callback.
            new VipListPopupWindow(this) { DoSelectVip = SelectVip }.ShowDialog();
        }

        /// <summary>
        /// 加载客户已付款未核算的单据和未核算的收支
        /// </summary>
        private async void SelectVip(Vip vip)
        {
            if (vip == null) return;

            Result<List<Sh>> shResult = null;
            Result<List<SzOrder>> szResult = null;
            try
            {
                LoadingWindow.Current.Show(this);
                // The two requests run one after the other on the thread pool, and each fetches
                // only the first DhsPageSize (500) rows, with no further pages.
                shResult = await Task.Run(() => ByHttpClient.Get<List<Sh>>("/tenant/sh/dhs?state=4&vipId=" + vip.Id + "&pageNum=1&pageSize=" + DhsPageSize));
                szResult = await Task.Run(() => ByHttpClient.Get<List<SzOrder>>("/tenant/sz?state=1&vipId=" + vip.Id + "&pageNum=1&pageSize=" + DhsPageSize));
            }
            catch (Exception ex)
            {
                // A failure is only logged; the result left null makes the method return quietly
                // below.
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }

            // Nothing is applied unless both requests returned, so the summary is never filled
            // with only one of the two lists.
            if (shResult == null || szResult == null) return;
            if (shResult.Code != "1")
            {
                ByHttpClient.HandleErrorMessage(shResult, this);
                return;
            }

            if (szResult.Code != "1")
            {
                ByHttpClient.HandleErrorMessage(szResult, this);
                return;
            }

            // Reset before filling, because SummarizeProducts appends to ObservedHsProducts and
            // AddVipSz adds to TotalSzMoney; otherwise the previous customer's rows and totals
            // would be merged in.
            _hsSummaryModel.Reset();
            _hsSummaryModel.Vip = vip;
            _dhsList = shResult.Data ?? new List<Sh>();
            SummarizeProducts();
            foreach (var sz in szResult.Data ?? new List<SzOrder>())
            {
                AddVipSz(new ShHsSz { SzId = sz.Id, SzTypeName = sz.SzTypeName, Money = sz.PayMoney ?? 0, PayModes = sz.PayModes });
            }

            _hsSummaryModel.ShowSelectVip = false;
            _hsSummaryModel.ShowHsInfo = true;
            // The no-data view depends only on documents, so a customer with income/expense orders
            // but no documents still sees it.
            _hsSummaryModel.ShowNoData = _dhsList.Count == 0;
        }

        /// <summary>
        /// 按品名汇总客户的待核算单据
        /// </summary>
        private void SummarizeProducts()
        {
            // Groups by ProductId with a linear search of the existing rows, so documents with a
            // null ProductId share one row. For pending A 100 kg ¥500, A 50 kg ¥250 and B 20 kg
            // ¥80, the rows become A 150/750 and B 20/80, with totals 170/830. A null weight or
            // payment counts as 0, and every sum is rounded to two places.
            double weight = 0;
            double payMoney = 0;
            foreach (var sh in _dhsList)
            {
                ShHsProduct line = null;
                foreach (var product in _hsSummaryModel.ObservedHsProducts)
                {
                    if (product.ProductId == sh.ProductId)
                    {
                        line = product;
                        break;
                    }
                }

                if (line == null)
                {
                    line = new ShHsProduct { ProductId = sh.ProductId, ProductName = sh.ProductName, DsFee = "" };
                    // The handler is attached once, when the row is created, so each DsFee edit
                    // triggers one recomputation.
                    line.PropertyChanged += HsProduct_PropertyChanged;
                    _hsSummaryModel.ObservedHsProducts.Add(line);
                }

                line.Weight = MathCalculateUtil.Round(line.Weight + sh.NetWeight.GetValueOrDefault(), 2);
                line.PayMoney = MathCalculateUtil.Round(line.PayMoney + sh.PayMoney.GetValueOrDefault(), 2);
                weight = MathCalculateUtil.Round(weight + sh.NetWeight.GetValueOrDefault(), 2);
                payMoney = MathCalculateUtil.Round(payMoney + sh.PayMoney.GetValueOrDefault(), 2);
            }

            _hsSummaryModel.TotalShWeight = weight;
            _hsSummaryModel.TotalShPayMoney = payMoney;
        }

        /// <summary>
        /// 逐项代收：合计代收 = 各品名代收单价 × 重量（按商户重量单位）
        /// </summary>
        private void HsProduct_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DsFee edits in mode 2 recompute; in any other case TotalDsMoney is left as it
            // is.
            if (e.PropertyName != "DsFee" || _hsSummaryModel.HsMode != 2) return;

            var isJin = TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj;
            double total = 0;
            foreach (var product in _hsSummaryModel.ObservedHsProducts)
            {
                double fee;
                if (double.TryParse(product.DsFee, out fee))
                {
                    // Each row is rounded before summing. A fee of 1.2 on 150.25 kg gives 1.2 ×
                    // 300.5 = 360.6 when the unit equals WeightUnitSj, or 1.2 × 150.25 = 180.3
                    // otherwise. Rows whose fee does not parse add nothing.
                    total += MathCalculateUtil.Round(fee * (isJin ? MathCalculateUtil.Round(product.Weight * 2, 2) : product.Weight), 2);
                }
            }

            _hsSummaryModel.TotalDsMoney = MathCalculateUtil.Round(total, 2);
        }

        private void AddVipSz(ShHsSz sz)
        {
            // The label pairs the type name with the amount passed through
            // RoundAsStringWithDecimalExactly at two places; the running total is rounded after
            // each addition.
            sz.SzNameWithMoney = sz.SzTypeName + ": " + MathCalculateUtil.RoundAsStringWithDecimalExactly(sz.Money, 2);
            _hsSummaryModel.ObservedVipSzs.Add(sz);
            _hsSummaryModel.TotalSzMoney = MathCalculateUtil.Round(_hsSummaryModel.TotalSzMoney + sz.Money, 2);
        }

        /// <summary>
        /// 添加收支：SzWidget录入的一条收支记到客户名下，随本次核算提交
        /// </summary>
        private async void AddSz_Click(object sender, RoutedEventArgs e)
        {
            var vip = _hsSummaryModel.Vip;
            if (vip == null)
            {
                new MessageWindow("请选择客户！", false, false, this).ShowDialog();
                return;
            }

            var szTypeId = NewSzWidget.SzTypeComboBox.SelectedValue as string;
            if (string.IsNullOrWhiteSpace(szTypeId))
            {
                new MessageWindow("请选择收支类型！", false, false, this).ShowDialog();
                return;
            }

            double money;
            // The text is trimmed and must parse to a positive number; zero, negatives and
            // non-numbers stop here with the focus back in the amount box.
            if (!double.TryParse(NewSzWidget.SzJe.Text.Trim(), out money) || money <= 0)
            {
                new MessageWindow("请填写金额！", false, false, this).ShowDialog();
                NewSzWidget.SzJe.Focus();
                return;
            }

            // The payment mode is always PayModeEnum.XJ, and a blank description becomes null.
            var postSz = new PostSz
            {
                VipId = vip.Id,
                SzTypeId = szTypeId,
                PayMoney = money,
                PayModes = PayModeEnum.XJ.Code,
                Description = string.IsNullOrWhiteSpace(NewSzWidget.DescriptionText.Text) ? null : NewSzWidget.DescriptionText.Text.Trim()
            };
            // The order is created on the server right away, independent of any later accounting
            // submit; it joins the summary only when the reply carries Data.
            await RequestUtils.Send(this, () => ByHttpClient.Post<SzOrder>("/tenant/sz", postSz), result =>
            {
                // A reply without Data is treated as a failure and shown as an error.
                if (result.Data == null)
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                    return;
                }
                AddVipSz(new ShHsSz
                {
                    SzId = result.Data.Id,
                    SzTypeId = szTypeId,
                    SzTypeName = result.Data.SzTypeName,
                    Money = result.Data.PayMoney ?? money,
                    PayModes = result.Data.PayModes
                });
                // Inputs are cleared only after success, and the chosen type stays selected.
                NewSzWidget.SzJe.Text = "";
                NewSzWidget.DescriptionText.Text = "";
            });
        }

        /// <summary>
        /// 结束核算：在核算选择窗口中选择本次核算的单据
        /// </summary>
        private void HsSelect_Click(object sender, RoutedEventArgs e)
        {
            // The permission check comes before the customer and document checks.
            if (!PermissionEnum.Check(PermissionEnum.ShHs, this)) return;
            if (_hsSummaryModel.Vip == null)
            {
                new MessageWindow("请选择客户！", false, false, this).ShowDialog();
                return;
            }

            if (_dhsList.Count == 0)
            {
                new MessageWindow("该客户没有待核算的单据！", false, false, this).ShowDialog();
                return;
            }

            // The dialog is modal; CalculateHs later reads Selected from the items of _dhsList.
            new HsSelectWindow(this, _dhsList).ShowDialog();
        }

        /// <summary>
        /// 核算：提交核算选择窗口中选中的单据、代收和客户收支
        /// </summary>
        public async void CalculateHs()
        {
            var vip = _hsSummaryModel.Vip;
            // Returns at once while another submit runs or when no customer is chosen.
            if (_onHs || vip == null) return;

            var hsMode = _hsSummaryModel.HsMode;
            double transportUnitFee;
            var postHs = new PostHs
            {
                VipId = vip.Id,
                HsMode = hsMode,
                DsMoney = hsMode == 1 ? _hsSummaryModel.TotalDsMoney : (double?) null,
                CarNo = Blank(_hsSummaryModel.CarNo),
                CarPhone = Blank(_hsSummaryModel.CarPhone),
                Receiver = Blank(_hsSummaryModel.Receiver),
                ReceiverPhone = Blank(_hsSummaryModel.ReceiverPhone),
                TransportUnitFee = double.TryParse(_hsSummaryModel.TransportUnitFee, out transportUnitFee) ? transportUnitFee : (double?) null,
                Description = Blank(_hsSummaryModel.Description),
                ShIds = new List<string>(),
                ProductList = new List<PostHsProduct>(),
                SzList = new List<PostHsSz>()
            };
            foreach (var sh in _dhsList)
            {
                if (sh.Selected == true)
                {
                    // Documents are identified by CzUid, not Id; a Selected value of null or false
                    // leaves the row out.
                    postHs.ShIds.Add(sh.CzUid);
                }
            }

            if (hsMode == 2)
            {
                foreach (var product in _hsSummaryModel.ObservedHsProducts)
                {
                    double fee;
                    if (double.TryParse(product.DsFee, out fee))
                    {
                        // Rows whose fee does not parse are left out of ProductList.
                        postHs.ProductList.Add(new PostHsProduct { ProductId = product.ProductId, DsUnitMoney = fee });
                    }
                }
            }

            foreach (var sz in _hsSummaryModel.ObservedVipSzs)
            {
                // Every listed income/expense entry is submitted, since those entries have no
                // selection of their own.
                postHs.SzList.Add(new PostHsSz { SzId = sz.SzId });
            }

            // Set just before posting and cleared after the awaited Send returns.
            _onHs = true;
            await RequestUtils.Send(this, () => ByHttpClient.Post<ShHs>("/tenant/sh/hs", postHs), result =>
            {
                // 打印核算单：选中的单据作详情（核算选择窗口中的"打印详情"）
                if (result.Data != null)
                {
                    try
                    {
                        // The whole pending list, Selected flags included, is attached as ShList
                        // before printing.
                        result.Data.ShList = _dhsList;
                        result.Data.PrintState = (int) SHPrintState.EnumState.hs;
                        PrintUtils.PrintShHs(result.Data, true);
                    }
                    catch (Exception ex)
                    {
                        // Print failures are only logged, so the success message and the reload
                        // still happen.
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }
                }

                // The summary and pending list are cleared, so a new run starts by choosing a
                // customer again.
                _hsSummaryModel.Reset();
                _dhsList = new List<Sh>();
                new MessageWindow("核算成功！", false, false, this, MessageType.Success).ShowDialog();
                Reload();
            });
            _onHs = false;
        }

        private static string Blank(string text)
        {
            // Blank or whitespace-only text becomes null; any other text is trimmed.
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }
    }
}
