/*
 * Keeps one MQTT connection for the tenant's device, subscribed to a single topic built from the
 * tenant open id, and applies the JSON messages pushed on it. Connect reads the broker address,
 * credentials and identity from the cached system parameters, creates a new client and subscribes.
 * Reconnect repeats that only while Connect has been called more recently than Disconnect. Each
 * incoming message is a JSON object whose keys name a data kind, optionally prefixed with an
 * operation number; matching records are written to the local SQLite store or the caches, then
 * handed to MessageDealer. A Clear key set to 1 overrides everything else in the message.
 */
using RenlaDex.app;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.gh.hs.model;
using RenlaDex.gh.model;
using RenlaDex.login.window;
using RenlaDex.employee.model;
using RenlaDex.product.model;
using RenlaDex.sh.model;
using RenlaDex.sync.service;
using RenlaDex.tenant.model;
using RenlaDex.vip.model;
using RenlaDex.vip.service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using uPLibrary.Networking.M2Mqtt;
using static uPLibrary.Networking.M2Mqtt.MqttClient;
using RenlaDex.common.interval;
using RenlaDex.sz.model;

namespace RenlaDex.common
{
    /// <summary>
    /// 用于客户端的处理
    /// </summary>
    public static class GhMqttClient
    {
        /// <summary>
        /// Connect replaces this with a new instance on each pass that gets past the mqtt_url
        /// check; Disconnect keeps the instance, so Connect and Reconnect rely on IsConnected
        /// rather than on null.
        /// </summary>
        private static MqttClient _mqClient = null;

        /// <summary>
        /// 委托
        /// </summary>
        /// <param name="key"></param>
        /// <param name="o"></param>
        public delegate void MessageDealerEvent(string key, object o);

        /// <summary>
        /// 消息处理器
        /// </summary>
        public static MessageDealerEvent MessageDealer = null;

        /// <summary>
        /// The three flags are volatile so that reads from other threads see the latest value.
        /// _isConnecting makes a Connect call that arrives while another is running return at once;
        /// the finally block in Connect always clears it, including on the early returns.
        /// </summary>
        private static volatile bool _isConnecting = false; //锁标记
        /// <summary>
        /// _neverReconnecting and _autoConnect together gate Reconnect: Connect sets the first
        /// false and the second true, and Disconnect does the reverse, so only an explicit Connect
        /// re-enables automatic reconnection.
        /// </summary>
        private static volatile bool _neverReconnecting = false; //主动断开连接则永不再重连
        private static volatile bool _autoConnect = false;  //主动建立连接，才会自动连接

