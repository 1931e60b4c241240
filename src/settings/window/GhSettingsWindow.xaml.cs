using System.Windows;
using System.Windows.Input;
using RenlaDex.settings.page;

namespace RenlaDex.settings.window
{
    /// <summary>
    /// GhSettingsWindow.xaml 的交互逻辑：代购小票设置，内容为 GhPrintPage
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
            Width = unit * 48;
            Height = unit * 32;

            SettingsFrame.Navigate(new GhPrintPage(this));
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
