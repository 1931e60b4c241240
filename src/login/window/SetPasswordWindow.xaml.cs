/*
 * Asks for a new password twice, checks it, and passes its MD5 to the callback given by the
 * caller. Checks run in a fixed order: blank, shorter than 6 characters, then mismatch. Each
 * failure shows a message and puts focus back on the box to fix. Enter works the same as the
 * confirm button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;

namespace RenlaDex.login.window
{
    /// <summary>
    /// SetPasswordWindow.xaml 的交互逻辑：账户未设置密码时设置密码，确认后把MD5后的密码交给回调
    /// </summary>
    public partial class SetPasswordWindow : Window
    {
        private readonly Action<string> _onPasswordSet;

        public SetPasswordWindow(Window owner, Action<string> onPasswordSet)
        {
            InitializeComponent();
            Owner = owner;
            _onPasswordSet = onPasswordSet;

            // 设置宽度
            double unit = (double) Application.Current.Resources["BasicFontSize"];
            Width = unit * 20;

            PasswordTextBox.Focus();
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 右类型按钮【确定】单击事件
        /// </summary>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            var password = PasswordTextBox.Password;
            // Whitespace-only input is rejected here; spaces inside a longer password still count
            // toward its length.
            if (string.IsNullOrWhiteSpace(password))
            {
                var messageWindow = new MessageWindow("请输入密码！", false, false, this);
                messageWindow.ConfirmButtonClick += () => PasswordTextBox.Focus();
                messageWindow.ShowDialog();
                return;
            }

            // For example, a 5-character password stops here and never reaches the match check.
            if (password.Length < 6)
            {
                var messageWindow = new MessageWindow("密码不能少于6个字符！", false, false, this);
                messageWindow.ConfirmButtonClick += () => PasswordTextBox.Focus();
                messageWindow.ShowDialog();
                return;
            }

            if (password != ConfirmPasswordTextBox.Password)
            {
                var messageWindow = new MessageWindow("两次输入的密码不一致！", false, false, this);
                messageWindow.ConfirmButtonClick += () => ConfirmPasswordTextBox.Focus();
                messageWindow.ShowDialog();
                return;
            }

            // The dialog closes before the callback runs, so anything the callback shows does not
            // sit under this window.
            Close();
            // 与账户密码登录一致，提交MD5后的密码
            _onPasswordSet(Md5Utils.Md5Encrypt(password));
        }

        /// <summary>
        /// 左类型按钮【取消】单击事件
        /// </summary>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Null arguments are acceptable because RightButton_Click never reads them.
                RightButton_Click(null, null);
            }
        }
    }
}
