/*
 * Runs a registration form shown over the login window. Each field is checked when it loses focus,
 * and the result is written as a tip text and brush into a bound RegisterModel. The username and
 * phone are also sent to the server to see whether they are already taken. IsTenantInfoOk reads
 * those tips back, treating the exact string "OK" as passed, and it gates both the SMS code
 * request and the final registration post. A code request stores the returned captcha id and
 * starts a resend countdown, and DoRegister later sends that id with the typed code.
 * RegisterWindow_OnClosed exits the process, so GoBack detaches it before returning to login.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using RenlaDex.common;
using RenlaDex.common.utils;
using RenlaDex.Properties;
using RenlaDex.result;
using RenlaDex.system.model;
using RenlaDex.tenant.model;
using RenlaDex.app;
using RenlaDex.confirm.window;
using RenlaDex.customize;

namespace RenlaDex.login.window
{
    /// <summary>
    /// RegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterWindow
    {
        /// <summary>
        /// The one model instance bound as MainPanel's DataContext. Its Tip strings also serve as
        /// validation state: a tip equal to "OK" means that field passed.
        /// </summary>
        private readonly RegisterModel _registerModel = new RegisterModel();
        /// <summary>
        /// Captcha id returned by the phone-captcha endpoint. It is null until a code has been
        /// sent, and each successful send replaces it. DoRegister sends it with the typed code.
        /// </summary>
        private string _captchaId;

        /// <summary>
        /// Drives the resend countdown on SendCode. It is stopped and cleared before a new one is
        /// created and when GoBack leaves the window.
        /// </summary>
        private DispatcherTimer _timer;

        public RegisterWindow(Window owner)
        {
            InitializeComponent();

            Owner = owner;
            // Copying the owner's size and position makes this window appear exactly over the
            // login window.
            Width = owner.Width;
            Height = owner.Height;
            Left = owner.Left;
            Top = owner.Top;

            MainPanel.DataContext = _registerModel;

            // Decoding at the window's pixel size keeps the bitmap no larger than needed. Freeze
            // makes it read-only, so WPF can skip change tracking for the brush.
            var backGround = new BitmapImage();
            backGround.BeginInit();
            backGround.UriSource = new Uri("pack://application:,,,/Resources/background/1920/login.jpg");
            // Width and Height are doubles, and the cast truncates them, so 1280.6 becomes 1280.
            backGround.DecodePixelWidth = (int)Width;
            backGround.DecodePixelHeight = (int)Height;
            backGround.EndInit();
            backGround.Freeze();
            Background = new ImageBrush(backGround);

            Username.Focus();
        }

        #region 切换回登录界面

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Moves the login window to where this window currently sits, shows it, then closes this
        /// one. The Closed handler is removed first because it calls Environment.Exit; without that
        /// step, going back would end the whole application.
        /// </summary>
        private void GoBack(object sender, RoutedEventArgs e)
        {
            Owner.Activate();
            Owner.Top = Top;
            Owner.Left = Left;
            Owner.Show();
            // Stopping the countdown keeps its Tick from touching SendCode after the window is
            // gone.
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            Closed -= RegisterWindow_OnClosed;
            Close();
        }

        #endregion

        #region 账户

        /// <summary>
        /// 账户输入时限制必须为数字和字母
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Username_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed characters, so only text that
            // NatureNumberAndLetterCheck accepts is added. The full username rules are checked
            // again on lost focus.
            e.Handled = !InputCheck.NatureNumberAndLetterCheck(e.Text);
        }

        /// <summary>
        /// 验证账户是否重复
        /// </summary>
        private async void ValidateUsername()
        {
            // Asks the server whether the account name exists. Code "1" means it is free,
            // "register.000004" means it is taken, and any other code goes to the shared error
            // handler.
            var url = "/platform/tenant/exist-account?username=" + Username.Text;
            var result = ByHttpClient.Get<object>(url, null, true);
            if (result.Code == "1")
            {
                // This "OK" is the value IsTenantInfoOk tests, so the username passes only after
                // the server confirms it is free.
                _registerModel.UsernameTip = "OK";
                _registerModel.UsernameBrush = Brushes.Green;
            }
            else if (result.Code == "register.000004")
            {
                _registerModel.UsernameTip = "用户名已存在";
                _registerModel.UsernameBrush = Brushes.Red;
            }
            else
            {
                ByHttpClient.HandleErrorMessage(result, this, true);
            }
        }

        #endregion

        #region 手机号

        /// <summary>
        /// 验证手机号是否重复
        /// </summary>
        private async void ValidateMobilePhone()
        {
            // Same pattern as the username lookup, but the server uses "register.000005" to report
            // that the number is already registered.
            var url = "/platform/tenant/exist-phone?mobilePhone=" + MobilePhone.Text;
            var result = ByHttpClient.Get<object>(url, null, true);
            if (result.Code == "1")
            {
                _registerModel.MobilePhoneTip = "OK";
                _registerModel.MobilePhoneBrush = Brushes.Green;
            }
            else if (result.Code == "register.000005")
            {
                _registerModel.MobilePhoneTip = "手机号已存在";
                _registerModel.MobilePhoneBrush = Brushes.Red;
            }
            else
            {
                ByHttpClient.HandleErrorMessage(result, this, true);
            }
        }

        #endregion

        #region 各项验证

        /// <summary>
        /// 输入框的失去焦点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Three text boxes share this handler and are told apart by reference. A sender that
            // matches none of them changes nothing.
            var textBox = (TextBox) sender;
            var text = textBox.Text;
            if (textBox == Username)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    _registerModel.UsernameTip = "账号不能为空";
                    _registerModel.UsernameBrush = Brushes.Red;
                }
                else
                {
                    // Checks run in order: empty, shorter than 6, longer than 20, then
                    // UserNameCheck, and only then the server. For example, "ab12" stops at the
                    // length tip and makes no request, while a 6-character name that passes the
                    // format check is sent for the lookup.
                    if (text.Length < 6)
                    {
                        _registerModel.UsernameTip = "不能少于6个字符";
                        _registerModel.UsernameBrush = Brushes.Red;
                    }
                    else
                    {
                        if (text.Length > 20)
                        {
                            _registerModel.UsernameTip = "不能多于20个字符";
                            _registerModel.UsernameBrush = Brushes.Red;
                        }
                        else
                        {
                            if (!InputCheck.UserNameCheck(text))
                            {
                                _registerModel.UsernameTip = "账号必须为字母开头+数字组合";
                                _registerModel.UsernameBrush = Brushes.Red;
                            }
                            else
                            {
                                ValidateUsername();
                            }
                        }
                    }
                }
            }
            else if (textBox == MobilePhone)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    _registerModel.MobilePhoneTip = "手机号不能为空";
                    _registerModel.MobilePhoneBrush = Brushes.Red;
                }
                else
                {
                    // Only a number that passes the local format check reaches the duplicate
                    // lookup.
                    if (!InputCheck.MobilePhoneCheck(text))
                    {
                        _registerModel.MobilePhoneTip = "手机号格式不正确";
                        _registerModel.MobilePhoneBrush = Brushes.Red;
                    }
                    else
                    {
                        ValidateMobilePhone();
                    }
                }
            }
            else if (textBox == ValidationCode)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    _registerModel.ValidationCodeTip = "验证码不能为空";
                    _registerModel.ValidationCodeBrush = Brushes.Red;
                }
                else
                {
                    // Only the length is checked here, so any 6 characters turn the tip "OK" and
                    // "12345" does not. The server checks the actual code during registration.
                    if (text.Length != 6)
                    {
                        _registerModel.ValidationCodeTip = "请输入正确的验证码";
                        _registerModel.ValidationCodeBrush = Brushes.Red;
                    }
                    else
                    {
                        _registerModel.ValidationCodeTip = "OK";
                        _registerModel.ValidationCodeBrush = Brushes.Green;
                    }
                }
            }
        }

        /// <summary>
        /// 手机号输入时验证是否必须为数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MobilePhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !InputCheck.NatureNumberCheck(e.Text);
        }

        /// <summary>
        /// Shared by both password boxes. Leaving the Password box also rechecks the confirmation
        /// if one has been typed, so editing the password afterwards can turn the confirmation tip
        /// red.
        /// </summary>
        private void PasswordBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox) sender;
            var text = passwordBox.Password;
            if (passwordBox == Password)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    _registerModel.PasswordTip = "密码不能为空";
                    _registerModel.PasswordBrush = Brushes.Red;
                }
                else
                {
                    if (text.Length < 6)
                    {
                        _registerModel.PasswordTip = "不能少于6个字符";
                        _registerModel.PasswordBrush = Brushes.Red;
                    }
                    else
                    {
                        _registerModel.PasswordTip = "OK";
                        _registerModel.PasswordBrush = Brushes.Green;
                    }
                }

                // For example, with Password "abc123" and ConfirmPassword "abc124", leaving the
                // Password box marks the confirmation as mismatched. An empty confirmation keeps
                // its current tip.
                var confirmPassword = ConfirmPassword.Password;
                if (!string.IsNullOrWhiteSpace(confirmPassword))
                {
                    if (text != confirmPassword)
                    {
                        _registerModel.ConfirmPasswordTip = "密码和确认密码不一致";
                        _registerModel.ConfirmPasswordBrush = Brushes.Red;
                    }
                    else
                    {
                        _registerModel.ConfirmPasswordTip = "OK";
                        _registerModel.ConfirmPasswordBrush = Brushes.Green;
                    }
                }
            }
            else if (passwordBox == ConfirmPassword)
            {
                var password = Password.Password;
                if (string.IsNullOrWhiteSpace(text))
                {
                    _registerModel.ConfirmPasswordTip = "确认密码不能为空";
                    _registerModel.ConfirmPasswordBrush = Brushes.Red;
                }
                else
                {
                    if (text.Length < 6)
                    {
                        _registerModel.ConfirmPasswordTip = "不能少于6个字符";
                        _registerModel.ConfirmPasswordBrush = Brushes.Red;
                    }
                    else
                    {
                        // A match is tested only after the confirmation passes the empty and
                        // length checks on its own.
                        if (password != text)
                        {
                            _registerModel.ConfirmPasswordTip = "密码和确认密码不一致";
                            _registerModel.ConfirmPasswordBrush = Brushes.Red;
                        }
                        else
                        {
                            _registerModel.ConfirmPasswordTip = "OK";
                            _registerModel.ConfirmPasswordBrush = Brushes.Green;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks username, password, confirmation and phone in form order. It focuses the first
        /// one whose tip is not "OK" and returns false. A field never focused keeps its gray hint
        /// tip, which is not "OK", so it fails. The validation code is not part of this check.
        /// </summary>
        private bool IsTenantInfoOk()
        {
            if (_registerModel.UsernameTip != "OK")
            {
                SetTextFocus(Username);
                return false;
            }

            if (_registerModel.PasswordTip != "OK")
            {
                SetPasswordFocus(Password);
                return false;
            }

            if (_registerModel.ConfirmPasswordTip != "OK")
            {
                SetPasswordFocus(ConfirmPassword);
                return false;
            }

            if (_registerModel.MobilePhoneTip != "OK")
            {
                SetTextFocus(MobilePhone);
                return false;
            }

            return true;
        }

        #endregion


        #region 发送短信验证码

        /// <summary>
        /// 发送短信验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RetrieveValidationCode_OnClick(object sender, RoutedEventArgs e)
        {
            // A code can be requested only when all four fields pass, which includes the server
            // saying the phone is not yet registered.
            if (!IsTenantInfoOk())
                return;

            RetrieveValidationCode();
        }

        private async void RetrieveValidationCode()
        {
            var mobilePhone = MobilePhone.Text;
            var result =
                ByHttpClient.Get<string>("/captcha/phone?operateType=REG&mobilePhone=" + mobilePhone, null, true);
            // Data must be non-null as well as the code being "1", because the captcha id it
            // carries is required at registration.
            if (result.Code == "1" && result.Data != null)
            {
                // The button is disabled before the modal message so it cannot be pressed again
                // while ShowDialog blocks. The countdown starts only after the user dismisses the
                // message.
                SendCode.IsEnabled = false;
                _captchaId = result.Data;
                new MessageWindow("验证码发送成功！", owner: this, messageType: MessageType.Success).ShowDialog();
                // The lambda captures i. Ticks show 59 down to 0, and the tick after that restores
                // the label and re-enables the button. From 60 that is 61 ticks, about 61 seconds
                // of waiting.
                var i = 60;
                SendCode.Content = "重新发送(" + i + ")";

                // Stopping any earlier timer keeps two countdowns from updating the same button.
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer = null;
                }

                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(1000);
                _timer.Tick += (sender, args) =>
                {
                    if (i > 0)
                    {
                        i--;
                        SendCode.Content = "重新发送(" + i + ")";
                    }
                    else
                    {
                        SendCode.Content = "获取验证码";
                        SendCode.IsEnabled = true;
                        // The timer stops itself, but the field keeps the stopped instance until
                        // the next send or GoBack clears it.
                        _timer.Stop();
                    }
                };
                _timer.Start();
            }
            else
            {
                ByHttpClient.HandleErrorMessage(result, this, true);
            }
        }

        /// <summary>
        /// 光标设置在文本框的尾部
        /// </summary>
        /// <param name="textBox"></param>
        private void SetTextFocus(TextBox textBox)
        {
            textBox.Focus();
            // Setting SelectionStart to the text length places the caret at the end without
            // selecting anything.
            textBox.SelectionStart = textBox.Text.Length;
        }

        private void SetPasswordFocus(PasswordBox passwordBox)
        {
            passwordBox.Focus();
        }

        #endregion

        #region 点击注册

        /// <summary>
        /// Gates run in order: the four fields, the code tip, the license checkbox, at least one
        /// source choice, then a referrer selection when that source is chosen. The first failure
        /// shows focus or a message and stops; DoRegister runs only if all of them pass.
        /// </summary>
        private void RegisterButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!IsTenantInfoOk())
                return;

            if (_registerModel.ValidationCodeTip != "OK")
            {
                SetTextFocus(ValidationCode);
            }
            else
            {
                // IsChecked is a bool?, so null (indeterminate) counts as not accepted.
                if (LicenseCheckBox.IsChecked == null || !LicenseCheckBox.IsChecked.Value)
                {
                    new MessageWindow("请先阅读并同意软件使用许可协议！", owner: this, messageType: MessageType.Info).ShowDialog();
                }
                else
                {
                    if (!_registerModel.FromFriend && !_registerModel.FromNetwork && !_registerModel.FromReferrer)
                    {
                        new MessageWindow("请选择软件获知方式！", owner: this, messageType: MessageType.Info).ShowDialog();
                    }
                    else
                    {
                        if (_registerModel.FromReferrer && ReferrerComboBox.SelectedItem == null)
                        {
                            new MessageWindow("请选择推荐人！", owner: this, messageType: MessageType.Info).ShowDialog();
                        }
                        else
                        {
                            DoRegister();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 执行注册动作
        /// </summary>
        private async void DoRegister()
        {
            // Password is run through Md5Utils.Md5Encrypt before it goes into the payload. Device
            // is "P@" followed by the "mac" value from SystemParam. Rt is 1 for referrer, 2 for
            // network, otherwise 3, checked in that order, so network plus friend gives 2.
            // Referrer is cast to string from SelectedValue and is sent only for the referrer
            // source.
            var tenantInfo = new TenantInfo
            {
                Username = Username.Text,
                Password = Md5Utils.Md5Encrypt(Password.Password),
                MobilePhone = MobilePhone.Text,
                Device = "P@" + SystemParam.Get("mac"),
                Rt = (byte?)(_registerModel.FromReferrer
                    ? 1
                    : _registerModel.FromNetwork
                        ? 2
                        : 3),
                Referrer = _registerModel.FromReferrer ? (string) ReferrerComboBox.SelectedValue : null
            };
            var validationCode = ValidationCode.Text;
            // The captcha id from the most recent successful send goes into the query next to the
            // typed code.
            var result = ByHttpClient.Post<int?>(
                "platform/tenant/register?captchaId=" + _captchaId + "&captcha=" + validationCode, tenantInfo, null, true);
            if (result.Code == "1")
            {
                // On success the form is replaced by the confirmation panel, and its button calls
                // GoBack.
                RegisterGrid.Visibility = Visibility.Collapsed;
                RegisterOkGrid.Visibility = Visibility.Visible;
            }
            else
            {
                ByHttpClient.HandleErrorMessage(result, this, true);
            }
        }

        private void RegisterOkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // GoBack does not use its arguments, so nulls are fine.
            GoBack(null, null);
        }

        #endregion


        /// <summary>
        /// 打开软件许可
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LicenseButton_OnClick(object sender, RoutedEventArgs e)
        {
            new LicenseWindow(this).ShowDialog();
        }

        /// <summary>
        /// 加载推荐人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Referrer_OnChecked(object sender, RoutedEventArgs e)
        {
            // Referrers load once. A previous non-empty result skips the work, while an empty list
            // or a failed load tries again on the next check.
            if (ReferrerComboBox.HasItems)
                return;
            // The referrer list URL is chosen as follows: config.xml's referrer_url first,
            // replaced by the server's register_referrer_url when the platform lookup succeeds,
            // and a built-in default if both are blank.
            var platformUrl = "";
            var referrerUrl = "";
            try
            {
                // config.xml is read from the application base directory. A missing or invalid
                // file is logged and ignored, so the defaults below apply.
                var document = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "config.xml");
                if (document.Root != null)
                {
                    var urlElement = document.Root.Element("url");
                    if (urlElement != null)
                    {
                        var urlValue = urlElement.Value;
                        if (!string.IsNullOrWhiteSpace(urlValue))
                        {
                            platformUrl = urlValue;
                        }
                    }

                    var referrerUrlElement = document.Root.Element("referrer_url");
                    if (referrerUrlElement != null)
                    {
                        var referrerUrlValue = referrerUrlElement.Value;
                        if (!string.IsNullOrWhiteSpace(referrerUrlValue))
                        {
                            referrerUrl = referrerUrlValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }

            // A blank or missing url element falls back to the built-in platform address.
            if (string.IsNullOrWhiteSpace(platformUrl))
            {
                platformUrl = "https://app.example";
            }

            try
            {
                var result =
                    ByHttpClient.GetWithoutToken<Dictionary<string, string>>(platformUrl + "/api/platform/urls");
                if (result.Code == "1")
                {
                    // The dictionary indexer throws if the key is absent. The catch below logs it
                    // and keeps the config.xml value.
                    referrerUrl = result.Data["register_referrer_url"];
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }

            if (string.IsNullOrWhiteSpace(referrerUrl))
            {
                referrerUrl = "https://admin.example/api/platform/users/referrers";
            }

            // A failed request leaves the combo box empty and shows no message.
            var referrersResult = ByHttpClient.GetWithoutToken<List<ReferrerModel>>(referrerUrl);
            if (referrersResult.Code == "1")
            {
                ReferrerComboBox.ItemsSource = referrersResult.Data;
            }
        }

        /// <summary>
        /// Exits the whole process when the window closes. GoBack detaches this handler first so
        /// that returning to login does not exit.
        /// </summary>
        private void RegisterWindow_OnClosed(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// 注册model
        /// </summary>
        private class RegisterModel : INotifyPropertyChanged
        {
            /// <summary>
            /// The initial tips are gray hints. None of them equals "OK", so untouched fields fail
            /// IsTenantInfoOk.
            /// </summary>
            private string _usernameTip = "以字母开头+数字，6-20个字符";
            private Brush _usernameBrush = Brushes.DarkGray;

            private string _passwordTip = "6-20个字符，使用字母数字组成";
            private Brush _passwordBrush = Brushes.DarkGray;

            private string _confirmPasswordTip = "再次输入密码";
            private Brush _confirmPasswordBrush = Brushes.DarkGray;

            private string _mobilePhoneTip = "输入有效手机号码";
            private Brush _mobilePhoneBrush = Brushes.DarkGray;

            private string _validationCodeTip = "填写收到的验证码";
            private Brush _validationCodeBrush = Brushes.DarkGray;

            /// <summary>
            /// Source flags read by RegisterButton_OnClick and DoRegister. Each setter raises
            /// PropertyChanged so bindings follow changes.
            /// </summary>
            private bool _fromNetwork;

            private bool _fromFriend;

            private bool _fromReferrer;

            public bool FromNetwork
            {
                get => _fromNetwork;
                set
                {
                    _fromNetwork = value;
                    OnPropertyChanged();
                }
            }

            public bool FromFriend
            {
                get => _fromFriend;
                set
                {
                    _fromFriend = value;
                    OnPropertyChanged();
                }
            }

            public bool FromReferrer
            {
                get => _fromReferrer;
                set
                {
                    _fromReferrer = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Every tip and brush pair follows the same pattern: store the value, then notify, so
            /// the bound text and color refresh as soon as a handler assigns them.
            /// </summary>
            public string UsernameTip
            {
                get => _usernameTip;
                set
                {
                    _usernameTip = value;
                    OnPropertyChanged();
                }
            }

            public Brush UsernameBrush
            {
                get => _usernameBrush;
                set
                {
                    _usernameBrush = value;
                    OnPropertyChanged();
                }
            }

            public string PasswordTip
            {
                get => _passwordTip;
                set
                {
                    _passwordTip = value;
                    OnPropertyChanged();
                }
            }

            public Brush PasswordBrush
            {
                get => _passwordBrush;
                set
                {
                    _passwordBrush = value;
                    OnPropertyChanged();
                }
            }

            public string ConfirmPasswordTip
            {
                get => _confirmPasswordTip;
                set
                {
                    _confirmPasswordTip = value;
                    OnPropertyChanged();
                }
            }

            public Brush ConfirmPasswordBrush
            {
                get => _confirmPasswordBrush;
                set
                {
                    _confirmPasswordBrush = value;
                    OnPropertyChanged();
                }
            }

            public string MobilePhoneTip
            {
                get => _mobilePhoneTip;
                set
                {
                    _mobilePhoneTip = value;
                    OnPropertyChanged();
                }
            }

            public Brush MobilePhoneBrush
            {
                get => _mobilePhoneBrush;
                set
                {
                    _mobilePhoneBrush = value;
                    OnPropertyChanged();
                }
            }

            public string ValidationCodeTip
            {
                get => _validationCodeTip;
                set
                {
                    _validationCodeTip = value;
                    OnPropertyChanged();
                }
            }

            public Brush ValidationCodeBrush
            {
                get => _validationCodeBrush;
                set
                {
                    _validationCodeBrush = value;
                    OnPropertyChanged();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills in the calling property's name, so each setter announces
            /// itself. Copying the event into a local avoids a null call if the last handler is
            /// removed between the check and the invoke.
            /// </summary>
            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                var handler = PropertyChanged;
                handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Target type for the referrer list response, whose items are bound to ReferrerComboBox.
        /// </summary>
        private class ReferrerModel
        {
            public string UserCode { get; set; }
        }
    }
}
