/*
 * Scans the font values under HKLM and deletes those whose string data contains a character from
 * Path.GetInvalidPathChars. Any exception, including lacking the rights to open the key for
 * writing, is logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using RenlaDex.app;

namespace RenlaDex.common
{
    /// <summary>
    /// 字体注册表清理：字体项的文件路径含非法字符时，WPF 排版（打印小票）会抛异常
    /// </summary>
    public static class FontsClearup
    {
        private const string FontsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";

        /// <summary>
        /// 删除 HKLM 下路径含非法字符的字体项；只在有这样的项时才以写方式打开（需要管理员权限），失败只记日志
        /// </summary>
        /// <param name="fontsKey">字体注册表项，默认 SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts</param>
        public static void FixRegistryFonts(string fontsKey = null)
        {
            try
            {
                fontsKey = fontsKey ?? FontsKey;
                var invalidChars = Path.GetInvalidPathChars();
                var badNames = new List<string>();
                using (var key = Registry.LocalMachine.OpenSubKey(fontsKey))
                {
                    // A missing key means there is nothing to check.
                    if (key == null) return;
                    foreach (var name in key.GetValueNames())
                    {
                        // Non-string values become null through the as cast and are skipped.
                        var path = key.GetValue(name) as string;
                        if (path != null && path.IndexOfAny(invalidChars) >= 0)
                        {
                            badNames.Add(name);
                        }
                    }
                }

                if (badNames.Count == 0) return;
                using (var key = Registry.LocalMachine.OpenSubKey(fontsKey, true))
                {
                    foreach (var name in badNames)
                    {
                        App.log.Info("FontsClearup->删除字体注册表项：" + name);
                        // Passing false means DeleteValue does not throw if the value has already
                        // gone.
                        key.DeleteValue(name, false);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message and the stack trace are logged, and the caller gets no sign of
                // the failure.
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
    }
}
