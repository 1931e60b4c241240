/*
 * Runs the client's two-stage sign-in: first a tenant login by phone captcha or by username and
 * password, then an employee login by QR scan or by picking an employee and typing a password.
 * Window_Loaded picks the starting stage from TenantInfoCache. Server calls run on Task.Run while
 * LoadingWindow covers the window, and their results are handled back on the UI thread. A tenant
 * login wipes local SQLite data and syncs both modes before showing the employee stage. An
 * employee login syncs the chosen mode, stores the employee and mode in SystemParam and ends in
 * GotoHomePage. The LoginModel flags select the visible panel, and MQTT messages refresh the
 * employee list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.interval;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.customize;
using RenlaDex.employee.model;
using RenlaDex.employee.service;
using RenlaDex.login.model;
using RenlaDex.result;
using RenlaDex.shift.service;
using RenlaDex.sync.service;
using RenlaDex.system.model;
using RenlaDex.tenant.model;
using RenlaDex.upgrade;
using Newtonsoft.Json;
using LoginMode = RenlaDex.login.model.LoginMode;

namespace RenlaDex.login.window
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow
    {
        /// <summary>
        /// Items bound to EmployeeComboBox. ResetEmployeeSource and the login.000003 branch of
        /// DoEmployeeLogin refill it as a filtered view of _employees.
        /// </summary>
        private readonly ObservableCollection<Employee> _observedEmployee = new ObservableCollection<Employee>();

        /// <summary>
        /// Every employee returned for the current mode by the last ResetEmployeeSource call,
        /// enabled or not. The admin-only branch of DoEmployeeLogin searches it for code 0000.
        /// </summary>
        private List<Employee> _employees;
        /// <summary>
        /// Set when the server rejects an employee login with login.000003, so later list reloads
        /// keep only employee 0000. A return to tenant login, through GotoTenantLogin or the
        /// cleared-account branch after a QR login, resets it.
        /// </summary>
        private bool _isOnlyAdminCanLogin;

        /// <summary>
        /// Bound as MainPanel's DataContext. Setting one of its Is...Login flags switches the
        /// visible login panel, and the QR polling methods stop once IsQrLogin turns false.
        /// </summary>
        private readonly LoginModel _loginModel = new LoginModel();


        /// <summary>
        /// Holds the live window from the constructor until GotoHomePage clears it, so the public
        /// ClearAndShowTenantLogin, UpdateTime and ShowUpgradeInfo can be reached from outside the
        /// window.
        /// </summary>
        public static LoginWindow Current = null;
        /// <summary>
        /// Device value read from ParamCacheUtils in LoadQrCode and sent as the P@ device part of
        /// the QR request.
        /// </summary>
        private string _mac = null;
        /// <summary>
        /// Re-entry guard for LoginButton_Click. The Enter key and the button both call it, and the
        /// flag makes a second call return while the first is still awaiting the server.
        /// </summary>
        private volatile bool _login;
        /// <summary>
        /// Same kind of guard for RetrieveCaptcha_OnClick, so repeated clicks do not start several
        /// captcha requests at once.
        /// </summary>
        private volatile bool _retrievingCaptcha;
        /// <summary>
        /// Mode the current server work belongs to, exposed through CurrentMode. It is -1 during
        /// tenant-level calls, ShMode or GhMode while syncing or logging in an employee, and null
        /// right after a tenant login. GotoHomePage opens the main window that matches it. It is
        /// static, so it outlives this window.
        /// </summary>
        private static int? _currentMode;
        /// <summary>
        /// Close-confirmation dialog last shown by ShowConfirmShutDownDialog. LoginWindow_OnClosing
        /// checks it, so a second close request while the dialog is open does nothing.
        /// </summary>
        private MessageWindow _messageWindow;
        /// <summary>
        /// Identifier returned by the captcha request. DoCaptchaLogin sends it alongside the typed
        /// code, and it stays null until a captcha has been requested.
        /// </summary>
        private string _captchaId;

        /// <summary>
        /// Countdown timer for the resend button. It is stopped and replaced on every successful
        /// captcha request.
        /// </summary>
        private DispatcherTimer _timer;

        public static int? CurrentMode => _currentMode;

        /// <summary>
        /// Sizes the window to 64% of the primary screen width at a 3:2 ratio, capped at 90% of the
        /// screen height, and centres it. For 1920x1080 that gives 1228.8 by 819.2. On 2560x1080
        /// the height of 1092.3 exceeds 972, so it becomes 972 and the width 1458, placed at Left
        /// 551.
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();

            var primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
            var primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
            Width = primaryScreenWidth * 0.64;
            Height = Width * 2d / 3d;
            if (Height > primaryScreenHeight * 0.9)
            {
                Height = primaryScreenHeight * 0.9;
                Width = Height * 3d / 2d;
            }

            Left = (primaryScreenWidth - Width) / 2;
            Top = (primaryScreenHeight - Height) / 2;

            // The login background is decoded at the window's size rather than at the image's full
            // size. Freeze makes the bitmap read-only so WPF can share it.
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri("pack://application:,,,/Resources/background/1920/login.jpg");
            bitmapImage.DecodePixelWidth = (int)Width;//读取流的宽度
            bitmapImage.DecodePixelHeight = (int)Height;//读取流的高度
            bitmapImage.EndInit();
            bitmapImage.Freeze();
            Background = new ImageBrush(bitmapImage);

            // Registers this as the active login window. GotoHomePage undoes both assignments when
            // it hands off.
            Current = this;
            ClearUtils.IsLoginWindowOn = true;
        }

        /// <summary>
        /// Wires the window up once it is loaded and picks the first panel. With a cached tenant it
        /// goes to the employee stage, defaulting to QR login; otherwise it shows the phone captcha
        /// login.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ShowLoading and the login paths all go through LoadingWindow.Current, so a new
            // LoadingWindow is created here when there is none.
            if (LoadingWindow.Current == null)
            {
                new LoadingWindow();
            }

            TimeInterval.GetInstance().Start();
            MainPanel.DataContext = _loginModel;
            // Employee and tenant-config changes pushed over MQTT reach MqttMsgReceived.
            // GotoHomePage removes the handler before closing.
            LoginMqttClient.LoginMessageDealer += MqttMsgReceived;
            EmployeeComboBox.ItemsSource = _observedEmployee;
            LoginModeComboBox.ItemsSource = new ObservableCollection<LoginMode> { new LoginMode { Text = "代收模式", Mode = Constants.ShMode }, new LoginMode { Text = "代购模式", Mode = Constants.GhMode } };
            // The saved mode is applied to the mode combo box only when a tenant is already known.
            var loginMode = SystemParam.GetLoginMode();
            if (TenantInfoCache.TenantInfo != null)
            {
                _loginModel.IsQrLogin = true;
                _loginModel.LoginMode = loginMode;
                //保存最近一次的班次信息
                ShiftService.SaveLastShiftWhenOpen(loginMode);
                // The MQTT connect, keyed by the tenant id, runs off the UI thread so the window
                // can finish loading while it connects.
                System.Threading.Tasks.Task.Run(() =>
                {
                    LoginMqttClient.Connect(Convert.ToString(TenantInfoCache.TenantInfo.TenantId));
                });
                PasswordTextBox.Focus();
                // The try account username that TryCircle_OnClick fills in skips QR login. The
                // employee stage opens with the password prefilled and both the employee choice
                // and the password locked, leaving only the login button.
                if (string.Equals(TenantInfoCache.TenantInfo.Username, "shb123456"))
                {
                    _loginModel.IsEmployeeLogin = true;
                    PasswordTextBox.Password = "123456";
                    PasswordTextBox.IsEnabled = false;
                    EmployeeComboBox.IsEnabled = false;
                    LoginButton.Focus();
                }
                else
                {
                    QrCodeLogin_Click(null, null);
                }
            }
            else
            {
                // No tenant is cached yet, so the tenant stage starts with phone and captcha.
                _loginModel.IsCaptchaLogin = true;
                MobilePhoneTextBox.Focus();
            }

            // Runs after the panel is chosen and publishes the background brush and the size
            // resources derived from the screen width.
            CalculateFontSize();
        }

        /// <summary>
        /// Requests a QR code for the tenant and, when it arrives, shows it and starts polling its
        /// ticket through DoLoginCheck. A non-success code that is not an upgrade notice waits 2.5
        /// seconds and calls this method again. The loop therefore keeps trying until the server
        /// answers, IsQrLogin is cleared, or the app closes for an upgrade. A success without a
        /// ticket or image falls back to password login.
        /// </summary>
        private async void LoadQrCode()
        {
            // Stays null when QR login is no longer selected, which skips all handling below.
            Result<ClientLoginInfo> result = null;
            if (_loginModel.IsQrLogin)
            {
                _mac = ParamCacheUtils.Get("mac");
                var queryParam = $"&tenantType=7&device=P@{_mac}&username={TenantInfoCache.TenantInfo.Username}";

                result = await System.Threading.Tasks.Task.Run(() =>
                {
                    return ByHttpClient.GetWithoutToken<ClientLoginInfo>(ByHttpClient.MakeClientLoginUrl($"/tenant/login/qrcode?size=400{queryParam}"));
                });
            }

            // IsQrLogin is checked again after the await because the panel can change while the
            // request runs; a response that arrives after a switch is then dropped.
            if (_loginModel.IsQrLogin && result != null)
            {
                if (result.Code == "1")
                {
                    if (result.Data != null && !string.IsNullOrWhiteSpace(result.Data.Ticket) && !string.IsNullOrWhiteSpace(result.Data.ImageBase64))
                    {
                        var base64 = result.Data.ImageBase64;
                        // Strips any data-URI header such as data:image/png;base64, by keeping
                        // what follows the first comma. With no comma, IndexOf gives -1, so the
                        // whole string is decoded.
                        var content = base64.Substring(base64.IndexOf(",") + 1);
                        var bytes = Convert.FromBase64String(content);
                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = new MemoryStream(bytes);
                        bitmapImage.EndInit();
                        LoginQrCodeImage.Source = bitmapImage;
                        // Polling starts only after the image is on screen. From here DoLoginCheck
                        // and WaitAndRedoLoginCheck keep the loop going for this ticket.
                        DoLoginCheck(result.Data.Ticket);
                    }
                    else
                    {
                        new MessageWindow("请使用密码登录！", false, false, this).ShowDialog(false);
                        PasswordLogin_Click(null, null);
                        return;
                    }
                }
                else
                {
                    // Any error code goes through DealUpgrade first. When it reports an upgrade,
                    // the window is already closing and the retry is skipped.
                    if (DealUpgrade(new Result<object>
                    {
                        Code = result.Code,
                        Message = result.Message,
                        Others = result.Others
                    }))
                    {
                        return;
                    }

                    // The 2.5 second pause runs on a pool thread so the UI stays responsive
                    // between retries. The recursive call then starts a fresh request.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        Thread.Sleep(2500);
                    });
                    LoadQrCode();
                }
            }
        }

        /// <summary>
        /// Asks the server for the state of a QR ticket and branches on LoginState. A state of 1
        /// with complete data logs the employee in, 2 requests a new QR code, and 3 polls the same
        /// ticket again after a pause. A state of 9 wipes the account and returns to tenant login,
        /// and any other value falls back to password login. Error codes other than an upgrade also
        /// lead to another poll of the same ticket.
        /// </summary>
        private async void DoLoginCheck(string ticket)
        {
            Result<ClientLoginInfo> result = null;
            if (_loginModel.IsQrLogin)
            {
                result = await System.Threading.Tasks.Task.Run(() => ByHttpClient.GetWithoutToken<ClientLoginInfo>(ByHttpClient.MakeClientLoginUrl($"/tenant/qrcode/login/check?ticket={ticket}")));
            }

            if (_loginModel.IsQrLogin && result != null)
            {
                if (result.Code == "1")
                {
                    var clientLoginInfo = result.Data;
                    if (clientLoginInfo == null || clientLoginInfo.LoginState == null)
                    {
                        new MessageWindow("请使用密码登录！", false, false, this).ShowDialog(false);
                        PasswordLogin_Click(null, null);
                        return;
                    }

                    var loginState = clientLoginInfo.LoginState;

                    if (loginState == 9)
                    {
                        new MessageWindow("账户已清空  请重新登录！", false, false, this).ShowDialog(false);
                        ClearUtils.StopAndClearAll();
                        GotoTenantLogin();
                        return;
                    }

                    if (loginState == 1)
                    {
                        // State 1 needs an employee id, a token, a login time and a TenantType of
                        // 7 or 8. Those two are the only types DoEmployeeLoginFromClient maps to a
                        // mode; anything missing goes to password login instead.
                        if (string.IsNullOrWhiteSpace(clientLoginInfo.EmployeeId)
                            || string.IsNullOrWhiteSpace(clientLoginInfo.Token)
                            || string.IsNullOrWhiteSpace(clientLoginInfo.LoginTime)
                            || (clientLoginInfo.TenantType != 7 && clientLoginInfo.TenantType != 8))
                        {
                            new MessageWindow("请使用密码登录！", false, false, this).ShowDialog(false);
                            PasswordLogin_Click(null, null);
                            return;
                        }

                        DoEmployeeLoginFromClient(clientLoginInfo);
                    }
                    else if (loginState == 2)
                    {
                        LoadQrCode();
                    }
                    else if (loginState == 3)
                    {
                        WaitAndRedoLoginCheck(ticket);
                    }
                    else
                    {
                        new MessageWindow("请使用密码登录！", false, false, this).ShowDialog(false);
                        PasswordLogin_Click(null, null);
                    }
                }
                else
                {
                    if (DealUpgrade(new Result<object>
                    {
                        Code = result.Code,
                        Message = result.Message,
                        Others = result.Others
                    }))
                    {
                        return;
                    }

                    WaitAndRedoLoginCheck(ticket);
                }
            }
        }

        /// <summary>
        /// Completes a QR login with the data the scan returned. The background task encodes its
        /// outcome as a number: 1 for success, 2 for a sync failure or unknown employee, 5 when the
        /// sync cleared the account, and 3 for an unmapped TenantType. The UI part treats 3 like
        /// success, but DoLoginCheck only passes types 7 and 8, so 3 is not reached from there.
        /// </summary>
        private async void DoEmployeeLoginFromClient(ClientLoginInfo clientLoginInfo)
        {
            try
            {
                var loginTime = clientLoginInfo.LoginTime;
                ShowLoading();
                // The token from the scan is installed before any sync runs.
                ByHttpClient.ResetToken(clientLoginInfo.Token);
                var result = await System.Threading.Tasks.Task.Run(() =>
                {
                    // A null TenantType becomes 0 and returns 3 without syncing.
                    var mode = clientLoginInfo.TenantType ?? 0;
                    if (mode == 7)
                    {
                        // _currentMode is set before each sync and later chooses the main window
                        // in GotoHomePage. Type 7 syncs through SyncService and type 8 through
                        // GhSyncService.
                        _currentMode = Constants.ShMode;
                        var shSyncResult = SyncService.DoSync(false);
                        // A sync result of 2 wipes all local state and is reported as 5. A result
                        // of 0 is reported as 2, so the QR flow restarts.
                        if (shSyncResult == 2)
                        {
                            ClearUtils.StopAndClearAll();
                            return 5;
                        }

                        if (shSyncResult == 0)
                        {
                            return 2;
                        }
                    }
                    else if (mode == 8)
                    {
                        _currentMode = Constants.GhMode;
                        var ghSyncResult = GhSyncService.DoSync(false);
                        if (ghSyncResult == 2)
                        {
                            ClearUtils.StopAndClearAll();
                            return 5;
                        }

                        if (ghSyncResult == 0)
                        {
                            return 2;
                        }
                    }
                    else
                    {
                        return 3;
                    }

                    // The employee is looked up locally after the sync, and a missing record
                    // counts as a failure.
                    var employee = EmployeeService.SelectById(clientLoginInfo.EmployeeId);

                    if (employee == null)
                    {
                        return 2;
                    }

                    // Permission comes from the scan response, not from the local record, before
                    // the employee is cached in TenantInfoCache.
                    employee.Permission = clientLoginInfo.Permission;
                    TenantInfoCache.Employee = employee;

                    // Employee id and code are stored under the key pair for the active mode.
                    // ResetEmployeeSource reads the matching code key to preselect the same
                    // employee next time in that mode.
                    if (_currentMode == 1)
                    {
                        SystemParam.Set("sh_employee_id", employee.Id);
                        SystemParam.Set("sh_employee_code", employee.EmployeeCode);
                    }
                    else
                    {
                        SystemParam.Set("gh_employee_id", employee.Id);
                        SystemParam.Set("gh_employee_code", employee.EmployeeCode);
                    }

                    SystemParam.Set("last_login_mode", Convert.ToString(_currentMode.GetValueOrDefault()));
                    SystemParam.Set("login_time", loginTime);
                    return 1;
                });

                // Hidden on the UI thread before any dialog appears. The finally hides it again if
                // anything above threw.
                LoadingWindow.Current.Hide();
                // Outcome 5 clears every field and returns to phone captcha login, the same reset
                // GotoTenantLogin performs.
                if (result == 5)
                {
                    new MessageWindow("账户已清空  请重新登录！", false, false, this).ShowDialog();
                    MobilePhoneTextBox.Text = "";
                    PasswordTextBox.Password = "";
                    UsernameTextBox.Text = "";
                    CaptchaTextBox.Text = "";
                    _isOnlyAdminCanLogin = false;
                    _loginModel.IsCaptchaLogin = true;
                    MobilePhoneTextBox.Focus();
                }
                else if (result == 2)
                {
                    // Outcome 2 shows a retry message and fetches a new QR code, which restarts
                    // the scan loop.
                    new MessageWindow("登录失败  请稍后重试！", false, false, this).ShowDialog(false);
                    LoadQrCode();
                }
                else
                {
                    // On success the login MQTT session is closed before the main window opens
                    // with the login time from the scan.
                    LoginMqttClient.Disconnect();
                    GotoHomePage(loginTime);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }
        }

        /// <summary>
        /// Pauses 2.5 seconds off the UI thread and then polls the same ticket again. IsQrLogin is
        /// tested both before and after the pause, so switching to password or captcha login during
        /// the wait ends the polling loop.
        /// </summary>
        private async void WaitAndRedoLoginCheck(string ticket)
        {
            if (!_loginModel.IsQrLogin)
            {
                return;
            }

            await Task.Run(() =>
            {
                Thread.Sleep(2500);
            });
            if (_loginModel.IsQrLogin)
            {
                DoLoginCheck(ticket);
            }
        }

        /// <summary>
        /// 登录按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches to the login path for the visible panel. The _login flag is set before
            // the first await, so a second click or Enter press during the request returns at
            // once.
            if (_login)
            {
                return;
            }

            _login = true;
            try
            {
                // The panel flag in _loginModel picks the path. While QR login is showing, none of
                // the branches match and nothing happens.
                if (_loginModel.IsCaptchaLogin)
                {
                    await DoCaptchaLogin(null);
                }
                else if (_loginModel.IsUsernameLogin)
                {
                    await DoUsernameLogin();
                }
                else if (_loginModel.IsEmployeeLogin)
                {
                    await DoEmployeeLogin();
                }
            }
            finally
            {
                // Cleared in finally so that an exception in a login path does not leave the
                // button permanently ignored.
                _login = false;
            }
        }

        /// <summary>
        /// Tenant login by phone number and SMS captcha. The password is null when called from the
        /// login button. It carries a new password when SetPasswordWindow calls back after the
        /// server answered login.100001, and it is then sent along with the same captcha.
        /// </summary>
        private async Task DoCaptchaLogin(string password)
        {
            var mobilePhone = MobilePhoneTextBox.Text;
            if (string.IsNullOrWhiteSpace(mobilePhone))
            {
                new MessageWindow("请输入手机号！", false, false, this).ShowDialog();
                MobilePhoneTextBox.Focus();
                return;
            }

            if (!InputCheck.MobilePhoneCheck(mobilePhone))
            {
                new MessageWindow("请输入正确的手机号！", false, false, this).ShowDialog(false);
                MobilePhoneTextBox.Focus();
                return;
            }


            if (string.IsNullOrWhiteSpace(CaptchaTextBox.Text))
            {
                new MessageWindow("请输入验证码！", false, false, this).ShowDialog();
                CaptchaTextBox.Focus();
                return;
            }

            // Codes shorter than four characters are rejected locally without a server call.
            if (CaptchaTextBox.Text.Length < 4)
            {
                new MessageWindow("验证码错误！", false, false, this).ShowDialog();
                CaptchaTextBox.Focus();
                return;
            }

            Result<TenantLoginRes> result = null;
            try
            {
                ShowLoading();
                var mac = SystemParam.Get("mac");
                var tenantAuth = new TenantAuth
                {
                    MobilePhone = MobilePhoneTextBox.Text.Trim(),
                    CaptchaId = _captchaId,
                    Captcha = CaptchaTextBox.Text.Trim(),
                    Device = "P@" + mac
                };
                if (!string.IsNullOrWhiteSpace(password))
                {
                    tenantAuth.Password = password;
                }

                // DealTenantLoginRes runs inside the same task, so the local wipe and both syncs
                // also stay off the UI thread. Passing null as the password makes it store
                // employee 0000's password as the tenant password after the sync.
                result = await System.Threading.Tasks.Task.Run(() =>
                {
                    _currentMode = -1;
                    var res =
                        ByHttpClient.Post<TenantLoginRes>("/tenant/client/captcha/login", tenantAuth);
                    return DealTenantLoginRes(res, null, mac);
                });
                LoadingWindow.Current.Hide();
            }
            finally
            {
                // DealTenantLogin sits in finally so the response is handled here. If the task
                // threw, result is still null and DealTenantLogin returns without doing anything.
                LoadingWindow.Current.Hide();
                DealTenantLogin(result);
            }
        }

        /// <summary>
        /// 账户密码登录
        /// </summary>
        private async Task DoUsernameLogin()
        {
            // The password is hashed with Md5Utils before sending. The same hash goes to
            // DealTenantLoginRes, which stores it as the tenant password that later employee
            // logins send.
            if (string.IsNullOrWhiteSpace(UsernameTextBox.Text))
            {
                new MessageWindow("请输入账号！", false, false, this).ShowDialog();
                UsernameTextBox.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(PasswordTextBox.Password))
            {
                new MessageWindow("请输入密码！", false, false, this).ShowDialog();
                PasswordTextBox.Focus();
                return;
            }

            Result<TenantLoginRes> result;
            try
            {
                ShowLoading();
                var mac = SystemParam.Get("mac");
                var tenantAuth = new TenantAuth
                {
                    Username = UsernameTextBox.Text,
                    Password = Md5Utils.Md5Encrypt(PasswordTextBox.Password),
                    Device = "P@" + mac
                };
                result = await System.Threading.Tasks.Task.Run(() =>
                {
                    _currentMode = -1;
                    var res =
                        ByHttpClient.Post<TenantLoginRes>("/tenant/client/login", tenantAuth);
                    return DealTenantLoginRes(res, tenantAuth.Password, mac);
                });

                LoadingWindow.Current.Hide();
                DealTenantLogin(result);
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }
        }

        /// <summary>
        /// Runs on the background thread right after a tenant login request and turns a successful
        /// response into a freshly filled local store. A success without OpenId or DeviceCode is
        /// rewritten to code 0 with a message, and a failed sync yields a new result with code 5.
        /// DealTenantLogin then shows the message of either one. Other non-success codes pass
        /// through unchanged for DealTenantLogin to interpret.
        /// </summary>
        private Result<TenantLoginRes> DealTenantLoginRes(Result<TenantLoginRes> res, string password, string mac)
        {
            if (res.Code != "1")
            {
                return res;
            }

            var data = res.Data;
            if (data == null || string.IsNullOrWhiteSpace(data.OpenId) || string.IsNullOrWhiteSpace(data.DeviceCode))
            {
                res.Code = "0";
                res.Message = "缺少返回信息\r\n请联系管理员！";
                return res;
            }

            //重置本地数据
            SqliteHelper.Instance.DropAllData();
            // The parameter cache is cleared together with the database. The mac, open id and
            // device code are written back right after the wipe because they must survive it.
            ParamCacheUtils.Clear();
            //update param to cache
            SystemParam.Set("mac", mac);
            SystemParam.Set("tenant_open_id", data.OpenId);
            SystemParam.Set("device_code", data.DeviceCode);

            //获取公司参数 执行一次交易数据的拉取
            _currentMode = Constants.GhMode;
            // The Gh side syncs first and then the Sh side, with _currentMode set before each. A
            // result of 0 from either stops the login with code 5.
            var ghSyncResult = GhSyncService.SyncAfterTenantLogin();
            if (ghSyncResult == 0)
            {
                return new Result<TenantLoginRes>
                {
                    Code = "5",
                    Message = "同步数据失败  请稍后重试！"
                };
            }

            _currentMode = Constants.ShMode;
            var shSyncResult = SyncService.SyncAfterTenantLogin();
            if (shSyncResult == 0)
            {
                return new Result<TenantLoginRes>
                {
                    Code = "5",
                    Message = "同步数据失败  请稍后重试！"
                };
            }

            // TenantInfoCache.TenantInfo is read only after both syncs. Its username is saved for
            // DoEmployeeLogin, which sends it back as the tenant user.
            SystemParam.Set("username", TenantInfoCache.TenantInfo.Username);
            // Username login passes its MD5 hash here. Captcha login passes null, and the password
            // of employee 0000 from the freshly synced data is stored instead.
            if (!string.IsNullOrWhiteSpace(password))
            {
                SystemParam.Set("password", password);
            }
            else
            {
                var employee = EmployeeService.SelectEmployeeByCode("0000");
                SystemParam.Set("password", employee.Password);
            }
            return res;
        }

        /// <summary>
        /// Returns true only for the code upgrade.000000. It shows the server's message or a
        /// default one, opens the download page and closes the app, and callers then stop
        /// processing that response. The page comes from Others["appPath"] when that is an http or
        /// https URL, and from a fixed default otherwise. An error while opening the page is
        /// logged, and the method still returns true.
        /// </summary>
        private bool DealUpgrade(Result<object> result)
        {
            if (result != null && result.Code == "upgrade.000000")
            {
                string message = result.Message;
                if (string.IsNullOrWhiteSpace(message))
                {
                    message = "发现新版本，请升级！";
                }

                new MessageWindow(message, false, false, this, MessageType.Info).ShowDialog();
                try
                {
                    string appPath = "https://www.vendor.example";
                    if (result.Others != null && result.Others.ContainsKey("appPath"))
                    {
                        appPath = result.Others["appPath"] as string;
                        if (!IsWebUrl(appPath))
                        {
                            appPath = "https://www.vendor.example";
                        }
                    }

                    Process.Start(new ProcessStartInfo(appPath) { UseShellExecute = true });
                    // Unhooking LoginWindow_OnClosing first keeps it from cancelling the close and
                    // asking for confirmation.
                    Closing -= LoginWindow_OnClosing;
                    DoClose();
                }
                catch (Exception e)
                {
                    App.log.Error(e.Message);
                    App.log.Error(e.StackTrace);
                }

                return true;
            }

            return false;
        }

        private static bool IsWebUrl(string value)
        {
            Uri uri;
            return !string.IsNullOrWhiteSpace(value)
                   && Uri.TryCreate(value, UriKind.Absolute, out uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Applies a tenant login result on the UI thread. Error codes are checked for an upgrade
        /// first. Then login.100001 opens SetPasswordWindow, whose callback reruns DoCaptchaLogin
        /// with the new password without awaiting it. After the message, login.100000 resets the
        /// captcha panel and any other code clears only the password. Success switches to the
        /// employee stage.
        /// </summary>
        private void DealTenantLogin(Result<TenantLoginRes> result)
        {
            if (result == null)
            {
                return;
            }

            if (result.Code != "1")
            {
                if (DealUpgrade(new Result<object> { Code = result.Code, Message = result.Message, Others = result.Others }))
                {
                    return;
                }

                if (result.Code == "login.100001")
                {
                    new SetPasswordWindow(this, p =>
                    {
                        DoCaptchaLogin(p);
                    }).ShowDialog();
                }
                else
                {
                    new MessageWindow(result.Message, false, false, this, MessageType.Info).ShowDialog(true);

                    if (result.Code == "login.100000")
                    {
                        _loginModel.IsCaptchaLogin = true;
                        MobilePhoneTextBox.Text = "";
                        CaptchaTextBox.Text = "";
                        MobilePhoneTextBox.Focus();
                    }
                    else
                    {
                        PasswordTextBox.Password = "";
                        PasswordTextBox.Focus();
                    }
                }
            }
            else
            {
                // After a tenant login no mode is active yet. The saved mode fills the combo box,
                // and the employee list preselects 0000.
                _currentMode = null;
                _loginModel.LoginMode = SystemParam.GetLoginMode();
                PasswordTextBox.Password = "";
                ResetEmployeeSource(_loginModel.LoginMode, "0000");
                PasswordTextBox.Focus();
                _loginModel.IsEmployeeLogin = true;
                // The try account gets the same locked, prefilled employee login as in
                // Window_Loaded.
                if (string.Equals(TenantInfoCache.TenantInfo.Username, "shb123456"))
                {
                    PasswordTextBox.Password = "123456";
                    EmployeeComboBox.IsEnabled = false;
                    PasswordTextBox.IsEnabled = false;
                    LoginButton.Focus();
                }

                // Sent off the UI thread. The login MQTT client connects with null here, whereas
                // Window_Loaded passes the tenant id.
                Task.Run(() =>
                {
                    //清除客户端在线信息
                    ByHttpClient.SendWithoutResponse("/tenant/logout");
                    LoginMqttClient.Connect(null);
                });
            }
        }

        /// <summary>
        /// Lays LoadingWindow exactly over this window, restored from any minimised state, and
        /// passes this window to its Show overload. Every call in this class is paired with
        /// LoadingWindow.Current.Hide in a finally.
        /// </summary>
        private void ShowLoading()
        {
            LoadingWindow.Current.WindowState = WindowState.Normal;
            LoadingWindow.Current.Left = Left;
            LoadingWindow.Current.Top = Top;
            LoadingWindow.Current.Width = Width;
            LoadingWindow.Current.Height = Height;
            LoadingWindow.Current.Show(this);
        }

        /// <summary>
        /// Second-stage login for the employee chosen in the combo box. The employee password is
        /// always the MD5 of the typed text. For employee 0000 the tenant password is that same
        /// hash; otherwise it is the one stored at tenant login, falling back to employee 0000's
        /// local password. On success the local employee row gets the new hash and permission, the
        /// mode's data is synced, and the window hands off to GotoHomePage.
        /// </summary>
        private async Task DoEmployeeLogin()
        {
            if (string.IsNullOrWhiteSpace(PasswordTextBox.Password))
            {
                new MessageWindow("请输入密码！", false, false, this).ShowDialog();
                PasswordTextBox.Focus();
                return;
            }

            // login_time is blanked first, and a successful request writes the server's time again
            // inside the task.
            SystemParam.Set("login_time", "");
            string tenantPassword;
            var employee = (Employee)EmployeeComboBox.SelectedItem;
            var selectedEmployeeCode = (string)EmployeeComboBox.SelectedValue;
            string employeePassword;
            if (selectedEmployeeCode == "0000")
            {
                tenantPassword = employeePassword = Md5Utils.Md5Encrypt(PasswordTextBox.Password);
            }
            else
            {
                tenantPassword = SystemParam.Get("password");
                if (string.IsNullOrWhiteSpace(tenantPassword))
                {
                    tenantPassword = EmployeeService.SelectEmployeeByCode("0000").Password;
                }

                employeePassword = Md5Utils.Md5Encrypt(PasswordTextBox.Password);
            }

            var tenantAuth = new TenantAuth
            {
                Username = SystemParam.Get("username"),
                Password = tenantPassword,
                EmployeeCode = selectedEmployeeCode,
                EmployeePassword = employeePassword,
                Device = "P@" + ParamCacheUtils.Get("mac")
            };

            Result<TenantLoginRes> result;
            Func<Result<TenantLoginRes>> employeeLogin = null;
            try
            {
                ShowLoading();
                // Everything in this delegate runs on a pool thread: the HTTP post, the local
                // update and the sync. It reports a cleared account by setting res.Code to 5.
                employeeLogin = () =>
                {
                    _currentMode = _loginModel.LoginMode;
                    var res =
                        ByHttpClient.Post<TenantLoginRes>("/tenant/client/employee/login", tenantAuth);

                    var update = false;
                    if (res.Code == "1")
                    {
                        var loginData = res.Data;
                        // The server's LoginTime is stored when present, and the response's
                        // SysTime otherwise.
                        SystemParam.Set("login_time", loginData == null || string.IsNullOrWhiteSpace(loginData.LoginTime) ? res.SysTime : loginData.LoginTime);
                        SystemParam.Set("password", tenantPassword);
                        //保存收货/代购 用户密码
                        var emp = new Employee
                        {
                            Id = employee.Id,
                            Password = tenantAuth.EmployeePassword
                        };
                        if (loginData != null)
                        {
                            emp.Permission = loginData.Permission;
                        }

                        SqliteHelper.Instance.Update(_loginModel.LoginMode, emp);
                        update = true;
                    }
                    else if (res.Code == "RequestTimeout")
                    {
                        // After a timeout the login is accepted offline only if the typed hash
                        // matches the locally stored employee password, and the sync still runs.
                        if (employee.Password == tenantAuth.EmployeePassword)
                        {
                            update = true;
                        }
                    }

                    // A sync result of 2 wipes all local data and marks the response as 5, which
                    // the code below treats as a cleared account.
                    if (update)
                    {
                        if (_loginModel.LoginMode == Constants.ShMode)
                        {
                            var syncResult = SyncService.DoSync(false);
                            if (syncResult == 2)
                            {
                                ClearUtils.StopAndClearAll();
                                res.Code = "5";
                            }
                        }
                        else
                        {
                            var syncResult = GhSyncService.DoSync(false);
                            if (syncResult == 2)
                            {
                                ClearUtils.StopAndClearAll();
                                res.Code = "5";
                            }
                        }
                    }

                    return res;
                };

                result = await System.Threading.Tasks.Task.Run(employeeLogin);
                LoadingWindow.Current.Hide();
                // Result codes are checked in this order: upgrade, account_clear.000001,
                // RequestTimeout, login.000003, then 5. Only code 1, or a timeout whose hash
                // matched, reaches the home page.
                if (DealUpgrade(new Result<object>
                {
                    Code = result.Code,
                    Message = result.Message,
                    Others = result.Others
                }))
                {
                    return;
                }

                if (result.Code == "account_clear.000001")
                {
                    ClearUtils.StopAndClearAll();
                    GotoTenantLogin();
                    new MessageWindow("账户已清空  请重新登录！", false, false, this).ShowDialog();
                    return;
                }
                else if (result.Code == "RequestTimeout")
                {
                    // During a timeout, a mismatch against the stored hash is reported as a wrong
                    // password, while a match falls through to the normal success path.
                    if (employee.Password != tenantAuth.EmployeePassword)
                    {
                        PasswordTextBox.Password = "";
                        new MessageWindow("密码不正确！", false, false, this).ShowDialog();
                        PasswordTextBox.Focus();
                        return;
                    }
                }
                else if (result.Code == "login.000003")
                {
                    // login.000003 narrows the list to employee 0000 and sets
                    // _isOnlyAdminCanLogin. Later reloads through ResetEmployeeSource keep the
                    // same restriction until a return to tenant login clears it.
                    new MessageWindow("账户异常  请联系管理员登录！", false, false, this).ShowDialog();
                    _isOnlyAdminCanLogin = true;
                    _observedEmployee.Clear();
                    foreach (var emp in _employees)
                    {
                        if (emp.EmployeeCode == "0000")
                        {
                            _observedEmployee.Add(emp);
                            break;
                        }
                    }

                    EmployeeComboBox.SelectedValue = "0000";
                    PasswordTextBox.Password = "";
                    PasswordTextBox.Focus();
                    return;
                }
                else if (result.Code == "5")
                {
                    ClearUtils.StopAndClearAll();
                    GotoTenantLogin();
                    new MessageWindow("账户已清空  请重新登录！", false, false, this).ShowDialog();
                    return;
                }
                else
                {
                    if (result.Code != "1")
                    {
                        PasswordTextBox.Password = "";
                        new MessageWindow(result.Message, false, false, this).ShowDialog();
                        PasswordTextBox.Focus();
                        return;
                    }
                }

                // The cached employee is re-read from the mode's database after the update, so it
                // carries the new password hash and permission. The first row with that code is
                // used.
                TenantInfoCache.Employee = SqliteHelper.Instance.Query<Employee>(_loginModel.LoginMode, "select * from t_employee where employee_code = @employeeCode", new[] { new SQLiteParameter("@employeeCode", employee.EmployeeCode) })[0];
                //保存系统参数
                if (_loginModel.LoginMode == Constants.ShMode)
                {
                    SystemParam.Set("sh_employee_id", employee.Id);
                    SystemParam.Set("sh_employee_code", selectedEmployeeCode);
                }
                else
                {
                    SystemParam.Set("gh_employee_id", employee.Id);
                    SystemParam.Set("gh_employee_code", selectedEmployeeCode);
                }

                // The employee keys and last_login_mode are written only after every result check
                // above has passed.
                SystemParam.Set("last_login_mode", Convert.ToString(_loginModel.LoginMode));
                LoginMqttClient.Disconnect();
                // GotoHomePage receives the server's SysTime here, not the stored login_time, as
                // the reference for pruning exports.
                GotoHomePage(result.SysTime);
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }
        }

        /// <summary>
        /// Hands off to the main window of the active mode. It connects that mode's MQTT client,
        /// shows its window, and starts its periodic sync and shift upload in the background. A
        /// CurrentMode other than ShMode, including null, opens the Gh window.
        /// </summary>
        private void GotoHomePage(string loginTime)
        {
            if (CurrentMode == Constants.ShMode)
            {
                ShMqttClient.Connect(null);
                new ShMainWindow().Show();
                Task.Run(() =>
                {
                    SyncService.StartInterval();
                    ShiftService.UploadShift();
                });
            }
            else
            {
                GhMqttClient.Connect(null);
                new GhMainWindow().Show();
                Task.Run(() =>
                {
                    GhSyncService.StartInterval();
                    ShiftService.UploadShift();
                });
            }

            // Undoes what the constructor and Window_Loaded registered. It also unhooks
            // LoginWindow_OnClosing so that Close does not turn into a shutdown prompt.
            ClearUtils.IsLoginWindowOn = false;
            Current = null;
            LoginMqttClient.LoginMessageDealer -= MqttMsgReceived;
            Closing -= LoginWindow_OnClosing;
            Close();

            // Expired exports are pruned relative to the login time, or to TimeInterval's current
            // time when none was given. The date parsing happens inside the task.
            Task.Run(() =>
            {
                ExportUtils.RemoveExpired(string.IsNullOrWhiteSpace(loginTime) ? TimeInterval.GetInstance().CurrentTime() : DateTime.Parse(loginTime));
            });
        }

        /// <summary>
        /// Returns to the phone captcha panel with every field empty and the admin-only restriction
        /// lifted. It does not clear stored data; every caller here runs ClearUtils.StopAndClearAll
        /// before it.
        /// </summary>
        private void GotoTenantLogin()
        {
            MobilePhoneTextBox.Text = "";
            CaptchaTextBox.Text = "";
            UsernameTextBox.Text = "";
            PasswordTextBox.Password = "";
            _isOnlyAdminCanLogin = false;
            _loginModel.IsCaptchaLogin = true;
            MobilePhoneTextBox.Focus();
        }

        /// <summary>
        /// 重置员工列表数据源
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="employeeCode"></param>
        private void ResetEmployeeSource(int mode, string employeeCode)
        {
            // Rebuilds the combo box list and its selection. When the tenant config forbids
            // employee logins or _isOnlyAdminCanLogin is set, only the first employee with code
            // 0000 is listed; otherwise every employee whose EnableFlag is 1 is listed. A null
            // employeeCode means the code saved for that mode. If the chosen code is not in the
            // list, the selection falls back to 0000, so a saved code of a now-disabled employee
            // ends on 0000.
            _observedEmployee.Clear();
            _employees = EmployeeService.SelectAllEmployeeForLogin(mode);
            if (!TenantConfig.AllowEmployeeLogin() || _isOnlyAdminCanLogin)
            {
                foreach (var emp in _employees)
                {
                    if (emp.EmployeeCode == "0000")
                    {
                        _observedEmployee.Add(emp);
                        break;
                    }
                }
            }
            else
            {
                foreach (var emp in _employees)
                {
                    if (emp.EnableFlag == 1)
                    {
                        _observedEmployee.Add(emp);
                    }
                }
            }

            //保存的员工ID
            if (employeeCode == null)
            {
                if (mode == Constants.ShMode)
                {
                    employeeCode = SystemParam.Get("sh_employee_code");
                }
                else
                {
                    employeeCode = SystemParam.Get("gh_employee_code");
                }
            }

            EmployeeComboBox.SelectedValue = employeeCode;
            // SelectedValue stays null when no item has that code, and that is how the fallback
            // detects a missing employee.
            if (EmployeeComboBox.SelectedValue == null)
            {
                EmployeeComboBox.SelectedValue = "0000";
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The close button and the window's Closing event both go through the same
            // confirmation dialog.
            ShowConfirmShutDownDialog();
        }

        /// <summary>
        /// 员工登录时 回车键登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box submits through LoginButton_Click, so the _login guard
            // also covers key presses.
            if (e.Key == Key.Return)
            {
                LoginButton_Click(null, null);
            }
        }

        /// <summary>
        /// 清空账户密码
        /// </summary>
        public void ClearAndShowTenantLogin()
        {
            // Dispatcher.Invoke lets code on other threads clear the account and reset to tenant
            // login. The caller stays blocked until the dialog is dismissed.
            Dispatcher.Invoke(() =>
            {
                ClearUtils.StopAndClearAll();
                GotoTenantLogin();
                new MessageWindow("账户已清空  请重新登录！", false, false, this).ShowDialog();
            });
        }

        /// <summary>
        /// 重新设置员工信息
        /// </summary>
        /// <param name="key"></param>
        /// <param name="o"></param>
        private void MqttMsgReceived(string key, object o)
        {
            // The list reload is marshalled with Dispatcher.Invoke, so the handler works whatever
            // thread LoginMqttClient raises it on. Only the Employee and TenantConfig keys trigger
            // a reload. The current selection is passed on, so it survives when that employee is
            // still listed.
            if (string.IsNullOrWhiteSpace(key) || o == null)
            {
                return;
            }

            Dispatcher.Invoke(() =>
            {
                if (key == "Employee" || key == "TenantConfig")
                {
                    var empCode = ((Employee)EmployeeComboBox.SelectedItem)?.EmployeeCode;
                    ResetEmployeeSource(_loginModel.LoginMode, empCode);
                }
            });
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void LoginWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Every close request is cancelled here. The real close happens only after a handler
            // unhooks this method and closes again, as DoClose's callers do. While the
            // confirmation dialog is visible, further requests are ignored.
            e.Cancel = true;
            if (_messageWindow != null && _messageWindow.IsVisible)
            {
                return;
            }

            try
            {
                // Any exception from showing the dialog is discarded, and the window stays open.
                ShowConfirmShutDownDialog();
            }
            catch (Exception)
            {
            }
        }

        private void ShowConfirmShutDownDialog()
        {
            // The dialog is kept in _messageWindow so LoginWindow_OnClosing can tell it is already
            // open.
            _messageWindow = new MessageWindow("您确定要关闭应用吗？", true, true, this, MessageType.Choice);
            _messageWindow.ConfirmButtonClick += () =>
            {
                Closing -= LoginWindow_OnClosing;
                DoClose();
            };
            _messageWindow.ShowDialog();
        }

        private void DoClose()
        {
            // Close and Shutdown are queued with BeginInvoke, so they run after the current
            // handler and its dialog have returned.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Close();
                Application.Current.Shutdown();
            }));
        }

        /// <summary>
        /// Hides Window.Show with new, so the field clearing runs only when the window is shown
        /// through a LoginWindow reference.
        /// </summary>
        public new void Show()
        {
            UsernameTextBox.Text = "";
            PasswordTextBox.Password = "";
            MobilePhoneTextBox.Text = "";
            CaptchaTextBox.Text = "";
            base.Show();
        }

        /// <summary>
        /// 字体初始化
        /// </summary>
        private void CalculateFontSize()
        {
            //获取窗口背景图片配置值
            var backgroundConfig = SystemParam.Get("window_background");
            // Loads the background image named by window_background, defaulting to A1, and
            // publishes it with a set of sizes scaled to the primary screen width into Application
            // resources. Each key is removed before it is added, because ResourceDictionary.Add
            // throws on an existing key and Remove of an absent key does nothing.
            if (string.IsNullOrWhiteSpace(backgroundConfig))
            {
                backgroundConfig = "A1";
            }

            BitmapImage bitmapImage;
            ImageBrush imageBrush;
            try
            {
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri("pack://application:,,,/Resources/background/1920/" + backgroundConfig + ".jpg");
                // Decoding is capped at 1920 by 1080 pixels. A 2560x1440 screen still decodes at
                // 1920x1080, and the brush stretches the result.
                bitmapImage.DecodePixelWidth = (int)(SystemParameters.PrimaryScreenWidth > 1920 ? 1920 : SystemParameters.PrimaryScreenWidth);//读取流的宽度
                bitmapImage.DecodePixelHeight = (int)(SystemParameters.PrimaryScreenHeight > 1080 ? 1080 : SystemParameters.PrimaryScreenHeight);//读取流的高度
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                imageBrush = new ImageBrush(bitmapImage);

                Application.Current.Resources.Remove("WindowBackgroundImage");
                Application.Current.Resources.Add("WindowBackgroundImage", imageBrush);
            }
            catch
            {
                // If building the configured image throws, the same steps are repeated with A1.
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri("pack://application:,,,/Resources/background/1920/A1.jpg", UriKind.RelativeOrAbsolute);
                bitmapImage.DecodePixelWidth = (int)(SystemParameters.PrimaryScreenWidth > 1920 ? 1920 : SystemParameters.PrimaryScreenWidth);//读取流的宽度
                bitmapImage.DecodePixelHeight = (int)(SystemParameters.PrimaryScreenHeight > 1080 ? 1080 : SystemParameters.PrimaryScreenHeight);//读取流的高度
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                imageBrush = new ImageBrush(bitmapImage);

                Application.Current.Resources.Remove("WindowBackgroundImage");
                Application.Current.Resources.Add("WindowBackgroundImage", imageBrush);
            }

            var primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
            // The base unit is the screen width divided by 90 and rounded down: 1920 / 12 / 3 * 2
            // / 5 = 21.33, giving 21. Most sizes below are multiples or offsets of it. At 1920
            // wide the header is 63, the login header 105 and the page header 73.5.
            var basicFontSize = Math.Floor(primaryScreenWidth / 12 / 3 * 2 / 5);
            var headerHeight = basicFontSize * 3;
            var loginHeaderHeight = basicFontSize * 5;
            // Content height is what remains below the header: 1080 - 63 = 1017 on a 1080-high
            // screen. MainMenuControlHeight is a fourteenth of it, about 72.6.
            var contentHeight = SystemParameters.PrimaryScreenHeight - headerHeight;

            Application.Current.Resources.Remove("HeaderHeight");
            Application.Current.Resources.Add("HeaderHeight", headerHeight);
            Application.Current.Resources.Remove("LoginHeaderHeight");
            Application.Current.Resources.Add("LoginHeaderHeight", loginHeaderHeight);

            Application.Current.Resources.Remove("PageHeaderHeight");
            Application.Current.Resources.Add("PageHeaderHeight", basicFontSize * 3.5);

            Application.Current.Resources.Remove("BasicFontSize");
            Application.Current.Resources.Add("BasicFontSize", basicFontSize);

            // The LFontSize keys add to the base and the SFontSize keys subtract from it. With a
            // base of 21 they range from 36 down to 14.
            Application.Current.Resources.Remove("LFontSize15");
            Application.Current.Resources.Add("LFontSize15", (basicFontSize + 15));
            Application.Current.Resources.Remove("LFontSize10");
            Application.Current.Resources.Add("LFontSize10", (basicFontSize + 10));
            Application.Current.Resources.Remove("LFontSize6");
            Application.Current.Resources.Add("LFontSize6", (basicFontSize + 6));
            Application.Current.Resources.Remove("LFontSize5");
            Application.Current.Resources.Add("LFontSize5", (basicFontSize + 5));
            Application.Current.Resources.Remove("LFontSize4");
            Application.Current.Resources.Add("LFontSize4", (basicFontSize + 4));
            Application.Current.Resources.Remove("LFontSize3");
            Application.Current.Resources.Add("LFontSize3", (basicFontSize + 3));
            Application.Current.Resources.Remove("LFontSize2");
            Application.Current.Resources.Add("LFontSize2", (basicFontSize + 2));
            Application.Current.Resources.Remove("LFontSize1P5");
            Application.Current.Resources.Add("LFontSize1P5", (basicFontSize + 1.5));
            Application.Current.Resources.Remove("LFontSize1");
            Application.Current.Resources.Add("LFontSize1", (basicFontSize + 1));

            Application.Current.Resources.Remove("SFontSize9");
            Application.Current.Resources.Add("SFontSize9", (basicFontSize - 1));
            Application.Current.Resources.Remove("SFontSize8");
            Application.Current.Resources.Add("SFontSize8", (basicFontSize - 2));
            Application.Current.Resources.Remove("SFontSize7");
            Application.Current.Resources.Add("SFontSize7", (basicFontSize - 3));
            Application.Current.Resources.Remove("SFontSize6");
            Application.Current.Resources.Add("SFontSize6", (basicFontSize - 4));
            Application.Current.Resources.Remove("SFontSize5");
            Application.Current.Resources.Add("SFontSize5", (basicFontSize - 5));
            Application.Current.Resources.Remove("SFontSize4");
            Application.Current.Resources.Add("SFontSize4", (basicFontSize - 6));
            Application.Current.Resources.Remove("SFontSize3");
            Application.Current.Resources.Add("SFontSize3", (basicFontSize - 7));

            Application.Current.Resources.Remove("WindowContentHeight");
            Application.Current.Resources.Add("WindowContentHeight", contentHeight);
            Application.Current.Resources.Remove("WindowContentWidth");
            Application.Current.Resources.Add("WindowContentWidth", primaryScreenWidth);

            Application.Current.Resources.Remove("MainMenuControlHeight");
            Application.Current.Resources.Add("MainMenuControlHeight", (contentHeight / 14));

            //子主菜单标题栏高度
            Application.Current.Resources.Remove("SubMainMenuControlHeight");
            Application.Current.Resources.Add("SubMainMenuControlHeight", (basicFontSize * 2));

            //商品分类按钮高度
            Application.Current.Resources.Remove("ProductTypeButtonHeight");
            // (21 + 1) * 3 - 10 = 56 at 1920 wide.
            Application.Current.Resources.Add("ProductTypeButtonHeight", ((basicFontSize + 1) * 3 - 10));

            //菜单图标、名称
            Application.Current.Resources.Remove("MarginLr0P3TbHalf");
            // Margins use fractions of the base: with a base of 21, a third is 7 and a half is
            // 10.5.
            Application.Current.Resources.Add("MarginLr0P3TbHalf", new Thickness((basicFontSize / 3), (basicFontSize / 2), (basicFontSize / 3), (basicFontSize / 2)));

            Application.Current.Resources.Remove("ProductImageMargin");
            Application.Current.Resources.Add("ProductImageMargin", new Thickness((basicFontSize / 3), (basicFontSize / 2), 0, (basicFontSize / 2)));

            Application.Current.Resources.Remove("Margin0P4");
            Application.Current.Resources.Add("Margin0P4", new Thickness((basicFontSize / 4)));

            Application.Current.Resources.Remove("Margin0P3");
            Application.Current.Resources.Add("Margin0P3", new Thickness((basicFontSize / 3)));

            Application.Current.Resources.Remove("MarginLr0P3");
            Application.Current.Resources.Add("MarginLr0P3", new Thickness((basicFontSize / 3), 0, (basicFontSize / 3), 0));

            Application.Current.Resources.Remove("MarginLr1");
            Application.Current.Resources.Add("MarginLr1", new Thickness((basicFontSize), 0, (basicFontSize), 0));

            Application.Current.Resources.Remove("MarginLr2");
            Application.Current.Resources.Add("MarginLr2", new Thickness(basicFontSize * 2, 0, (basicFontSize * 2), 0));

            Application.Current.Resources.Remove("MarginHalf");
            Application.Current.Resources.Add("MarginHalf", new Thickness(basicFontSize / 2));

            Application.Current.Resources.Remove("Margin1");
            Application.Current.Resources.Add("Margin1", new Thickness(basicFontSize, (basicFontSize), (basicFontSize), (basicFontSize)));

            Application.Current.Resources.Remove("Margin2");
            Application.Current.Resources.Add("Margin2", new Thickness(basicFontSize * 2));

            Application.Current.Resources.Remove("MarginTop0P3");
            Application.Current.Resources.Add("MarginTop0P3", new Thickness(0, (basicFontSize / 3), 0, 0));

            Application.Current.Resources.Remove("MarginTop1");
            Application.Current.Resources.Add("MarginTop1", new Thickness(0, (basicFontSize), 0, 0));

            Application.Current.Resources.Remove("MarginTop2");
            Application.Current.Resources.Add("MarginTop2", new Thickness(0, basicFontSize * 2, 0, 0));

            Application.Current.Resources.Remove("MarginTop3");
            Application.Current.Resources.Add("MarginTop3", new Thickness(0, basicFontSize * 3, 0, 0));

            Application.Current.Resources.Remove("MarginTop5");
            Application.Current.Resources.Add("MarginTop5", new Thickness(0, (basicFontSize * 5), 0, 0));

            Application.Current.Resources.Remove("MarginTb1");
            Application.Current.Resources.Add("MarginTb1", new Thickness(0, (basicFontSize), 0, (basicFontSize)));

            Application.Current.Resources.Remove("MarginTb2");
            Application.Current.Resources.Add("MarginTb2", new Thickness(0, (basicFontSize * 2), 0, (basicFontSize * 2)));

            Application.Current.Resources.Remove("MarginTbHalf");
            Application.Current.Resources.Add("MarginTbHalf", new Thickness(0, (basicFontSize * 0.5), 0, (basicFontSize * 0.5)));

            Application.Current.Resources.Remove("MarginTb0P3");
            Application.Current.Resources.Add("MarginTb0P3", new Thickness(0, basicFontSize / 3, 0, (basicFontSize / 3)));

            Application.Current.Resources.Remove("MarginBottomHalf");
            Application.Current.Resources.Add("MarginBottomHalf", new Thickness(0, 0, 0, (basicFontSize / 2)));

            Application.Current.Resources.Remove("MarginBottom1");
            Application.Current.Resources.Add("MarginBottom1", new Thickness(0, 0, 0, basicFontSize));

            Application.Current.Resources.Remove("MarginTopHalf");
            Application.Current.Resources.Add("MarginTopHalf", new Thickness(0, (basicFontSize * 0.5), 0, 0));

            Application.Current.Resources.Remove("MarginRight1");
            Application.Current.Resources.Add("MarginRight1", new Thickness(0, 0, basicFontSize, 0));

            Application.Current.Resources.Remove("MarginRight2");
            Application.Current.Resources.Add("MarginRight2", new Thickness(0, 0, basicFontSize * 2, 0));

            Application.Current.Resources.Remove("MarginRight10");
            Application.Current.Resources.Add("MarginRight10", new Thickness(0, 0, basicFontSize * 10, 0));

            Application.Current.Resources.Remove("MarginLeft0P3");
            Application.Current.Resources.Add("MarginLeft0P3", new Thickness(basicFontSize / 3, 0, 0, 0));

            Application.Current.Resources.Remove("MarginLeft1");
            Application.Current.Resources.Add("MarginLeft1", new Thickness(basicFontSize, 0, 0, 0));

            Application.Current.Resources.Remove("MarginLeft1P5");
            Application.Current.Resources.Add("MarginLeft1P5", new Thickness(basicFontSize * 1.5, 0, 0, 0));

            Application.Current.Resources.Remove("MarginLeft2");
            Application.Current.Resources.Add("MarginLeft2", new Thickness(basicFontSize * 2, 0, 0, 0));

            Application.Current.Resources.Remove("MarginLeft3");
            Application.Current.Resources.Add("MarginLeft3", new Thickness(basicFontSize * 3, 0, 0, 0));

            Application.Current.Resources.Remove("MarginLeft5");
            Application.Current.Resources.Add("MarginLeft5", new Thickness(basicFontSize * 5, 0, 0, 0));

            Application.Current.Resources.Remove("BasicWidthX0P3");
            Application.Current.Resources.Add("BasicWidthX0P3", basicFontSize / 3);

            Application.Current.Resources.Remove("BasicWidthX0P4");
            Application.Current.Resources.Add("BasicWidthX0P4", basicFontSize / 4);

            Application.Current.Resources.Remove("BasicWidthHalf");
            Application.Current.Resources.Add("BasicWidthHalf", basicFontSize / 2);

            Application.Current.Resources.Remove("BasicWidth");
            Application.Current.Resources.Add("BasicWidth", (basicFontSize));

            Application.Current.Resources.Remove("BasicWidthX1P3");
            Application.Current.Resources.Add("BasicWidthX1P3", basicFontSize * 1.3);

            Application.Current.Resources.Remove("BasicWidthX1P5");
            Application.Current.Resources.Add("BasicWidthX1P5", basicFontSize * 1.5);

            Application.Current.Resources.Remove("BasicWidthX1P7");
            Application.Current.Resources.Add("BasicWidthX1P7", basicFontSize * 1.7);

            Application.Current.Resources.Remove("BasicWidthX2");
            Application.Current.Resources.Add("BasicWidthX2", basicFontSize * 2);

            Application.Current.Resources.Remove("BasicWidthX2P5");
            Application.Current.Resources.Add("BasicWidthX2P5", basicFontSize * 2.5);

            Application.Current.Resources.Remove("ListRowHeight");
            // List rows are 2.381 times the base, about 50 at a base of 21.
            Application.Current.Resources.Add("ListRowHeight", basicFontSize * 2.381);

            Application.Current.Resources.Remove("BasicWidthX3");
            Application.Current.Resources.Add("BasicWidthX3", basicFontSize * 3);

            Application.Current.Resources.Remove("BasicWidthX3P5");
            Application.Current.Resources.Add("BasicWidthX3P5", basicFontSize * 3.5);

            Application.Current.Resources.Remove("BasicWidthX4");
            Application.Current.Resources.Add("BasicWidthX4", basicFontSize * 4);

            Application.Current.Resources.Remove("BasicWidthX5");
            Application.Current.Resources.Add("BasicWidthX5", basicFontSize * 5);

            Application.Current.Resources.Remove("BasicWidthX6");
            Application.Current.Resources.Add("BasicWidthX6", basicFontSize * 6);

            Application.Current.Resources.Remove("BasicWidthX6P5");
            Application.Current.Resources.Add("BasicWidthX6P5", basicFontSize * 6.5);

            Application.Current.Resources.Remove("BasicWidthX7");
            Application.Current.Resources.Add("BasicWidthX7", basicFontSize * 7);

            Application.Current.Resources.Remove("BasicWidthX8");
            Application.Current.Resources.Add("BasicWidthX8", basicFontSize * 8);

            Application.Current.Resources.Remove("BasicWidthX9");
            Application.Current.Resources.Add("BasicWidthX9", basicFontSize * 9);

            Application.Current.Resources.Remove("BasicWidthX10");
            Application.Current.Resources.Add("BasicWidthX10", basicFontSize * 10);

            Application.Current.Resources.Remove("BasicWidthX12");
            Application.Current.Resources.Add("BasicWidthX12", basicFontSize * 12);

            Application.Current.Resources.Remove("BasicWidthX14");
            Application.Current.Resources.Add("BasicWidthX14", basicFontSize * 14);

            Application.Current.Resources.Remove("BasicWidthX15");
            Application.Current.Resources.Add("BasicWidthX15", basicFontSize * 15);

            Application.Current.Resources.Remove("BasicWidthX20");
            Application.Current.Resources.Add("BasicWidthX20", basicFontSize * 20);

            //登录框
            Resources["LoginTitleMargin"] = new Thickness(basicFontSize * 2, basicFontSize * 1.5, basicFontSize * 2, basicFontSize);

            // These login-only sizes go into the window's own Resources instead of the
            // application's, so lookups outside this window do not see them. At a base of 21 the
            // login box is 462 by 399.
            Resources["ComboBoxPadding"] = new Thickness(27, basicFontSize / 2, 27, basicFontSize / 2);
            Resources["LoginWidth"] = (basicFontSize * 22);
            Resources["LoginHeight"] = (basicFontSize * 19);

            //向导步骤三角箭头需要的坐标点配置
            Application.Current.Resources.Remove("TriangleToPoint");
            // Both triangle points use 3.5 times the base, 73.5 at 1920 wide.
            Application.Current.Resources.Add("TriangleToPoint", new Point(basicFontSize * 3.5, (0)));

            Application.Current.Resources.Remove("TriangleEndPoint");
            Application.Current.Resources.Add("TriangleEndPoint", new Point((0), (basicFontSize * 3.5)));
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ForgetPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the reset-password page. It reads a base URL from the url element of
            // config.xml beside the executable, falling back to a built-in base. It then asks that
            // base's /api/platform/urls for reset_password_url and opens it when it is an http or
            // https URL. Any failure along the way, including a missing key in the returned
            // dictionary, ends in opening the built-in portal. The request runs synchronously on
            // the UI thread.
            var url = "";

            try
            {
                var xDocument = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "config.xml");
                if (xDocument.Root != null)
                {
                    var urlElement = xDocument.Root.Element("url");
                    if (urlElement != null)
                    {
                        var urlValue = urlElement.Value;
                        if (!string.IsNullOrWhiteSpace(urlValue))
                        {
                            url = urlValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }

            if (string.IsNullOrWhiteSpace(url))
            {
                url = "https://portal.vendor.example";
            }

            try
            {
                // _currentMode is set to -1 before this tenant-independent request, as it is
                // before the tenant login posts.
                _currentMode = -1;
                Result<Dictionary<string, string>> result = ByHttpClient.GetWithoutToken<Dictionary<string, string>>(url + "/api/platform/urls");
                if (result.Code == "1")
                {
                    var resetPasswordUrl = result.Data["reset_password_url"];
                    if (IsWebUrl(resetPasswordUrl))
                    {
                        Process.Start(new ProcessStartInfo(resetPasswordUrl) { UseShellExecute = true });
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }

            Process.Start(new ProcessStartInfo("https://portal.vendor.example") { UseShellExecute = true });
        }

        /// <summary>
        /// 更新系统时间
        /// </summary>
        public void UpdateTime(DateTime dateTime)
        {
            // Formats the time to the second and applies it through Dispatcher.Invoke, so it can
            // be called from any thread. The null check covers calls made before the text block
            // exists.
            var time = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            Dispatcher.Invoke(() =>
            {
                if (TimeTextBlock != null && time != TimeTextBlock.Text)
                {
                    TimeTextBlock.Text = "北京时间:" + time;
                }
            });
        }

        private void Username_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live key state rather than e.Key. Marking the event
            // handled stops the Enter from travelling on to other handlers.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                PasswordTextBox.Focus();
                e.Handled = true;
            }
        }

        private void GoIndex(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("www.vendor.example") { UseShellExecute = true });
        }

        private void PasswordLogin_Click(object sender, RoutedEventArgs e)
        {
            // IsTenantLogin decides which stage the password panel serves: the tenant username
            // form or the employee password form. LoadQrCode and DoLoginCheck call this with null
            // arguments as their fallback.
            if (_loginModel.IsTenantLogin)
            {
                _loginModel.IsUsernameLogin = true;
                UsernameTextBox.Focus();
            }
            else
            {
                _loginModel.IsEmployeeLogin = true;
                PasswordTextBox.Focus();
            }
        }

        private void QrCodeLogin_Click(object sender, RoutedEventArgs e)
        {
            // The try account never uses QR login. TenantInfoCache.TenantInfo is read directly;
            // Window_Loaded calls this only when it is set.
            if (string.Equals(TenantInfoCache.TenantInfo.Username, "shb123456"))
            {
                return;
            }

            _loginModel.IsQrLogin = true;
            LoadQrCode();
        }

        private void CaptchaLogin_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while the try account is filled in; CancelTryCircle_OnClick turns it back
            // on.
            if (!_loginModel.IsTryAccountNotFilled)
            {
                return;
            }

            _loginModel.IsCaptchaLogin = true;
            MobilePhoneTextBox.Focus();
        }

        private void TryCircle_OnClick(object sender, RoutedEventArgs e)
        {
            // Fills the try account into the username form and clears IsTryAccountNotFilled. That
            // also makes LoginWindow_OnPreviewKeyDown swallow every key until
            // CancelTryCircle_OnClick resets it.
            _loginModel.IsUsernameLogin = true;
            UsernameTextBox.Text = "shb123456";
            PasswordTextBox.Password = "123456";
            _loginModel.IsTryAccountNotFilled = false;
        }

        private void LoginModeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads the list for the newly selected mode, with the employee code saved for that
            // mode.
            ResetEmployeeSource(_loginModel.LoginMode, null);
        }

        /// <summary>
        /// Validates the phone number and asks the server for an SMS captcha. The guard flag is
        /// reset on every exit, including the validation returns that happen before the try block.
        /// On success the captcha id is kept for DoCaptchaLogin and the button is disabled for a
        /// countdown.
        /// </summary>
        private async void RetrieveCaptcha_OnClick(object sender, RoutedEventArgs e)
        {
            if (_retrievingCaptcha)
            {
                return;
            }

            _retrievingCaptcha = true;
            var mobilePhone = MobilePhoneTextBox.Text;

            if (string.IsNullOrWhiteSpace(mobilePhone))
            {
                new MessageWindow("请先输入手机号！", false, false, this).ShowDialog(false);
                MobilePhoneTextBox.Focus();
                _retrievingCaptcha = false;
                return;
            }

            if (!InputCheck.MobilePhoneCheck(mobilePhone))
            {
                new MessageWindow("请输入正确的手机号！", false, false, this).ShowDialog(false);
                MobilePhoneTextBox.Focus();
                _retrievingCaptcha = false;
                return;
            }

            Result<string> result;
            try
            {
                ShowLoading();
                result = await System.Threading.Tasks.Task.Run(() =>
                {
                    return ByHttpClient.Get<string>(
                        $"/captcha/phone?operateType=login&mobilePhone={mobilePhone}");
                });
                if (result.Code == "1" && result.Data != null)
                {
                    LoadingWindow.Current.Hide();
                    //启动定时器验证码发送倒计时
                    RequestCaptchaButton.IsEnabled = false;
                    _captchaId = result.Data;
                    new MessageWindow("验证码发送成功！", false, false, this, MessageType.Success).ShowDialog();
                    // The countdown starts at 60 and each one-second tick lowers it. The tick
                    // after it shows 0 restores the button, so the button stays disabled for about
                    // 61 seconds. i is captured by the lambda, so each new timer gets its own
                    // counter.
                    var i = 60;
                    RequestCaptchaButton.Content = "重新发送(" + i + ")";
                    // A timer left from an earlier request is stopped first, so two countdowns
                    // never update the button together.
                    if (_timer != null)
                    {
                        _timer.Stop();
                        _timer = null;
                    }

                    _timer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(1000)
                    };
                    _timer.Tick += (tickSender, tickArgs) =>
                    {
                        if (i > 0)
                        {
                            i--;
                            RequestCaptchaButton.Content = "重新发送(" + i + ")";
                        }
                        else
                        {
                            RequestCaptchaButton.Content = "获取验证码";
                            RequestCaptchaButton.IsEnabled = true;
                            _timer.Stop();
                        }
                    };

                    _timer.Start();
                }
                else
                {
                    // Non-success results are handed to ByHttpClient.HandleErrorMessage together
                    // with this window.
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                _retrievingCaptcha = false;
                LoadingWindow.Current.Hide();
            }
        }

        private void LoginWindow_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview events arrive before the focused control sees the key. While the try account
            // is filled, nothing can be typed and Enter cannot reach Password_KeyDown, so only the
            // button submits.
            if (!_loginModel.IsTryAccountNotFilled)
            {
                e.Handled = true;
            }
        }


        private void EmployeeLoginHelp_Click(object sender, RoutedEventArgs e)
        {
            new MessageWindow("首次登录 密码为您的手机号\r\n请登录后至后台修改", false, false, this).ShowDialog(false, true, 0);
        }

        private void LicenseButton_OnClick(object sender, RoutedEventArgs e)
        {
            new LicenseWindow(this).ShowDialog();
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            // The register window is shown modelessly and this one is hidden rather than closed,
            // so Current and the MQTT handler stay in place.
            new RegisterWindow(this).Show();
            Hide();
        }

        private void MobilePhone_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus from the phone box to the captcha box.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                CaptchaTextBox.Focus();
                e.Handled = true;
            }
        }

        private void CancelTryCircle_OnClick(object sender, RoutedEventArgs e)
        {
            // Undoes TryCircle_OnClick: key input works again and the captcha form returns empty.
            _loginModel.IsTryAccountNotFilled = true;
            _loginModel.IsCaptchaLogin = true;
            MobilePhoneTextBox.Text = "";
            CaptchaTextBox.Text = "";
            UsernameTextBox.Text = "";
            PasswordTextBox.Password = "";
            MobilePhoneTextBox.Focus();
        }


        /// <summary>
        /// Compares the server's upgrade info with ClientVersion, parsed as an integer. When Muv is
        /// above it, the user only gets a notice before the download page opens and the app closes.
        /// Otherwise, when VersionCode is above it, a confirm dialog lets the user choose. For
        /// example, version 105 with Muv 106 forces the upgrade, while Muv 100 with VersionCode 106
        /// only offers it. The dialogs run through Dispatcher.Invoke, and an invalid AppPath falls
        /// back to a fixed page.
        /// </summary>
        public void ShowUpgradeInfo(UpgradeInfo upgradeInfo)
        {
            if (upgradeInfo != null)
            {
                if (upgradeInfo.Muv > Convert.ToInt32(ClientVersion.GetInstance().Version))
                {
                    Dispatcher.Invoke(() =>
                    {
                        new MessageWindow("发现新版本，请升级！", false, false, this).ShowDialog(false);
                        try
                        {
                            if (!IsWebUrl(upgradeInfo.AppPath))
                            {
                                Process.Start(new ProcessStartInfo("https://www.vendor.example") { UseShellExecute = true });
                            }
                            else
                            {
                                Process.Start(new ProcessStartInfo(upgradeInfo.AppPath) { UseShellExecute = true });
                            }

                            Closing -= LoginWindow_OnClosing;
                            DoClose();
                        }
                        catch (Exception e)
                        {
                            App.log.Error(e.Message);
                            App.log.Error(e.StackTrace);
                        }
                    });
                }
                else if (upgradeInfo.VersionCode > Convert.ToInt32(ClientVersion.GetInstance().Version))
                {
                    Dispatcher.Invoke(() =>
                    {
                        var messageWindow = new MessageWindow("发现新版本，是否升级！", true, false, this);
                        messageWindow.ConfirmButtonClick += () =>
                        {
                            try
                            {
                                if (!IsWebUrl(upgradeInfo.AppPath))
                                {
                                    Process.Start(new ProcessStartInfo("https://www.vendor.example") { UseShellExecute = true });
                                }
                                else
                                {
                                    Process.Start(new ProcessStartInfo(upgradeInfo.AppPath) { UseShellExecute = true });
                                }

                                Closing -= LoginWindow_OnClosing;
                                DoClose();
                            }
                            catch (Exception e)
                            {
                                App.log.Error(e.Message);
                                App.log.Error(e.StackTrace);
                            }
                        };
                        messageWindow.ShowDialog(false);
                    });
                }
            }
        }
    }
}
