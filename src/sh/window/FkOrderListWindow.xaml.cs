using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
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
                var result = await Task.Run(() => ByHttpClient.Get<List<Sh>>("/tenant/sh/fk?pageNum=1&pageSize=" + PageSize));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    _observedFks.Clear();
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
            var fk = FkListView.SelectedItem as Sh;
            if (fk == null) return;
            new FkOrderWindow(fk, this).ShowDialog();
        }
    }
}
