/*
 * Lists the first page of payment orders and lets other code holding this window keep it current.
 * UpdateFkOrder copies a changed order onto the entry with the same Id, and RemoveAndReload drops
 * an entry and fetches the page again. Loads run when the window opens and on the reload button,
 * and a flag lets only one run at a time. A double-click opens the selected order in a modal
 * FkOrderWindow that receives this list.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common.utils;
using RenlaDex.sh.model;

namespace RenlaDex.sh.window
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

        private readonly ObservableCollection<Sh> _observedFks = new ObservableCollection<Sh>();

        private volatile bool _loading;

        public FkOrderListWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            FkListView.ItemsSource = _observedFks;
        }

        private void FkOrderListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 按Id更新付款单，只写入非空字段
        /// </summary>
        public void UpdateFkOrder(Sh fk)
        {
            if (fk == null) return;

            // Only the first entry whose Id matches is updated; if none matches, the list is left
            // unchanged.
            foreach (var observed in _observedFks)
            {
                if (observed.Id == fk.Id)
                {
                    BeanUtils.CopyProperties(fk, observed);
                    return;
                }
            }
        }

        /// <summary>
        /// 移除付款单并重新加载
        /// </summary>
        public void RemoveAndReload(Sh fk)
        {
            // The local removal comes first, so the row disappears even when the following Reload
            // returns early because a load is already running.
            if (fk != null) RequestUtils.Remove(_observedFks, observed => observed.Id == fk.Id);

            Reload();
        }

        /// <summary>
        /// 加载第一页付款单
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            await RequestUtils.LoadFirstPage(this, "/tenant/sh/fk?pageNum=1&pageSize=" + PageSize, _observedFks);
            _loading = false;
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void FkListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var fk = FkListView.SelectedItem as Sh;
            if (fk == null) return;
            new FkOrderWindow(fk, this).ShowDialog();
        }
    }
}
