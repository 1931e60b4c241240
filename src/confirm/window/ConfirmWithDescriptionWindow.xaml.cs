/*
 * A confirmation dialog that shows a message and collects a free-text description, then passes
 * that text to the SubmitButtonClick delegate when confirmed. ShowDialog first shows a ShadeWindow
 * owned by the caller's owner and moves the dialog under the shade. That lets DoClose reach the
 * original window as Owner.Owner, reactivate it, and close both the dialog and the shade.
 */
using System.Windows;
using System.Windows.Input;
using RenlaDex.main.window;

namespace RenlaDex.confirm.window
{
    /// <summary>
    /// ConfirmWithDescriptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmWithDescriptionWindow : Window
    {
        public delegate void SubmitButtonClickEvent(string desc);

        public SubmitButtonClickEvent SubmitButtonClick;

        private ShadeWindow _shadeWindow;

        public ConfirmWithDescriptionWindow(string confirmMessage, Window owner)
        {
            InitializeComponent();
            ConfirmMsgTextBlock.Text = confirmMessage;
            Owner = owner;
            var basicFontSize = (double)Application.Current.Resources["BasicFontSize"];
            // Size follows the app-wide BasicFontSize resource; a value of 14 gives a 280 by 224
            // window.
            Width = basicFontSize * 20;
            Height = basicFontSize * 16;
            DescriptionTextBox.Focus();
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog and shade are closed and the original window is activated before the
            // delegate receives the text.
            DoClose();
            if (SubmitButtonClick != null)
            {
                SubmitButtonClick(DescriptionTextBox.Text);
            }
        }

        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow {Owner = Owner};
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            var topWindow = Owner.Owner;
            if (topWindow != null)
            {
                topWindow.Activate();
            }
            Close();
            Owner.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts like the right button; nulls are passed because RightButton_Click ignores
            // its arguments.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                RightButton_Click(null, null);
            }
        }
    }
}
