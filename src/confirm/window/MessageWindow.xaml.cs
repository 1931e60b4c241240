using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RenlaDex.main.window;

namespace RenlaDex.confirm.window
{
    /// <summary>
    /// MessageWindow.xaml 的交互逻辑：提示框。选择类提示（Choice 或 showCancel）带确认和取消按钮
    /// </summary>
    public partial class MessageWindow : Window
    {
        public delegate void ConfirmButtonClickEvent();

        /// <summary>
        /// 点击确认按钮（或回车）后触发
        /// </summary>
        public ConfirmButtonClickEvent ConfirmButtonClick;

        /// <summary>
        /// 正在显示的排队提示框；排队的提示框一个关闭后才显示下一个
        /// </summary>
        private static MessageWindow _queueShowing;

        /// <summary>
        /// 排队的提示框让出位置（关闭或显示失败）时触发
        /// </summary>
        private static event EventHandler QueueReleased;

        private ShadeWindow _shadeWindow;

        /// <summary>
        /// 标题为“系统提示”的提示框
        /// </summary>
        /// <param name="message">提示内容</param>
        /// <param name="showCancel">是否显示取消按钮（询问用户是否继续时为true）</param>
        /// <param name="topmost">是否置顶显示</param>
        /// <param name="owner">所属窗口</param>
        /// <param name="messageType">提示类型</param>
        public MessageWindow(string message, bool showCancel = false, bool topmost = false, Window owner = null,
            MessageType messageType = MessageType.Info)
            : this("系统提示", message, showCancel, topmost, owner, messageType)
        {
        }

        public MessageWindow(string title, string message, bool showCancel, bool topmost, Window owner,
            MessageType messageType)
        {
            InitializeComponent();
            TitleLabel.Text = title;
            MessageTextBlock.Text = message;
            Topmost = topmost;
            Owner = owner;
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            if (!showCancel && messageType != MessageType.Choice)
            {
                CancelButton.Visibility = Visibility.Collapsed;
            }

            if (messageType == MessageType.Success)
            {
                MessageTextBlock.Foreground = Brushes.Green;
            }
            else if (messageType == MessageType.Error)
            {
                MessageTextBlock.Foreground = Brushes.Red;
            }

            // 设置宽度
            double unit = (double) Application.Current.Resources["BasicFontSize"];
            Width = unit * 20;
        }

        /// <summary>
        /// 显示提示框（模态）；ShowDialog() 也调用此方法（派生类的方法优先）
        /// </summary>
        /// <param name="shadowInOwner">是否在所属窗口上加遮罩</param>
        /// <param name="queue">是否排队：有排队的提示框正在显示时，等它关闭后再显示</param>
        /// <param name="autoCloseSeconds">大于0时，到时自动关闭（不触发确认）</param>
        public void ShowDialog(bool shadowInOwner = false, bool queue = false, double autoCloseSeconds = 0)
        {
            if (queue)
            {
                var waited = false;
                while (_queueShowing != null)
                {
                    var frame = new DispatcherFrame();
                    EventHandler release = (sender, args) => frame.Continue = false;
                    QueueReleased += release;
                    Dispatcher.PushFrame(frame);
                    QueueReleased -= release;
                    waited = true;
                }

                // 等待期间所属窗口已关闭，不再显示
                if (waited && Owner != null && !Owner.IsVisible)
                {
                    return;
                }

                _queueShowing = this;
            }

            if (shadowInOwner && Owner != null)
            {
                // 创建遮罩窗口
                _shadeWindow = new ShadeWindow { Owner = Owner };
                _shadeWindow.Show();
                Owner = _shadeWindow;
            }

            if (autoCloseSeconds > 0)
            {
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(autoCloseSeconds) };
                timer.Tick += (sender, args) =>
                {
                    timer.Stop();
                    Close();
                };
                timer.Start();
            }

            try
            {
                base.ShowDialog();
            }
            finally
            {
                // 显示失败时也要让出排队位置，否则后面排队的提示框一直等待
                ReleaseQueue();
            }
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            if (ConfirmButtonClick != null)
            {
                ConfirmButtonClick();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ConfirmButton_Click(null, null);
            }
        }

        private void Window_OnClosed(object sender, EventArgs e)
        {
            ReleaseQueue();

            if (_shadeWindow != null)
            {
                // 关闭遮罩，窗口显示到遮罩的所属窗口
                var topWindow = _shadeWindow.Owner;
                if (topWindow != null)
                {
                    topWindow.Activate();
                }
                _shadeWindow.Close();
            }
        }

        /// <summary>
        /// 本提示框正占着排队位置时让出，等待中的提示框接着显示
        /// </summary>
        private void ReleaseQueue()
        {
            if (_queueShowing != this)
            {
                return;
            }

            _queueShowing = null;
            if (QueueReleased != null)
            {
                QueueReleased(null, EventArgs.Empty);
            }
        }
    }
}