        /// <summary>
        /// 连接MQTT
        /// </summary>
        public static void Connect(string tenantId = null)
        {
            // Both flags are set before the in-progress check, so even a call that returns early
            // because another connect is running still re-enables reconnection.
            _autoConnect = true;
            _neverReconnecting = false;

            if (_isConnecting)
            {
                return;
            }
            else
            {
                _isConnecting = true;
            }

            try
            {
                // An already connected client is kept; returning here still runs the finally block
                // and clears _isConnecting.
                if (_mqClient != null && _mqClient.IsConnected)
                {
                    return;
                }

                // With no tenant id given, as when Reconnect calls this, the id comes from the
                // cached tenant info.
                if (string.IsNullOrWhiteSpace(tenantId))
                {
                    tenantId = Convert.ToString(TenantInfoCache.TenantInfo.TenantId);
                }

                // All connection settings come from the cached t_system_param table; a blank
                // mqtt_url ends the attempt silently and leaves any previous client in place.
                string mqtt_url = ParamCacheUtils.Get("mqtt_url", "t_system_param");
                string tenant_open_id = ParamCacheUtils.Get("tenant_open_id", "t_system_param");
                string mqtt_username = ParamCacheUtils.Get("mqtt_username", "t_system_param");
                string mqtt_password = ParamCacheUtils.Get("mqtt_password", "t_system_param");
                string device_code = ParamCacheUtils.Get("device_code", "t_system_param");
                string mac = ParamCacheUtils.Get("mac", "t_system_param");

                if (string.IsNullOrWhiteSpace(mqtt_url)) return;
                String[] mqttItem = mqtt_url.Substring(6).Split(':');
                // Plain TCP: the secure flag is false and no certificates are passed.
                _mqClient = new MqttClient(mqttItem[0], Convert.ToInt32(mqttItem[1]), false, null, null, 0);
                // The client id is built from the tenant id, the device code and the mac read from
                // the parameters.
                _mqClient.Connect("SHB_P_T" + tenantId + "_D" + device_code + "_V132_" + mac, mqtt_username, mqtt_password);

                // The receive handler is attached before subscribing, so it is in place when the
                // subscription starts delivering.
                _mqClient.MqttMsgPublishReceived += MessageReceive;
                string[] topic = { tenant_open_id + "-ghb" };
                // One topic, the tenant open id plus "-ghb", at QoS 0; the QoS array needs one
                // entry per topic.
                _mqClient.Subscribe(topic, new byte[] { 0 });
                _mqClient.ConnectionClosed += (sender, args) =>
                {
                };

            }
            catch (Exception e)
            {
                // Any failure while connecting is only logged. _mqClient may then hold a client
                // that never connected, which Reconnect treats as disconnected and tries again.
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
            finally
            {
                _isConnecting = false;
            }
        }

        /// <summary>
        /// 断开MQTT连接
        /// </summary>
        public static void Disconnect()
        {
            try
            {
                // Disconnect is only sent to a live client; the instance itself is kept.
                if (_mqClient != null && _mqClient.IsConnected)
                {
                    _mqClient.Disconnect();
                }
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
            finally
            {
                // Set in finally so that automatic reconnection stops even when the disconnect
                // throws.
                _neverReconnecting = true;
                _autoConnect = false;
            }
        }

        public static void Reconnect()
        {
            // Reconnects only after a Connect that no Disconnect has followed, and only when there
            // is no client or it has dropped; Connect then runs with no tenant id and falls back
            // to the cache.
            if (_autoConnect && !_neverReconnecting && (_mqClient == null || !_mqClient.IsConnected))
            {
                Connect();
            }
        }


        /// <summary>
        /// 处理消息接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void MessageReceive(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs e)
        {


            try
            {
                // The payload is decoded as UTF-8 JSON into a key/value map; null, blank or empty
                // payloads are ignored.
                if (e.Message == null) return;
                string message = System.Text.Encoding.UTF8.GetString(e.Message);

                if (string.IsNullOrWhiteSpace(message)) return;

                // Nested values stay as Json.NET tokens here and are converted to typed lists per
                // key below.
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(message);
                if (dic == null || dic.Count == 0) return;



                // A first pass looks for a Clear entry before anything is applied, so a clear
                // request wins wherever it sits in the object.
                foreach (var kv in dic)
                {
                    if (kv.Key == null || kv.Value == null) continue;

                    // The key is compared case-insensitively and the value as text, so both the
                    // number 1 and the string "1" trigger it.
                    if (kv.Key.ToLower().Equals("Clear".ToLower()) && Convert.ToString(kv.Value) == "1")
                    {
                        // Only the first open window in the order Sh, Gh, login is reset. The
                        // method returns in every case, so the other keys of the same message are
                        // dropped even when no window is open.
                        if (ClearUtils.IsShWindowOn)
                        {
                            ShMainWindow.Current.ClearDataAndRestart();
                        }
                        else if (ClearUtils.IsGhWindowOn)
                        {
                            GhMainWindow.Current.ClearDataAndRestart();
                        }
                        else if (ClearUtils.IsLoginWindowOn)
                        {
                            LoginWindow.Current.ClearAndShowTenantLogin();
                        }

                        return;
                    }

                }

                // Second pass: each entry is applied on its own, in the order Json.NET read them.
                // An exception from any branch leaves the loop and skips the remaining entries,
                // since only the outer catch handles it.
                foreach (var kv in dic)
                {
                    if (kv.Key == null || kv.Value == null) continue;
                    string key = kv.Key;
                    // Keys take the form "opt-Kind", e.g. "2-Vip" gives key "Vip" and opt 2. A
                    // bare "Vip" keeps its key; converting it to a number throws, the exception is
                    // swallowed and opt stays 0. A key with more than one '-' matches no case
                    // below.
                    string[] keys = key.Split('-');
                    int opt = 0;    //1新增 2修改 3删除
                    try
                    {
                        if (keys.Length == 2)
                        {
                            key = keys[1];
                        }
                        opt = Convert.ToInt32(keys[0]);
                    }
                    catch (Exception)
                    {

                    }


                    // Unknown kinds are ignored. Each branch round-trips the value through
                    // Json.NET serialization to turn the generic token into a typed list.
                    switch (key)
                    {
                        case "TenantInfo":
                            var tenantInfos = JsonConvert.DeserializeObject<List<RenlaDex.tenant.model.TenantInfo>>(JsonConvert.SerializeObject(kv.Value));
                            if (tenantInfos != null && tenantInfos.Count != 0)
                            {
                                // Only the first element is applied: its properties are copied
                                // onto the existing cached TenantInfo object, so code holding that
                                // object sees the new values, while listeners receive the whole
                                // list.
                                var tenantInfo = tenantInfos[0];
                                BeanUtils.CopyProperties(tenantInfo, TenantInfoCache.TenantInfo);


                                //下载图片
                                GhSyncService.DownloadImage(tenantInfo.PersonalAlipayCodeLinkUrl);
                                GhSyncService.DownloadImage(tenantInfo.PersonalWechatCodeLinkUrl);


                                // Stored with terminal type -1, as every TenantConfig row below
                                // is.
                                SqliteHelper.Instance.InsertOrUpdate(-1, tenantInfo);
                                //通知
                                if (MessageDealer != null)
                                {
                                    MessageDealer("TenantInfo", tenantInfos);
                                }
                            }
                            break;
                        case "TenantConfig":
                            // Each element is a map of config keys to values. Every pair becomes
                            // its own TenantConfig, is set in memory and upserted, and the
                            // flattened list goes to listeners in the order it was read.
                            var tenantConfigs = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(JsonConvert.SerializeObject(kv.Value));
                            if (tenantConfigs != null && tenantConfigs.Count != 0)
                            {
                                List<TenantConfig> list = new List<TenantConfig>(tenantConfigs.Count);
                                foreach (var configMap in tenantConfigs)
                                {
                                    foreach (var entry in configMap)
                                    {
                                        var tenantConfig = new TenantConfig() { Key = entry.Key, Value = entry.Value };
                                        list.Add(tenantConfig);


                                        TenantConfig.Set(entry.Key, entry.Value);
                                        SqliteHelper.Instance.InsertOrUpdate(-1, tenantConfig);
                                    }
                                }
                                //通知
                                if (MessageDealer != null)
                                {
                                    MessageDealer("TenantConfig", list);
                                }
                            }
                            break;
                        case "Hs":
                            var hsList = JsonConvert.DeserializeObject<List<GhHs>>(JsonConvert.SerializeObject(kv.Value));
                            // Hs lists are only forwarded to listeners; nothing is stored.
                            if (hsList == null || hsList.Count <= 0) break;
                            //通知
                            if (MessageDealer != null)
                            {
                                MessageDealer("Hs", hsList);
                            }
                            break;
                        case "Kd":
                            var kdList = JsonConvert.DeserializeObject<List<Gh>>(JsonConvert.SerializeObject(kv.Value));
                            if (kdList != null && kdList.Count > 0)
                            {
                                // Caches vip lookups for this message only, so several orders with
                                // the same VipId query the service once. A lookup that finds
                                // nothing is not cached and is repeated for the next order with
                                // that id.
                                Dictionary<string, Vip> vipMap = new Dictionary<string, Vip>();
                                foreach (Gh kd in kdList)
                                {
                                    // Entries without KdUid or State are skipped here and get no
                                    // MqttOpt, yet they stay in kdList and still reach listeners.
                                    if (string.IsNullOrWhiteSpace(kd.KdUid) || !kd.State.HasValue) continue;
                                    try
                                    {
                                        // A vip name is only filled in when the order has a VipId
                                        // but no name.
                                        if (!string.IsNullOrWhiteSpace(kd.VipId))
                                        {
                                            if (string.IsNullOrWhiteSpace(kd.VipName))
                                            {
                                                if (vipMap.ContainsKey(kd.VipId))
                                                {
                                                    kd.VipName = vipMap[kd.VipId].VipName;
                                                }
                                                else
                                                {
                                                    Vip vip = VipService.SelectVipById(kd.VipId);
                                                    if (vip != null)
                                                    {
                                                        vipMap.Add(kd.VipId, vip);
                                                        kd.VipName = vip.VipName;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception x)
                                    {
                                        // A failed lookup is logged and the order keeps its blank
                                        // name; processing continues with the next order.
                                        App.log.Error(x.Message);
                                        App.log.Error(x.StackTrace);
                                    }
                                    // Every order that passed the KdUid and State check carries
                                    // the operation number to listeners, whether or not its vip
                                    // lookup succeeded.
                                    kd.MqttOpt = opt;
                                }
                            }
                            //通知
                            if (MessageDealer != null)
                            {
                                // Listeners are notified even when kdList is null or empty, unlike
                                // the stat kinds below.
                                MessageDealer("Kd", kdList);
                            }
                            break;
                        case "GhStat":
                            // The stat kinds are only forwarded when non-empty and are never
                            // stored.
                            var ghStats = JsonConvert.DeserializeObject<List<GhStat>>(JsonConvert.SerializeObject(kv.Value));
                            if (ghStats != null && ghStats.Count > 0)
                            {
                                if (MessageDealer != null)
                                {
                                    MessageDealer("GhStat", ghStats);
                                }
                            }
                            break;
                        case "GhDhsStat":
                            var ghDhsStats = JsonConvert.DeserializeObject<List<VipDhsStat>>(JsonConvert.SerializeObject(kv.Value));
                            if (ghDhsStats != null && ghDhsStats.Count > 0)
                            {
                                if (MessageDealer != null)
                                {
                                    MessageDealer("GhDhsStat", ghDhsStats);
                                }
                            }
                            break;
                        case "Product":
                            var products = JsonConvert.DeserializeObject<List<Product>>(JsonConvert.SerializeObject(kv.Value));
                            if (products != null && products.Count != 0)
                            {
                                foreach (Product product in products)
                                {
                                    // Records without an Id are skipped but stay in the list sent
                                    // to listeners.
                                    if (string.IsNullOrWhiteSpace(product.Id)) continue;
                                    product.MqttOpt = opt;
                                    // opt 1, 2 or 3 inserts, updates or deletes under the Gh
                                    // terminal type. With opt 0 or any other value nothing is
                                    // written, but the record is still tagged, its image still
                                    // downloaded and the list forwarded.
                                    switch (opt)
                                    {
                                        case 1:
                                            SqliteHelper.Instance.Insert((int)EmployeeManagerTerminalType.Gh, product);
                                            break;
                                        case 2:
                                            SqliteHelper.Instance.Update((int)EmployeeManagerTerminalType.Gh, product);
                                            break;
                                        case 3:
                                            SqliteHelper.Instance.Delete((int)EmployeeManagerTerminalType.Gh, product);
                                            break;
                                    }

                                    //下载图片
                                    GhSyncService.DownloadImage(product.ImageUrl);
                                }
                            }
                            //通知
                            if (MessageDealer != null)
                            {
                                // Called even when products is null or empty.
                                MessageDealer("Product", products);
                            }
                            break;
                        case "Vip":
                            var vips = JsonConvert.DeserializeObject<List<Vip>>(JsonConvert.SerializeObject(kv.Value));
                            if (vips != null && vips.Count != 0)
                            {
                                // Same pattern as products, without an image download.
                                foreach (Vip vip in vips)
                                {
                                    if (string.IsNullOrWhiteSpace(vip.Id)) continue;
                                    vip.MqttOpt = opt;
                                    switch (opt)
                                    {
                                        case 1:
                                            SqliteHelper.Instance.Insert((int)EmployeeManagerTerminalType.Gh, vip);
                                            break;
                                        case 2:
                                            SqliteHelper.Instance.Update((int)EmployeeManagerTerminalType.Gh, vip);
                                            break;
                                        case 3:
                                            SqliteHelper.Instance.Delete((int)EmployeeManagerTerminalType.Gh, vip);
                                            break;
                                    }
                                }
                            }
                            //通知
                            if (MessageDealer != null)
                            {
                                MessageDealer("Vip", vips);
                            }
                            break;
                        case "SzType":
                            var szTypes = JsonConvert.DeserializeObject<List<SzType>>(JsonConvert.SerializeObject(kv.Value));
                            if (szTypes != null && szTypes.Count != 0)
                            {
                                foreach (SzType szType in szTypes)
                                {
                                    // Same per-record rules as products and vips.
                                    if (string.IsNullOrWhiteSpace(szType.Id)) continue;
                                    szType.MqttOpt = opt;
                                    switch (opt)
                                    {
                                        case 1:
                                            SqliteHelper.Instance.Insert((int)EmployeeManagerTerminalType.Gh, szType);
                                            break;
                                        case 2:
                                            SqliteHelper.Instance.Update((int)EmployeeManagerTerminalType.Gh, szType);
                                            break;
                                        case 3:
                                            SqliteHelper.Instance.Delete((int)EmployeeManagerTerminalType.Gh, szType);
                                            break;
                                    }
                                }
                            }
                            //通知
                            if (MessageDealer != null)
                            {
                                MessageDealer("SzType", szTypes);
                            }
                            break;
                        case "Employee":
                            var employees = JsonConvert.DeserializeObject<List<Employee>>(JsonConvert.SerializeObject(kv.Value));
                            if (employees != null && employees.Count != 0)
                            {
                                foreach (Employee employee in employees)
                                {
                                    if (string.IsNullOrWhiteSpace(employee.Id)) continue;
                                    employee.MqttOpt = opt;
                                    // Employees are written under both the Gh and the Sh terminal
                                    // type, so both sets of local records receive the same change.
                                    switch (opt)
                                    {
                                        case 1:
                                            SqliteHelper.Instance.Insert((int)EmployeeManagerTerminalType.Gh, employee);
                                            SqliteHelper.Instance.Insert((int)EmployeeManagerTerminalType.Sh, employee);
                                            break;
                                        case 2:
                                            SqliteHelper.Instance.Update((int)EmployeeManagerTerminalType.Gh, employee);
                                            SqliteHelper.Instance.Update((int)EmployeeManagerTerminalType.Sh, employee);
                                            break;
                                        case 3:
                                            SqliteHelper.Instance.Delete((int)EmployeeManagerTerminalType.Gh, employee);
                                            SqliteHelper.Instance.Delete((int)EmployeeManagerTerminalType.Sh, employee);
                                            break;
                                    }
                                }
                            }
                            //通知
                            if (MessageDealer != null)
                            {
                                MessageDealer("Employee", employees);
                            }
                            break;
                    }
                }


            }
            catch (Exception x)
            {
                // Any failure ends processing of the rest of this message; entries handled before
                // it have already been applied.
                App.log.Error("GhMqClient -> MessageReceive");
                App.log.Error(x.Message);
                App.log.Error(x.StackTrace);
            }
        }
    }
}
