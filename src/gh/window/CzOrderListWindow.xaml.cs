/*
 * Shows the first page of weighing orders in a list view and the query totals in PageInfoPanel.
 * Both bindings are set once in the constructor, so each load only changes _observedCzs and
 * _pageInfo in place. Reload runs when the window loads, from the button and after a removal, and
 * _loading drops any call made while a load is still awaiting. A double click opens one of two
 * dialogs. FillPageInfo is internal static so the other order lists parse totals the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common.utils;
using RenlaDex.gh.model;

namespace RenlaDex.gh.window
{
    /// <summary>
    /// 称重单列表
    /// </summary>
    public partial class CzOrderListWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        private readonly ObservableCollection<Gh> _observedCzs = new ObservableCollection<Gh>();

        private volatile bool _loading;

        /// <summary>
        /// 本次查询的合计
        /// </summary>
        private readonly GhPageInfo _pageInfo = new GhPageInfo();

        public CzOrderListWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            PageInfoPanel.DataContext = _pageInfo;
            CzListView.ItemsSource = _observedCzs;
        }

        private void CzOrderListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 按Uid更新称重单，只写入非空字段
        /// </summary>
        public void UpdateCzOrder(Gh cz)
        {
            if (cz == null) return;

            // Matches on Uid and updates only the first match; an order not on the loaded page is
            // ignored.
            foreach (var observed in _observedCzs)
            {
                if (observed.Uid == cz.Uid)
                {
                    BeanUtils.CopyProperties(cz, observed);
                    return;
                }
            }
        }

        /// <summary>
        /// 移除称重单并重新加载
        /// </summary>
        public void RemoveAndReload(Gh cz)
        {
            // The row disappears at once; if a load is already running, the Reload below returns
            // early and only this local removal shows.
            if (cz != null) RequestUtils.Remove(_observedCzs, observed => observed.Uid == cz.Uid);

            Reload();
        }

        /// <summary>
        /// 加载第一页称重单
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            await RequestUtils.LoadFirstPage(this, "/tenant/gh/cz?pageNum=1&pageSize=" + PageSize, _observedCzs, result => FillPageInfo(_pageInfo, result.Others));
            _loading = false;
        }

        /// <summary>
        /// 从分页结果的 others 取条数和合计
        /// </summary>
        internal static void FillPageInfo(GhPageInfo pageInfo, Dictionary<string, object> others)
        {
            // Reset runs before the null check, so a result without others still clears the
            // previous query's totals.
            pageInfo.Reset();
            if (others == null) return;
            object value;
            // Convert takes whatever numeric type the value arrived as; a double 2.5 gives Count 2
            // by rounding to even, and a missing key leaves the reset value.
            if (others.TryGetValue("count", out value)) pageInfo.Count = Convert.ToInt32(value);
            if (others.TryGetValue("totalWeight", out value)) pageInfo.TotalWeight = Convert.ToDouble(value);
            if (others.TryGetValue("totalMoney", out value)) pageInfo.TotalMoney = Convert.ToDouble(value);
            if (others.TryGetValue("totalPaidMoney", out value)) pageInfo.TotalPaidMoney = Convert.ToDouble(value);
            if (others.TryGetValue("totalPayDiscountMoney", out value)) pageInfo.TotalPayDiscountMoney = Convert.ToDouble(value);
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void CzListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cz = CzListView.SelectedItem as Gh;
            if (cz == null) return;
            // Orders with IsGross open CzOrderWindow2 and the rest open CzOrderWindow; each dialog
            // blocks this window until it closes.
            if (cz.IsGross)
            {
                new CzOrderWindow2(cz, this).ShowDialog();
            }
            else
            {
                new CzOrderWindow(cz, this).ShowDialog();
            }
        }
    }
}
