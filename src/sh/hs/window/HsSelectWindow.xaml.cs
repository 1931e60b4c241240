/*
 * Lets the user review the delivery records (Sh) handed over by HsWindow before accounting. On
 * load, every record is marked selected and the count, net weight, money, pay money and pay
 * discount are totalled into a summary model. Each later selection toggle adds or subtracts that
 * record's values, rounding to two decimals after every step. Confirming with at least one
 * selected record calls HsWindow.CalculateHs and closes. The window is shown over a shade window,
 * DoClose closes both, and the print-label choice is stored in PrintConfig under print_sh_hs_xq.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.main.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.sh.control;
using RenlaDex.sh.model;
using RenlaDex.sh.hs.model;

namespace RenlaDex.sh.hs.window
{
    /// <summary>
    /// HsSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HsSelectWindow : Window
    {
        /// <summary>
        /// 单据列表
        /// </summary>
        private readonly List<Sh> _shList;

        /// <summary>
        /// 基本宽度
        /// </summary>
        private readonly double _basicWidth;

        /// <summary>
        /// 汇总数据
        /// </summary>
        private readonly HsSelectSummaryModel _hsSelectSummaryModel;

        /// <summary>
        /// 核算窗体
        /// </summary>
        private readonly HsWindow _hsWindow;

        /// <summary>
        /// 遮罩窗体
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// 打印销签状态
        /// </summary>
        private bool _isPrintXq = false;

        /// <summary>
        /// A null list is replaced by an empty one, so loading and summing still work.
        /// </summary>
        public HsSelectWindow(HsWindow hsWindow, List<Sh> shList)
        {
            InitializeComponent();

            // HsWindow is the first owner; ShowDialog later reads it to make it the shade window's
            // owner.
            Owner = _hsWindow = hsWindow;
            _shList = shList;
            if (_shList == null) _shList = new List<Sh>(0);
            _hsSelectSummaryModel = new HsSelectSummaryModel();

            _basicWidth = (double) Application.Current.Resources["BasicWidth"];
            // For example, BasicWidth 20 gives a height of 739 and a width of 1330.2, centred on
            // the primary screen.
            Height = _basicWidth * 37 - 1;
            Width = Height * 1.8;
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
        }

        /// <summary>
        /// 计算布局尺寸
        /// </summary>
        private void CalculateLayoutSize()
        {
            // Each widget is one third of the panel's width and ten basic widths high. This needs
            // ActualWidth, so it is called from the Loaded handler.
            var width = ShOrderWrapPanel.ActualWidth / 3;

            Resources["ProductWidgetWidth"] = width;
            Resources["ProductWidgetHeight"] = _basicWidth * 10;
        }

        #region UI切换

        /// <summary>
        /// 拖动窗体
        /// </summary>
        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 载入窗体
        /// </summary>
        private void HsSelectWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Any stored value other than "0" turns label printing on.
            _isPrintXq = PrintConfig.Get("print_sh_hs_xq") != "0";
            Print_Yes_Path.Visibility = _isPrintXq ? Visibility.Visible : Visibility.Collapsed;

            CalculateLayoutSize();

            SummaryContainer.DataContext = _hsSelectSummaryModel;

            // Running totals are rounded after each addition. For example, weights 1.234 and 2.1
            // give 1.23 and then 3.33.
            var weight = 0d;
            var money = 0d;
            var payMoney = 0d;
            var payDiscountMoney = 0d;
            foreach (var sh in _shList)
            {
                // Every record starts selected, which matches the totals built in this loop.
                sh.Selected = true;
                weight = MathCalculateUtil.Round(weight + sh.NetWeight.GetValueOrDefault(), 2);
                money = MathCalculateUtil.Round(money + sh.Money.GetValueOrDefault(), 2);
                payMoney = MathCalculateUtil.Round(payMoney + sh.PayMoney.GetValueOrDefault(), 2);
                payDiscountMoney = MathCalculateUtil.Round(payDiscountMoney + sh.PayDiscountMoney.GetValueOrDefault(), 2);
            }

            _hsSelectSummaryModel.Count = _shList.Count;
            _hsSelectSummaryModel.Weight = weight;
            _hsSelectSummaryModel.Money = money;
            _hsSelectSummaryModel.PayMoney = payMoney;
            _hsSelectSummaryModel.PayDiscountMoney = payDiscountMoney;

            // A new collection wraps the list, but the Sh objects are shared, so Selected changes
            // reach the caller's records.
            ShOrderWrapPanel.ItemsSource = new ObservableCollection<Sh>(_shList);
        }

        /// <summary>
        /// 关闭窗体事件
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// 显示方法重载
        /// </summary>
        public new void ShowDialog()
        {
            // Owner here is still HsWindow, because the object initializer is evaluated before
            // Owner is reassigned to the shade window below.
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.Show();

            Owner = _shadeWindow;

            base.ShowDialog();
        }

        /// <summary>
        /// 关闭窗体操作
        /// </summary>
        private void DoClose()
        {
            // Owner.Owner reaches HsWindow through the shade window, which only holds when the
            // window was opened via this ShowDialog.
            Owner.Owner.Activate();

            Close();
            Owner.Close();
        }

        /// <summary>
        /// 计算选中汇总
        /// </summary>
        private void CalculateSummary_Click(object sender, RoutedEventArgs e)
        {
            // Reads Selected as it stands after the click: selected adds the record's values to
            // the totals, unselected subtracts them and lowers the count.
            var sh = ((DhsWidget) sender).Sh;
            if (sh.Selected.GetValueOrDefault())
            {
                _hsSelectSummaryModel.Count += 1;
                _hsSelectSummaryModel.Weight =
                    MathCalculateUtil.Round(_hsSelectSummaryModel.Weight + sh.NetWeight.GetValueOrDefault(), 2);
                _hsSelectSummaryModel.Money =
                    MathCalculateUtil.Round(_hsSelectSummaryModel.Money + sh.Money.GetValueOrDefault(), 2);
                _hsSelectSummaryModel.PayMoney =
                    MathCalculateUtil.Round(_hsSelectSummaryModel.PayMoney + sh.PayMoney.GetValueOrDefault(), 2);
                _hsSelectSummaryModel.PayDiscountMoney =
                    MathCalculateUtil.Round(_hsSelectSummaryModel.PayDiscountMoney + sh.PayDiscountMoney.GetValueOrDefault(), 2);
            }
            else
            {
                _hsSelectSummaryModel.Count -= 1;
                _hsSelectSummaryModel.Weight =
                    MathCalculateUtil.Round(_hsSelectSummaryModel.Weight - sh.NetWeight.GetValueOrDefault(), 2);
                _hsSelectSummaryModel.Money =
                    MathCalculateUtil.Round(_hsSelectSummaryModel.Money - sh.Money.GetValueOrDefault(), 2);
                _hsSelectSummaryModel.PayMoney =
                    MathCalculateUtil.Round(_hsSelectSummaryModel.PayMoney - sh.PayMoney.GetValueOrDefault(), 2);
                _hsSelectSummaryModel.PayDiscountMoney =
                    MathCalculateUtil.Round(_hsSelectSummaryModel.PayDiscountMoney - sh.PayDiscountMoney.GetValueOrDefault(), 2);
            }
        }

        /// <summary>
        /// 确认按钮点击事件
        /// </summary>
        private void HsConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Count tracks the selected records; when it is zero, a message is shown and the
            // window stays open.
            if (_hsSelectSummaryModel.Count == 0)
            {
                new MessageWindow("无核算单据", false, false, this, MessageType.Info).ShowDialog(false);
                return;
            }

            // CalculateHs is called with no arguments before the window closes.
            _hsWindow.CalculateHs();

            DoClose();
        }

        /// <summary>
        /// 打印销签点击
        /// </summary>
        private void PrintSh_OnClick(object sender, RoutedEventArgs e)
        {
            // The toggle is saved at once, so the next time the window loads it starts from this
            // choice.
            _isPrintXq = !_isPrintXq;
            Print_Yes_Path.Visibility = _isPrintXq ? Visibility.Visible : Visibility.Collapsed;
            PrintConfig.Set("print_sh_hs_xq", _isPrintXq ? "1" : "0");

        }

        #endregion
    }
}
