/*
 * Drives tenant login, incremental sync, the three MQTT clients, shift saving and EmployeeService
 * against StandIn.Server, then reads the SQLite databases through SqliteHelper to see where each
 * row landed. Mode 1 and 2 select the two desk databases, and -1 the common tables; "3 - mode"
 * picks the other desk, so a test can check that a change stayed out of it. Most tests start from
 * Desk.TenantLogin, and the MQTT tests call DisconnectAll first so that no client left connected
 * by another test writes into the databases. Rows created on the server through Admin are deleted
 * again in finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading;
using MQTTnet;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.employee.service;
using RenlaDex.login.model;
using RenlaDex.shift.model;
using RenlaDex.shift.service;
using RenlaDex.sync.service;
using RenlaDex.system.model;
using RenlaDex.vip.model;
using Xunit;

namespace RenlaDex.Tests
{
    /// <summary>
    /// Issue 4: the full syncs of a tenant login, the incremental sync, the MQTT clients, shifts and
    /// EmployeeService, through the program's own code against the stand-in; issue 13: a first password.
    /// </summary>
    [Collection("db")]
    public class LoginSyncTests
    {
        /// <summary>
        /// One client shared by every Admin call of every test.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Lazy runs the delegate once per test run, so only the first test that reads Value pays
        /// the one-second wait. Tests whose sync results depend on timestamps read it before
        /// logging in.
        /// </summary>
        private static readonly Lazy<bool> ServerAged = new Lazy<bool>(() =>
        {
            _ = StandIn.Server;
            // The seed's rows carry the stand-in's start second; a sync in that same second would
            // count them as changed again (lstmp compares with >=).
            Thread.Sleep(1000);
            return true;
        });

        private static object Scalar(int mode, string sql, string id)
        {
            return SqliteHelper.Instance.ExecuteScalar(mode, sql, new SQLiteParameter("@id", id));
        }

        /// <summary>
        /// Waits for work done on MQTT client threads by re-checking done every 50 ms. Returns
        /// false after about 5 seconds, so the caller's Assert.True fails instead of hanging. A
        /// condition that first holds on the third check returns true after roughly 100 ms.
        /// </summary>
        private static bool Poll(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > 5000)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>The stand-in's back office: POST /api/admin/{kind}, or DELETE /api/admin/{kind}/{id}.</summary>
        private static void Admin(string kind, object body, string deleteId = null)
        {
            // For kind "products" and deleteId "2991" this gives BaseUrl +
            // "/api/admin/products/2991?username=" + Desk.Username. Without deleteId the id
            // segment is left out.
            string url = StandIn.Server.BaseUrl + "/api/admin/" + kind + (deleteId == null ? "" : "/" + deleteId) + "?username=" + Desk.Username;
            // A deleteId turns the call into a DELETE and body is ignored; otherwise body is
            // posted as JSON. .Result blocks until the response arrives.
            var response = deleteId == null ? Http.PostAsJsonAsync(url, body).Result : Http.DeleteAsync(url).Result;
            // The call succeeds only when the response text carries code "1".
            Assert.Contains("\"code\":\"1\"", response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Disconnects all three clients so a test's own Connect starts from no live subscription.
        /// </summary>
        private static void DisconnectAll()
        {
            LoginMqttClient.Disconnect();
            ShMqttClient.Disconnect();
            GhMqttClient.Disconnect();
        }

        [Fact]
        public void TenantLoginFillsBothDesksAndTheCommonTables()
        {
            // Makes sure at least a second has passed since the seed rows were stamped before
            // logging in.
            _ = ServerAged.Value;
            Assert.Equal("1", Desk.TenantLogin().Code);

            // The same seed rows must reach both desk databases.
            foreach (int mode in new[] { 1, 2 })
            {
                Assert.Equal(3L, SqliteHelper.Instance.ExecuteScalar(mode, "select count(1) from t_employee where id in ('1001000', '1001001', '1001002')"));
                Assert.Equal("大白菜", Scalar(mode, "select product_name from t_product where id = @id", "2001"));
                Assert.Equal("赵六", Scalar(mode, "select vip_name from t_vip where id = @id", "3002"));
                Assert.Equal("运费", Scalar(mode, "select sz_type_name from t_sz_type where id = @id", "4001"));
            }
            // Mode -1 reads the common tables, which hold one copy regardless of desk.
            Assert.Equal(Desk.Username, Scalar(-1, "select username from t_tenant_info where username = @id", Desk.Username));
            Assert.Equal("2", Scalar(-1, "select value from t_tenant_config where key = @id", "PRODUCT_WEIGHT_UNIT"));
            Assert.Equal(StandIn.Server.MqttUrl, Scalar(-1, "select value from t_system_param where key = @id", "mqtt_url"));
            // The password is kept as the MD5 of the plain text, not as entered.
            Assert.Equal(Md5Utils.Md5Encrypt(Desk.Password), SystemParam.Get("password"));
        }

        [Fact]
        public void SmsLoginOfATenantWithoutPasswordAsksForOneAndThenLogsInWithTheOneSet()
        {
            _ = StandIn.Server;
            Desk.SetMode(-1);
            // the stand-in prints the SMS code to its console
            var console = Console.Out;
            // The writer collects everything printed while Console.Out points at it.
            var sms = new StringWriter();
            Console.SetOut(sms);
            string captchaId;
            try
            {
                captchaId = ByHttpClient.Get<string>("/captcha/phone?operateType=login&mobilePhone=13800000002").Data;
            }
            finally
            {
                // Restored in finally so a failing request still gives the console back to later
                // tests.
                Console.SetOut(console);
            }
            // as LoginWindow.DoCaptchaLogin posts it: first without a password, then with SetPasswordWindow's MD5
            var auth = new TenantAuth { MobilePhone = "13800000002", CaptchaId = captchaId, Captcha = Regex.Match(sms.ToString(), "code (\\d+)").Groups[1].Value, Device = "P@00-11-22-33-44-55" };
            // The first post carries no Password, and the server answers login.100001 instead of
            // success. The same captcha is then posted again with the MD5 of a new password.
            Assert.Equal("login.100001", ByHttpClient.Post<TenantLoginRes>("/tenant/client/captcha/login", auth).Code);
            auth.Password = Md5Utils.Md5Encrypt("654321");
            Assert.Equal("1", ByHttpClient.Post<TenantLoginRes>("/tenant/client/captcha/login", auth).Code);

            // A plain username login with the new password shows that the captcha login stored it.
            var login = new TenantAuth { Username = "renla02", Password = Md5Utils.Md5Encrypt("654321"), Device = auth.Device };
            Assert.Equal("1", ByHttpClient.Post<TenantLoginRes>("/tenant/client/login", login).Code);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void DoSyncBringsJustWhatChangedOnTheServerSinceTheLastSync(int mode)
        {
            _ = ServerAged.Value;
            DisconnectAll();
            Desk.TenantLogin();
            Desk.SetMode(mode);
            // Gives "2991" or "2992", so the two theory cases never share a server row.
            string id = "299" + mode;
            // A local edit to product 2001, which the server has not changed, must survive the
            // sync. Only rows changed on the server since the last sync are written.
            SqliteHelper.Instance.ExecuteNonQuery(mode, "update t_product set product_name = '本地改' where id = '2001'");
            Admin("products", new { id, px = 9, productName = "新到货" + mode });
            try
            {
                // Mode 1 syncs through SyncService and mode 2 through GhSyncService. Both are
                // expected to return 1.
                Assert.Equal(1, mode == 1 ? SyncService.DoSync(false) : GhSyncService.DoSync(false));
                Assert.Equal("新到货" + mode, Scalar(mode, "select product_name from t_product where id = @id", id));
                Assert.Equal("本地改", Scalar(mode, "select product_name from t_product where id = @id", "2001"));
                // The new product must not appear in the other desk's database.
                Assert.Null(Scalar(3 - mode, "select product_name from t_product where id = @id", id));
            }
            finally
            {
                // Deletes the added product even when an assertion fails, so later syncs do not
                // bring it.
                Admin("products", null, id);
            }
        }

        [Fact]
        public void LoginMqttClientWritesAnAddedEmployeeIntoTheDeskOfEachTopic()
        {
            DisconnectAll();
            Desk.TenantLogin();
            // A concurrent queue, because the dealer may be invoked from the MQTT client's own
            // thread.
            var keys = new ConcurrentQueue<string>();
            LoginMqttClient.LoginMessageDealerEvent dealer = (key, o) => keys.Enqueue(key);
            LoginMqttClient.LoginMessageDealer += dealer;
            try
            {
                LoginMqttClient.Connect(null);
                Admin("employees", new { id = "1009401", employeeCode = "0941", employeeName = "推送员工", enableFlag = 1 });
                // One push of an added employee must reach both desk databases before the wait
                // ends.
                Assert.True(Poll(() => Scalar(1, "select employee_name from t_employee where id = @id", "1009401") != null
                                       && Scalar(2, "select employee_name from t_employee where id = @id", "1009401") != null));
                // The event reports the pushed kind under the key "Employee".
                Assert.Contains("Employee", keys);
            }
            finally
            {
                // Unsubscribes before disconnecting so later tests do not enqueue into this queue.
                LoginMqttClient.LoginMessageDealer -= dealer;
                LoginMqttClient.Disconnect();
                Admin("employees", null, "1009401");
            }
        }

        [Fact]
        public void LoginMqttClientKeepsTheRestOfAPushAfterAnItemWithoutIdAndWritesOnlyTheTopicsDesk()
        {
            DisconnectAll();
            Desk.TenantLogin();
            LoginMqttClient.Connect(null);
            try
            {
                // A separate publisher connects with the MQTT credentials saved in SystemParam by
                // the login.
                using (var publisher = new MqttClientFactory().CreateMqttClient())
                {
                    publisher.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", StandIn.Server.MqttPort).WithClientId("LoginSyncTests")
                        .WithCredentials(SystemParam.Get("mqtt_username"), SystemParam.Get("mqtt_password")).Build()).GetAwaiter().GetResult();
                    // The topic is the tenant open id plus "-shb", and the key "1-Employee"
                    // carries an item with an empty id followed by a valid one. The assertions
                    // expect the valid item to be written to desk 1 only.
                    publisher.PublishStringAsync(SystemParam.Get("tenant_open_id") + "-shb",
                        "{\"1-Employee\":[{\"id\":\"\"},{\"id\":\"1009402\",\"employeeCode\":\"0942\",\"employeeName\":\"只在代收\"}]}").GetAwaiter().GetResult();
                    publisher.DisconnectAsync().GetAwaiter().GetResult();
                }
                Assert.True(Poll(() => "只在代收".Equals(Scalar(1, "select employee_name from t_employee where id = @id", "1009402"))));
                // Desk 2 must not receive the row pushed on this topic.
                Assert.Null(Scalar(2, "select employee_name from t_employee where id = @id", "1009402"));
            }
            finally
            {
                LoginMqttClient.Disconnect();
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void DeskMqttClientWritesAChangedMemberIntoItsOwnDatabase(int mode)
        {
            DisconnectAll();
            Desk.TenantLogin();
            Desk.SetMode(mode);
            // A description different per mode, so the check cannot pass on a value left by the
            // other case.
            string description = "推送" + mode;
            try
            {
                // Only the client of the current desk is connected.
                if (mode == 1)
                {
                    ShMqttClient.Connect(null);
                }
                else
                {
                    GhMqttClient.Connect(null);
                }
                var vip = new PostVip { Id = "3003", VipName = "孙七", MobilePhone = "13900000003", Description = description };
                // The member is changed through the regular API rather than locally, so a matching
                // description in the database shows that the push was handled.
                Assert.Equal("1", ByHttpClient.Post<Vip>("/tenant/vips", vip).Code);
                Assert.True(Poll(() => description.Equals(Scalar(mode, "select description from t_vip where id = @id", "3003"))));
                // NotEqual also passes when the other desk has no such row (null).
                Assert.NotEqual(description, Scalar(3 - mode, "select description from t_vip where id = @id", "3003"));
            }
            finally
            {
                DisconnectAll();
            }
        }

        [Fact]
        public void SaveLastShiftWhenOpenTurnsTheLastSessionIntoAShiftThatUploadShiftSends()
        {
            Desk.EmployeeLogin(1);
            // What LoginWindow.DoEmployeeLogin keeps of the session
            string loginTime = DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss");
            SystemParam.Set("login_time", loginTime);
            SystemParam.Set("sh_employee_id", TenantInfoCache.Employee.Id);
            // Cleared so the next assertion shows that DoSync itself records the request time.
            SystemParam.Set("last_request_time", "");
            Assert.Equal(1, SyncService.DoSync(false));
            Assert.False(string.IsNullOrWhiteSpace(SystemParam.Get("last_request_time")));

            // Turns the saved session into exactly one t_shift row in desk 1. Its OnDutyTime is
            // the login time, CreatedUser is employee 1001000, and OffDutyTime is about now, so at
            // least 2 hours minus a minute later. login_time is then emptied so the same session
            // is not saved twice.
            ShiftService.SaveLastShiftWhenOpen(1);
            Shift shift = Assert.Single(SqliteHelper.Instance.Query<Shift>(1, "select * from t_shift"));
            Assert.Equal((DateTime.Parse(loginTime), "1001000"), (shift.OnDutyTime, shift.CreatedUser));
            Assert.True(shift.OffDutyTime > shift.OnDutyTime.AddHours(2).AddMinutes(-1));
            Assert.Equal("", SystemParam.Get("login_time"));

            // Uploading removes the local shift row.
            ShiftService.UploadShift();
            Assert.Equal(0L, SqliteHelper.Instance.ExecuteScalar(1, "select count(1) from t_shift"));
        }

        [Fact]
        public void EmployeeServiceFindsEmployeesInTheDatabaseOfTheMode()
        {
            Desk.TenantLogin();
            // Renames employee 1001001 in desk 2 only, so each lookup shows which database it
            // read.
            SqliteHelper.Instance.ExecuteNonQuery(2, "update t_employee set employee_name = '代购张三' where id = '1001001'");

            Desk.SetMode(1);
            Assert.Equal("张三", EmployeeService.SelectById("1001001").EmployeeName);
            Assert.Equal("张三", EmployeeService.SelectEmployeeByCode("0001").EmployeeName);
            // SelectAllEmployeeForLogin takes its mode as an argument and reads desk 2 even while
            // mode 1 is set.
            Assert.Contains(EmployeeService.SelectAllEmployeeForLogin(2), x => x.EmployeeName == "代购张三");
            Desk.SetMode(2);
            Assert.Equal("代购张三", EmployeeService.SelectById("1001001").EmployeeName);
            Assert.Equal("1001001", EmployeeService.SelectEmployeeByCode("0001").Id);
            // An unknown id yields null rather than an exception.
            Assert.Null(EmployeeService.SelectById("no-such-id"));
        }
    }
}
