/*
 * Checks SqliteHelper's databases and its model mapping. Each mode number selects a database, and
 * a model makes a round trip through Insert, Update, InsertOrUpdate and Delete matched on
 * tenant_id. Query fills typed properties from the columns named in ByTable attributes. Mode -1
 * holds the system and tenant tables, while modes 1 and 2 hold the same per-desk set.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using RenlaDex.common;
using RenlaDex.common.annotation;
using RenlaDex.tenant.model;
using Xunit;

namespace RenlaDex.Tests
{
    [Collection("db")]
    public class SqliteHelperTests
    {
        [Theory]
        [InlineData(-1, "t_system_param,t_tenant_config,t_tenant_info")]
        [InlineData(1, "t_employee,t_print_config,t_product,t_quick_note,t_shift,t_sz_type,t_vip")]
        [InlineData(2, "t_employee,t_print_config,t_product,t_quick_note,t_shift,t_sz_type,t_vip")]
        public void InitCreatesTheDatabasesAndTheirTables(int mode, string tables)
        {
            // Every file that DbFixture lists must exist beside the program.
            foreach (string file in DbFixture.Files)
            {
                Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)), file);
            }
            // The escape makes the underscore literal, so only names starting with t_ are listed,
            // joined in name order.
            object names = SqliteHelper.Instance.ExecuteScalar(mode,
                "select group_concat(name) from (select name from sqlite_master where type = 'table' and name like 't\\_%' escape '\\' order by name)");
            Assert.Equal(tables, names);
        }

        [Fact]
        public void ModelGoesThroughInsertQueryUpdateInsertOrUpdateAndDelete()
        {
            SqliteHelper db = SqliteHelper.Instance;
            DateTime login = new DateTime(2024, 3, 4, 14, 5, 9);
            TenantInfo info = new TenantInfo { TenantId = 7, Username = "shop", TenantName = "A", LastLoginTime = login };
            Func<TenantInfo> load = () =>
            {
                List<TenantInfo> rows = db.Query<TenantInfo>(-1, "select * from t_tenant_info where tenant_id = @id", new SQLiteParameter("@id", 7L));
                // Returns null once the row is gone; otherwise exactly one row must match.
                return rows.Count == 0 ? null : Assert.Single(rows);
            };

            Assert.Equal(1, db.Insert(-1, info));
            TenantInfo read = load();
            Assert.Equal(("shop", "A", login), (read.Username, read.TenantName, read.LastLoginTime));

            // Update with only TenantName set leaves Username as it was, so unset properties are
            // not written.
            Assert.Equal(1, db.Update(-1, new TenantInfo { TenantId = 7, TenantName = "B" }));
            Assert.Equal(("shop", "B"), (load().Username, load().TenantName));

            // InsertOrUpdate updates id 7 and inserts id 8, and each call reports one row.
            Assert.Equal(1, db.InsertOrUpdate(-1, new TenantInfo { TenantId = 7, Username = "shop", TenantName = "C" }));
            Assert.Equal(1, db.InsertOrUpdate(-1, new TenantInfo { TenantId = 8, Username = "other" }));
            Assert.Equal("C", load().TenantName);
            Assert.Equal(2L, db.ExecuteScalar(-1, "select count(1) from t_tenant_info where tenant_id in (7, 8)"));

            // Delete matches on tenant_id alone, so a model with only TenantId = 8 removes that
            // row.
            Assert.Equal(1, db.Delete(-1, info));
            Assert.Null(load());
            Assert.Equal(1, db.Delete(-1, new TenantInfo { TenantId = 8 }));
        }

        /// <summary>
        /// Maps three t_vip columns to a bool, a decimal and a nullable float.
        /// </summary>
        public class FlagAndBalance
        {
            [ByTable(Column = "enable_flag")]
            public bool EnableFlag { get; set; }

            [ByTable(Column = "account_balance")]
            public decimal AccountBalance { get; set; }

            [ByTable(Column = "today_sh_weight")]
            public float? TodayShWeight { get; set; }
        }

        [Fact]
        public void QueryFillsBooleanFlagAndDecimalAndFloatColumns()
        {
            SqliteHelper db = SqliteHelper.Instance;
            // The values 1 and 0 in enable_flag must be read as true and false.
            db.ExecuteNonQuery(1, "insert into t_vip(id, account_balance, today_sh_weight, enable_flag) values ('flag-1', 12.5, 3.25, 1), ('flag-0', 0, 0, 0)");
            // Ordering by id descending puts flag-1 first.
            List<FlagAndBalance> rows = db.Query<FlagAndBalance>(1, "select enable_flag, account_balance, today_sh_weight from t_vip where id like 'flag-%' order by id desc");
            // The rows are deleted before the asserts, so a failed assert leaves no test rows
            // behind.
            db.ExecuteNonQuery(1, "delete from t_vip where id like 'flag-%'");

            Assert.Equal((true, 12.5m, 3.25f), (rows[0].EnableFlag, rows[0].AccountBalance, rows[0].TodayShWeight));
            Assert.False(rows[1].EnableFlag);
        }
    }
}
