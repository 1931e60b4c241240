/*
 * Keeps a client-side clock and polls the server from one shared instance. A one-second timer
 * advances the cached time and pushes it to whichever main or login window is open. While the
 * network is up, the same timer reconnects the matching MQTT client and shows a pending upgrade
 * notice. A second timer fires almost at once and then every minute, or every 12 seconds while
 * offline. On each tick it syncs the clock from /sysTime, refreshes the announcement indicator at
 * most every five minutes, and requests upgrade info until some arrives. Start creates and starts
 * both timers; Close stops them and resets the clock.
 */
using System;
using RenlaDex.app;
using RenlaDex.common.interval;
using RenlaDex.common.utils;
using RenlaDex.login.window;
using RenlaDex.result;
using RenlaDex.system.model;
using RenlaDex.upgrade;
using System.Threading.Tasks;
using System.Timers;

namespace RenlaDex.common
{
  public class TimeInterval
  {
    /// <summary>
    /// The single instance. The constructor is private, so callers reach it through GetInstance.
    /// </summary>
    private static readonly TimeInterval This = new TimeInterval();

    /// <summary>
    /// Null until the first tick or server sync; while it is null, CurrentTime returns the local
    /// clock.
    /// </summary>
    private DateTime? _currentTime;
    private Timer _currentTimeTimer;

    /// <summary>
    /// Zero means no announcement check has run yet, so the first network tick always runs one.
    /// </summary>
    private long _lastRetrieveNoticeTimestamp = 0;

    private Timer _networkTimer;

    private bool _netWorkStatus = true;
    public UpgradeInfo UpgradeInfo { get; private set; }
    public bool ShowUpgrade { get; private set; }

    public bool NetWorkStatus
    {
      get
      {
        return _netWorkStatus;
      }
      // Going from online to offline shortens the network timer to 12 seconds so the server is
      // probed more often. Going back online restores 60 seconds. Every assignment, changed or
      // not, is forwarded to any open main window.
      set
      {
        if (_netWorkStatus && !value)
        {
          if (_networkTimer != null) _networkTimer.Interval = 12000;
        }
        else if (!_netWorkStatus && value)
        {
          if (_networkTimer != null) _networkTimer.Interval = 60000;
        }
        _netWorkStatus = value;

        if (ClearUtils.IsShWindowOn)
        {
          ShMainWindow.Current.SetNetWorkStatus(value);
        }

        if (ClearUtils.IsGhWindowOn)
        {
          GhMainWindow.Current.SetNetWorkStatus(value);
        }
      }
    }

    public static TimeInterval GetInstance()
    {
      return This;
    }

    private TimeInterval()
    {
    }

    /// <summary>
    /// The Sh window is checked first, and the Gh window only when Sh is not open. If the open
    /// window's Current is null, the method returns without querying announcements.
    /// </summary>
    public void RetrieveNotice()
    {
      if (ClearUtils.IsShWindowOn)
      {
        if (ShMainWindow.Current == null) return;
        if (main.service.AnnouncementService.HasNew())
        {
          ShMainWindow.Current.ShowOrHideNotice(true);
        }
        else
        {
          ShMainWindow.Current.ShowOrHideNotice(false);
        }
      }
      else if (ClearUtils.IsGhWindowOn)
      {
        if (GhMainWindow.Current == null) return;
        if (main.service.AnnouncementService.HasNew())
        {
          GhMainWindow.Current.ShowOrHideNotice(true);
        }
        else
        {
          GhMainWindow.Current.ShowOrHideNotice(false);
        }
      }
    }

