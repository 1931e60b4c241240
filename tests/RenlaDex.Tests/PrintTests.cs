/*
 * Exercises the print settings store (PrintConfig) and the slip template helpers of both desks
 * without a printer. The filled templates are checked as text and, through Parse, as well-formed
 * XML. Each test gets a fresh instance: the constructor clears t_print_config in both desks,
 * switches to the Gh desk and installs tenant and employee values full of &, < and >. Dispose
 * clears the table again and restores the mode, tenant and employee captured by the field
 * initializers. Most tests run the Sh helpers (PrintTemplate, PrintUtils) and the Gh helpers on
 * the same input and expect the same output.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.employee.model;
using RenlaDex.gh.hs.model;
using RenlaDex.login.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.sh.hs.model;
using RenlaDex.sz.model;
using RenlaDex.tenant.model;
using Xunit;

namespace RenlaDex.Tests
{
    /// <summary>
    /// Issue 7. Sending a slip needs a PrintDialog and a printer (Windows only), so the print paths are
    /// followed by reading; these tests run the template helpers and the settings store without one.
    /// The filled templates are checked as XML text (what the XmlTextReader hands to XamlReader.Load),
    /// because XamlReader.Load itself fails here: its EventTrace reads the Windows registry.
    /// </summary>
    [Collection("db")]
    public class PrintTests : IDisposable
    {
        /// <summary>
        /// Matches any leftover placeholder such as #{TenantName}: "#{", word characters, "}".
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"#\{\w+\}");

        /// <summary>
        /// Field initializers run before the constructor body, so these hold the values in place
        /// before the constructor replaces them.
        /// </summary>
        private readonly int? _mode = LoginWindow.CurrentMode;
        private readonly Employee _employee = TenantInfoCache.Employee;
        private readonly TenantInfo _tenantInfo = TenantInfoCache.TenantInfo;

        public PrintTests()
        {
            ClearPrintConfig();
            Desk.SetMode(Constants.GhMode);
            // Address and phones contain &, < and >, so the tests can check that each is escaped
            // exactly once.
            TenantInfoCache.TenantInfo = new TenantInfo { TenantName = "Shop", Address = "A&B<1>", TelPhone = "010-1&2", MobilePhone = "138<0>" };
            TenantInfoCache.Employee = new Employee { EmployeeCode = "0001", EmployeeName = "Zhang&San" };
        }

        public void Dispose()
        {
            ClearPrintConfig();
            Desk.SetMode(_mode);
            TenantInfoCache.TenantInfo = _tenantInfo;
            TenantInfoCache.Employee = _employee;
        }

        private static void ClearPrintConfig()
        {
            SqliteHelper.Instance.ExecuteNonQuery(Constants.ShMode, "delete from t_print_config");
            SqliteHelper.Instance.ExecuteNonQuery(Constants.GhMode, "delete from t_print_config");
        }

        /// <summary>Fills what a print path would still fill with plain text and parses the slip as XML.</summary>
        private static XmlDocument Parse(string template)
        {
            var doc = new XmlDocument();
            // LoadXml throws on a slip that is not well-formed XML, which fails the calling test.
            doc.LoadXml(Placeholder.Replace(template, "x"));
            return doc;
        }

        [Fact]
        public void PrintConfigKeepsOneValuePerKeyInTheCurrentDesk()
        {
            // A key that was never set reads as null and still counts as auto-print; "0" turns it
            // off and "1" back on.
            Assert.Null(PrintConfig.Get("print_cz"));
            Assert.True(PrintConfig.IsDoAutoPrint("print_cz"));
            PrintConfig.Set("print_cz", "0");
            Assert.False(PrintConfig.IsDoAutoPrint("print_cz"));
            PrintConfig.Set("print_cz", "1");
            Assert.True(PrintConfig.IsDoAutoPrint("print_cz"));
            // Setting the same key twice keeps a single row.
            Assert.Equal(1L, SqliteHelper.Instance.ExecuteScalar(Constants.GhMode, "select count(*) from t_print_config"));

            // In the other desk the key is unset again.
            Desk.SetMode(Constants.ShMode);
            Assert.Null(PrintConfig.Get("print_cz"));
        }

        [Fact]
        public void SettingsChosenOnThePageAreSavedShownAgainAndUsedByTheNextSlip()
        {
            // Setting the model's properties writes each value through PrintConfig, as the next
            // assertions read them straight back.
            var page = new PrintSettingsModel { PrinterName = "POS-80", PrintTimes = "2", PrintTicketMode = "w", PrintWideSize = "14", PrintSize = "2", PrintFontMode = "1" };
            Assert.Equal(("POS-80", "2", "14"), (PrintConfig.Get("printer_name"), PrintConfig.Get("print_times"), PrintConfig.Get("print_wide_size")));
            // every print path takes its wide template on exactly this value
            Assert.Equal("w", PrintConfig.Get("print_ticket_mode"));
            // PrintSize "2" with no print_font_size gives ColumnWidth 240 and the default font
            // size 15, the same as the theory row below.
            Assert.Contains("FontSize='15' ColumnWidth='240'", PrintTemplate.MakeFlowDocument(PrintTemplate.ShTemplate));

            var shown = new PrintSettingsModel();
            // Loading every saved row restores each field. PrintFontSize comes back as "15"
            // although the page never set it.
            shown.SetDefaultFromPrintConfigList(SqliteHelper.Instance.Query<PrintConfig>(Constants.AutoMode, "select * from t_print_config"));
            Assert.Equal((page.PrinterName, page.PrintTimes, page.PrintTicketMode, page.PrintWideSize, page.PrintSize, page.PrintFontMode, "15"),
                (shown.PrinterName, shown.PrintTimes, shown.PrintTicketMode, shown.PrintWideSize, shown.PrintSize, shown.PrintFontMode, shown.PrintFontSize));
        }

        [Fact]
        public void SettlementSlipsListEveryOrderOfTheSettlementTheServerReturns()
        {
            // Newtonsoft accepts the single-quoted JSON. Two orders: weights 100 + 50 = 150, money
            // 200 + 150 = 350.
            const string orders = "[{'cjPx':1,'kdPx':1,'vipPx':1,'productName':'土豆','weight':100,'netWeight':100,'price':2,'money':200,'payMoney':200}," +
                                  "{'cjPx':2,'kdPx':2,'vipPx':2,'productName':'白菜','weight':50,'netWeight':50,'price':3,'money':150,'payMoney':150}]";
            ShHs shHs = JsonConvert.DeserializeObject<Result<ShHs>>("{'code':'1','data':{'batchCode':'B1','shList':" + orders + "}}").Data;
            GhHs ghHs = JsonConvert.DeserializeObject<Result<GhHs>>("{'code':'1','data':{'batchCode':'B1','ghList':" + orders + "}}").Data;
            string sh = PrintUtils.MakeShHsXq(shHs), gh = GhPrintUtils.MakeGhHsXq(ghHs);
            foreach (string slip in new[] { sh, gh })
            {
                Assert.Contains("商品:土豆", slip);
                Assert.Contains("商品:白菜", slip);
                // Both desks show the order count 2 and the total weight 150kg.
                Assert.Contains("单数:2<LineBreak/>数量:150kg/", slip);
                Assert.Contains("金额:350.00", slip);
            }
            // Only the Sh slip carries the paid amount followed by the average price.
            Assert.Contains("实付:350.00<LineBreak/>均价:", sh);

            // an order left unselected in the settlement's selection window is not part of it
            shHs.ShList[1].Selected = false;
            ghHs.GhList[1].Selected = false;
            Assert.Contains("单数:1<LineBreak/>数量:100kg/", PrintUtils.MakeShHsXq(shHs));
            Assert.Contains("单数:1<LineBreak/>数量:100kg/", GhPrintUtils.MakeGhHsXq(ghHs));
        }

        [Theory]
        [InlineData(null, null, null, "272", "15", "25", "19")]
        [InlineData("1", "14", "1", "176", "14", "14", "18")]
        [InlineData("2", "12.5", "2", "240", "12.5", "22", "16.5")]
        public void NarrowSlipsTakeWidthAndFontSizesFromTheSettings(string size, string fontSize, string fontMode,
            string width, string font, string large, string title)
        {
            // The null row checks the defaults when no size is saved.
            if (size != null)
            {
                PrintConfig.Set("print_size", size);
                PrintConfig.Set("print_font_size", fontSize);
                PrintConfig.Set("print_font_mode", fontMode);
            }
            // Put in place of #{TenantName} so the filled slip shows which size #{FontSizeTitle}
            // received.
            const string name = "<Run FontSize='#{FontSizeTitle}'>Shop</Run>";
            var slips = new[]
            {
                PrintTemplate.MakeFlowDocument(PrintTemplate.ShTemplate.Replace("#{TenantName}", name)),
                GhPrintTemplate.MakeFlowDocument(GhPrintTemplate.GhTemplate.Replace("#{TenantName}", name))
            };
            foreach (string slip in slips)
            {
                XmlElement root = Parse(slip).DocumentElement;
                // For size "1", font size "14" and font mode "1": ColumnWidth 176 and FontSize 14,
                // with 14 for the large number run and 18 for the title.
                Assert.Equal((font, width), (root.GetAttribute("FontSize"), root.GetAttribute("ColumnWidth")));
                Assert.Contains("<TableColumn Width=\"" + width + "\">", slip);
                Assert.Contains("<Run FontSize='" + title + "'>Shop</Run>", slip);
                Assert.Contains("No.<Run FontSize='" + large + "'>", slip);
            }
        }

        [Fact]
        public void ShopContactsAreFilledAndEscapedOnceOnNarrowAndWideSlips()
        {
            var narrow = new[] { PrintTemplate.MakeTenantInfo(PrintTemplate.JsTemplate), GhPrintTemplate.MakeTenantInfo(GhPrintTemplate.GhTemplate) };
            foreach (string slip in narrow)
            {
                // & becomes &amp; and < > become &lt; &gt;, once each, in mobile, phone, address
                // order.
                Assert.Contains("手机:138&lt;0&gt;<LineBreak/>电话:010-1&amp;2<LineBreak/>地址:A&amp;B&lt;1&gt;</Paragraph>", slip);
                Parse(slip);
            }

            var wide = new List<string>();
            foreach (string t in new[] { PrintTemplate.ShTemplateWide, PrintTemplate.ShHsTemplateWide, PrintTemplate.SzTemplateWide, PrintTemplate.JsTemplateWide })
            {
                // Every wide template of both desks is filled with the same second argument.
                wide.Add(PrintTemplate.MakeTenantInfo(t, 743));
            }
            foreach (string t in new[] { GhPrintTemplate.GhTemplateWide, GhPrintTemplate.GhHsTemplateWide })
            {
                wide.Add(GhPrintTemplate.MakeTenantInfo(t, 743));
            }
            foreach (string slip in wide)
            {
                Assert.DoesNotContain("#{TenantAddress}", slip);
                Assert.DoesNotContain("#{TenantPhone}", slip);
                Assert.Contains("<Paragraph>地址:A&amp;B&lt;1&gt;</Paragraph>", slip);
                Assert.Contains("电话:010-1&amp;2</Paragraph>", slip);
                Parse(slip);
            }

            // Turning off the mobile phone drops its line and leaves phone and address. With all
            // three off, the row becomes an empty string.
            PrintConfig.Set("print_tenant_mobile_phone", "0");
            Assert.Contains("'>电话:010-1&amp;2<LineBreak/>地址:", PrintTemplate.MakeTenantInfo("#{TenantInfoRow}"));
            PrintConfig.Set("print_tenant_telephone", "0");
            PrintConfig.Set("print_tenant_address", "0");
            Assert.Equal("", GhPrintTemplate.MakeTenantInfo("#{TenantInfoRow}"));
        }

        [Theory]
        [InlineData(11, "备注:a&amp;b&lt;c&gt; 作废:(Zhang&amp;San&#xa0;&#xa0;03-02 10:20)wrong &amp; late", "2024-03-02 10:20:00")]
        [InlineData(10, "备注:a&amp;b&lt;c&gt;</Paragraph>", "2024-03-01 09:08:07")]
        public void WideExpenseSlipsOfBothDesksEscapeRemarkAndVoidNoteOnce(int printState, string remark, string printTime)
        {
            // PayMoney is negative, but the slip shows 1001.50 and the amount in words. PrintState
            // 11 adds the void note with the rejected time; 10 leaves the remark alone.
            var order = new SzOrder
            {
                PrintState = printState, SzCode = "SZ<1>", SzTypeName = "Fuel&Oil", EmployeeName = "Li", VipName = "V&V", BatchCode = "",
                PayMoney = -1001.5, Description = "a&b<c>", CreatedTime = new DateTime(2024, 3, 1, 9, 8, 7),
                RejectedTime = new DateTime(2024, 3, 2, 10, 20, 0), RejectedDesc = "wrong & late"
            };
            var slips = new[]
            {
                PrintTemplate.MakeSzOrderContentWide(PrintTemplate.MakeSzTitle(PrintTemplate.SzTemplateWide, order, true), order),
                GhPrintTemplate.MakeSzOrderContentWide(GhPrintTemplate.MakeSzTitle(GhPrintTemplate.SzTemplateWide, order, true), order)
            };
            foreach (string slip in slips)
            {
                Assert.Contains(remark, slip);
                // State 11 prints the rejected time and state 10 the created time.
                Assert.Contains("打印时间:" + printTime, slip);
                Assert.Contains("单据编号:SZ&lt;1&gt;", slip);
                Assert.Contains("￥1001.50</Paragraph>", slip);
                Assert.Contains(">壹仟零壹元伍角整</Paragraph>", slip);
                Assert.Contains(">Fuel&amp;Oil</Paragraph>", slip);
                // Neither a named nor a numeric entity may be escaped a second time.
                Assert.DoesNotContain("&amp;amp;", slip);
                Assert.DoesNotContain("&amp;#", slip);
                Assert.DoesNotContain("批    次", slip);
                // InnerText undoes the escaping, so the parsed text must equal the raw values.
                string text = Parse(slip).DocumentElement.InnerText;
                Assert.Contains("备注:a&b<c>", text);
                // The void note, with its two no-break spaces, appears only for state 11.
                Assert.Equal(printState == 11, text.Contains("(Zhang&San\u00a0\u00a003-02 10:20)wrong & late"));
            }
        }

        [Fact]
        public void PrintTimeAndVoidNoteOfBothDesks()
        {
            var recorded = new DateTime(2024, 3, 1, 9, 8, 7);
            var rejected = new DateTime(2024, 3, 2, 10, 20, 0);
            // Both desks' MakePrintTime share one signature, so one loop checks both.
            var makers = new Func<bool, DateTime, bool, DateTime, string>[] { PrintUtils.MakePrintTime, GhPrintUtils.MakePrintTime };
            foreach (var make in makers)
            {
                // A true first flag gives the recorded time, or the rejected time when the third
                // flag is also true. A false first flag gives the current time, checked to within
                // 5 seconds.
                Assert.Equal("2024-03-01 09:08:07", make(true, recorded, false, rejected));
                Assert.Equal("2024-03-02 10:20:00", make(true, recorded, true, rejected));
                DateTime now = TimeInterval.GetInstance().CurrentTime();
                Assert.InRange(DateTime.Parse(make(false, recorded, true, rejected)), now.AddSeconds(-5), now.AddSeconds(5));
            }
            // The current employee's name and the rejected time (month-day hour:minute) are joined
            // by two no-break spaces and wrapped in brackets, followed by the description. Name
            // and description are each escaped once.
            Assert.Equal("(Zhang&amp;San&#xa0;&#xa0;03-02 10:20)a&lt;b", PrintUtils.MakeZfBz(rejected, "a<b"));
            Assert.Equal(PrintUtils.MakeZfBz(rejected, "a<b"), GhPrintUtils.MakeZfBz(rejected, "a<b"));
        }
    }
}
