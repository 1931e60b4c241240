/*
 * Maps a key/value row of t_print_config, reached through SqliteHelper on the database chosen by
 * Constants.AutoMode. Static Get, Set and IsDoAutoPrint read and write one key at a time, and the
 * static lists supply the choices for the settings drop-downs. The Id of each choice is the value
 * stored. LastPrintObject is one static slot for the whole process.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using RenlaDex.common;
using RenlaDex.common.annotation;

namespace RenlaDex.print.model
{
    /// <summary>
    /// 打印设置，对应当前模式库的 t_print_config（key/value）。
    /// 键见 endpoints 表：printer_name、print_ticket_mode、print_size、print_font_size、print_font_mode、
    /// print_times、print_wide_size、print_tenant_*、print_sh_hs_xq、print_gh_hs_xq、print_mz、print_cz、print_fk。
    /// </summary>
    [ByTable(Table = "t_print_config")]
    public class PrintConfig
    {
        /// <summary>
        /// As the primary key, key lets InsertOrUpdate in Set replace an existing row rather than
        /// add a second one.
        /// </summary>
        [ByTable(Column = "key", PrimaryKey = true)]
        public string Key { get; set; }

        [ByTable(Column = "value")]
        public string Value { get; set; }

        /// <summary>
        /// 最近一次打印的单据，供重打
        /// </summary>
        public static object LastPrintObject { get; set; }

        /// <summary>
        /// 打印份数
        /// </summary>
        public static List<PrintConfigModel> PrintTimesSource { get; } = new List<PrintConfigModel>
        {
            new PrintConfigModel { Id = "1", Name = "1份" },
            new PrintConfigModel { Id = "2", Name = "2份" },
            new PrintConfigModel { Id = "3", Name = "3份" }
        };

        /// <summary>
        /// 小票模式：w 宽票，其余为窄票
        /// </summary>
        public static List<PrintConfigModel> PrintTicketModeSource { get; } = new List<PrintConfigModel>
        {
            new PrintConfigModel { Id = "n", Name = "窄票" },
            new PrintConfigModel { Id = "w", Name = "宽票" }
        };

        /// <summary>
        /// 纸张宽度
        /// </summary>
        public static List<PrintConfigModel> PrintSizeSource { get; } = new List<PrintConfigModel>
        {
            new PrintConfigModel { Id = "1", Name = "58mm" },
            new PrintConfigModel { Id = "2", Name = "76mm" },
            new PrintConfigModel { Id = "3", Name = "80mm" }
        };

        /// <summary>
        /// 字体模式：1 标准（标题与正文同大）、2 大字
        /// </summary>
        public static List<PrintConfigModel> PrintFontSizeModeSource { get; } = new List<PrintConfigModel>
        {
            new PrintConfigModel { Id = "1", Name = "标准" },
            new PrintConfigModel { Id = "2", Name = "大字" }
        };

        /// <summary>
        /// 宽票纸张：11 按打印机纸张分页，13/14/15 为 28cm/14cm/9.3cm 一页，16 按内容长度
        /// </summary>
        public static List<PrintConfigModel> PrintWideSizeSource { get; } = new List<PrintConfigModel>
        {
            new PrintConfigModel { Id = "11", Name = "打印机纸张" },
            new PrintConfigModel { Id = "13", Name = "28cm" },
            new PrintConfigModel { Id = "14", Name = "14cm" },
            new PrintConfigModel { Id = "15", Name = "9.3cm" },
            new PrintConfigModel { Id = "16", Name = "连续纸" }
        };

        /// <summary>
        /// 读设置，未设置时为 null
        /// </summary>
        public static string Get(string key)
        {
            // The key goes in as a parameter, not pasted into the SQL. The as-cast gives null both
            // for a missing row and for a value that is not a string.
            return SqliteHelper.Instance.ExecuteScalar(Constants.AutoMode, "select value from t_print_config where key = @key", new SQLiteParameter("@key", key)) as string;
        }

        public static void Set(string key, string value)
        {
            // Writes the row even when value is null; there is no separate delete.
            SqliteHelper.Instance.InsertOrUpdate(Constants.AutoMode, new PrintConfig { Key = key, Value = value });
        }

        /// <summary>
        /// 是否自动打印（print_mz、print_cz、print_fk）：未设置即自动打印，"0" 为不打印
        /// </summary>
        public static bool IsDoAutoPrint(string key)
        {
            // Only the exact text "0" disables printing; null, "1", "" and any other value all
            // mean print.
            return Get(key) != "0";
        }
    }
}
