/*
 * Runs the program's HTTP client, ByHttpClient, and the services built on it against
 * StandIn.Server, and checks the Result codes the answers become. Several tests expire the
 * server's tokens first, so the client must either log in again and replay the request, or report
 * why it cannot. The tests share the databases through SqliteHelper, SystemParam and the parameter
 * cache. That is why the class belongs to the "db" collection and restores any parameter it
 * changes.
 */
using System;
using System.Data.SQLite;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.employee.model;
using RenlaDex.login.model;
using RenlaDex.result;
using RenlaDex.shift.model;
using RenlaDex.shift.service;
using RenlaDex.sync.service;
using RenlaDex.system.model;
using RenlaDex.tenant.model;
using Xunit;

namespace RenlaDex.Tests
{
    /// <summary>
    /// The program's HTTP code (ByHttpClient and the services on it) against the server stand-in.
    /// </summary>
    [Collection("db")]
    public class ServerTests
    {
        [Fact]
        public void TenantLoginAdoptsTheTokenItsAnswerCarries()
        {
            Desk.SetMode(-1);
            // Tokens are expired first, so the current-employee call can only succeed with the
            // token that the login answer carried.
            StandIn.Server.ExpireTokens();
            // The password is sent as its MD5 hash, the same form in which the program stores the
            // tenant password.
            var auth = new TenantAuth { Username = Desk.Username, Password = Md5Utils.Md5Encrypt(Desk.Password), Device = "P@00-11-22-33-44-55" };

            Result<TenantLoginRes> login = ByHttpClient.Post<TenantLoginRes>("/tenant/client/login", auth);
            Result<Employee> current = ByHttpClient.Get<Employee>("/tenant/employees/current", null, false);

            Assert.Equal("1", login.Code);
            Assert.False(string.IsNullOrEmpty(login.Data.OpenId));
            Assert.Equal(("1", "0000"), (current.Code, current.Data?.EmployeeCode));
        }

        [Fact]
        public void ExpiredTokenIsLoggedInAgainAndTheRequestReplayedWithItsHeaders()
        {
            AtShDesk();
            // Emptying t_product means a nonzero count afterwards proves that the sync, run after
            // the relogin, really wrote products.
            SqliteHelper.Instance.ExecuteNonQuery(1, "delete from t_product");
            StandIn.Server.ExpireTokens();

            // the sync names its items in the Bellanix-Request-Items header; the replay must send it too
            Assert.Equal(1, SyncService.SyncAfterTenantLogin());
            Assert.NotEqual(0L, SqliteHelper.Instance.ExecuteScalar(1, "select count(1) from t_product"));
            // The token obtained by the relogin stays in use for later requests.
            Assert.Equal("1", ByHttpClient.Get<Employee>("/tenant/employees/current", null, false).Code);
        }

        /// <summary>
        /// With no desk mode the answer is code 2. With desk 1 the failed relogin comes back as the
        /// server's session code.
        /// </summary>
        [Theory]
        [InlineData(null, "2")]
        [InlineData(1, "session.000000")]
        public void ReloginThatCannotBeDoneIsReported(int? mode, string code)
        {
            AtShDesk();
            Desk.SetMode(mode);
            string password = SystemParam.Get("password");
            // The stored tenant password is replaced with a wrong hash and put back in finally, so
            // later tests can still log in.
            SystemParam.Set("password", Md5Utils.Md5Encrypt("wrong"));
            StandIn.Server.ExpireTokens();
            try
            {
                // no desk: nobody to log in again; desk 1: the stored tenant password no longer logs in
                Assert.Equal(code, ByHttpClient.Get<Employee>("/tenant/employees/current").Code);
            }
            finally
            {
                SystemParam.Set("password", password);
            }
        }

        [Fact]
        public void RequestToAStoppedServerComesBackAsRequestTimeout()
        {
            // Reading Server first makes sure the shared server is running. Start then launches a
            // second server and points config.xml at it, and disposing that server leaves the
            // program aimed at a closed port.
            _ = StandIn.Server;
            var stopped = StandIn.Start();
            stopped.Dispose();
            try
            {
                Assert.Equal("RequestTimeout", ByHttpClient.Get<string>("/sysTime", null, false).Code);
                Assert.Equal("RequestTimeout", ByHttpClient.Post<TenantLoginRes>("/tenant/client/login", new TenantAuth()).Code);
            }
            finally
            {
                // Points config.xml back at the shared server; without this, every later test
                // would time out too.
                StandIn.PointProgramAt(StandIn.Server.BaseUrl);
            }
        }

        [Fact]
        public void UploadShiftDeletesTheShiftsTheServerConfirmed()
        {
            Desk.EmployeeLogin(1);
            SqliteHelper db = SqliteHelper.Instance;
            db.ExecuteNonQuery(1, "delete from t_shift");
            DateTime on = new DateTime(2024, 3, 4, 8, 0, 0);
            // Three four-hour shifts by employee 1001000 are written straight into the table
            // before the upload runs.
            foreach (string id in new[] { "1709539200000", "1709553600000", "offline" })
            {
                db.Insert(1, new Shift { Id = id, OnDutyTime = on, OffDutyTime = on.AddHours(4), CreatedUser = "1001000" });
            }

            ShiftService.UploadShift();

            // ids are numbers on the server: it confirms the two it took, the third stays for later
            Assert.Equal("offline", db.ExecuteScalar(1, "select group_concat(id) from t_shift"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("0")]
        public void ProductWeightUnitFallsBackToTheServerWhenNothingIsStored(string stored)
        {
            _ = StandIn.Server;
            // The key is removed from the mode -1 database and the cache is cleared.
            // GetProductWeightUnit then finds either nothing or "0" and must ask the server.
            SqliteHelper.Instance.ExecuteNonQuery(-1, "delete from t_tenant_config where key = 'PRODUCT_WEIGHT_UNIT'");
            if (stored != null)
            {
                SqliteHelper.Instance.ExecuteNonQuery(-1, "insert into t_tenant_config(key, value) values('PRODUCT_WEIGHT_UNIT', @v)", new SQLiteParameter("@v", stored));
            }
            ParamCacheUtils.Clear();

            Assert.Equal("2", TenantConfig.GetProductWeightUnit());
            // The value the server returned is kept in the cache under t_tenant_config.
            Assert.Equal("2", ParamCacheUtils.Get("PRODUCT_WEIGHT_UNIT", "t_tenant_config"));
        }

        /// <summary>Employee 0000 at the Sh desk, with the parameters LoginWindow keeps after the employee login.</summary>
        private static void AtShDesk()
        {
            Desk.EmployeeLogin(1);
            // The Sh parameters are filled from the employee that the login just put in
            // TenantInfoCache.
            SystemParam.Set("sh_employee_id", TenantInfoCache.Employee.Id);
            SystemParam.Set("sh_employee_code", "0000");
        }
    }
}
