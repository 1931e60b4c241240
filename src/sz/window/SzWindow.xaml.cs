using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.confirm.window;
using RenlaDex.sz.model;

namespace RenlaDex.sz.window
{
    /// <summary>
    /// 支出单列表
    /// </summary>
    public partial class SzWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        private readonly ObservableCollection<SzOrder> _observedSzOrders = new ObservableCollection<SzOrder>();

        private volatile bool _loading;

        public SzWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            SzListView.ItemsSource = _observedSzOrders;
        }

        private void SzWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 移除支出单并重新加载
        /// </summary>
        public void RemoveAndReload(SzOrder szOrder)
        {
            if (szOrder != null)
            {
                foreach (var observed in _observedSzOrders)
                {
                    if (observed.Id == szOrder.Id)
                    {
                        _observedSzOrders.Remove(observed);
                        break;
                    }
                }
            }

            Reload();
        }

        /// <summary>
        /// 加载第一页支出单
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Get<List<SzOrder>>("/tenant/sz?pageNum=1&pageSize=" + PageSize));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    _observedSzOrders.Clear();
                    if (result.Data != null)
                    {
                        foreach (var szOrder in result.Data)
                        {
                            _observedSzOrders.Add(szOrder);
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

        private void SzListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var szOrder = SzListView.SelectedItem as SzOrder;
            if (szOrder == null) return;
            new SzOrderWindow(szOrder, this).ShowDialog();
        }
    }
}
