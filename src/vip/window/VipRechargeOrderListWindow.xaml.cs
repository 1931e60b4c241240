using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.confirm.window;
using RenlaDex.login.window;
using RenlaDex.vip.model;

namespace RenlaDex.vip.window
{
    /// <summary>
    /// 充值单列表
    /// </summary>
    public partial class VipRechargeOrderListWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        private readonly ObservableCollection<VipPay> _observedVipPays = new ObservableCollection<VipPay>();

        private volatile bool _loading;

        public VipRechargeOrderListWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            VipPayListView.ItemsSource = _observedVipPays;
        }

        private void VipRechargeOrderListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 移除充值单并重新加载
        /// </summary>
        public void RemoveAndReload(VipPay vipPay)
        {
            if (vipPay != null)
            {
                foreach (var observed in _observedVipPays)
                {
                    if (observed.Id == vipPay.Id)
                    {
                        _observedVipPays.Remove(observed);
                        break;
                    }
                }
            }

            Reload();
        }

        /// <summary>
        /// 加载第一页充值单
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Get<List<VipPay>>("/tenant/vips/pay?pageNum=1&pageSize=" + PageSize));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    _observedVipPays.Clear();
                    if (result.Data != null)
                    {
                        foreach (var vipPay in result.Data)
                        {
                            _observedVipPays.Add(vipPay);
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

        /// <summary>
        /// 结算帮助：代收、代购各有一页
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            if (LoginWindow.CurrentMode == Constants.ShMode)
            {
                new VipJsHelpWindow(this).Show();
            }
            else
            {
                new VipJsGhHelpWindow(this).Show();
            }
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void VipPayListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vipPay = VipPayListView.SelectedItem as VipPay;
            if (vipPay == null) return;
            switch (vipPay.DocumentType)
            {
                case DocumentTypeEnum.HYJS_CODE:
                    new VipJsOrderWindow(vipPay, this).ShowDialog();
                    break;
                case DocumentTypeEnum.HYYF_CODE:
                    new VipYfOrderWindow(vipPay, this).ShowDialog();
                    break;
                case DocumentTypeEnum.HYTK_CODE:
                    new VipTkOrderWindow(vipPay, this).ShowDialog();
                    break;
            }
        }
    }
}
