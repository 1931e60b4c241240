/*
 * Builds a settings dialog whose frame hosts a GhPrintPage and whose check box mirrors and toggles
 * the program's auto-start entry through AutoStartUtils. The entry is named after the running
 * module's file name. A click writes the new state and rolls the box back if writing fails, while
 * the header and close button handle dragging and closing.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.settings.page;

namespace RenlaDex.settings.window
{
    /// <summary>
    /// GhSettingsWindow.xaml 的交互逻辑：小票设置（两端共用），内容为 GhPrintPage；另有开机启动开关
    /// </summary>
    public partial class GhSettingsWindow : Window
    {
        public GhSettingsWindow(Window owner = null)
        {
            InitializeComponent();
            Owner = owner;
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // 设置宽高
            double unit = (double) Application.Current.Resources["BasicFontSize"];
            // The size scales with the BasicFontSize resource, which must be a double or the cast
            // throws; a value of 12 gives 576 by 384.
            Width = unit * 48;
            Height = unit * 32;

            SettingsFrame.Navigate(new GhPrintPage(this));
            // 开机启动项的名称同 AutoStartUtils.SetMeStart：程序文件名去掉 .exe
            AutoStartCheckBox.IsChecked = AutoStartUtils.IsExistKey(Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.ModuleName));
        }

        /// <summary>
        /// 开机启动开关：写入或删除注册表启动项，失败（如没有管理员权限）时恢复开关并提示
        /// </summary>
        private void AutoStartCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var isOn = AutoStartCheckBox.IsChecked == true;
            if (!AutoStartUtils.SetMeStart(isOn))
            {
                // Puts the box back so it keeps showing the real state when SetMeStart reports
                // failure.
                AutoStartCheckBox.IsChecked = !isOn;
                new MessageWindow("开机启动设置失败，请以管理员身份运行后重试！", false, false, this, MessageType.Error).ShowDialog();
            }
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
