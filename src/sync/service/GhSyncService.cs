/*
 * Keeps the local SQLite store and in-memory caches of gh mode in step with the server by pulling
 * records changed since the stored sync time. A five-minute timer calls DoSync, and
 * SyncAfterTenantLogin does a full pull after tenant login; both hand the response to DealSync,
 * which deletes or upserts each listed type and fetches missing images. The server's SysTime is
 * saved as gh_last_sync_time only after a pull is applied, and it becomes the next baseline. The
 * _onSync flag stops DoSync runs from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.interval;
using RenlaDex.common.utils;
using RenlaDex.employee.model;
using RenlaDex.gh.cache;
using RenlaDex.gh.model;
using RenlaDex.login.window;
using RenlaDex.product.model;
using RenlaDex.result;
using RenlaDex.sz.model;
using RenlaDex.system.model;
using RenlaDex.tenant.model;
using RenlaDex.vip.model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Timers;

namespace RenlaDex.sync.service
{
    public static class GhSyncService
    {
        public delegate void SyncCompleteEvent();

        /// <summary>
        /// Invoked only at the end of a successful DoSync, on whatever thread ran it. For timer
        /// runs that is a thread-pool thread, so UI handlers have to dispatch to the UI thread.
        /// </summary>
        public static SyncCompleteEvent SyncComplete;

        private static Timer _timer;

        /**
         * 用于标记当前是否正在同步数据
         */
        private static volatile bool _onSync = false;

        /**
         * 启动定时器
         */
        public static void StartInterval()
        {
            if (_timer == null || !_timer.Enabled)
            {
                // 300000 ms is five minutes. The first Elapsed comes one full interval after
                // Start, so attaching the handler on the next line is still in time. Calling this
                // while the timer is enabled does nothing, so the handler is never attached twice.
                _timer = new Timer { Enabled = true, Interval = 300000 };
                _timer.Start();
                _timer.Elapsed += DoSync;
            }
        }

        public static void CloseInterval()
        {
            if (_timer != null)
            {
                // This stops further ticks, but a DoSync already running on a pool thread carries
                // on.
                _timer.Close();
            }
        }

        /// <summary>
        /// Adapts the Elapsed signature to DoSync with raiseClear left at true. The 0/1/2 result is
        /// dropped, so timer runs report only through the log, SyncComplete and the clear handling.
        /// </summary>
        private static void DoSync(object source, ElapsedEventArgs e)
        {
            DoSync();
        }

        /**
         * 返回0：登录后同步数据出错 1：登录后同步数据成功 2：租户登录后拉取数据发现需要清空本地数据
         */
        public static byte SyncAfterTenantLogin()
        {
            // This runs outside the _onSync guard and asks only for Product, Employee, Vip and
            // SzType. It uses the earliest timestamp so the server returns the full data rather
            // than changes. On a clear flag it returns 2 without touching any window, leaving that
            // to the caller.
            try
            {
                //登录后第一次同步数据
                long lastSyncTimestamp = DateTimeUtils.ConvertDateTimeToInt(Convert.ToDateTime("1900-01-01 00:00:00"));
                var result = ByHttpClient.Get<Dictionary<string, object>>("/tenant/sync-data?lstmp=" + lastSyncTimestamp, new Dictionary<string, string>
                {
                    {
                        "Bellanix-Request-Items",
                        "Product,Employee,Vip,SzType"
                    }
                }, true);
                // Unlike DoSync, a missing Data part counts as failure here.
                if (result == null || result.Code != "1" || result.Data == null)
                {
                    return 0;
                }
                Dictionary<string, object> dictionary = result.Data;
                //清空本地数据
                foreach (KeyValuePair<string, object> pair in dictionary)
                {
                    // The key match ignores case, and Convert.ToString makes a numeric 1 and the
                    // text "1" compare equal; any other value lets processing go on.
                    if (pair.Key.ToLower().Equals("Clear".ToLower()) && Convert.ToString(pair.Value) == "1")
                    {
                        // Returning before DealSync means nothing from this response is applied,
                        // and gh_last_sync_time keeps its old value.
                        return 2;
                    }
                }
                //处理正常的同步数据
                DealSync(dictionary);

                // This is saved only after DealSync returns, so if DealSync throws, the next
                // DoSync starts again from the earlier baseline.
                SystemParam.Set("gh_last_sync_time", result.SysTime);
                return 1;
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
                return 0;
            }
        }

        /**
         * 返回0：本次同步出错 1：本次同步成功 2：拉取数据发现需要清空本地数据
         */
        public static byte DoSync(bool raiseClear = true)
        {
            // CompareExchange sets the flag only when it is false and returns the old value. True
            // means another run holds the flag, so this call reports 1 without pulling anything.
            // The return sits outside the try, so the finally cannot clear a flag owned by the
            // other run.
            if (System.Threading.Interlocked.CompareExchange(ref _onSync, true, false)) return 1;
            try
            {
                string sysParamLastSyncTime = SystemParam.Get("gh_last_sync_time");
                // No stored time means no earlier sync, so the fallback turns this into a full
                // pull. A stored value that Convert.ToDateTime cannot parse throws and ends as 0.
                if (string.IsNullOrWhiteSpace(sysParamLastSyncTime)) sysParamLastSyncTime = "1900-01-01 00:00:00";
                long lastSyncTimestamp = DateTimeUtils.ConvertDateTimeToInt(Convert.ToDateTime(sysParamLastSyncTime));
                var result = ByHttpClient.Get<Dictionary<string, object>>("/tenant/sync-data?lstmp=" + lastSyncTimestamp, new Dictionary<string, string>
                {
                    {
                        "Bellanix-Request-Items",
                        "Product,Employee,Vip,SzType,TenantInfo,TenantConfig,SystemParam"
                    }
                }, true);
                if (result == null || result.Code != "1")
                {
                    return 0;
                }
                // A success without Data skips DealSync but still refreshes the dcz list below and
                // moves the sync time forward.
                if (result.Data != null)
                {
                    Dictionary<string, object> dictionary = result.Data;

                    //清空本地数据
                    foreach (KeyValuePair<string, object> pair in dictionary)
                    {
                        if (pair.Key.ToLower().Equals("Clear".ToLower()) && Convert.ToString(pair.Value) == "1")
                        {
                            // With raiseClear false, the caller handles the clear. With true, the
                            // gh main window is preferred over the login window; if neither is
                            // open, no window is told, but 2 is still returned.
                            if (raiseClear)
                            {
                                if (ClearUtils.IsGhWindowOn)
                                {
                                    GhMainWindow.Current.ClearDataAndRestart();
                                }
                                else if (ClearUtils.IsLoginWindowOn)
                                {
                                    LoginWindow.Current.ClearAndShowTenantLogin();
                                }
                            }

                            return 2;
                        }
                    }

                    //处理正常的同步数据
                    DealSync(dictionary);
                }

                var dczResult = ByHttpClient.Get<List<Gh>>("/tenant/gh/dcz?sortType=desc", null, true);
                // dczResult is not null-checked, unlike the Data request; a null response throws and
                // is logged as failure.
                if (dczResult.Code == "1")
                {
                    // A null list leaves the cached one untouched; any non-null list, even an
                    // empty one, goes to GhCache.CacheDczs.
                    List<Gh> dczs = dczResult.Data;
                    if (dczs != null)
                    {
                        GhCache.CacheDczs(dczs);
                    }
                }
                else
                {
                    // Returning here skips SyncComplete and the time update, so the next run
                    // requests from the same baseline even though DealSync already applied this
                    // data.
                    return 0;
                }

                // 刷新导购界面
                if (SyncComplete != null)
                {
                    SyncComplete();
                }

                SystemParam.Set("gh_last_sync_time", result.SysTime);
                return 1;
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
                return 0;
            }
            finally
            {
                // Runs on every exit after the flag was taken, including exceptions and the
                // returns above.
                _onSync = false;
            }
        }

        /// <summary>
        /// Walks SyncConstants.GhSyncObjects in its own order, not the response's, so that list
        /// decides which types are applied first and which keys are read at all. Keys missing from
        /// the response or holding a null or blank value are skipped. Each value's ToString text is
        /// parsed as JSON for its type.
        /// </summary>
        private static void DealSync(Dictionary<string, object> dictionary)
        {
            foreach (var syncObject in SyncConstants.GhSyncObjects)
            {
                if (!dictionary.ContainsKey(syncObject)) continue;
                var val = dictionary[syncObject];
                if (val == null || string.IsNullOrWhiteSpace(val.ToString())) continue;

                switch (syncObject)
                {
                    case "TenantInfo":
                        TenantInfo tenantInfo = JsonConvert.DeserializeObject<TenantInfo>(val.ToString());
                        // Tenant-level records are written with -1 as the first argument, while
                        // the entity rows below use Constants.GhMode.
                        SqliteHelper.Instance.InsertOrUpdate(-1, tenantInfo);
                        BeanUtils.CopyProperties(tenantInfo, TenantInfoCache.TenantInfo);
                        DownloadImage(tenantInfo.PersonalAlipayCodeLinkUrl);
                        DownloadImage(tenantInfo.PersonalWechatCodeLinkUrl);
                        break;
                    case "SystemParam":
                        Dictionary<string, string> sysParams = JsonConvert.DeserializeObject<Dictionary<string, string>>(val.ToString());
                        if (sysParams != null && sysParams.Count != 0)
                        {
                            List<SystemParam> sysParamList = new List<SystemParam>(sysParams.Count);
                            foreach (KeyValuePair<string, string> pair in sysParams)
                            {
                                sysParamList.Add(new SystemParam(pair.Key, pair.Value));
                                // Each pair updates the in-memory value at once. The whole set is
                                // written to SQLite in one call after the loop, and an empty
                                // dictionary writes nothing.
                                SystemParam.Set(pair.Key, pair.Value);
                            }
                            SqliteHelper.Instance.InsertOrUpdate(-1, sysParamList);
                        }
                        break;
                    case "TenantConfig":
                        Dictionary<string, string> tenantConfigs = JsonConvert.DeserializeObject<Dictionary<string, string>>(val.ToString());
                        if (tenantConfigs != null && tenantConfigs.Count != 0)
                        {
                            List<TenantConfig> tenantConfigList = new List<TenantConfig>(tenantConfigs.Count);
                            foreach (KeyValuePair<string, string> pair in tenantConfigs)
                            {
                                tenantConfigList.Add(new TenantConfig { Key = pair.Key, Value = pair.Value });
                                TenantConfig.Set(pair.Key, pair.Value);
                            }
                            SqliteHelper.Instance.InsertOrUpdate(-1, tenantConfigList);
                        }
                        break;
                    case "Employee":
                        List<Employee> employeeList = JsonConvert.DeserializeObject<List<Employee>>(val.ToString());
                        if (employeeList != null && employeeList.Count > 0)
                        {
                            foreach (Employee employee in employeeList)
                            {
                                // DelFlag 1 removes the row; any other value inserts or updates
                                // it.
                                if (employee.DelFlag == 1)
                                {
                                    SqliteHelper.Instance.Delete(Constants.GhMode, employee);
                                }
                                else
                                    SqliteHelper.Instance.InsertOrUpdate(Constants.GhMode, employee);
                            }
                            // After the rows are stored, the logged-in employee's cached record is
                            // refreshed from the first entry with the same Id. Permission is saved
                            // and put back so the synced copy cannot replace it, and the main
                            // window is reset only if it is open.
                            if (TenantInfoCache.Employee != null)
                            {
                                foreach (Employee employee in employeeList)
                                {
                                    //判断是否是当前导购更新了
                                    if (employee.Id == TenantInfoCache.Employee.Id)
                                    {
                                        string permission = TenantInfoCache.Employee.Permission;
                                        BeanUtils.CopyProperties(employee, TenantInfoCache.Employee);
                                        TenantInfoCache.Employee.Permission = permission;
                                        if (ClearUtils.IsGhWindowOn)
                                        {
                                            GhMainWindow.Current.ResetEmployeeInfo();
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    case "Product":
                        List<Product> productList = JsonConvert.DeserializeObject<List<Product>>(val.ToString());
                        if (productList != null && productList.Count > 0)
                        {
                            foreach (var product in productList)
                            {
                                if (product.DelFlag == 1)
                                {
                                    SqliteHelper.Instance.Delete(Constants.GhMode, product);
                                }
                                else
                                {
                                    SqliteHelper.Instance.InsertOrUpdate(Constants.GhMode, product);
                                    // Images are fetched only for products that are kept; deleting
                                    // a product leaves its image file on disk.
                                    DownloadImage(product.ImageUrl);
                                }
                            }
                        }
                        break;
                    case "Vip":
                        List<Vip> vipList = JsonConvert.DeserializeObject<List<Vip>>(val.ToString());
                        if (vipList != null && vipList.Count > 0)
                        {
                            foreach (var vip in vipList)
                            {
                                if (vip.DelFlag == 1)
                                {
                                    SqliteHelper.Instance.Delete(Constants.GhMode, vip);
                                }
                                else
                                    SqliteHelper.Instance.InsertOrUpdate(Constants.GhMode, vip);
                            }
                        }
                        break;
                    case "SzType":
                        List<SzType> szTypeList = JsonConvert.DeserializeObject<List<SzType>>(val.ToString());
                        if (szTypeList != null && szTypeList.Count > 0)
                        {
                            foreach (var szType in szTypeList)
                            {
                                if (szType.DelFlag == 1)
                                {
                                    SqliteHelper.Instance.Delete(Constants.GhMode, szType);
                                }
                                else
                                {
                                    SqliteHelper.Instance.InsertOrUpdate(Constants.GhMode, szType);
                                }
                            }
                        }
                        break;
                }
            }
        }

        /**
         * 下载图片
         */
        public static void DownloadImage(string imageUrl)
        {
            // The file name is the text after the last '/', so a path ending in "a/b/p1.png" is
            // stored as p1.png. Two URLs with the same last segment share one file.
            if (string.IsNullOrWhiteSpace(imageUrl)) return;
            //以last/为截取所要取得字符串的条件
            string fileName = imageUrl.Substring(imageUrl.LastIndexOf("/") + 1);
            //文件路径
            string file = "Resources/images/" + fileName;
            // This check uses a path relative to the current directory;
            // DownloadOneFileByUrlWithWebClient checks again under the application base directory.
            if (File.Exists(file)) return;
            DownloadOneFileByUrlWithWebClient(fileName, imageUrl, "Resources/images/");
        }

        /**
         * 根据链接下载文件
         */
        public static void DownloadOneFileByUrlWithWebClient(string fileName, string url, string localPath)
        {
            using WebClient webClient = new WebClient();
            // Places the folder under the application base directory, so fileName p1.png becomes
            // BaseDirectory + "/Resources/images/p1.png".
            localPath = AppDomain.CurrentDomain.BaseDirectory + "/" + localPath;
            string filePath = localPath + fileName;
            // An existing file is never replaced, so a changed image served under the same name
            // keeps the old local copy.
            if (File.Exists(filePath))
            {
                return;
            }
            //创建文件夹，因为path路径中的文件夹目前还未创建
            if (!Directory.Exists(localPath))
            {
                Directory.CreateDirectory(localPath);
            }
            try
            {
                //path指本地硬盘位置
                webClient.DownloadFile(url, filePath);
            }
            catch (Exception e)
            {
                // Download errors are logged and swallowed, so one bad image URL does not abort
                // DealSync or fail the sync.
                App.log.Error(url + " " + filePath);
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
    }
}
