/*
 * Sets up the program at startup. log4net writes to a UTF-8 file that is appended across runs. The
 * SQLite helper is initialized, the first MAC returned by SystemInfo is saved as the "mac" system
 * parameter when none is stored yet, and then the login window is shown. Logging is configured
 * first so errors from the later steps reach the file.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using RenlaDex.common;
using RenlaDex.login.window;
using RenlaDex.system.model;

namespace RenlaDex.app
{
    /// <summary>
    /// 程序入口：配置日志，初始化数据库，记录本机mac，打开登录窗口。
    /// 登录窗口登录后会关闭，所以程序只在 Application.Current.Shutdown() 时退出。
    /// </summary>
    public partial class App : Application
    {
        public static ILog log = LogManager.GetLogger(typeof(App));

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ConfigureLog();
            SqliteHelper.Instance.Init();
            if (string.IsNullOrWhiteSpace(SystemParam.Get("mac")))
            {
                var macs = SystemInfo.GetMacByNetworkInterface();
                // When no MAC is found, the parameter stays blank and the lookup runs again on the
                // next start.
                if (macs.Count > 0)
                {
                    SystemParam.Set("mac", macs[0]);
                }
            }

            new LoginWindow().Show();
        }

        /// <summary>
        /// 日志写入程序目录下的 log/RenlaDex.log
        /// </summary>
        private static void ConfigureLog()
        {
            // %-5level pads the level name to five characters so the columns line up.
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            var appender = new FileAppender
            {
                File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "RenlaDex.log"),
                AppendToFile = true,
                Encoding = Encoding.UTF8,
                Layout = layout
            };
            // ActivateOptions must run after the properties are set. Configure then attaches this
            // appender to the root of the assembly's repository.
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(App).Assembly), appender);
        }
    }
}
