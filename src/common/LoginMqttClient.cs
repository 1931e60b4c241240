/*
 * Keeps an MQTT connection subscribed to both the tenant's "-shb" and "-ghb" topics and applies
 * the tenant and employee updates pushed on them. Connect, Disconnect and Reconnect follow the
 * same flag protocol and setup as GhMqttClient, with their own client and flags, which here are
 * not volatile. Incoming JSON keys name a kind with an optional operation prefix. TenantInfo and
 * TenantConfig update the caches and SQLite, Employee rows are stored under the terminal type that
 * matches the topic, and each result goes to LoginMessageDealer. A Clear key set to 1 only resets
 * the login window.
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

namespace RenlaDex.common
{
    /// <summary>
    /// 用于客户端的处理
    /// </summary>
    public static class LoginMqttClient
    {
        private static MqttClient _mqClient = null;
        /// <summary>
        /// _isConnecting turns away a Connect that arrives while another is running; the finally
        /// block in Connect always clears it.
        /// </summary>
        private static bool _isConnecting = false;  //锁标记
        private static bool _neverReconnecting = false; //主动断开连接则永不再重连
        /// <summary>
        /// Connect sets _autoConnect and clears _neverReconnecting, Disconnect does the reverse,
        /// and Reconnect acts only while the pair shows that an explicit Connect is current.
        /// </summary>
        private static bool _autoConnect = false;   //主动建立连接，才会自动连接

        /// <summary>
        /// 委托
        /// </summary>
        /// <param name="key"></param>
        /// <param name="o"></param>
        public delegate void LoginMessageDealerEvent(string key, object o);

        /// <summary>
        /// 消息处理器
        /// </summary>
        public static LoginMessageDealerEvent LoginMessageDealer = null;

        /// <summary>
        /// 连接MQTT
        /// </summary>
        public static void Connect(string tenantId = null)
        {
            // The flags are updated before the in-progress check, so a call that is turned away
            // still re-enables reconnection.
            _autoConnect = true;
            _neverReconnecting = false;

            if (_isConnecting) return;
            _isConnecting = true;
            try
            {
                if (_mqClient != null && _mqClient.IsConnected)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(tenantId))
                {
                    // Reconnect passes no id, so it always ends up here and uses the cached tenant
                    // id.
                    tenantId = Convert.ToString(TenantInfoCache.TenantInfo.TenantId);
                }

                string mqtt_url = ParamCacheUtils.Get("mqtt_url", "t_system_param");
                string tenant_open_id = ParamCacheUtils.Get("tenant_open_id", "t_system_param");
                string mqtt_username = ParamCacheUtils.Get("mqtt_username", "t_system_param");
                string mqtt_password = ParamCacheUtils.Get("mqtt_password", "t_system_param");
                string device_code = ParamCacheUtils.Get("device_code", "t_system_param");
                string mac = ParamCacheUtils.Get("mac", "t_system_param");

                if (string.IsNullOrWhiteSpace(mqtt_url)) return;
                String[] mqttItem = mqtt_url.Substring(6).Split(':');
                _mqClient = new MqttClient(mqttItem[0], Convert.ToInt32(mqttItem[1]), false, null, null, 0);
                _mqClient.Connect("SHB_P_T" + tenantId + "_D" + device_code + "_V132_" + mac, mqtt_username, mqtt_password);

                _mqClient.MqttMsgPublishReceived += MessageReceive;
                // Subscribes to both topics at QoS 0, hence two zeros, one per topic. The topic a
                // message arrives on later decides the terminal type for employees.
                string[] topic = { tenant_open_id + "-shb", tenant_open_id + "-ghb" };
                _mqClient.Subscribe(topic, new byte[] { 0, 0 });
                _mqClient.ConnectionClosed += (sender, args) =>
                {
                };

            }
            catch (Exception e)
            {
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
                // Set in finally so that reconnection stops even if disconnecting throws.
                _neverReconnecting = true;
                _autoConnect = false;
            }
        }

        public static void Reconnect()
        {
            // Connects again only after an explicit Connect with no later Disconnect, and only
            // when there is no client or it has dropped.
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
                if (e.Message == null) return;
                string message = System.Text.Encoding.UTF8.GetString(e.Message);

                if (string.IsNullOrWhiteSpace(message)) return;

                // Null, blank or empty payloads are ignored; values stay Json.NET tokens until
                // each kind converts them.
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(message);
                if (dic == null || dic.Count == 0) return;

                foreach (var kv in dic)
                {
                    if (kv.Key == null || kv.Value == null) continue;

                    // Case-insensitive key, value compared as text. The method returns even when
                    // the login window is closed, discarding the rest of the message.
                    if (kv.Key.ToLower().Equals("Clear".ToLower()) && Convert.ToString(kv.Value) == "1")
                    {
                        if (ClearUtils.IsLoginWindowOn)
                        {
                            LoginWindow.Current.ClearAndShowTenantLogin();
                        }

                        return;
                    }
                }

                foreach (var kv in dic)
                {
                    if (kv.Value == null || kv.Key == null) continue;
                    string key = kv.Key;
                    // Unlike GhMqttClient, opt is parsed only for "opt-Kind" keys: "3-Employee"
                    // gives opt 3, and a bare "Employee" keeps opt 0 without an exception. A
                    // non-numeric prefix leaves opt 0, but key has already become the suffix.
                    string[] keys = key.Split('-');
                    int opt = 0;    //1新增 2修改 3删除
                    try
                    {
                        if (keys.Length == 2)
                        {
                            key = keys[1];
                            opt = Convert.ToInt32(keys[0]);
                        }
                    }
                    catch (Exception)
                    {

                    }

                    switch (key)
                    {
                        case "TenantInfo":
                            var tenantInfos = JsonConvert.DeserializeObject<List<RenlaDex.tenant.model.TenantInfo>>(JsonConvert.SerializeObject(kv.Value));
                            if (tenantInfos != null && tenantInfos.Count != 0)
                            {
                                var tenantInfo = tenantInfos[0];
                                // Copied onto the cached object; only the first element is
                                // applied, but listeners get the whole list.
                                BeanUtils.CopyProperties(tenantInfo, TenantInfoCache.TenantInfo);


                                //下载图片
                                SyncService.DownloadImage(tenantInfo.PersonalAlipayCodeLinkUrl);
                                SyncService.DownloadImage(tenantInfo.PersonalWechatCodeLinkUrl);




                                SqliteHelper.Instance.InsertOrUpdate(-1, tenantInfo);
                                //通知
                                if (LoginMessageDealer != null)
                                {
                                    LoginMessageDealer("TenantInfo", tenantInfos);
                                }
                            }
                            break;
                        case "TenantConfig":
                            // Each map's pairs become separate configs, set in memory, upserted
                            // and collected for listeners.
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
                                if (LoginMessageDealer != null)
                                {
                                    LoginMessageDealer("TenantConfig", list);
                                }
                            }
                            break;
                        case "Employee":
                            int empType = (int)EmployeeManagerTerminalType.Gh;
                            // The topic the message came on picks the terminal type: the "-shb"
                            // topic means Sh and anything else Gh. The tenant open id is read
                            // again from the parameter cache for each message.
                            if (e.Topic == ParamCacheUtils.Get("tenant_open_id", "t_system_param") + "-shb")
                            {
                                empType = (int)EmployeeManagerTerminalType.Sh;
                            }

                            if (empType == (int)EmployeeManagerTerminalType.Sh || empType == (int)EmployeeManagerTerminalType.Gh)
                            {
                                var emps = JsonConvert.DeserializeObject<List<Employee>>(JsonConvert.SerializeObject(kv.Value));
                                if (emps != null && emps.Count != 0)
                                {
                                    foreach (Employee emp in emps)
                                    {
                                        if (string.IsNullOrWhiteSpace(emp.Id)) continue;
                                        emp.MqttOpt = opt;
                                        // IsShMode records which topic the employee came from.
                                        emp.IsShMode = empType == (int)EmployeeManagerTerminalType.Sh;
                                        // opt 1, 2 or 3 inserts, updates or deletes under the
                                        // chosen type only; any other value writes nothing.
                                        switch (opt)
                                        {
                                            case 1:
                                                SqliteHelper.Instance.Insert(empType, emp);
                                                break;
                                            case 2:
                                                SqliteHelper.Instance.Update(empType, emp);
                                                break;
                                            case 3:
                                                SqliteHelper.Instance.Delete(empType, emp);
                                                break;
                                        }
                                    }
                                }
                                //通知
                                if (LoginMessageDealer != null)
                                {
                                    // Listeners are notified even if the list is null or empty.
                                    LoginMessageDealer("Employee", emps);
                                }
                            }
                            break;
                    }
                }


            }
            catch (Exception x)
            {
                // Any failure stops handling of the remaining entries of this message.
                App.log.Error("LoginMqClient -> MessageReceive");
                App.log.Error(x.Message);
                App.log.Error(x.StackTrace);
            }
        }
    }
}
