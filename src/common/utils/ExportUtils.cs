using System;
using System.IO;
using RenlaDex.app;

namespace RenlaDex.common.utils
{
    /// <summary>
    /// 导出文件（程序目录下 export 文件夹）
    /// </summary>
    public static class ExportUtils
    {
        private static readonly string ExportPath = AppDomain.CurrentDomain.BaseDirectory + "export";

        /// <summary>
        /// 导出文件保留天数
        /// </summary>
        private const int KeepDays = 30;

        /// <summary>
        /// 删除修改时间早于登录日前 KeepDays 天的导出文件
        /// </summary>
        public static void RemoveExpired(DateTime loginTime)
        {
            if (!Directory.Exists(ExportPath)) return;
            var expiredBefore = loginTime.Date.AddDays(-KeepDays);
            foreach (var file in Directory.GetFiles(ExportPath))
            {
                try
                {
                    if (File.GetLastWriteTime(file) < expiredBefore)
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception e)
                {
                    App.log.Error(e.Message);
                    App.log.Error(e.StackTrace);
                }
            }
        }
    }
}
