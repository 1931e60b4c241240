/*
 * Shows the first page of orders waiting for payment, using the weighing-order endpoint filtered
 * by state=3. Totals are parsed by CzOrderListWindow.FillPageInfo into _pageInfo, which
 * PageInfoPanel is bound to. Reload runs on load, from the button and after RemoveAndReload, and
 * _loading skips calls made while a load is awaiting. Opening an order needs the Fk permission.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common.byenum;
using RenlaDex.common.utils;
using RenlaDex.gh.model;

namespace RenlaDex.gh.window
{
    /// <summary>
    /// 待付款列表
    /// </summary>
    public partial class DfkOrderListWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        private readonly ObservableCollection<Gh> _observedDfks = new ObservableCollection<Gh>();

        private volatile bool _loading;

        /// <summary>
        /// 本次查询的合计
        /// </summary>
        private readonly GhPageInfo _pageInfo = new GhPageInfo();

        public DfkOrderListWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            PageInfoPanel.DataContext = _pageInfo;
            DfkListView.ItemsSource = _observedDfks;
        }

        private void DfkOrderListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 移除待付款单并重新加载
        /// </summary>
        public void RemoveAndReload(Gh dfk)
        {
            // Removal matches on Uid; the reload that follows refreshes the list and the totals.
            if (dfk != null) RequestUtils.Remove(_observedDfks, observed => observed.Uid == dfk.Uid);

            Reload();
        }

        /// <summary>
        /// 加载第一页待付款
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            // Only the state=3 filter separates this query from the weighing-order list.
            await RequestUtils.LoadFirstPage(this, "/tenant/gh/cz?state=3&pageNum=1&pageSize=" + PageSize, _observedDfks, result => CzOrderListWindow.FillPageInfo(_pageInfo, result.Others));
            _loading = false;
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void DfkListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dfk = DfkListView.SelectedItem as Gh;
            if (dfk == null) return;
            // PermissionEnum.Check gets this window, and the dialog opens only when the check
            // passes.
            if (!PermissionEnum.Check(PermissionEnum.Fk, this)) return;
            new DfkOrderWindow(dfk, this).ShowDialog();
        }
    }
}
