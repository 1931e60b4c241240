/*
 * Checks a remote service for new announcements and downloads them, with the system parameter
 * "last_notice_time" as state shared between the two methods. HasNew sends that time as the "lt"
 * query value and returns true when the server's count is positive. QueryAnnouncement fetches the
 * list and moves the stored time forward, so later HasNew calls count from there.
 */
using RenlaDex.common;
using RenlaDex.common.utils;
using RenlaDex.main.model;
using RenlaDex.result;
using RenlaDex.system.model;
using System;
using System.Collections.Generic;

namespace RenlaDex.main.service
{
    /// <summary>
    /// 公告
    /// </summary>
    public static class AnnouncementService
    {
        public static bool HasNew()
        {
            var time = SystemParam.Get("last_notice_time");
            // With no stored time the query string is left off; an unparseable stored time makes
            // Convert.ToDateTime throw.
            var url = SystemParam.Get("announcement_count_url")+(string.IsNullOrWhiteSpace(time)?"": "?lt=" + DateTimeUtils.ConvertDateTimeToInt(Convert.ToDateTime(time)));
            // If the base URL is missing but a time is stored, url becomes "?lt=..." and fails the
            // "http" check here.
            if (string.IsNullOrWhiteSpace(url)|| !url.ToLower().StartsWith("http"))
            {
                return false;
            }
            else
            {
                Result<int> res = ByHttpClient.GetWithoutToken<int>(url);
                if (res.Code == "1")
                {
                    if (res.Data > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public static List<Announcement> QueryAnnouncement()
        {
            var url = SystemParam.Get("announcement_url");
            if (string.IsNullOrWhiteSpace(url) || !url.ToLower().StartsWith("http"))
            {
                return null;
            }
            else
            {
                Result<List<Announcement>> res=ByHttpClient.GetWithoutToken<List<Announcement>>(url);
                if (res.Code == "1")
                {
                    List<Announcement> list = res.Data;
                    var time = SystemParam.Get("last_notice_time");
                    // Stands in for a missing stored time so the comparison below still has a
                    // value.
                    if (string.IsNullOrWhiteSpace(time)) time = "2018-10-01 00:00:00";
                    long lastTime= DateTimeUtils.ConvertDateTimeToInt(Convert.ToDateTime(time));
                    if(list!=null && list.Count > 0)
                    {
                        // Only the first item's time is compared; the parameter changes only when
                        // that time is newer.
                        if(DateTimeUtils.ConvertDateTimeToInt(list[0].CreatedTime) > lastTime)
                        {
                            SystemParam.Set("last_notice_time", list[0].CreatedTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                    }
                    return res.Data;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
