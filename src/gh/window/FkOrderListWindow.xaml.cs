/*
 * Shows the first page of payment orders from /tenant/gh/fk, with totals parsed by
 * CzOrderListWindow.FillPageInfo into _pageInfo for PageInfoPanel. Reload runs on load, from the
 * button and after RemoveAndReload, and _loading skips calls made while a load is awaiting. A
 * double click opens the selected payment order in a modal FkOrderWindow.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common.utils;
using RenlaDex.gh.model;

namespace RenlaDex.gh.window
{
    /// <summary>
    /// 付款单列表
    /// </summary>
    public partial class FkOrderListWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        private readonly ObservableCollection<Gh> _observedFks = new ObservableCollection<Gh>();

        private volatile bool _loading;

        /// <summary>
        /// 本次查询的合计
        /// </summary>
        private readonly GhPageInfo _pageInfo = new GhPageInfo();

        public FkOrderListWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            PageInfoPanel.DataContext = _pageInfo;
            FkListView.ItemsSource = _observedFks;
        }

        private void FkOrderListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 移除付款单并重新加载
        /// </summary>
        public void RemoveAndReload(Gh fk)
        {
            // Unlike the other order lists, rows here are matched by Id, not Uid.
            if (fk != null) RequestUtils.Remove(_observedFks, observed => observed.Id == fk.Id);

            Reload();
        }

        /// <summary>
        /// 加载第一页付款单
        /// </summary>
        private async void Reload()
        {
            // A second Reload while one is awaiting returns at once instead of starting a parallel
            // request.
            if (_loading) return;
            _loading = true;
            await RequestUtils.LoadFirstPage(this, "/tenant/gh/fk?pageNum=1&pageSize=" + PageSize, _observedFks, result => CzOrderListWindow.FillPageInfo(_pageInfo, result.Others));
            _loading = false;
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void FkListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var fk = FkListView.SelectedItem as Gh;
            if (fk == null) return;
            // No permission check is made before opening, unlike the payment-pending list.
            new FkOrderWindow(fk, this).ShowDialog();
        }
    }
}
