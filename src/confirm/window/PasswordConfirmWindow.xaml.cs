/*
 * Asks the current employee to confirm their password in a modal dialog, and only on success
 * invokes the caller's ConfirmButtonClick callback. The check is the same two-stage one used by
 * the lock screen: the MD5 of the input is matched against the local employee row chosen by the
 * login mode's system parameter, with the server's current employee as the fallback, and that
 * server record also refreshes the local row. Cancel and the close button simply dismiss the
 * dialog and the shade window created in ShowDialog, and the callback does not run.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.employee.model;
using RenlaDex.login.window;
using RenlaDex.main.window;
using RenlaDex.result;

namespace RenlaDex.confirm.window
{
    /// <summary>
    /// PasswordConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordConfirmWindow
    {
        public delegate void ConfirmButtonClickEvent();

        /// <summary>
        /// This is a public delegate field, not an event, so callers can add handlers with += or
        /// replace them with =. It runs only after a successful password check, once both windows
        /// are closed.
        /// </summary>
        public ConfirmButtonClickEvent ConfirmButtonClick;

        /// <summary>
        /// 标识是否正在向服务器请求数据
        /// </summary>
        private volatile bool _requesting = false;
        private ShadeWindow _shadeWindow;

        public PasswordConfirmWindow(Window owner, string title = null)
        {
            InitializeComponent();
            if (!string.IsNullOrWhiteSpace(title))
            {
                TitleLabel.Text = title;
            }
            Owner = owner;

            // 设置宽高
            double unit = (double) Application.Current.Resources["BasicFontSize"];
            // With a BasicFontSize of 16, the dialog is 320 wide and 184 high; the resource must
            // be a boxed double.
            Width = unit * 20;
            Height = unit * 11.5;

            PasswordTextBox.Focus();

            // 如果用户名是shb123456，则将密码设为123456，且不能修改密码
            if (TenantInfoCache.TenantInfo.Username == "shb123456")
            {
                // The "shb123456" account gets a fixed, disabled password, so a confirmation for
                // it needs no typing.
                SetTryPasswordAndDisablePassword();
            }
        }
        
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing from the header dismisses the dialog without invoking ConfirmButtonClick.
            DoClose();
        }

        private void SetTryPasswordAndDisablePassword()
        {
            PasswordTextBox.Password = "123456";
            PasswordTextBox.IsEnabled = false;
        }

        /// <summary>
        /// 鼠标按下窗口头部区域事件，用于拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 右类型按钮【确认】单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            var password = PasswordTextBox.Password;
            if (string.IsNullOrWhiteSpace(password))
            {
                MessageWindow messageWindow = new MessageWindow("请输入密码！", false, false, this);
                messageWindow.ConfirmButtonClick += () => PasswordTextBox.Focus();
                messageWindow.ShowDialog();
            }
            else
            {
                // The hash of the input is what gets compared, both locally and against the server
                // record.
                var passwordInput = RenlaDex.common.utils.Md5Utils.Md5Encrypt(PasswordTextBox.Password);
                string code;
                // ShMode reads "sh_employee_code", and every other mode reads "gh_employee_code".
                if (LoginWindow.CurrentMode == Constants.ShMode)
                {
                    code = ParamCacheUtils.Get("sh_employee_code", "t_system_param");
                }
                else
                {
                    code = ParamCacheUtils.Get("gh_employee_code", "t_system_param");
                }
                string sql = "select * from t_employee where employee_code = @code";
                // If no row exists for the code, employee is null and the server fallback receives
                // a null id.
                var employee = RenlaDex.common.SqliteHelper.Instance.Query<Employee>(Constants.AutoMode, sql, new[] { new SQLiteParameter("@code", code) }).FirstOrDefault();
                if (employee != null && employee.Password == passwordInput)
                {
                    DoClose();
                    // The callback is invoked only after DoClose, so it runs with the dialog and
                    // shade already closed.
                    if (ConfirmButtonClick != null) ConfirmButtonClick();
                }
                else
                {
                    // This returns at once; the server result is handled when the awaited request
                    // completes.
                    ValidateServerPassword(employee?.Id, passwordInput);
                }
            }
        }

        private async void ValidateServerPassword(string employeeId, string password)
        {
            // A request already in flight causes further confirmations to be ignored until the
            // finally block resets the flag.
            if (_requesting) return;
            _requesting = true;
            try
            {
                LoadingWindow.Current.Show(this);

                // Task.Run keeps the HTTP call off the UI thread, and the await returns to it for
                // the window work that follows.
                var result = await Task.Run(() => ByHttpClient.Get<Employee>("/tenant/employees/current", null, true));

                LoadingWindow.Current.Hide();
                if (result.Code == "1" && result.Data != null)
                {
                    var tenantEmployee = result.Data;
                    // A blank server password exits without a message or callback, leaving the
                    // dialog open.
                    if (string.IsNullOrWhiteSpace(tenantEmployee.Password)) return;
                    // Code "0000" also stores its password hash as the "password" system
                    // parameter.
                    if (tenantEmployee.EmployeeCode == "0000")
                    {
                        // 将归口密码保存
                        RenlaDex.system.model.SystemParam.Set("password", tenantEmployee.Password);
                    }
                    // Copying the server hash into the local row lets the next confirmation
                    // succeed offline.
                    SqliteHelper.Instance.Update(Constants.AutoMode, new Employee{Id = tenantEmployee.Id, Password = tenantEmployee.Password});
                    if (tenantEmployee.Password == password)
                    {
                        DoClose();
                        // A success on the server path closes the dialog and fires the callback in
                        // the same order as the local path.
                        if (ConfirmButtonClick != null) ConfirmButtonClick();
                        return;
                    }
                }
                // Failure covers a non-"1" result code, missing data and a hash mismatch.
                var messageWindow = new MessageWindow("密码不正确！", false, false, this, MessageType.Error);
                
                messageWindow.ConfirmButtonClick += () =>
                {
                    PasswordTextBox.Focus();
                    PasswordTextBox.Clear();
                };
                messageWindow.ShowDialog();
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _requesting = false;
            }
        }

        /// <summary>
        /// 左类型按钮【取消】单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes without the callback, so the caller sees no confirmation.
            DoClose();
        }

        /// <summary>
        /// 显示密码确认窗口
        /// </summary>
        public new void ShowDialog()
        {
            // 创建遮罩窗口
            _shadeWindow = new ShadeWindow();
            // Layering: original owner, then shade, then this dialog. DoClose reads the original
            // owner back through Owner.Owner.
            _shadeWindow.Owner = Owner;
            _shadeWindow.Show();

            Owner = _shadeWindow;
            
            base.ShowDialog();
        }

        private void DoClose(){
            // 窗口关闭时，窗口显示到当前窗口的父窗口(MainWindow)
            var mainWindow = Owner.Owner;
            if (mainWindow != null)
            {
                mainWindow.Activate();
            }

            // 关闭窗口
            Close();
            // The shade is closed after the dialog so that the original owner regains activation.
            Owner.Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts like Confirm, which re-enters the same path guarded by the requesting
            // flag.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                RightButton_Click(null, null);
            }
        }
    }
}
