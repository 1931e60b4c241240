/*
 * Runs static read-only queries against the t_vip table through the shared SqliteHelper instance,
 * passing the id as a SQL parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using RenlaDex.common;
using RenlaDex.vip.model;
namespace RenlaDex.vip.service
{
    public static class VipService
    {
        public static List<Vip> SelectAll()
        {
            return SqliteHelper.Instance.Query<Vip>(Constants.AutoMode, "select * from t_vip order by px asc");
        }

        public static Vip SelectVipById(string vipId)
        {
            // Interpolation turns a null id into an empty string, so a null, empty or blank id
            // returns null without querying.
            if($"{vipId}".Trim()==String.Empty)return null;
            var query = SqliteHelper.Instance.Query<Vip>(Constants.AutoMode, "select * from t_vip where id = @vipId", new SQLiteParameter("@vipId", vipId));
            if (query != null && query.Count > 0) return query[0];
            return null;
        }

        public static double SelectAccountBalance(string vipId)
        {
            if ($"{vipId}".Trim() == String.Empty) return 0;
            var val = SqliteHelper.Instance.ExecuteScalar(Constants.AutoMode, "select account_balance from t_vip where id = @vipId", new SQLiteParameter("@vipId", vipId));
            // A missing row gives a null scalar, which falls through to 0, just as a blank id
            // does.
            if (val != null) return Convert.ToDouble(val);
            return 0;
        }
    }
}
