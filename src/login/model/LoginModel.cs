/*
 * Holds the login window's state. The four login-kind flags are written only through SetLoginKind,
 * which keeps at most one of them true and raises change notices for all four plus the derived
 * IsTenantLogin. LoginMode and IsTryAccountNotFilled are plain notifying properties.
 */
using RenlaDex.common.model;

namespace RenlaDex.login.model
{
    /// <summary>
    /// 登录窗口的状态。四种登录方式互斥：把其中一个设为 true 会清掉其余三个。
    /// </summary>
    public class LoginModel : NotifyPropertyChangedModel
    {
        private bool _isQrLogin;
        private bool _isCaptchaLogin;
        private bool _isUsernameLogin;
        private bool _isEmployeeLogin;
        /// <summary>
        /// Starts true, so the window's keys work until a trial account is filled in.
        /// </summary>
        private bool _isTryAccountNotFilled = true;
        private int _loginMode;

        /// <summary>
        /// 扫码登录
        /// </summary>
        public bool IsQrLogin
        {
            get { return _isQrLogin; }
            set { SetLoginKind(value, 1); }
        }

        /// <summary>
        /// 手机验证码登录（商户）
        /// </summary>
        public bool IsCaptchaLogin
        {
            get { return _isCaptchaLogin; }
            set { SetLoginKind(value, 2); }
        }

        /// <summary>
        /// 账号密码登录（商户）
        /// </summary>
        public bool IsUsernameLogin
        {
            get { return _isUsernameLogin; }
            set { SetLoginKind(value, 3); }
        }

        /// <summary>
        /// 员工登录
        /// </summary>
        public bool IsEmployeeLogin
        {
            get { return _isEmployeeLogin; }
            set { SetLoginKind(value, 4); }
        }

        /// <summary>
        /// 商户登录界面（验证码或账号密码）
        /// </summary>
        public bool IsTenantLogin
        {
            // Has no setter, so SetLoginKind raises its notice whenever either of the two flags it
            // reads may change.
            get { return _isCaptchaLogin || _isUsernameLogin; }
        }

        /// <summary>
        /// 未填入体验账号；为 false 时登录窗口屏蔽按键
        /// </summary>
        public bool IsTryAccountNotFilled
        {
            get { return _isTryAccountNotFilled; }
            set
            {
                _isTryAccountNotFilled = value;
                OnPropertyChanged("IsTryAccountNotFilled");
            }
        }

        /// <summary>
        /// 1 代收、2 代购
        /// </summary>
        public int LoginMode
        {
            get { return _loginMode; }
            set
            {
                _loginMode = value;
                OnPropertyChanged("LoginMode");
            }
        }

        /// <summary>
        /// kind：1 扫码、2 验证码、3 账号密码、4 员工。设为 true 时其余三个为 false；设为 false 只清它自己。
        /// </summary>
        private void SetLoginKind(bool value, int kind)
        {
            // For a non-target kind the flag becomes old && !value. Example: QR is true, then
            // IsEmployeeLogin = true gives QR = true && false = false; setting IsCaptchaLogin =
            // false instead leaves QR true.
            _isQrLogin = kind == 1 ? value : _isQrLogin && !value;
            _isCaptchaLogin = kind == 2 ? value : _isCaptchaLogin && !value;
            _isUsernameLogin = kind == 3 ? value : _isUsernameLogin && !value;
            _isEmployeeLogin = kind == 4 ? value : _isEmployeeLogin && !value;
            // All notices fire on every call, even for flags that did not change.
            OnPropertyChanged("IsQrLogin");
            OnPropertyChanged("IsCaptchaLogin");
            OnPropertyChanged("IsUsernameLogin");
            OnPropertyChanged("IsEmployeeLogin");
            OnPropertyChanged("IsTenantLogin");
        }
    }
}
