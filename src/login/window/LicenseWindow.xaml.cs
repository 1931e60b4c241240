/*
 * Shows the license text in a window owned by the caller. Its size is a fixed multiple of the
 * BasicFontSize resource, for example 448 by 364 when that is 14. The header drags the borderless
 * window.
 */
using System.Windows;
using System.Windows.Input;

namespace RenlaDex.login.window
{
    /// <summary>
    /// LicenseWindow.xaml 的交互逻辑：软件使用许可协议
    /// </summary>
    public partial class LicenseWindow : Window
    {
        public LicenseWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            // 设置宽高
            double unit = (double) Application.Current.Resources["BasicFontSize"];
            Width = unit * 32;
            Height = unit * 26;
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
