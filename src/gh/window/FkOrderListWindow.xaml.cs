using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.confirm.window;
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
            if (fk != null)
            {
                foreach (var observed in _observedFks)
                {
                    if (observed.Id == fk.Id)
                    {
                        _observedFks.Remove(observed);
                        break;
                    }
                }
            }

            Reload();
        }

        /// <summary>
        /// 加载第一页付款单
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Get<List<Gh>>("/tenant/gh/fk?pageNum=1&pageSize=" + PageSize));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    _observedFks.Clear();
                    CzOrderListWindow.FillPageInfo(_pageInfo, result.Others);
                    if (result.Data != null)
                    {
                        foreach (var fk in result.Data)
                        {
                            _observedFks.Add(fk);
                        }
                    }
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
                _loading = false;
            }
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void FkListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var fk = FkListView.SelectedItem as Gh;
            if (fk == null) return;
            new FkOrderWindow(fk, this).ShowDialog();
        }
    }
}
