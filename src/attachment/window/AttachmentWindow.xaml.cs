/*
 * Shows one attachment image in a window owned by the caller. The window is sized from the shared
 * font size, dragged by its header and closed by a button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RenlaDex.attachment.window
{
    /// <summary>
    /// AttachmentWindow.xaml 的交互逻辑：显示单据附件图片
    /// </summary>
    public partial class AttachmentWindow : Window
    {
        public AttachmentWindow(Window owner, string url)
        {
            InitializeComponent();
            Owner = owner;

            // 设置宽高
            double unit = (double) Application.Current.Resources["BasicFontSize"];
            // The size is 40 by 30 units of BasicFontSize, so 14 gives 560 by 420. The cast needs
            // the resource to be a double.
            Width = unit * 40;
            Height = unit * 30;

            // 图片从附件地址加载
            AttachmentImage.Source = new BitmapImage(new Uri(url));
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
