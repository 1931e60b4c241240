/*
 * Help window owned by the caller's window; releasing a mouse button directly on its shadow grid
 * reactivates the owner and closes the window.
 */
using System.Windows;
using System.Windows.Input;

namespace RenlaDex.sh.window
{
    public partial class FkHelpWindow
    {
        public FkHelpWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on elements inside the grid report their own source, so they leave the window
            // open.
            if (Equals(e.Source, ShadowGrid))
            {
                Owner.Activate();
                Close();
            }
        }
    }
}
