/*
 * Help window bound to the owner window it is given; releasing the mouse on the ShadowGrid
 * backdrop reactivates that owner and closes it.
 */
using System.Windows;
using System.Windows.Input;


namespace RenlaDex.vip.window
{
    /// <summary>
    /// VipJsHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipJsHelpWindow : Window
    {

        public VipJsHelpWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release whose source is the backdrop itself counts; clicks on its content
            // leave the window open.
            if (!Equals(e.Source, ShadowGrid)) return;
            Owner.Activate();
            Close();
        }
    }
}
