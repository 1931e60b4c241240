/*
 * Switches the active employee: the user picks one from a list, types a password, and
 * DoEmployeeLogin posts the MD5 hash to the tenant server on a background task. On success it
 * stores the login time, tenant password, new hash and permission. It then records the employee id
 * and code under sh_ or gh_ keys for the current mode and asks the matching main window to
 * refresh. ShowDialog shows the window non-modally over a ShadeWindow; clicking the shade or
 * pressing Escape closes both.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.interval;
using RenlaDex.common.utils;
using RenlaDex.employee.model;
using RenlaDex.employee.service;
using RenlaDex.login.model;
using RenlaDex.login.window;
using RenlaDex.main.window;
using RenlaDex.result;
using RenlaDex.shift.service;
using RenlaDex.system.model;

namespace RenlaDex.confirm.window
{
    /// <summary>
    /// EmployeeResetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EmployeeResetWindow : Window
    {
        private readonly string _defaultEmployeeCode;
        private ShadeWindow _shadeWindow;
        /// <summary>
        /// Blocks re-entry into DoEmployeeLogin, such as a second Return press while a request is
        /// awaited; the finally block resets it.
        /// </summary>
        private volatile bool _isOnLogin = false;

        public EmployeeResetWindow(Window owner, string employeeCode, List<Employee> employees)
        {
            InitializeComponent();
            Owner = owner;
            _defaultEmployeeCode = employeeCode;
            EmployeeComboBox.ItemsSource = employees;
            var basicWidth = (double)Application.Current.Resources["BasicWidth"];
            Width = basicWidth * 21;
            // Size follows the BasicWidth resource; a value of 40 gives 840 by 560.
            Height = basicWidth * 14;
        }

        private void EmployeeResetWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EmployeeComboBox.SelectedValue = _defaultEmployeeCode;
            // SelectedValue stays null when no employee has the default code, so the first entry
            // is used.
            if (EmployeeComboBox.SelectedValue == null)
            {
                EmployeeComboBox.SelectedIndex = 0;
            }
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        private void EmployeeNameComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching employee clears the typed password.
            Password.Password = "";
            Password.Focus();
        }

        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                EmployeeLoginButton_Click(null, null);
            }
        }

        private void EmployeeLoginButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Password.Password))
            {
                new MessageWindow("请输入密码！", false, false, this, MessageType.Info).ShowDialog();
                Password.Focus();
                return;
            }
            DoEmployeeLogin();
        }

        private async void DoEmployeeLogin()
        {
            if (_isOnLogin)
            {
                return;
            }
            _isOnLogin = true;
            try
            {
                var employee = (Employee) EmployeeComboBox.SelectedItem;
                var employeeCode = (string) EmployeeComboBox.SelectedValue;
                string tenantPassword;
                // For code 0000 the hashed typed password also serves as the tenant password;
                // otherwise the stored one is reused. On success either value is written back to
                // the password parameter.
                if (employeeCode == "0000")
                {
                    tenantPassword = Md5Utils.Md5Encrypt(Password.Password);
                }
                else
                {
                    tenantPassword = SystemParam.Get("password");
                }
                var tenantAuth = new TenantAuth
                {
                    Username = SystemParam.Get("username"),
                    Password = tenantPassword,
                    EmployeeCode = employeeCode,
                    EmployeePassword = Md5Utils.Md5Encrypt(Password.Password),
                    Device = "P@" + SystemParam.Get("mac")
                };
                // The finally block hides this again, so every early return below still removes
                // it.
                LoadingWindow.Current.Show(this);
                // The shift is built before the request but only inserted and uploaded after code
                // "1".
                var shift = ShiftService.MakeShift();
                // The post and the SQLite writes run off the UI thread; login_time takes the
                // server's LoginTime, or SysTime when that is missing or blank.
                Result<TenantLoginRes> loginRes = await Task.Run(() => {
                    var result = ByHttpClient.Post<TenantLoginRes>("/tenant/client/employee/login", tenantAuth);
                    if (result.Code == "1")
                    {
                        var loginData = result.Data;

                        SystemParam.Set("login_time",
                                (loginData == null || string.IsNullOrWhiteSpace(loginData.LoginTime))
                                ? result.SysTime : loginData.LoginTime);
                        SystemParam.Set("password", tenantPassword);
                        var employeeNew = new Employee
                        {
                            Id = employee.Id,
                            Password = tenantAuth.EmployeePassword,
                        };
                        if (loginData != null)
                        {
                            employeeNew.Permission = loginData.Permission;
                        }
                        // Only Id, Password and, when returned, Permission are set on this
                        // Employee.
                        SqliteHelper.Instance.Update(Constants.AutoMode, employeeNew);
                    }
                    return result;
                });
                LoadingWindow.Current.Hide();

                if (loginRes.Code == "1")
                {
                    if (shift != null)
                    {
                        SqliteHelper.Instance.Insert(Constants.AutoMode, shift);
                        // The upload is not awaited.
                        Task.Run(() => ShiftService.UploadShift());
                    }
                }
                else if (loginRes.Code == "account_clear.000001")
                {
                    // Whichever main window is open clears its data and restarts; this window is
                    // left open.
                    if (ClearUtils.IsShWindowOn)
                    {
                        ShMainWindow.Current.ClearDataAndRestart();
                    }else if (ClearUtils.IsGhWindowOn)
                    {
                        GhMainWindow.Current.ClearDataAndRestart();
                    }
                    return;
                }
                else if (loginRes.Code == "RequestTimeout")
                {
                    // After showing the timeout message, the switch still goes ahead only if the
                    // hash equals the password held for the selected employee.
                    ByHttpClient.HandleErrorMessage(loginRes, this);
                    if (employee.Password != tenantAuth.EmployeePassword)
                    {
                        return;
                    }
                }
                else if (loginRes.Code == "login.000003")
                {
                    // This code and any unlisted one clear the field and show a message, leaving
                    // the window open for another try.
                    Password.Password = "";
                    new MessageWindow("账户异常  请联系管理员登录！", false, false, this, MessageType.Info).ShowDialog();
                    Password.Focus();
                    return;
                }
                else
                {
                    Password.Password = "";
                    new MessageWindow(loginRes.Message, false, false, this, MessageType.Info).ShowDialog();
                    Password.Focus();
                    return;
                }
                // Reached on success, or on a timeout with a matching password.
                TenantInfoCache.Employee = EmployeeService.SelectEmployeeByCode(employee.EmployeeCode);
                var currentMode = LoginWindow.CurrentMode;
                // ShMode writes sh_ keys and every other mode gh_ keys, while the refresh below
                // covers only ShMode and GhMode.
                if (Constants.ShMode == currentMode)
                {
                    SystemParam.Set("sh_employee_id", employee.Id);
                    SystemParam.Set("sh_employee_code", employeeCode);
                }
                else
                {
                    SystemParam.Set("gh_employee_id", employee.Id);
                    SystemParam.Set("gh_employee_code", employeeCode);
                }
                currentMode = LoginWindow.CurrentMode;
                //把主窗口的用户信息更改掉
                if (Constants.ShMode == currentMode)
                {
                    ShMainWindow.Current.ResetEmployeeInfo();
                }
                else if (Constants.GhMode == currentMode)
                {
                    GhMainWindow.Current.ResetEmployeeInfo();
                }
                DoClose();
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _isOnLogin = false;
            }
        }

        /// <summary>
        /// This calls Show, not the base ShowDialog, so it returns at once and the window is not
        /// modal.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow {Owner = Owner};
            _shadeWindow.MouseLeftButtonUp += (sender, args) => { DoClose(); };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            Show();
        }

        private void DoClose()
        {
            // Owner is the shade here, so Owner.Owner is the window passed to the constructor.
            var topWindow = Owner.Owner;
            if (topWindow != null)
            {
                topWindow.Activate();
            }
            Close();
            Owner.Close();
        }
    }
}
