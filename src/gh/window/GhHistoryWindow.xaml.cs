/*
 * Lists history entries in a window sized to their count and centred on the primary screen. The
 * window sits over a shade window; clicking the shade or the close button closes both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RenlaDex.sh.model;

namespace RenlaDex.gh.window
{
    /// <summary>
    /// GhHistoryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GhHistoryWindow
    {
        private main.window.ShadeWindow _shadeWindow;

        public GhHistoryWindow(Window owner, System.Collections.Generic.List<ShHistoryModel> shList, string text)
        {
            InitializeComponent();

            this.Owner = owner;

            double basicWidth = ((double)Application.Current.Resources[@"BasicWidth"]);
            this.Width = basicWidth * 28;
            // The height grows with the item count and is clamped between 10 BasicWidths and 1.5
            // times the width. With BasicWidth 20 and 3 items, (5.7+3.5)*20+4 = 188, which is
            // raised to 200.
            double height = (shList.Count * 1.9 + 3.5) * basicWidth + shList.Count + 1;
            if (height < (basicWidth * 10))
            {
                height = basicWidth * 10;
            }
            if (height > (this.Width * 1.5))
            {
                height = this.Width * 1.5;
            }
            this.Height = height;

            this.Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
            this.Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;

            this.TitleTextBlock.Text = text;

            this.HistoryItemsControl.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ShHistoryModel>(shList);
        }


        /// <summary>
        /// Shows the window without blocking, despite the name; the shade window owns it and closes
        /// it when clicked.
        /// </summary>
        public new void ShowDialog()
        {
            this._shadeWindow =
                new main.window.ShadeWindow()
                {
                    Owner = this.Owner
                };
            this._shadeWindow.MouseLeftButtonUp += (sender, args) =>
            {
                this.DoClose();
            };
            this._shadeWindow.Show();

            this.Owner = this._shadeWindow;
            this.Show();
        }

        private void DoClose()
        {
            // Owner.Owner is the window passed to the constructor; it is activated so focus
            // returns to it before both windows close.
            this.Owner.Owner.Activate();
            Close();
            Owner.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.DoClose();
        }


        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
