/*
 * Shows the first page of weigh orders in a list bound to an observable collection. The page loads
 * when the window opens and again on the reload button. A double-click opens the selected order in
 * a modal CzOrderWindow owned by this list.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common.utils;
using RenlaDex.sh.model;

namespace RenlaDex.sh.window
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

        private readonly ObservableCollection<Sh> _observedCzs = new ObservableCollection<Sh>();

        /// <summary>
        /// Set while a load is running, so overlapping calls to Reload return at once instead of
        /// starting a second request into the same collection.
        /// </summary>
        private volatile bool _loading;

        public CzOrderListWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            CzListView.ItemsSource = _observedCzs;
        }

        private void CzOrderListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 加载第一页称重单
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            await RequestUtils.LoadFirstPage(this, "/tenant/sh/cz?pageNum=1&pageSize=" + PageSize, _observedCzs);
            _loading = false;
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void CzListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cz = CzListView.SelectedItem as Sh;
            // A double-click with no row selected leaves SelectedItem null, so nothing opens.
            if (cz == null) return;
            new CzOrderWindow(cz, this).ShowDialog();
        }
    }
}