    public void Start()
    {
      if (_currentTimeTimer == null)
      {
        _currentTimeTimer = new Timer
        {
          Interval = 1000
        };
        // Adds one second per tick instead of reading the system clock, so between syncs the time
        // follows the last server value.
        _currentTimeTimer.Elapsed += (sender, args) =>
        {
          if (_currentTime == null)
          {
            _currentTime = DateTime.Now;
          }
          else
          {
            _currentTime = _currentTime.Value.AddSeconds(1);
          }

          if (ClearUtils.IsShWindowOn)
          {
            ShMainWindow.Current.UpdateTime(_currentTime.Value);
          }

          if (ClearUtils.IsGhWindowOn)
          {
            GhMainWindow.Current.UpdateTime(_currentTime.Value);
          }

          if (ClearUtils.IsLoginWindowOn)
          {
            LoginWindow.Current.UpdateTime(_currentTime.Value);
          }

          // 上网状态时，重连MQTT客户端
          if (NetWorkStatus)
          {
            // Only one client is reconnected per tick: Gh first, then Sh, then the login window.
            if (ClearUtils.IsGhWindowOn)
            {
              GhMqttClient.Reconnect();
            }
            else if (ClearUtils.IsShWindowOn)
            {
              ShMqttClient.Reconnect();
            }
            else if (ClearUtils.IsLoginWindowOn)
            {
              LoginMqttClient.Reconnect();
            }
          }

          // Shows an upgrade notice that was fetched while no main window was open, once one
          // appears. Clearing ShowUpgrade stops it from being shown again on later ticks.
          if (ShowUpgrade && ClearUtils.IsShWindowOn && UpgradeInfo != null)
          {
            ShMainWindow.Current.ShowUpgradeInfo(UpgradeInfo);
            ShowUpgrade = false;
          }

          if (ShowUpgrade && ClearUtils.IsGhWindowOn && UpgradeInfo != null)
          {
            GhMainWindow.Current.ShowUpgradeInfo(UpgradeInfo);
            ShowUpgrade = false;
          }
        };
      }

      if (_networkTimer == null)
      {
        _networkTimer = new Timer
        {
          Interval = 1
        };
        _networkTimer.Elapsed += (sender, args) =>
        {
          // The timer starts at 1 ms so the first poll happens immediately. After that first tick,
          // any interval of 1001 ms or less is raised to 60 seconds.
          if (((Timer)sender).Interval <= 1001)
          {
            ((Timer)sender).Interval = 60000;
          }

          var timestamp = DateTimeUtils.ConvertDateTimeToInt(CurrentTime());
          // The announcement refresh runs on a worker task so the tick is not held up by it.
          if (_lastRetrieveNoticeTimestamp == 0 || timestamp - _lastRetrieveNoticeTimestamp > 5 * 60 * 1000)
          {
            _lastRetrieveNoticeTimestamp = timestamp;
            Task.Run(() => { RetrieveNotice(); });
          }

          var result = ByHttpClient.GetWithoutToken<string>("/sysTime");
          if (result.Code == "1")
          {
            // Each successful poll overwrites the cached clock with server time. The one-second
            // timer then counts on from that value.
            _currentTime = DateTime.Parse(result.SysTime);
            NetWorkStatus = true;
            // Stays null when a response carries no data, so the request is repeated on each
            // successful poll until data arrives.
            if (UpgradeInfo == null)
            {
              Task.Run(() =>
              {
                try { 
                var url = SystemParam.GetUpgradeUrl();
                var api = url + "?type=7&appType=P";
                if (!api.ToLower().StartsWith("http"))
                {
                  return;
                }
                var updateResult = ByHttpClient.GetWithoutToken<UpgradeInfo>(api);
                if (updateResult.Data != null)
                {
                  UpgradeInfo = updateResult.Data;
                  // An upgrade is offered only when the server version code is greater than this
                  // client's version.
                  if (UpgradeInfo.VersionCode > ClientVersion.GetInstance().Version)
                  {
                    ShowUpgrade = true;
                    if (ClearUtils.IsShWindowOn)
                    {
                      ShMainWindow.Current.ShowUpgradeInfo(UpgradeInfo);
                      ShowUpgrade = false;
                    }

                    if (ClearUtils.IsGhWindowOn)
                    {
                      GhMainWindow.Current.ShowUpgradeInfo(UpgradeInfo);
                      ShowUpgrade = false;
                    }
                    // The login window shows the notice, but ShowUpgrade stays true. The tick
                    // handler shows it again once a main window opens.
                    if (ClearUtils.IsLoginWindowOn)
                    {
                      LoginWindow.Current.ShowUpgradeInfo(UpgradeInfo);
                    }
                  }
                }
                 }catch(Exception e)
                {
                  App.log.Error(e.Message);
                  App.log.Error(e.StackTrace);
                }
              });
            }
          }
          else
          {
            NetWorkStatus = false;
          }
        };
      }

      // Calling Start again reuses the existing timers and only restarts those that are stopped.
      if (_currentTimeTimer != null && !_currentTimeTimer.Enabled)
      {
        _currentTimeTimer.Start();
      }
      if (_networkTimer != null && !_networkTimer.Enabled)
      {
        _networkTimer.Start();
      }
    }

    /// <summary>
    /// Both timers are closed and set to null, so the next Start builds fresh timers with their
    /// handlers attached.
    /// </summary>
    public void Close()
    {
      _currentTime = null;
      if (_currentTimeTimer != null)
      {
        _currentTimeTimer.Close();
        _currentTimeTimer = null;
      }
      if (_networkTimer != null)
      {
        _networkTimer.Close();
        _networkTimer = null;
      }
    }

    public DateTime CurrentTime()
    {
      return _currentTime == null ? DateTime.Now : _currentTime.Value;
    }

    /// <summary>
    /// A null argument is ignored and the current clock is kept.
    /// </summary>
    public void CorrectCurrentTime(DateTime? dateTime)
    {
      if (dateTime != null) _currentTime = dateTime;
    }
  }
}
