/*
 * Shows a list of ShHistoryModel records in a window sized from the list length and centred on the
 * primary screen. ShowDialog puts a ShadeWindow between the given owner and this window, so the
 * chain becomes owner → shade → this. DoClose relies on that chain to reactivate the owner and
 * close both windows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RenlaDex.main.window;
using RenlaDex.sh.model;
using Window = System.Windows.Window;

namespace RenlaDex.sh.window
{
    /// <summary>
    /// ShHistoryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShHistoryWindow : Window
    {
        private ShadeWindow _shadeWindow;

        public ShHistoryWindow(Window owner, List<ShHistoryModel> observedList, string title)
        {
            InitializeComponent();

            this.Owner = owner;

            // Height grows with the item count and is held between ten base widths and 1.5 times
            // the width. With baseWidth 10 and 3 items, (5.7+3.5)*10+4 = 96 is raised to 100, and
            // the cap is 390.
            double baseWidth = (double)Application.Current.Resources["BasicWidth"];
            this.Width = baseWidth * 26;
            //高度根据list数量计算
            double height = (observedList.Count * 1.9 + 3.5) * baseWidth + observedList.Count + 1;
            //最小高度
            if (height < baseWidth * 10)
            {
                height = baseWidth * 10;
            }

            if (height > this.Width * 1.5)
            {
                height = this.Width * 1.5;
            }

            this.Height = height;

            Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;

            Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;

            TitleTextBlock.Text = title;
            HistoryItemsControl.ItemsSource = new ObservableCollection<ShHistoryModel>(observedList);
        }

        public new void ShowDialog()
        {
            // This is not truly modal, because Show returns at once; clicking the shade closes
            // both windows.
            _shadeWindow = new ShadeWindow { Owner = this.Owner };
            _shadeWindow.MouseLeftButtonUp += (sender, args) =>
            {
                DoClose();
            };
            _shadeWindow.Show();

            Owner = _shadeWindow;

            Show();
        }

        private void DoClose()
        {
            // Owner is the shade by now, so Owner.Owner is the window passed to the constructor.
            this.Owner.Owner.Activate();
            Close();
            this.Owner.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
