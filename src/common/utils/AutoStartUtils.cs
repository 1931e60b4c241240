/*
 * Turns launch at logon on or off. It writes or deletes a value named after the running executable
 * under the Run key, in the 32-bit view of HKEY_LOCAL_MACHINE. SetAutoStart checks IsExistKey
 * first. It writes only when enabling and the value is absent, and deletes only when disabling and
 * the value is present. Otherwise it returns true without touching the registry. Registry
 * exceptions are reported as false.
 */
using System;
using RenlaDex.app;
using Microsoft.Win32;

namespace RenlaDex.common.utils
{
  public class AutoStartUtils
  {
    public static bool SetMeStart(bool onOff)
    {
      // The suffix check is case-sensitive: "App.exe" gives the value name "App", but "APP.EXE" is
      // kept whole. The path is wrapped in quotes so that spaces in it are preserved.
      var exeName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
      if (exeName.EndsWith(".exe"))
        exeName = exeName.Substring(0, exeName.Length - 4);
      var exePath = "\"" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName + "\"";

      return AutoStartUtils.SetAutoStart(onOff, exeName, exePath);
    }

    public static bool SetAutoStart(bool onOff, string appName, string appPath)
    {
      var res = true;
      if (!IsExistKey(appName) && onOff)
      {
        res = SelfRunning(onOff, appName, appPath);
      }
      else
      {
        if (IsExistKey(appName) && !onOff)
        {
          res = SelfRunning(onOff, appName, appPath);
        }
      }
      return res;
    }

    public static Boolean IsExistKey(String keyName)
    {
      try
      {
        Boolean isExist = false;
        using RegistryKey localMachine =
          RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        // The key is opened for writing. Any exception, such as missing rights, makes the method
        // return false, which callers read as "not registered".
        RegistryKey rk = localMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
        if (rk == null)
        {
          // When Run is missing, this chain creates
          // SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Run below the opened base key
          // and reads value names from there.
          RegistryKey software = localMachine.CreateSubKey("SOFTWARE");
          RegistryKey wowNode = software.CreateSubKey("WOW6432Node");
          RegistryKey microsoft = wowNode.CreateSubKey("Microsoft");
          RegistryKey windows = microsoft.CreateSubKey("Windows");

          RegistryKey currentVersion = windows.CreateSubKey("CurrentVersion");
          RegistryKey run = currentVersion.CreateSubKey("Run");
          rk = run;
        }
        String[] valueNames = rk.GetValueNames();
        rk.Close();
        foreach (String valueName in valueNames)
        {
          // Value names are compared case-insensitively through ToUpper.
          if (valueName.ToUpper() == keyName.ToUpper())
          {
            isExist = true;
            return isExist;
          }
        }
        return isExist;
      }
      catch
      {
        return false;
      }
    }

    private static Boolean SelfRunning(Boolean isStart, String exeName, String path)
    {
      try
      {
        using RegistryKey localMachine =
          RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        RegistryKey rk = localMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
        if (rk == null)
        {
          rk = localMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
        }
        // The using block disposes rk on every path, including the write and delete branches that
        // already close it.
        using (rk)
        if (isStart)
        {
          rk.SetValue(exeName, path);
          rk.Close();
        }
        else
        {
          String[] valueNames = rk.GetValueNames();
          foreach (String valueName in valueNames)
          {
            if (valueName.ToUpper() == exeName.ToUpper())
            {
              rk.DeleteValue(exeName);
              rk.Close();
            }
          }
        }
      }
      catch (Exception e)
      {
        App.log.Error(e.Message);
        App.log.Error(e.StackTrace);
        return false;
      }
      return true;
    }
  }
}
