/*
 * Builds shift records from the stored login_time and last_request_time parameters, and uploads
 * saved shifts to the server. MakeShift returns an unsaved Shift, while SaveLastShiftWhenOpen
 * writes one into the given mode's SQLite t_shift table and clears both parameters. The upload
 * methods post every t_shift row at once and delete only the rows whose ids the server returns.
 * The BeforeClear variants then report whether the table is empty, so the caller knows whether it
 * may go on.
 */
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.login.window;
using RenlaDex.result;
using RenlaDex.shift.model;
using RenlaDex.sh.model;
using RenlaDex.system.model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace RenlaDex.shift.service
{
    public static class ShiftService
    {
        /// <summary>
        /// 制作班次
        /// </summary>
        /// <returns></returns>
        public static Shift MakeShift()
        {
            // An empty or missing login_time means no shift is open, so there is nothing to build.
            string loginTimeStr = SystemParam.Get("login_time");
            if (string.IsNullOrWhiteSpace(loginTimeStr))
            {
                return null;
            }
            // Convert.ToDateTime throws FormatException if login_time is not a readable date.
            DateTime onDutyTime = Convert.ToDateTime(loginTimeStr);
            DateTime offDutyTime = TimeInterval.GetInstance().CurrentTime();

            // last_request_time is written by ByHttpClient on every server reply, so the login
            // that set login_time has set it too.
            string lastRequestTimeStr = ParamCacheUtils.Get("last_request_time","t_system_param");
            DateTime lastRequestTime = DateTime.Parse(lastRequestTimeStr);
            //比较下离线班次结束时间，lastRequestTime和offDutyTime选最近的
            int compareResult = offDutyTime.CompareTo(lastRequestTime);
            // The later of the two times wins; for example, with a current time of 10:00 and a
            // last request at 10:05, the shift ends at 10:05.
            if (compareResult < 0)
            {
                offDutyTime = lastRequestTime;
            }

            // A login after the chosen end time gives no shift; for example, a login at 11:00 with
            // an end at 10:30 returns null.
            if (onDutyTime.CompareTo(offDutyTime) > 0)
            {
                return null;
            }

            string createdUser = "";
            // Only Sh mode takes sh_employee_id; every other mode takes gh_employee_id.
            if(LoginWindow.CurrentMode==Constants.ShMode)
            {
                createdUser = ParamCacheUtils.Get("sh_employee_id","t_system_param");
            }
            else 
            {
                createdUser = ParamCacheUtils.Get("gh_employee_id","t_system_param");
            }

            // The Id is the end time converted by DateTimeUtils.ConvertDateTimeToInt, so two
            // shifts ending at the same converted time get the same Id.
            return new Shift
            {
                Id = Convert.ToString(DateTimeUtils.ConvertDateTimeToInt(offDutyTime)),
                OnDutyTime = onDutyTime,
                OffDutyTime = offDutyTime,
                CreatedUser = createdUser,
            };
        }

        /// <summary>
        /// Stores the span from login_time to last_request_time as a shift in the database of the
        /// given mode, using that mode to pick the employee id.
        /// </summary>
        public static void SaveLastShiftWhenOpen(int mode)
        {
            string loginTimeStr = ParamCacheUtils.Get("login_time", "t_system_param");
            string lastRequestTimeStr = ParamCacheUtils.Get("last_request_time", "t_system_param");
            if (string.IsNullOrWhiteSpace(loginTimeStr) || string.IsNullOrWhiteSpace(lastRequestTimeStr))
            {
                return;
            }
            // Both values are cleared before parsing and before the order check, so even a
            // rejected or unparseable span is not turned into a shift again on the next call.
            SystemParam.Set("login_time", "");
            SystemParam.Set("last_request_time", "");
            DateTime onDutyTime = Convert.ToDateTime(loginTimeStr);
            DateTime offDutyTime = Convert.ToDateTime(lastRequestTimeStr);
            // Equal or reversed times store nothing; for example, a login and a last request both
            // at 09:00 are skipped.
            if(offDutyTime<=onDutyTime)
            {
                return;
            }

            string createdUser = "";
            if (mode == Constants.ShMode)
            {
                createdUser = ParamCacheUtils.Get("sh_employee_id", "t_system_param");
            }
            else
            {
                createdUser = ParamCacheUtils.Get("gh_employee_id", "t_system_param");
            }

            Shift shift = new Shift
            {
                Id = Convert.ToString(DateTimeUtils.ConvertDateTimeToInt(offDutyTime)),
                OnDutyTime = onDutyTime,
                OffDutyTime = offDutyTime,
                CreatedUser = createdUser,
            };

            SqliteHelper.Instance.Insert(mode, shift);
        }

        public static void UploadShift()
        {
            // Reads from the AutoMode database and posts to a relative path, unlike the Gh and Sh
            // variants below.
            var shifts = SqliteHelper.Instance.Query<Shift>(Constants.AutoMode, "select * from t_shift");
            if(shifts==null || shifts.Count==0){
                return;
            }
            Result<List<long?>> res = ByHttpClient.Post<List<long?>>("/tenant/shifts", shifts,null,true);
            // Code "1" is the success check; on any other code, no row is deleted and all of them
            // are sent again on the next call.
            if (res.Code == "1")
            {
                if(res.Data!=null)
                {
                    foreach (long? shiftId in res.Data)
                    {
                        // Rows whose ids are not in the reply stay in t_shift.
                        SqliteHelper.Instance.ExecuteNonQuery(Constants.AutoMode,"delete from t_shift where id = @id", new SQLiteParameter("@id", shiftId));
                    }
                }
            }
        }

        /// <summary>
        /// 退出的时候，上传班次
        /// </summary>
        /// <returns>后面的逻辑是否可以进行</returns>
        public static bool UploadShiftBeforeClear()
        {
            var shifts = SqliteHelper.Instance.Query<Shift>(Constants.AutoMode, "select * from t_shift");
            if (shifts == null || shifts.Count == 0)
            {
                return true;
            }
            Result<List<long?>> res = ByHttpClient.Post<List<long?>>("/tenant/shifts", shifts, null, true);
            if (res.Code == "1")
            {
                if (res.Data != null)
                {
                    foreach (long? shiftId in res.Data)
                    {
                        SqliteHelper.Instance.ExecuteNonQuery(Constants.AutoMode, "delete from t_shift where id = @id", new SQLiteParameter("@id", shiftId));
                    }
                }
            }

            // Returns false when any row remains; for example, if 3 shifts are sent and 2 ids come
            // back, 1 row is left and the method returns false.
            if (Convert.ToInt64(SqliteHelper.Instance.ExecuteScalar(Constants.AutoMode, "select count(1) from t_shift")) > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 退出的时候，上传班次
        /// </summary>
        /// <returns>后面的逻辑是否可以进行</returns>
        private static bool UploadGhShiftBeforeClear()
        {
            var shifts = SqliteHelper.Instance.Query<Shift>(Constants.GhMode, "select * from t_shift");
            if (shifts == null || shifts.Count == 0)
            {
                return true;
            }

            // Posts to a full URL made from the Gh base address plus /api/tenant/shifts, and works
            // on the GhMode database throughout.
            string uploadUrl = SystemParam.GetGhUrl()+"/api/tenant/shifts";
            Result<List<long?>> res = ByHttpClient.Post<List<long?>>(uploadUrl, shifts, null, true);
            if (res.Code == "1")
            {
                if (res.Data != null)
                {
                    foreach (long? shiftId in res.Data)
                    {
                        SqliteHelper.Instance.ExecuteNonQuery(Constants.GhMode, "delete from t_shift where id = @id", new SQLiteParameter("@id", shiftId));
                    }
                }
            }

            // Returns false if the reply left any GhMode shift undeleted.
            if (Convert.ToInt64(SqliteHelper.Instance.ExecuteScalar(Constants.GhMode, "select count(1) from t_shift")) > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 退出的时候，上传班次
        /// </summary>
        /// <returns>后面的逻辑是否可以进行</returns>
        private static bool UploadShShiftBeforeClear()
        {
            var shifts = SqliteHelper.Instance.Query<Shift>(Constants.ShMode, "select * from t_shift");
            if (shifts == null || shifts.Count == 0)
            {
                return true;
            }

            // Same flow as the Gh variant, but it uses the Sh base address and the ShMode
            // database.
            string uploadUrl = SystemParam.GetShUrl() + "/api/tenant/shifts";
            Result<List<long?>> res = ByHttpClient.Post<List<long?>>(uploadUrl, shifts, null, true);
            if (res.Code == "1")
            {
                if (res.Data != null)
                {
                    foreach (long? shiftId in res.Data)
                    {
                        SqliteHelper.Instance.ExecuteNonQuery(Constants.ShMode, "delete from t_shift where id = @id", new SQLiteParameter("@id", shiftId));
                    }
                }
            }

            // Returns false if the reply left any ShMode shift undeleted.
            if (Convert.ToInt64(SqliteHelper.Instance.ExecuteScalar(Constants.ShMode, "select count(1) from t_shift")) > 0)
            {
                return false;
            }

            return true;
        }
    }
}
