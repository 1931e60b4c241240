/*
 * Help popup that closes when the shaded area around it is clicked and returns focus to its owner.
 */
using System.Windows;
using System.Windows.Input;

namespace RenlaDex.gh.hs.window
{
    /// <summary>
    /// 核算结果详情
    /// </summary>
    public partial class HsHelpWindow
    {
        public HsHelpWindow(Window owner)
        {
            InitializeComponent();

            Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on child elements report those elements as Source, so only a click on the
            // bare shadow grid closes the window.
            if (e.Source.Equals(ShadowGrid))
            {
                Close();
                Owner.Activate();
            }
        }
    }
}
