using System;
using System.Threading.Tasks;
using RenlaDex.app;
using RenlaDex.common.cache;
using RenlaDex.gh.cache;
using RenlaDex.sh.cache;
using RenlaDex.shift.service;
using RenlaDex.sync.service;
using RenlaDex.system.model;

namespace RenlaDex.common.interval
{
    /// <summary>
    /// 窗口打开状态，以及账户清空时停止后台任务并清空本地数据
    /// </summary>
    public static class ClearUtils
    {
        /// <summary>
        /// 登录窗口是否打开
        /// </summary>
        public static bool IsLoginWindowOn { get; set; }

        /// <summary>
        /// 代收主窗口是否打开
        /// </summary>
        public static bool IsShWindowOn { get; set; }

        /// <summary>
        /// 代购主窗口是否打开
        /// </summary>
        public static bool IsGhWindowOn { get; set; }

        /// <summary>
        /// 停止定时同步和MQTT，上传未上传的班次，然后清空本地数据和缓存；本机mac保留
        /// </summary>
        public static void StopAndClearAll()
        {
            SyncService.CloseInterval();
            GhSyncService.CloseInterval();
            // 在后台断开：清空可能由MQTT消息触发，消息线程此时正等着界面线程
            Task.Run(() =>
            {
                LoginMqttClient.Disconnect();
                ShMqttClient.Disconnect();
                GhMqttClient.Disconnect();
            });

            try
            {
                // 账户已被清空，上传失败也继续清空
                ShiftService.UploadShiftBeforeClear();
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }

            var mac = SystemParam.Get("mac");
            SqliteHelper.Instance.DropAllData();
            ParamCacheUtils.Clear();
            SystemParam.Set("mac", mac);
            TenantInfoCache.TenantInfo = null;
            GhCache.RemoveAll();
            ShCache2.RemoveAll();
        }
    }
}
