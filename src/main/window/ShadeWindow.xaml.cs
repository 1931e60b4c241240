/*
 * Lays a translucent window over its owner so dialogs can use it as their owner. Size and position
 * are set in SourceInitialized, before the window first shows.
 */
using System;
using System.Windows;

namespace RenlaDex.main.window
{
    /// <summary>
    /// ShadeWindow.xaml 的交互逻辑：盖在所属窗口上的半透明遮罩，弹框以它为所属窗口
    /// </summary>
    public partial class ShadeWindow : Window
    {
        public ShadeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示前铺满所属窗口；所属窗口最大化或没有所属窗口时铺满屏幕
        /// </summary>
        private void Window_OnSourceInitialized(object sender, EventArgs e)
        {
            if (Owner != null)
            {
                Left = Owner.Left;
                Top = Owner.Top;
                Width = Owner.ActualWidth;
                Height = Owner.ActualHeight;
            }

            // A maximized owner's Left and Top do not describe the screen area it covers, so the
            // shade maximizes instead of copying them.
            if (Owner == null || Owner.WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Maximized;
            }
        }
    }
}
