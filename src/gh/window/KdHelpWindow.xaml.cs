/*
 * Shows help over its owner; a mouse-up on ShadowGrid reactivates the owner and closes the help.
 */
using System.Windows;
using System.Windows.Input;

namespace RenlaDex.gh.window
{
    /// <summary>
    /// KdHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class KdHelpWindow
    {
        public KdHelpWindow(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse-ups raised by other elements leave the window open.
            if (object.Equals(e.Source, this.ShadowGrid))
            {
                this.Owner.Activate();
                Close();
            }
        }
    }
}
