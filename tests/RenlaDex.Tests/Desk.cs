using System.Reflection;
using System;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.employee.service;
using RenlaDex.login.model;
using RenlaDex.login.window;
using RenlaDex.result;
using RenlaDex.system.model;

namespace RenlaDex.Tests
{
    /// <summary>
    /// Brings the program to a logged-in desk against the stand-in without opening a window: the tenant
    /// login runs LoginWindow's own DealTenantLoginRes (wipe, both full syncs, saved credentials), which
    /// reads nothing of the window itself, and the employee login posts what LoginWindow posts.
    /// </summary>
    public static class Desk
    {
        public const string Username = "renla01";

        public const string Password = "123456";

        private static readonly FieldInfo ModeField =
            typeof(LoginWindow).GetField("_currentMode", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>LoginWindow.CurrentMode, which routes Constants.AutoMode to a database.</summary>
        public static void SetMode(int? mode)
        {
            ModeField.SetValue(null, mode);
        }

        public static Result<TenantLoginRes> TenantLogin()
        {
            _ = StandIn.Server;
            SetMode(-1);
            string mac = SystemParam.Get("mac") ?? "00-11-22-33-44-55";
            var auth = new TenantAuth { Username = Username, Password = Md5Utils.Md5Encrypt(Password), Device = "P@" + mac };
            var res = ByHttpClient.Post<TenantLoginRes>("/tenant/client/login", auth);
            var deal = (Func<LoginWindow, Result<TenantLoginRes>, string, string, Result<TenantLoginRes>>)Delegate.CreateDelegate(
                typeof(Func<LoginWindow, Result<TenantLoginRes>, string, string, Result<TenantLoginRes>>),
                typeof(LoginWindow).GetMethod("DealTenantLoginRes", BindingFlags.NonPublic | BindingFlags.Instance));
            return deal(null, res, auth.Password, mac);
        }

        /// <summary>Tenant login, then the employee login of the given desk (1 Sh, 2 Gh).</summary>
        public static Result<TenantLoginRes> EmployeeLogin(int mode, string employeeCode = "0000", string password = Password)
        {
            TenantLogin();
            SetMode(mode);
            var auth = new TenantAuth
            {
                Username = SystemParam.Get("username"),
                Password = SystemParam.Get("password"),
                EmployeeCode = employeeCode,
                EmployeePassword = Md5Utils.Md5Encrypt(password),
                Device = "P@" + ParamCacheUtils.Get("mac")
            };
            var res = ByHttpClient.Post<TenantLoginRes>("/tenant/client/employee/login", auth);
            TenantInfoCache.Employee = EmployeeService.SelectEmployeeByCode(employeeCode);
            return res;
        }
    }
}
