/*
 * Lets the user choose which of the passed Gh orders go into the accounting, shows them as
 * widgets, and keeps a running summary of count, weight and money. Every order starts selected and
 * the totals are seeded on load. After that, each widget click adds or subtracts that order's
 * values. Confirming with at least one order selected calls back into the owning HsWindow, then
 * closes this window and the shade window that ShowDialog sets as its owner, so the window must be
 * opened through that ShowDialog.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.gh.control;
using RenlaDex.gh.hs.model;
using RenlaDex.gh.model;
using RenlaDex.main.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;

namespace RenlaDex.gh.hs.window
{
    /// <summary>
    /// HsSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GhHsSelectWindow
    {
        /// <summary>
        /// This is the list the caller passed, or an empty list when that is null, so the Selected
        /// flags set on load change the caller's own items.
        /// </summary>
        private readonly List<Gh> _ghList;
        private readonly double _basicWidth;
        private readonly GhHsSelectSummaryModel _ghHsSelectSummaryModel;

        private readonly HsWindow _hsWindow;
        private readonly string _vipName;

        private ShadeWindow _shadeWindow;

        private bool _isPrintXq = false;

        /// <summary>
        /// 结束核算
        /// </summary>
        /// <param name="hsWindow"></param>
        /// <param name="ghList"></param>
        public GhHsSelectWindow(HsWindow hsWindow, List<Gh> ghList, string vipName)
        {
            InitializeComponent();

            // Owner starts as the HsWindow and is replaced by the shade window in ShowDialog,
            // while _hsWindow keeps the direct reference.
            this.Owner = _hsWindow = hsWindow;
            _ghList = ghList;
            _vipName = vipName;

            if (_ghList == null) _ghList = new List<Gh>(0);
            _ghHsSelectSummaryModel = new GhHsSelectSummaryModel();

            _basicWidth = (double)Application.Current.Resources["BasicWidth"];

            // Size follows the app-wide BasicWidth resource: with BasicWidth 20, Height is 739 and
            // Width 1330.2, and the window is then centred on the primary screen.
            Height = _basicWidth * 37 - 1;
            Width = Height * 1.8;

            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
        }

        private void CalculateLayoutSize()
        {
            // Fits three widgets per row, and runs on Loaded so the wrap panel already has a
            // measured ActualWidth.
            double productWidgetWidth = GhOrderWrapPanel.ActualWidth / 3;

            this.Resources["ProductWidgetWidth"] = productWidgetWidth;
            this.Resources["ProductWidgetHeight"] = _basicWidth * 10;
        }

        /// <summary>
        /// 容器头部鼠标按下事件
        /// <para>使容器可以被移动</para>
        /// </summary>
        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 窗口加载完成后
        /// </summary>
        private void HsSelectWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Any stored value other than "0", including a missing one, turns detail printing on.
            _isPrintXq = PrintConfig.Get("print_gh_hs_xq") != "0";
            Print_Yes_Path.Visibility = _isPrintXq ? Visibility.Visible : Visibility.Collapsed;

            CalculateLayoutSize();

            SummaryContainer.DataContext = _ghHsSelectSummaryModel;

            double weight = 0;
            double money = 0;
            foreach (var ghListModel in _ghList)
            {
                // Every order starts selected so the totals match the widgets. A null Weight or
                // Money counts as 0, and each running sum is rounded to 2 places.
                ghListModel.Selected = true;
                ghListModel.VipName = _vipName;

                weight = MathCalculateUtil.Round((weight + (ghListModel.Weight ?? 0)), 2);
                money = MathCalculateUtil.Round((money + (ghListModel.Money ?? 0)), 2);
            }

            _ghHsSelectSummaryModel.Count = _ghList.Count;
            _ghHsSelectSummaryModel.Weight = weight;
            _ghHsSelectSummaryModel.Money = money;

            GhOrderWrapPanel.ItemsSource = new ObservableCollection<Gh>(_ghList);
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.Show();

            // With the shade window as owner, Owner.Owner in DoClose is the HsWindow.
            Owner = _shadeWindow;

            base.ShowDialog();
        }

        private void DoClose()
        {
            // Depends on ShowDialog having run, so the HsWindow behind the shade gets focus back
            // before both windows close.
            Owner.Owner.Activate();

            this.Close();
            Owner.Close();
        }

        private void CalculateSummary_Click(object sender, RoutedEventArgs e)
        {
            //选中订单
            DhsWidget view = (DhsWidget)sender;
            Gh ghListModel = view.Gh;

            // Selected is read as the state after the click. For example, selecting an order of
            // weight 3.25 moves a total of 12.5 to 15.75, and deselecting it moves the total back,
            // with the count changing by one each way.
            if (ghListModel.Selected == true)
            {
                _ghHsSelectSummaryModel.Count += 1;
                _ghHsSelectSummaryModel.Weight = MathCalculateUtil.Round(_ghHsSelectSummaryModel.Weight + (ghListModel.Weight ?? 0), 2);
                _ghHsSelectSummaryModel.Money = MathCalculateUtil.Round(_ghHsSelectSummaryModel.Money + (ghListModel.Money ?? 0), 2);
            }
            else
            {
                _ghHsSelectSummaryModel.Count -= 1;
                _ghHsSelectSummaryModel.Weight = MathCalculateUtil.Round(_ghHsSelectSummaryModel.Weight - (ghListModel.Weight ?? 0), 2);
                _ghHsSelectSummaryModel.Money = MathCalculateUtil.Round(_ghHsSelectSummaryModel.Money - (ghListModel.Money ?? 0), 2);
            }
        }

        /// <summary>
        /// 确认核算
        /// </summary>
        private void HsConfirm_Click(object sender, RoutedEventArgs e)
        {
            //已选中数目： _ghHsSelectSummaryModel.Count
            if (_ghHsSelectSummaryModel.Count == 0)
            {
                new MessageWindow("无核算单据", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }

            _hsWindow.CalculateHs();

            DoClose();
        }

        private void PrintSh_OnClick(object sender, RoutedEventArgs e)
        {
            // Flips the flag, its tick mark and the saved setting together.
            _isPrintXq = !_isPrintXq;
            Print_Yes_Path.Visibility = _isPrintXq ? Visibility.Visible : Visibility.Collapsed;

            PrintConfig.Set("print_gh_hs_xq", _isPrintXq ? "1" : "0");
        }
    }
}
