using System;
using System.Collections.Generic;
using System.Windows;
using RenlaDex.gh.model;
using RenlaDex.gh.window;
using RenlaDex.sh.model;
using RenlaDex.sh.window;

namespace RenlaDex.common.utils
{
    /// <summary>
    /// 代收、代购共用：显示修改历史
    /// <para>历史类型：1采集 2称重(毛重) 3称重(数量) 4毛重 5开单 6称重(毛重) 7称重(数量) 8买方修改</para>
    /// </summary>
    public static class ShGhUtil
    {
        /// <summary>
        /// 显示代购单据的修改历史
        /// </summary>
        public static void ShowGhHistoryWindow(Window owner, int type, List<Gh> ghList)
        {
            var historyList = new List<ShHistoryModel>();
            foreach (var gh in ghList)
            {
                string content;
                switch (type)
                {
                    case 5:
                        content = "买方:" + gh.VipName + "  品名:" + gh.ProductName + "  车号:" + gh.CarNo + "  卖方:" + gh.Seller +
                                  "  单价:" + gh.Price + "  皮重:" + gh.TareWeight + "  备注:" + gh.KdDesc;
                        break;
                    case 6:
                        content = "毛重:" + gh.GrossWeight + "  皮重:" + gh.TareWeight + "  重量:" + gh.Weight +
                                  "  单价:" + gh.Price + "  金额:" + gh.Money + "  备注:" + gh.Description;
                        break;
                    case 7:
                        content = "重量:" + gh.Weight + "  单价:" + gh.Price + "  金额:" + gh.Money + "  备注:" + gh.Description;
                        break;
                    default:
                        content = "买方:" + gh.VipName;
                        break;
                }

                historyList.Add(new ShHistoryModel
                {
                    Time = FormatTime(gh.ModifiedTime ?? gh.CreatedTime),
                    EmployeeCode = gh.EmployeeCode,
                    Content = content
                });
            }

            new GhHistoryWindow(owner, historyList, MakeTitle(type)).ShowDialog();
        }

        /// <summary>
        /// 显示代收单据的修改历史
        /// </summary>
        public static void ShowShHistoryWindow(Window owner, int type, List<Sh> shList)
        {
            var historyList = new List<ShHistoryModel>();
            foreach (var sh in shList)
            {
                string content;
                switch (type)
                {
                    case 1:
                        content = "买方:" + sh.VipName + "  品名:" + sh.ProductName + "  车号/卖方:" + sh.CarNoOrSeller +
                                  "  单价:" + sh.Price + "  扣重比例:" + sh.WeightMinusRatio + "  备注:" + sh.CjDesc;
                        break;
                    case 2:
                        content = "毛重:" + sh.GrossWeight + "  皮重:" + sh.TareWeight + "  扣重:" + sh.MinusWeight + "  净重:" + sh.NetWeight +
                                  "  单价:" + sh.Price + "  金额:" + sh.Money + "  备注:" + sh.CzDesc;
                        break;
                    case 3:
                        content = "数量:" + sh.Weight + "  扣重:" + sh.MinusWeight + "  净重:" + sh.NetWeight +
                                  "  单价:" + sh.Price + "  金额:" + sh.Money + "  备注:" + sh.CzDesc;
                        break;
                    case 4:
                        content = "毛重:" + sh.GrossWeight;
                        break;
                    default:
                        content = "买方:" + sh.VipName;
                        break;
                }

                historyList.Add(new ShHistoryModel
                {
                    Time = FormatTime(sh.ModifiedTime ?? sh.CreatedTime),
                    EmployeeCode = sh.EmployeeCode,
                    Content = content
                });
            }

            new ShHistoryWindow(owner, historyList, MakeTitle(type)).ShowDialog();
        }

        private static string MakeTitle(int type)
        {
            switch (type)
            {
                case 1:
                    return "采集记录";
                case 4:
                    return "毛重记录";
                case 5:
                    return "开单记录";
                case 8:
                    return "买方修改记录";
                default:
                    return "称重记录";
            }
        }

        private static string FormatTime(DateTime? time)
        {
            return time.HasValue ? time.Value.ToString("yyyy-MM-dd HH:mm:ss") : "";
        }
    }
}
