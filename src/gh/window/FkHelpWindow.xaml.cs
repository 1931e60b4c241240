/*
 * Help window tied to its owner window; releasing a mouse button over its shadow grid hands
 * activation back to the owner and closes the help window.
 */
using System.Windows;
using System.Windows.Input;

namespace RenlaDex.gh.window
{
    /// <summary>
    /// Interaction logic for FkHelpWindow.xaml
    /// </summary>
    public partial class FkHelpWindow
    {
        public FkHelpWindow(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release whose routed source is ShadowGrid itself closes the window; releases
            // on other elements leave it open.
            if (Equals(e.Source, ShadowGrid))
            {
                this.Owner.Activate();
                this.Close();
            }
        }
    }
}
