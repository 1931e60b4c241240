using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.confirm.window;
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
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Get<List<Sh>>("/tenant/sh/cz?pageNum=1&pageSize=" + PageSize));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    _observedCzs.Clear();
                    if (result.Data != null)
                    {
                        foreach (var cz in result.Data)
                        {
                            _observedCzs.Add(cz);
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

        private void CzListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cz = CzListView.SelectedItem as Sh;
            if (cz == null) return;
            new CzOrderWindow(cz, this).ShowDialog();
        }
    }
}
