/*
 * Keeps one shared loading indicator in Current; constructing a new one closes the previous one,
 * and it must be shown via Show(owner) because the parameterless Show throws.
 */
using System.Windows;

namespace RenlaDex.confirm.window
{
    public partial class LoadingWindow : Window
    {
        public static volatile LoadingWindow Current;

        public LoadingWindow()
        {
            if (Current != null)
            {
                Current.Close();
            }
            InitializeComponent();
            Current = this;
        }

        [System.Obsolete]
        public new void Show()
        {
            throw new System.InvalidOperationException();
        }

        public new void Hide()
        {
            base.Hide();
            // Clearing Owner lets the next Show(owner) attach it to another window.
            Owner = null;
        }

        private new void Close()
        {
            Current = null;
            base.Close();
        }

        public void Show(Window owner)
        {
            Owner = owner;
            base.Show();
        }
    }
}
