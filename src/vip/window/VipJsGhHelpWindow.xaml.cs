/*
 * Help window attached to a given owner window; it closes itself when the user clicks its shaded
 * backdrop and returns focus to the owner.
 */
using System.Windows;
using System.Windows.Input;


namespace RenlaDex.vip.window
{
    /// <summary>
    /// VipJsGhHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipJsGhHelpWindow : Window
    {

        public VipJsGhHelpWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases whose routed source is a child element are ignored, so only the bare
            // backdrop dismisses.
            if (!Equals(e.Source, ShadowGrid)) return;
            Owner.Activate();
            Close();
        }
    }
}
