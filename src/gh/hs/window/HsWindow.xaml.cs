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
using RenlaDex.gh.hs.model;
using RenlaDex.gh.model;
using RenlaDex.result;
using RenlaDex.vip.model;
using RenlaDex.vip.window;

namespace RenlaDex.gh.hs.window
{
    /// <summary>
    /// 核算单列表
    /// </summary>
    public partial class HsWindow : Window
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        private const int PageSize = 50;

        private readonly ObservableCollection<GhHs> _observedHss = new ObservableCollection<GhHs>();

        private volatile bool _loading;

        /// <summary>
        /// 结束核算时选择的客户
        /// </summary>
        private Vip _vip;

        /// <summary>
        /// 交给核算选择窗口的单据，Selected为选中
        /// </summary>
        private List<Gh> _dhsList = new List<Gh>();

        public HsWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            HsListView.ItemsSource = _observedHss;
        }

        private void HsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// 移除核算单并重新加载
        /// </summary>
        public void RemoveAndReload(GhHs hs)
        {
            if (hs != null)
            {
                foreach (var observed in _observedHss)
                {
                    if (observed.Id == hs.Id)
                    {
                        _observedHss.Remove(observed);
                        break;
                    }
                }
            }

            Reload();
        }

        /// <summary>
        /// 加载第一页核算单
        /// </summary>
        private async void Reload()
        {
            if (_loading) return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Get<List<GhHs>>("/tenant/gh/hs?pageNum=1&pageSize=" + PageSize));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    _observedHss.Clear();
                    if (result.Data != null)
                    {
                        foreach (var hs in result.Data)
                        {
                            _observedHss.Add(hs);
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

        private void HsListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var hs = HsListView.SelectedItem as GhHs;
            if (hs == null) return;
            new HsOrderWindow(hs, this).ShowDialog();
        }

        /// <summary>
        /// 结束核算：选择客户
        /// </summary>
        private void HsSelect_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.GhHs, this)) return;
            new VipListPopupWindow(this) { DoSelectVip = SelectVip }.ShowDialog();
        }

        /// <summary>
        /// 加载客户已付款未核算的单据，打开核算选择窗口
        /// </summary>
        private async void SelectVip(Vip vip)
        {
            Result<List<Gh>> result = null;
            try
            {
                LoadingWindow.Current.Show(this);
                result = await Task.Run(() => ByHttpClient.Get<List<Gh>>("/tenant/gh/cz?state=4&vipId=" + vip.Id + "&pageNum=1&pageSize=" + PageSize));
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }

            if (result == null) return;
            if (result.Code == "1")
            {
                _vip = vip;
                _dhsList = result.Data ?? new List<Gh>();
                new GhHsSelectWindow(this, _dhsList, vip.VipName).ShowDialog();
            }
            else
            {
                ByHttpClient.HandleErrorMessage(result, this);
            }
        }

        /// <summary>
        /// 核算：提交核算选择窗口中选中的单据
        /// </summary>
        public async void CalculateHs()
        {
            var postHs = new PostHs
            {
                VipId = _vip.Id,
                HsMode = 1,
                ProductList = new List<PostHsProduct>()
            };
            foreach (var gh in _dhsList)
            {
                if (gh.Selected == true)
                {
                    postHs.ProductList.Add(new PostHsProduct { CzId = gh.Uid });
                }
            }

            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Post<GhHs>("/tenant/gh/hs", postHs));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    new MessageWindow("核算成功！", false, false, this, MessageType.Success).ShowDialog();
                    Reload();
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
            }
        }
    }
}
