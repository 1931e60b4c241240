/*
 * Builds paper slips for purchase records (Gh), settlement summaries (GhHs), expense orders
 * (SzOrder) and customer payments (VipPay) by splicing values into XAML template strings, loading
 * them as FlowDocuments and sending them to the printer named in configuration. Each public Print
 * method first drops null input and states that IsZf matches, then on a background task chooses
 * the narrow layout or, when "print_ticket_mode" is "w", the private wide variant. Both paths
 * resolve a PrintDialog through CheckPrinter, store the object as PrintConfig.LastPrintObject so
 * RepeatPrint can redo it, build markup, and finish in DoPrint or DoPrintWide. Free text goes
 * through EscapeXml before splicing because the result is parsed as XAML, while #{...}
 * placeholders such as font sizes and tenant rows are left for the template helpers. Exceptions
 * are written to the log and not rethrown, so a failed print is silent to the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.gh;
using RenlaDex.gh.hs;
using RenlaDex.gh.hs.model;
using RenlaDex.gh.model;
using RenlaDex.sz.model;
using RenlaDex.vip.model;
using System.Windows.Controls;
using System.IO;
using System.Windows.Documents;
using RenlaDex.print.model;
using System.Management;
using RenlaDex.vip.service;
using RenlaDex.tenant.model;
using System.Printing;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Markup;
using System.Xml;

namespace RenlaDex.print.utils
{
    /// <summary>
    /// Static helper with no fields of its own that hold data; the state it shares between calls
    /// lives in PrintConfig (settings and LastPrintObject) and in TenantInfoCache.
    /// </summary>
    public static class GhPrintUtils
    {
        private const string ForwardSlash = "/";

        /// <summary>
        /// A static constructor runs once, before the first use of any member of this class, so
        /// FixRegistryFonts runs ahead of every document load below.
        /// </summary>
        static GhPrintUtils()
        {
            FontsClearup.FixRegistryFonts(null);
        }


        /// <summary>
        /// Checks only that a printer name is configured, not that the printer exists or is online;
        /// on a blank name it shows a modal info box owned by the given window and returns false,
        /// otherwise true.
        /// </summary>
        public static bool CanPrint(Window window)
        {
            if (string.IsNullOrWhiteSpace(PrintConfig.Get("printer_name")))
            {
                new MessageWindow("请先在设置中选择打印机！", false, false, window, MessageType.Info).ShowDialog();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prints a sample order slip for the given record using a fixed sample shop name and test
        /// tenant details; unlike PrintGh it neither checks IsZf nor calls SaveLastPrint, so
        /// RepeatPrint never reprints a test slip.
        /// </summary>
        public static void PrintKdTest(Gh gh)
        {
            // All work runs on a thread-pool task, so this method returns at once and any failure
            // is visible only in the log.
            Task.Run(delegate
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintKdTestWide(gh);
                    return;
                }

                // CheckPrinter returns null when no printer is configured or found; the task then
                // ends without printing and without a message.
                PrintDialog printDialog = CheckPrinter();
                if (printDialog == null)
                {
                    return;
                }

                try
                {
                    string template = GhPrintTemplate.GhTemplate;
                    // The shop name Run brings its own #{FontSizeTitle} placeholder into the
                    // template, so this replacement has to happen before the step that fills
                    // font-size placeholders, or the literal token would reach the XAML parser.
                    template = template.Replace("#{TenantName}", "<Run FontSize='#{FontSizeTitle}'>示例商行</Run>")
                        .Replace("#{KdPx}", gh.KdPxAsString)
                        .Replace("#{VipPx}", gh.VipPxAsString)
                        .Replace("#{CreatedTime}", gh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                        .Replace("#{EmployeeInfo}", EscapeXml(gh.EmployeeCode))
                        .Replace("#{VipName}", EscapeXml(gh.VipName))
                        .Replace("#{SellerName}", EscapeXml(gh.Seller));

                    // Builds the single order paragraph with a top border; price and car number
                    // are printed in the large font, and TareWeight is a nullable value, so a null
                    // tare prints as an empty string before "kg".
                    string kdRow = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>" +
                                   "商品:" + EscapeXml(gh.ProductName) +
                                   "<LineBreak />价格:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.ConvertToPriceString(gh.Price.GetValueOrDefault()) +
                                   "</Run><LineBreak />车号:<Run FontSize='#{FontSizeLarge}'>" + EscapeXml(gh.CarNo) +
                                   "</Run><LineBreak />皮重:<Run FontSize='#{FontSizeLarge}'>" + gh.TareWeight +
                                   "</Run>kg<LineBreak />" +
                                   (!string.IsNullOrWhiteSpace(gh.KdDesc) ? "备注:" + EscapeXml(gh.KdDesc) : "") +
                                   "</Paragraph>";

                    template = template.Replace("#{KdInfo}", kdRow);
                    // Weighing and payment sections are replaced with empty strings so the
                    // placeholders do not print as literal text.
                    template = template.Replace("#{CzInfo}", "");
                    template = template.Replace("#{FkInfo}", "");

                    // Fills the tenant footer with test details instead of the cached tenant
                    // information used by the real slips.
                    template = GhPrintTemplate.MakeTenantInfoForTest(template);

                    DoPrint(printDialog, GhPrintTemplate.MakeFlowDocument(template));
                }
                catch (Exception ex)
                {
                    // Both message and stack trace are logged; nothing is rethrown, so the task
                    // completes normally even when parsing or printing fails.
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// 核对详情：逐条列出结算单的单据并合计；核算选择窗口中没选的单据不列，结算单自带的单据全列
        /// </summary>
        public static string MakeGhHsXq(GhHs ghHs)
        {
            // Returns an empty string when the detail section is switched off or there are no
            // records; PrintGhHs relies on the length to decide the top margin of the following
            // summary.
            string hsXq = "";

            // Any setting value other than "0", including an unset one, turns the detail section
            // on, as long as GhList is non-null and has at least one entry.
            if (PrintConfig.Get("print_gh_hs_xq") != "0" && ghHs.GhList != null && ghHs.GhList.Count > 0)
            {
                hsXq += "<Paragraph TextAlignment='Center'><Run FontSize='#{FontSizeTitle}'>核对购货单据</Run></Paragraph>";
                hsXq += "<Paragraph Margin='0 2 0 0'>时间:" + ghHs.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                        "<LineBreak/>客户:" + EscapeXml(ghHs.VipName) +
                        "<LineBreak/>批次:" + EscapeXml(ghHs.BatchCode) + "</Paragraph>";

                // Count and totals cover only the records that pass the Selected test below, so
                // the summary line agrees with the rows listed above it.
                int ghCount = 0;
                double totalWeight = 0;
                double totalMoney = 0;
                // The list is walked in reverse. Entries left unselected in the selection window
                // are skipped; a settlement's own list carries no Selected, so all of it counts.
                for (int i = ghHs.GhList.Count - 1; i >= 0; i--)
                {
                    Gh gh = ghHs.GhList[i];
                    // A null Selected is read as true through GetValueOrDefault(true); only an
                    // explicit false removes the record from both the list and the totals.
                    if (gh.Selected.GetValueOrDefault(true))
                    {
                        ghCount++;
                        string weightAsSj = "";
                        // The alternate weight text is appended after the kg value with a slash
                        // only when it has visible text, otherwise nothing follows "kg".
                        if (!string.IsNullOrWhiteSpace(gh.WeightAsSj))
                        {
                            weightAsSj = "/" + gh.WeightAsSj;
                        }
                        hsXq += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                        // The heading shows the order serial followed by the customer serial in
                        // the large font, and the time drops the year to keep the narrow line
                        // short.
                        hsXq += "No." + gh.KdPxAsString + "-<Run FontSize='#{FontSizeLarge}'>" + gh.VipPxAsString +
                                "</Run><LineBreak/>时间:" + gh.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss");
                        hsXq += "<LineBreak/>卖方:" + EscapeXml(gh.Seller);
                        hsXq += "<LineBreak/>商品:" + EscapeXml(gh.ProductName);
                        // Tare-mode records show car number, tare, gross and net weight; other
                        // records show a single quantity line, with the same weight field used in
                        // both cases.
                        if (gh.IsTareMode)
                        {
                            hsXq += "<LineBreak/>车号:" + EscapeXml(gh.CarNo) +
                                    "<LineBreak/>皮重:" + gh.TareWeight.GetValueOrDefault() +
                                    "kg<LineBreak />毛重:" + gh.GrossWeight.GetValueOrDefault() + "kg";
                            hsXq += "<LineBreak/>净重:" + gh.Weight.GetValueOrDefault() + "kg" + weightAsSj;
                        }
                        else
                        {
                            hsXq += "<LineBreak/>数量:" + gh.Weight.GetValueOrDefault() + "kg" + weightAsSj;
                        }
                        hsXq += "<LineBreak/>单价:" + MathCalculateUtil.ConvertToPriceString(gh.Price.GetValueOrDefault());
                        // Money is always formatted with exactly two decimals here, so a value of
                        // 12.5 prints as "12.50".
                        hsXq += "<LineBreak/>金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(gh.Money.GetValueOrDefault(), 2);
                        hsXq += "</Paragraph>";
                        // Weight and money are summed as doubles from the same nullable fields
                        // printed above, with null counted as zero.
                        totalWeight += gh.Weight.GetValueOrDefault();
                        totalMoney += gh.Money.GetValueOrDefault();
                    }
                }

                string totalWeightText = "";
                // With the tenant's weight unit set to WeightUnitSj the total shows kilograms,
                // twice the kilograms in the second unit, and tonnes to four places; for example
                // 1250 kg gives "1250kg/2500斤/1.25t", while other units give "1250kg/1.25t".
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    totalWeightText = totalWeight + "kg/" + (totalWeight * 2) + "斤/" + MathCalculateUtil.Round(totalWeight / 1000, 4) + "t";
                }
                else
                {
                    totalWeightText = totalWeight + "kg/" + MathCalculateUtil.Round(totalWeight / 1000, 4) + "t";
                }

                hsXq += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                hsXq += "单数:" + ghCount +
                        "<LineBreak/>数量:" + totalWeightText +
                        "<LineBreak/>金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(totalMoney, 2) +
                        "</Paragraph>";
                // Leaves a tenant footer placeholder after the detail block; PrintGhHs fills it
                // later through PrintTemplate.MakeTenantInfo together with the other footer
                // placeholders it adds.
                hsXq += "#{TenantInfoRow}";
            }
            return hsXq;
        }

        /// <summary>
        /// Prints a settlement slip: optional per-record details from MakeGhHsXq, then products,
        /// agency fees, expenses, the settled amount, remarks and, when a car number is set, a
        /// transport handover section.
        /// </summary>
        public static void PrintGhHs(GhHs ghHs, bool isDirectly)
        {
            // The null and void checks run on the calling thread before any task is started, so
            // such input costs nothing and leaves LastPrintObject unchanged.
            if (ghHs == null || IsZf(ghHs.PrintState.GetValueOrDefault()))
            {
                return;
            }
            Task.Run(delegate
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintGhHsWide(ghHs, isDirectly);
                    return;
                }

                PrintDialog printDialog = CheckPrinter();
                if (printDialog == null)
                {
                    return;
                }

                try
                {
                    // The object is stored before the markup is built, so even when a later step
                    // throws, RepeatPrint will try this settlement again.
                    SaveLastPrint(ghHs);
                    string template = GhPrintTemplate.GhHsTemplate;
                    string hsXq = MakeGhHsXq(ghHs);

                    // When a detail section precedes it, the summary's shop name paragraph gets an
                    // 80-unit top margin to set the two parts apart on the paper; otherwise it
                    // starts with no extra gap.
                    if (hsXq.Length > 0)
                    {
                        hsXq += "<Paragraph TextAlignment='Center' Margin='0 80 0 0'>" + MakeTenantNameLarge() + "</Paragraph>";
                    }
                    else
                    {
                        hsXq += "<Paragraph TextAlignment='Center'>" + MakeTenantNameLarge() + "</Paragraph>";
                    }

                    hsXq += "<Paragraph Margin='0 2 0 0'>时间:" + ghHs.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                            "<LineBreak/>单号:" + EscapeXml(ghHs.HsCode) +
                            "<LineBreak/>职员:" + EscapeXml(ghHs.EmployeeName) +
                            "<LineBreak/>客户:<Run FontSize='#{FontSize}'>" + EscapeXml(ghHs.VipName) +
                            "</Run><LineBreak/>批次:" + EscapeXml(ghHs.BatchCode) + "</Paragraph>";

                    int index = 0;
                    // ProductList is walked without a null check; a null list throws inside the
                    // try block, the error is logged and nothing is printed.
                    foreach (GhHsProduct product in ghHs.ProductList)
                    {
                        string price = MathCalculateUtil.ConvertToPriceString(product.Price);
                        // Only the first product paragraph carries the top border, so the list
                        // reads as one bordered block; later products get extra top padding
                        // instead.
                        if (index == 0)
                        {
                            hsXq += "<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                        }
                        else
                        {
                            hsXq += "<Paragraph TextAlignment='Left' Padding='0 7 0 0'>";
                        }
                        // Each product line reads weight in the tenant's unit, times unit price,
                        // equals money, for example "100×2.5=250.00".
                        hsXq += "商品:" + EscapeXml(product.ProductName) + "<LineBreak/>" + product.WeightByWeightUnit + "×" + price + "=" +
                                MathCalculateUtil.RoundAsStringWithDecimalExactly(product.Money, 2) + "</Paragraph>";
                        index++;
                    }

                    hsXq += "<Paragraph TextAlignment='Right' Padding='0 5 8 0'>数量:<Run FontSize='#{FontSizeLarge}'>" + ghHs.GhWeightByWeightUnit +
                            "</Run><LineBreak/>货款:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.GhMoney.GetValueOrDefault(), 2) +
                            "</Run></Paragraph>";

                    // HsMode 1 charges the agency fee as one total, printed as a left-aligned
                    // detail line and again as the right-aligned total; any other mode lists each
                    // product's own fee before the total.
                    if (ghHs.HsMode.GetValueOrDefault() == 1)
                    {
                        string dsMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.DsMoney.GetValueOrDefault(), 2);
                        hsXq += "<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>代办费:" + dsMoney + "</Paragraph>";
                        hsXq += "<Paragraph TextAlignment='Right' Padding='0 5 8 0'>代办费:<Run FontSize='#{FontSizeLarge}'>" + dsMoney + "</Run></Paragraph>";
                    }
                    else
                    {
                        // The counter is reset so the first per-product fee paragraph gets the top
                        // border again, matching the product list above.
                        index = 0;
                        foreach (GhHsProduct product in ghHs.ProductList)
                        {
                            if (index == 0)
                            {
                                hsXq += "<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                            }
                            else
                            {
                                hsXq += "<Paragraph TextAlignment='Left' Padding='0 5 0 0'>";
                            }
                            hsXq += EscapeXml(product.ProductName) + ":" + MathCalculateUtil.RoundAsStringWithDecimalExactly(product.DsMoney, 2) + "</Paragraph>";
                            index++;
                        }
                        hsXq += "<Paragraph TextAlignment='Right' Padding='0 5 8 0'>代办费:<Run FontSize='#{FontSizeLarge}'>" +
                                MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.DsMoney.GetValueOrDefault(), 2) + "</Run></Paragraph>";
                    }

                    // Reset once more for the expense list, whose first paragraph also carries the
                    // top border.
                    index = 0;
                    if (ghHs.SzList != null && ghHs.SzList.Count > 0)
                    {
                        foreach (GhHsSz sz in ghHs.SzList)
                        {
                            if (index == 0)
                            {
                                hsXq += "<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                            }
                            else
                            {
                                hsXq += "<Paragraph TextAlignment='Left' Padding='0 5 0 0'>";
                            }
                            hsXq += EscapeXml(sz.SzTypeName) + ":" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sz.Money, 2) + "</Paragraph>";
                            index++;
                        }
                        hsXq += "<Paragraph TextAlignment='Right' Padding='0 5 8 0'>费用支出:<Run FontSize='#{FontSizeLarge}'>" +
                                MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.SzMoney.GetValueOrDefault(), 2) + "</Run></Paragraph>";
                    }
                    else
                    {
                        // With no expenses the right-aligned total carries the border itself, so
                        // the section separator is kept even though no expense lines are printed.
                        hsXq += "<Paragraph TextAlignment='Right' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 8 0'>费用支出:<Run FontSize='#{FontSizeLarge}'>" +
                                MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.SzMoney.GetValueOrDefault(), 2) + "</Run></Paragraph>";
                    }

                    // The settled amount HsMoney is printed as stored; it is not recomputed from
                    // the goods, fee and expense totals shown above.
                    hsXq += "<Paragraph TextAlignment='Right' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 8 0'>核算货款:<Run FontSize='#{FontSizeLarge}'>" +
                            MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.HsMoney.GetValueOrDefault(), 2) + "</Run></Paragraph>";

                    // Remark and void lines are built here only when there is no car number; with
                    // a car number they appear at the end of the transport section instead, so
                    // they are not printed twice.
                    StringBuilder sb = new StringBuilder();
                    if (string.IsNullOrWhiteSpace(ghHs.CarNo))
                    {
                        if (!string.IsNullOrWhiteSpace(ghHs.Description))
                        {
                            sb.Append("<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>备注:").Append(EscapeXml(ghHs.Description));
                        }
                        // The void line names the employee currently held in TenantInfoCache and
                        // the settlement's RejectedTime as month-day hour:minute, followed by the
                        // escaped reason.
                        if (ghHs.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateGhHsZf)
                        {
                            // The builder's length tells whether a remark paragraph is already
                            // open: if empty a new bordered paragraph is started, otherwise a line
                            // break separates the void line from the remark.
                            if (sb.Length == 0)
                            {
                                sb.Append("<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>");
                            }
                            else
                            {
                                sb.Append("<LineBreak />");
                            }
                            sb.Append("作废:(" + EscapeXml(TenantInfoCache.Employee.EmployeeName) + " " + ghHs.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeXml(ghHs.RejectedDesc));
                        }
                        if (sb.Length > 0)
                        {
                            sb.Append("</Paragraph>");
                        }
                    }
                    hsXq += sb.ToString();
                    // The first tenant footer closes the settlement part; the transport part below
                    // appends its own footer, so a slip with a car number carries the footer
                    // twice.
                    hsXq += "#{TenantInfoRow}";

                    // The transport section starts 80 units below the settlement part and repeats
                    // the creation time, car, driver phone, transport unit fee, receiver and
                    // remark.
                    if (!string.IsNullOrWhiteSpace(ghHs.CarNo))
                    {
                        hsXq += "<Paragraph TextAlignment='Center' Margin='0 80 0 0'><Run FontSize='#{FontSizeTitle}'>托运交接信息</Run></Paragraph>" +
                                "<Paragraph TextAlignment='Left' Padding='0 5 0 0'>开单时间:" + ghHs.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                                "<LineBreak/>运输车号:" + EscapeXml(ghHs.CarNo) +
                                "<LineBreak/>手机:<Run FontSize='#{FontSizeLarge}'>" + EscapeXml(ghHs.CarPhone) +
                                "</Run><LineBreak/>运输单价:" + ghHs.TransportUnitFeeAsString +
                                "<LineBreak/>单据附件:" + (ghHs.AttachmentUrls != null && ghHs.AttachmentUrls.Count > 0 ? "查看附件" : "") +
                                "</Paragraph><Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>接货人:" + EscapeXml(ghHs.Receiver) +
                                "<LineBreak/>手机:<Run FontSize='#{FontSizeLarge}'>" + EscapeXml(ghHs.ReceiverPhone) +
                                "</Run><LineBreak/>备注:" + EscapeXml(ghHs.Description);
                        if (ghHs.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateGhHsZf)
                        {
                            hsXq += "<LineBreak/>作废:(" + EscapeXml(TenantInfoCache.Employee.EmployeeName) + " " + ghHs.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeXml(ghHs.RejectedDesc);
                        }
                        hsXq += "</Paragraph>";
                        hsXq += "#{TenantInfoRow}";
                    }

                    // Tenant placeholders are filled inside the assembled section before it is put
                    // into the outer template through #{HsXq}.
                    hsXq = PrintTemplate.MakeTenantInfo(hsXq);
                    template = template.Replace("#{HsXq}", hsXq);

                    // This slip goes through PrintTemplate.MakeFlowDocument, whereas the
                    // single-record slips use GhPrintTemplate's version.
                    DoPrint(printDialog, PrintTemplate.MakeFlowDocument(template));
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Wide table version of the settlement slip; besides building rows it adds up an estimated
        /// height for each row so DoPrintWide can size the paper to the content.
        /// </summary>
        private static void PrintGhHsWide(GhHs ghHs, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(ghHs);
                // The void flag here only affects the printed time from MakePrintTime and the void
                // remark in the description row.
                bool isHasZf = ghHs.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateGhHsZf;
                string template = GhPrintTemplate.GhHsTemplateWide;
                bool isHasTransport = false;
                // A non-blank car number inserts the transport template and then replaces
                // #{MarginTop}; that replacement is made only in this branch, after the insertion.
                if (!string.IsNullOrWhiteSpace(ghHs.CarNo))
                {
                    isHasTransport = true;
                    template = template.Replace("#{TransportInfo}", GhPrintTemplate.GhHsTransportTemplateWide);
                    template = template.Replace("#{MarginTop}", "0 70 0 0");
                }
                else
                {
                    template = template.Replace("#{TransportInfo}", "");
                }

                // MakeTenantName adds a slip-kind suffix chosen by the print state after the
                // escaped shop name.
                template = template.Replace("#{TenantName}", MakeTenantName(ghHs.PrintState.GetValueOrDefault()));
                template = template.Replace("#{VipInfo}", EscapeXml(ghHs.VipName))
                    .Replace("#{BatchCode}", EscapeXml(ghHs.BatchCode))
                    .Replace("#{CreatedTime}", ghHs.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", EscapeXml(ghHs.EmployeeName))
                    .Replace("#{OrderCode}", EscapeXml(ghHs.HsCode))
                    .Replace("#{PrintTime}", MakePrintTime(isDirectly, ghHs.CreatedTime.GetValueOrDefault(), isHasZf, ghHs.RejectedTime.GetValueOrDefault()));

                string productListRow = "";
                // Running height of the variable rows; each added table row adds
                // GhPrintTemplate.TableRowHeight and the fixed parts are added when DoPrintWide is
                // called.
                double height = 0;
                string carNoInfoRow = "";
                if (!string.IsNullOrEmpty(ghHs.CarNo))
                {
                    // The car row has two unbordered cells, car number and driver phone, and
                    // counts as one row of height.
                    carNoInfoRow += "<TableRow>\n" +
                                    "                                <TableCell>\n" +
                                    "                                    <Paragraph>车号:" + EscapeXml(ghHs.CarNo) + "</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell>\n" +
                                    "                                    <Paragraph>手机:" + EscapeXml(ghHs.CarPhone) + "</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                            </TableRow>\n";
                    height += GhPrintTemplate.TableRowHeight;
                }
                template = template.Replace("#{CarNoInfoRow}", carNoInfoRow);

                // One bordered row per product with name, weight in the tenant's unit, unit price
                // and money.
                foreach (GhHsProduct product in ghHs.ProductList)
                {
                    string price = MathCalculateUtil.ConvertToPriceString(product.Price);
                    productListRow += "<TableRow>\n" +
                                      "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Center'>" + EscapeXml(product.ProductName) + "</Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Right'>" + product.WeightByWeightUnit + "</Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Right'>" + price + "</Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Right'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(product.Money, 2) + "</Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                            </TableRow>\n";
                    height += GhPrintTemplate.TableRowHeight;
                }

                // The goods subtotal spans the three value columns and uses two non-breaking space
                // entities to separate quantity and money inside one cell.
                productListRow += "<TableRow>\n" +
                                  "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                  "                                    <Paragraph TextAlignment='Center'>小计</Paragraph>\n" +
                                  "                                </TableCell>\n" +
                                  "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3' >\n" +
                                  "                                    <Paragraph TextAlignment='Right'>数量:" + ghHs.GhWeightByWeightUnit +
                                  "&#xa0;&#xa0;货款:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.GhMoney.GetValueOrDefault(), 2) + "</Paragraph>\n" +
                                  "                                </TableCell>\n" +
                                  "                            </TableRow>\n";
                height += GhPrintTemplate.TableRowHeight;

                // Formatted once because it is used in the HsMode 1 row and in the agency fee
                // subtotal.
                string dsMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.DsMoney.GetValueOrDefault(), 2);
                // HsMode 1 adds one fee row with the total; other modes add one fee row per
                // product with its own DsMoney, leaving the weight and price cells empty.
                if (ghHs.HsMode.GetValueOrDefault() == 1)
                {
                    productListRow += "<TableRow>\n" +
                                      "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Center'>代办费</Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Right'>" + dsMoney + "</Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                            </TableRow>\n";
                    height += GhPrintTemplate.TableRowHeight;
                }
                else
                {
                    foreach (GhHsProduct product in ghHs.ProductList)
                    {
                        productListRow += "<TableRow>\n" +
                                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                          "                                    <Paragraph TextAlignment='Center'>" + EscapeXml(product.ProductName) + "</Paragraph>\n" +
                                          "                                </TableCell>\n" +
                                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                          "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                                          "                                </TableCell>\n" +
                                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                          "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                                          "                                </TableCell>\n" +
                                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                          "                                    <Paragraph TextAlignment='Right'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(product.DsMoney, 2) + "</Paragraph>\n" +
                                          "                                </TableCell>\n" +
                                          "                            </TableRow>\n";
                        height += GhPrintTemplate.TableRowHeight;
                    }
                }

                // The agency fee subtotal row is added in both modes, so the fee section has at
                // least two rows.
                productListRow += "<TableRow>\n" +
                                  "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                  "                                    <Paragraph TextAlignment='Center'>小计</Paragraph>\n" +
                                  "                                </TableCell>\n" +
                                  "                                <TableCell ColumnSpan='3' Style='{StaticResource BorderedCell}'>\n" +
                                  "                                    <Paragraph TextAlignment='Right'>代办费:" + dsMoney + "</Paragraph>\n" +
                                  "                                </TableCell>\n" +
                                  "                            </TableRow>\n";
                height += GhPrintTemplate.TableRowHeight;

                // Expense rows and their subtotal appear only when SzList has entries; unlike the
                // narrow slip no zero expense total is printed otherwise.
                if (ghHs.SzList != null && ghHs.SzList.Count > 0)
                {
                    foreach (GhHsSz sz in ghHs.SzList)
                    {
                        productListRow += "<TableRow>\n" +
                                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                          "                                    <Paragraph TextAlignment='Center'>" + EscapeXml(sz.SzTypeName) + "</Paragraph>\n" +
                                          "                                </TableCell>\n" +
                                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                          "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                                          "                                </TableCell>\n" +
                                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                          "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                                          "                                </TableCell>\n" +
                                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                          "                                    <Paragraph TextAlignment='Right'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sz.Money, 2) + "</Paragraph>\n" +
                                          "                                </TableCell>\n" +
                                          "                            </TableRow>\n";
                        height += GhPrintTemplate.TableRowHeight;
                    }

                    productListRow += "<TableRow>\n" +
                                      "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Center'>小计</Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                                <TableCell ColumnSpan='3' Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Right'>费用支出:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.SzMoney.GetValueOrDefault(), 2) + "</Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                            </TableRow>\n";
                    height += GhPrintTemplate.TableRowHeight;
                }

                // The final total row shows HsMoney as stored and counts as one more row of
                // height.
                productListRow += "<TableRow>\n" +
                                  "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                  "                                    <Paragraph TextAlignment='Center'>合计</Paragraph>\n" +
                                  "                                </TableCell>\n" +
                                  "                                <TableCell ColumnSpan='3' Style='{StaticResource BorderedCell}'>\n" +
                                  "                                    <Paragraph TextAlignment='Right'>核算货款:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(ghHs.HsMoney.GetValueOrDefault(), 2) + "</Paragraph>\n" +
                                  "                                </TableCell>\n" +
                                  "                            </TableRow>\n";
                height += GhPrintTemplate.TableRowHeight;

                // With transport data the template's own placeholders are filled and a fixed 266.6
                // is added for that block; without it a single remark row spanning all four
                // columns is added instead.
                if (isHasTransport)
                {
                    template = template.Replace("#{CarNo}", EscapeXml(ghHs.CarNo))
                        .Replace("#{CarPhone}", EscapeXml(ghHs.CarPhone))
                        .Replace("#{TransportUnitFee}", ghHs.TransportUnitFeeAsString)
                        .Replace("#{AttachmentUrl}", ghHs.AttachmentUrls != null && ghHs.AttachmentUrls.Count > 0 ? "查看附件" : "")
                        .Replace("#{Receiver}", EscapeXml(ghHs.Receiver))
                        .Replace("#{ReceiverPhone}", EscapeXml(ghHs.ReceiverPhone))
                        .Replace("#{Description}", EscapeXml(ghHs.Description));
                    height += 266.6;
                }
                else
                {
                    // The remark label is printed even when Description is empty; in the void case
                    // the void details follow on the same line after a space.
                    string description = "备注:" + EscapeXml(ghHs.Description);
                    if (isHasZf)
                    {
                        description += " 作废:(" + EscapeXml(TenantInfoCache.Employee.EmployeeName) + "&#xa0;&#xa0;" + ghHs.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeXml(ghHs.RejectedDesc);
                    }
                    productListRow += "<TableRow>\n" +
                                      "                                <TableCell ColumnSpan='4' Style='{StaticResource BorderedCell}'>\n" +
                                      "                                    <Paragraph TextAlignment='Left'>" + description + "</Paragraph>\n" +
                                      "                                </TableCell>\n" +
                                      "                            </TableRow>\n";
                    height += GhPrintTemplate.TableRowHeight;
                }

                template = template.Replace("#{ProductListRow}", productListRow);
                // Fills the tenant footer for the wide layout, passing 743 as the width argument.
                template = GhPrintTemplate.MakeTenantInfo(template, 743);

                // Example: two products, no car number, HsMode 1 and no expenses give 2 product
                // rows, goods subtotal, fee row, fee subtotal, total and remark, so 7 ×
                // TableRowHeight + HsBaseHeight + 2 is passed with a top margin of 30.
                DoPrintWide(printDialog, template, height + GhPrintTemplate.HsBaseHeight + 2, 30);
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Prints an expense order: header with time, code, employee, customer and optional batch,
        /// then the expense type and amount, then an optional remark or void paragraph.
        /// </summary>
        public static void PrintSz(SzOrder szOrder, bool isDirectly)
        {
            if (szOrder == null || IsZf(szOrder.PrintState.GetValueOrDefault()))
            {
                return;
            }
            Task.Run(delegate
         {
             if (PrintConfig.Get("print_ticket_mode") == "w")
             {
                 PrintSzWide(szOrder, isDirectly);
                 return;
             }

             PrintDialog printDialog = CheckPrinter();
             if (printDialog == null)
             {
                 return;
             }

             try
             {
                 // Stored before building so RepeatPrint can retry this order even if a later step
                 // fails.
                 SaveLastPrint(szOrder);
                 string template = PrintTemplate.JsTemplate;

                 string titleInfo = "时间:" + szOrder.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                                    "<LineBreak/>单号:" + EscapeXml(szOrder.SzCode) +
                                    "<LineBreak/>职员:" + EscapeXml(szOrder.EmployeeName) +
                                    "<LineBreak/>客户:" + EscapeXml(szOrder.VipName);
                 // The batch line is added only when a batch code has visible text.
                 if (!string.IsNullOrWhiteSpace(szOrder.BatchCode))
                 {
                     titleInfo += "<LineBreak/>批次:" + EscapeXml(szOrder.BatchCode);
                 }
                 // The narrow slip uses the plain shop name in the title font without the
                 // slip-kind suffix used by the wide layouts.
                 template = template.Replace("#{TenantName}", MakeTenantNameLarge()).Replace("#{TitleInfo}", titleInfo);

                 // The expense type name serves as the label of the amount, printed in the large
                 // font, followed by the payment method.
                 string orderInfoRow = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>" +
                     EscapeXml(szOrder.SzTypeName) + ":<Run FontSize='#{FontSizeLarge}'>" + szOrder.PayMoneyAsString + "</Run> " +
                     "<LineBreak/>支付:" + EscapeXml(szOrder.ZFFS) +
                     "</Paragraph>";

                 template = template.Replace("#{JsInfo}", orderInfoRow);

                 bool isHasZf = szOrder.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateSzZf;

                 StringBuilder sb = new StringBuilder("");
                 // The remark paragraph exists only when there is a remark or a void; an empty
                 // string replaces #{VipInfoRow} otherwise.
                 if (!string.IsNullOrWhiteSpace(szOrder.Description) || isHasZf)
                 {
                     sb.Append("<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>");
                     if (!string.IsNullOrWhiteSpace(szOrder.Description))
                     {
                         sb.Append("备注:").Append(EscapeXml(szOrder.Description));
                     }
                     if (isHasZf)
                     {
                         // The line break is inserted only when a remark precedes the void line,
                         // so a void-only paragraph does not start with a blank line.
                         if (!string.IsNullOrWhiteSpace(szOrder.Description))
                         {
                             sb.Append("<LineBreak />");
                         }
                         sb.Append("作废:(").Append(EscapeXml(TenantInfoCache.Employee.EmployeeName)).Append(" ").Append(szOrder.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm")).Append(")").Append(EscapeXml(szOrder.RejectedDesc));
                     }
                     sb.Append("</Paragraph>");
                 }
                 // PrintTemplate.JsTemplate is shared with customer payment slips; this slip puts
                 // its remark block where that template has its customer row.
                 template = template.Replace("#{VipInfoRow}", sb.ToString());
                 template = PrintTemplate.MakeTenantInfo(template);

                 DoPrint(printDialog, PrintTemplate.MakeFlowDocument(template));
             }
             catch (Exception ex)
             {
                 App.log.Error(ex.Message);
                 App.log.Error(ex.StackTrace);
             }
         });
        }

        /// <summary>
        /// Wide expense order: the PrintTemplate helpers fill the title, the content rows and the
        /// tenant footer in turn on the same string.
        /// </summary>
        private static void PrintSzWide(SzOrder szOrder, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(szOrder);
                string template = PrintTemplate.SzTemplateWide;
                template = template.Replace("#{TenantName}", MakeTenantName(szOrder.PrintState.GetValueOrDefault()));
                template = PrintTemplate.MakeSzTitle(template, szOrder, isDirectly);
                template = PrintTemplate.MakeSzOrderContentWide(template, szOrder);
                template = PrintTemplate.MakeTenantInfo(template, 743);

                // A docHeight of -1 makes DoPrintWide use its default height of 341 before adding
                // paper-size rules; the top margin is 50.
                DoPrintWide(printDialog, template, -1, 50);
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Prints a customer payment slip. States 12/13 are settlements showing any discount, 14/15
        /// are prepayments, and 16 is a refund shown as an absolute amount. accountBalance above zero is shown
        /// as prepaid balance; otherwise its absolute value is shown as amount owed.
        /// </summary>
        public static void PrintVipJs(VipPay vipPay, double accountBalance, bool isDirectly)
        {
            if (vipPay == null || IsZf(vipPay.PrintState.GetValueOrDefault()))
            {
                return;
            }
            Task.Run(delegate
           {
               if (PrintConfig.Get("print_ticket_mode") == "w")
               {
                   PrintVipJsWide(vipPay, isDirectly);
                   return;
               }

               PrintDialog printDialog = CheckPrinter();
               if (printDialog == null)
               {
                   return;
               }

               try
               {
                   // Stored before building so the slip can be reprinted even after a failure;
                   // RepeatPrint will then look up the customer balance again.
                   SaveLastPrint(vipPay);
                   string template = PrintTemplate.JsTemplate;
                   {
                       string titleInfo = "时间:" + vipPay.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                                          "<LineBreak/>单号:" + EscapeXml(vipPay.PayCode) +
                                          "<LineBreak/>职员:" + EscapeXml(vipPay.EmployeeName);
                       template = template.Replace("#{TenantName}", MakeTenantNameLarge()).Replace("#{TitleInfo}", titleInfo);

                       string orderInfoRow = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                       // Settlement states show the amount, the discount only when it is above
                       // zero, and the payment method.
                       if (vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateJs || vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateJsZf)
                       {
                           orderInfoRow += "金额:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayMoney.GetValueOrDefault(), 2) + "</Run>";
                           if (vipPay.PayDiscountMoney.GetValueOrDefault() > 0)
                           {
                               orderInfoRow += "<LineBreak/>抹零:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayDiscountMoney.GetValueOrDefault(), 2) + "</Run>";
                           }
                           orderInfoRow += "<LineBreak/>支付方式:" + EscapeXml(vipPay.ZFFS);
                       }
                       else if (vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateYf || vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateYfZf)
                       {
                           orderInfoRow += "金额:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayMoney.GetValueOrDefault(), 2) + "</Run>";
                           orderInfoRow += "<LineBreak/>支付方式:" + EscapeXml(vipPay.ZFFS);
                       }
                       else if (vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateTk)
                       {
                           orderInfoRow += "金额:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(vipPay.PayMoney.GetValueOrDefault()), 2) + "</Run>";
                           orderInfoRow += "<LineBreak/>退款方式:" + EscapeXml(vipPay.ZFFS);
                       }
                       // For a state outside these three groups the paragraph is closed with only
                       // its border and no text.
                       orderInfoRow += "</Paragraph>";

                       template = template.Replace("#{JsInfo}", orderInfoRow);

                       string vipInfoRow = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                       // A balance of exactly zero takes the second label, so it prints as 0.00
                       // owed; the sign is dropped with Math.Abs in both cases, for example -80
                       // prints "80.00" under the owed label.
                       vipInfoRow += "客户:" + EscapeXml(vipPay.VipName) + "&#xa0;&#xa0;" + (accountBalance > 0 ? "预付余额:" : "应收欠款:") + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(accountBalance), 2);
                       vipInfoRow += "</Paragraph>";
                       bool isHasZf = vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateJsZf || vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateYfZf;
                       // When the recorded time differs from the creation time, the creation date
                       // is printed as month-day at the start of the remark paragraph; two null
                       // values compare as equal and print nothing.
                       bool isHasDate = vipPay.RecordedTime != vipPay.CreatedTime;
                       // The remark paragraph is created only when at least one of the date,
                       // remark or void parts will be written into it.
                       if (!string.IsNullOrWhiteSpace(vipPay.Description) || isHasZf || isHasDate)
                       {
                           vipInfoRow += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                           if (isHasDate)
                           {
                               vipInfoRow += "结:" + vipPay.CreatedTime.GetValueOrDefault().ToString("MM-dd");
                           }
                           if (!string.IsNullOrWhiteSpace(vipPay.Description))
                           {
                               if (isHasDate)
                               {
                                   vipInfoRow += "<LineBreak />";
                               }
                               vipInfoRow += "备注:" + EscapeXml(vipPay.Description);
                           }
                           if (isHasZf)
                           {
                               // Line breaks are added only between parts that are present, so the
                               // paragraph never starts with an empty line.
                               if (!string.IsNullOrWhiteSpace(vipPay.Description) || isHasDate)
                               {
                                   vipInfoRow += "<LineBreak />";
                               }
                               vipInfoRow += "作废:(" + EscapeXml(TenantInfoCache.Employee.EmployeeName) + "&#xa0;&#xa0;" + vipPay.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeXml(vipPay.RejectedDesc);
                           }
                           vipInfoRow += "</Paragraph>";
                       }

                       template = template.Replace("#{VipInfoRow}", vipInfoRow);
                   }
                   template = PrintTemplate.MakeTenantInfo(template);

                   DoPrint(printDialog, PrintTemplate.MakeFlowDocument(template));
               }
               catch (Exception ex)
               {
                   App.log.Error(ex.Message);
                   App.log.Error(ex.StackTrace);
               }
           });
        }

        /// <summary>
        /// Wide customer payment slip; it has no balance argument, so the wide layout prints no
        /// prepaid or owed balance.
        /// </summary>
        private static void PrintVipJsWide(VipPay vipPay, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(vipPay);
                bool isHasZf = vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateJsZf || vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateYfZf;
                string template = PrintTemplate.JsTemplateWide;


                // Each header placeholder receives its label together with its value, and the
                // print time comes from MakePrintTime with the void flag computed above.
                template = template.Replace("#{TenantName}", MakeTenantName(vipPay.PrintState.GetValueOrDefault()))
                    .Replace("#{VipInfo}", "客户:" + EscapeXml(vipPay.VipName))
                    .Replace("#{VipMobilePhone}", "手    机:" + EscapeXml(vipPay.VipMobilePhone))
                    .Replace("#{CreatedTime}", "录入时间:" + vipPay.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeXml(vipPay.EmployeeName))
                    .Replace("#{OrderCode}", "单据编号:" + EscapeXml(vipPay.PayCode))
                    .Replace("#{PrintTime}", "打印时间:" + MakePrintTime(isDirectly, vipPay.CreatedTime.GetValueOrDefault(), isHasZf, vipPay.RejectedTime.GetValueOrDefault()));


                if (vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateJs || vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateJsZf)
                {
                    // Both amounts are rounded to two decimals before conversion, so the
                    // upper-case form from Dx.MoneyToUpper matches the figure shown beside it.
                    string jeStr = MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayMoney.GetValueOrDefault(), 2);
                    string zkjeStr = MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayDiscountMoney.GetValueOrDefault(), 2);
                    // Three rows: amount in figures and in upper-case form, discount in both
                    // forms, and payment method spanning two columns.
                    string jsRow = "<TableRow>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>" + "￥" + jeStr + "</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>" + Dx.MoneyToUpper(jeStr) + "</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                            </TableRow>\n" +
                                   "<TableRow>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>抹零</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>" + "￥" + zkjeStr + "</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>" + Dx.MoneyToUpper(zkjeStr) + "</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                            </TableRow>\n" +
                                   "<TableRow>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>支付方式</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>" + EscapeXml(vipPay.ZFFS) + "</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                            </TableRow>\n";

                    template = template.Replace("#{JsRow}", jsRow);
                }
                else
                {
                    // Prepayment and refund states share one layout, with the refund's negative
                    // amount printed as its absolute value; for any other state #{JsRow} is left
                    // unreplaced here.
                    if (vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateYf || vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateYfZf || vipPay.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateTk)
                    {
                        string jeStr = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(vipPay.PayMoney.GetValueOrDefault()), 2);
                        string jsRow = "<TableRow>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>金额(小写)</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>" + "￥" + jeStr + "</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                            </TableRow>\n" +
                                   "<TableRow>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>金额(大写)</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>" + Dx.MoneyToUpper(jeStr) + "</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                            </TableRow>\n" +
                                   "<TableRow>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>支付方式</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                                   "                                    <Paragraph TextAlignment='Center'>" + EscapeXml(vipPay.ZFFS) + "</Paragraph>\n" +
                                   "                                </TableCell>\n" +
                                   "                            </TableRow>\n";

                        template = template.Replace("#{JsRow}", jsRow);
                    }
                }
                // The remark defaults to the escaped description; when the recorded and created
                // times differ the creation date in parentheses is put in front of it.
                string bz = EscapeXml(vipPay.Description);
                if (vipPay.RecordedTime != vipPay.CreatedTime)
                {
                    bz = "(结:" + vipPay.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")" + EscapeXml(vipPay.Description);
                }
                // The void text is built by MakeZfBz only for void states and passed separately
                // from the remark; 3 is passed as the last argument.
                template = PrintTemplate.MakeBzWide(template, bz, isHasZf ? MakeZfBz(vipPay.RejectedTime.GetValueOrDefault(), vipPay.RejectedDesc) : "", 3);
                template = PrintTemplate.MakeTenantInfo(template, 743);

                DoPrintWide(printDialog, template, -1, 50);
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Wide sample order slip: uses a fixed sample shop name, tenant address and phone and a
        /// sample car number instead of cached tenant data, and does not store the record for
        /// reprinting.
        /// </summary>
        private static void PrintKdTestWide(Gh gh)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                // Starts from the base height of the single-record wide layout; the two order rows
                // add 48.22 below.
                double height = GhPrintTemplate.GhBaseHeight;

                string template = GhPrintTemplate.GhTemplateWide;

                template = template.Replace("#{TenantName}", "示例商行(开单)");
                template = template.Replace("#{VipName}", "买方:" + EscapeXml(gh.VipName)).Replace("#{Seller}", "卖方:" + EscapeXml(gh.Seller))
                    .Replace("#{CreatedTime}", "录入时间:" + gh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeXml(gh.EmployeeCode))
                    .Replace("#{OrderTitle}", "序号:No.")
                    .Replace("#{KdPx}", gh.KdPxAsString)
                    .Replace("#{VipPx}", gh.VipPxAsString)
                    .Replace("#{PrintTime}", "打印时间:" + gh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"));

                // The gross-weight table header and column widths are used whatever the record's
                // mode is.
                string tableHeadRow = GhPrintTemplate.TableHeadWithGrossRow;
                string tableColumnsWidthRow = GhPrintTemplate.TableColumnWithGrossRow;


                string kdInfoRow = "";
                // The gross and net cells show a slash because a new order has no weighing yet;
                // tare weight and price come from the record.
                kdInfoRow += "<TableRow>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Center'>" + EscapeXml(gh.ProductName) + "</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Center'>" + gh.TareWeight.GetValueOrDefault() + "</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Center'>/</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Center'>/</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Center'>" + MathCalculateUtil.ConvertToPriceString(gh.Price.GetValueOrDefault()) +
                             "</Paragraph>\n" + "                                </TableCell>\n" + "                            </TableRow>\n";

                // The money row shows slashes in both spans since no amount exists before
                // weighing.
                kdInfoRow += "<TableRow>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                             "                                    <Paragraph TextAlignment='Center' >/</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                             "                                    <Paragraph TextAlignment='Center'>/</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                            </TableRow>\n";
                height += 48.22;

                template = template.Replace("#{TableHeadRow}", tableHeadRow);
                template = template.Replace("#{tableColumnsWidthRow}", tableColumnsWidthRow);
                template = template.Replace("#{KdInfoRow}", kdInfoRow);
                // The payment rows placeholder is emptied so it does not print as literal text.
                template = template.Replace("#{FkInfoRow}", "");

                string descriptionRow = "";
                // The remark is followed by two non-breaking spaces and the sample car number; a
                // null KdDesc leaves only the car part.
                string description = EscapeXml(gh.KdDesc) + " &#xa0;&#xa0;" + "车号:京A 12345";

                descriptionRow = "<TableRow>\n" +
                                 "                                <TableCell ColumnSpan='5' Style='{StaticResource BorderedCell}'>\n" +
                                 "                                    <Paragraph>备注:" + description + "</Paragraph>\n" +
                                 "                                </TableCell>\n" +
                                 "                            </TableRow>\n";

                template = template.Replace("#{DescriptionRow}", descriptionRow);
                template = template.Replace("#{TenantAddress}", "示例市示例区示例路1号").Replace("#{TenantPhone}", "000-0000000");

                DoPrintWide(printDialog, template, height, 30);
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Reprints the last slip stored by SaveLastPrint, choosing the public Print method by the
        /// object's runtime type and passing isDirectly false so the printed time becomes the
        /// current time.
        /// </summary>
        public static void RepeatPrint()
        {
            try
            {
                // Nothing happens when nothing has been printed yet; an object of any other type
                // is ignored as well.
                if (PrintConfig.LastPrintObject == null)
                {
                    return;
                }
                if (PrintConfig.LastPrintObject is Gh)
                {
                    PrintGh((Gh)PrintConfig.LastPrintObject, false);
                }
                else if (PrintConfig.LastPrintObject is GhHs)
                {
                    PrintGhHs((GhHs)PrintConfig.LastPrintObject, false);
                }
                else if (PrintConfig.LastPrintObject is VipPay)
                {
                    VipPay vipPay = (VipPay)PrintConfig.LastPrintObject;
                    // The balance is looked up again from VipService, so a reprint shows the
                    // customer's balance at reprint time, not the one on the first slip.
                    double accountBalance = VipService.SelectAccountBalance(vipPay.VipId);
                    PrintVipJs(vipPay, accountBalance, false);
                }
                else if (PrintConfig.LastPrintObject is SzOrder)
                {
                    PrintSz((SzOrder)PrintConfig.LastPrintObject, false);
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Prints an order, weighing or payment slip for a Gh depending on PrintState. 1/2 prints
        /// the order section (fontSizeFactor 1). 4/5 prints the weighing section (fontSizeFactor 2). 6/7
        /// prints weighing plus payment (fontSizeFactor 3). The section that matches fontSizeFactor gets the
        /// large font. Any other state prints only the header with an empty serial.
        /// </summary>
        public static void PrintGh(Gh gh, bool isDirectly)
        {
            // Prints a single purchase record; the state decides which of the order, weighing and
            // payment sections are filled, and the others are replaced with empty strings.
            if (gh == null || IsZf(gh.PrintState.GetValueOrDefault()))
            {
                return;
            }
            Task.Run(delegate
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintGhWide(gh, isDirectly);
                    return;
                }

                PrintDialog printDialog = CheckPrinter();
                if (printDialog == null)
                {
                    return;
                }
                try
                {
                    SaveLastPrint(gh);
                    // In all three matching branches the serial is KdPxAsString; only
                    // fontSizeFactor differs between them.
                    string ghPx = "";
                    int fontSizeFactor = 1;
                    if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFk || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFkZf)
                    {
                        ghPx = gh.KdPxAsString;
                        fontSizeFactor = 3;
                    }
                    else if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKd || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKdZf)
                    {
                        ghPx = gh.KdPxAsString;
                        fontSizeFactor = 1;
                    }
                    else if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCz || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCzZf)
                    {
                        ghPx = gh.KdPxAsString;
                        fontSizeFactor = 2;
                    }

                    string template = GhPrintTemplate.GhTemplate;
                    template = template.Replace("#{TenantName}", MakeTenantNameLarge())
                        .Replace("#{KdPx}", ghPx)
                        .Replace("#{VipPx}", gh.VipPxAsString)
                        .Replace("#{CreatedTime}", gh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                        .Replace("#{EmployeeInfo}", EscapeXml(gh.EmployeeCode))
                        .Replace("#{VipName}", EscapeXml(gh.VipName))
                        .Replace("#{SellerName}", EscapeXml(gh.Seller));


                    string kdRow = "";
                    // The order section is built only for the order states; for weighing and
                    // payment states kdRow stays empty unless the gross branch below adds product
                    // data to it.
                    if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKd || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKdZf)
                    {
                        // Each large-font Run is opened and closed by the same fontSizeFactor
                        // test, so the tags stay balanced; with factor 1 price, car number and
                        // tare print large.
                        kdRow += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" +
                                 "商品:" + EscapeXml(gh.ProductName) +
                                 "<LineBreak />价格:" + (fontSizeFactor == 1 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + MathCalculateUtil.ConvertToPriceString(gh.Price.GetValueOrDefault()) + (fontSizeFactor == 1 ? "</Run>" : "") +
                                 "<LineBreak />车号:" + (fontSizeFactor == 1 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + EscapeXml(gh.CarNo) + (fontSizeFactor == 1 ? "</Run>" : "") +
                                 "<LineBreak />皮重:" + (fontSizeFactor == 1 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + gh.TareWeight + (fontSizeFactor == 1 ? "</Run>" : "") + "kg" +
                                 (!string.IsNullOrWhiteSpace(gh.KdDesc) ? ("<LineBreak />备注:" + EscapeXml(gh.KdDesc)) : "");

                        // The void line here names the cached employee's code rather than the name
                        // used on settlement and payment slips.
                        if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKdZf)
                        {
                            kdRow += "<LineBreak />作废:(" + EscapeXml(TenantInfoCache.Employee.EmployeeCode) + "&#xa0;&#xa0;" + gh.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeXml(gh.RejectedDesc);
                        }
                        kdRow += "</Paragraph>";
                    }

                    string czRow = "";
                    string weightAsSj = "";
                    if (!string.IsNullOrWhiteSpace(gh.WeightAsSj))
                    {
                        weightAsSj = "/" + gh.WeightAsSj;
                    }
                    // The weighing section is built for payment states as well as weighing states,
                    // so a payment slip repeats the weighing figures above the payment lines.
                    if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFk || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFkZf ||
                        gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCz || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCzZf)
                    {
                        czRow += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                        // For gross records the product, price and car number go into kdRow as a
                        // separate paragraph without large font, and the weighing section keeps
                        // only tare, gross, net and money.
                        if (gh.IsGross)
                        {
                            kdRow += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" +
                                "商品:" + EscapeXml(gh.ProductName) +
                                "<LineBreak />价格:" + MathCalculateUtil.ConvertToPriceString(gh.Price.GetValueOrDefault()) +
                                "<LineBreak />车号:" + EscapeXml(gh.CarNo) +
                                (!string.IsNullOrWhiteSpace(gh.KdDesc) ? ("<LineBreak />备注:" + EscapeXml(gh.KdDesc)) : "") + "</Paragraph>";

                            // With fontSizeFactor 2 every weighing figure is large; with 3
                            // (payment) they print in the normal size and the payment lines are
                            // the large ones.
                            czRow += "皮重:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + gh.TareWeight + (fontSizeFactor == 2 ? "</Run>" : "") + "kg" +
                                     "<LineBreak />毛重:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + gh.GrossWeight + (fontSizeFactor == 2 ? "</Run>" : "") + "kg" +
                                     "<LineBreak />净重:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + gh.Weight + (fontSizeFactor == 2 ? "</Run>" : "") + "kg" + weightAsSj +
                                     "<LineBreak />金额:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + MathCalculateUtil.RoundAsStringWithDecimalExactly(gh.Money.GetValueOrDefault(), 2) + (fontSizeFactor == 2 ? "</Run>" : "") +
                                     (!string.IsNullOrWhiteSpace(gh.CzDesc) ? ("<LineBreak />备注:" + EscapeXml(gh.CzDesc)) : "");
                        }
                        else
                        {
                            // Non-gross records print product, quantity, price and money in the
                            // weighing section and leave kdRow alone.
                            czRow += "商品:" + EscapeXml(gh.ProductName) +
                                     "<LineBreak />数量:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + gh.Weight + (fontSizeFactor == 2 ? "</Run>" : "") + "kg" + weightAsSj +
                                     "<LineBreak />价格:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + MathCalculateUtil.ConvertToPriceString(gh.Price.GetValueOrDefault()) + (fontSizeFactor == 2 ? "</Run>" : "") +
                                     "<LineBreak />金额:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + MathCalculateUtil.RoundAsStringWithDecimalExactly(gh.Money.GetValueOrDefault(), 2) + (fontSizeFactor == 2 ? "</Run>" : "") +
                                     (!string.IsNullOrWhiteSpace(gh.CzDesc) ? ("<LineBreak />备注:" + EscapeXml(gh.CzDesc)) : "");
                        }

                        if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCzZf)
                        {
                            czRow += "<LineBreak />作废:(" + EscapeXml(TenantInfoCache.Employee.EmployeeCode) + "&#xa0;&#xa0;" + gh.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeXml(gh.RejectedDesc);
                        }
                        czRow += "</Paragraph>";
                    }

                    string fkRow = "";
                    // The payment section, with amount, method, optional remark and optional void
                    // line, appears only for the payment states.
                    if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFk || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFkZf)
                    {
                        fkRow += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                        fkRow += "付款:" + (fontSizeFactor == 3 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + MathCalculateUtil.RoundAsStringWithDecimalExactly(gh.PayMoney.GetValueOrDefault(), 2) + (fontSizeFactor == 3 ? "</Run>" : "") +
                                 "<LineBreak/>方式:" + (fontSizeFactor == 3 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + EscapeXml(gh.ZFFS) + (fontSizeFactor == 3 ? "</Run>" : "");

                        fkRow += !string.IsNullOrWhiteSpace(gh.FkDesc) ? "<LineBreak />备注:" + EscapeXml(gh.FkDesc) : "";

                        if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFkZf)
                        {
                            fkRow += "<LineBreak />作废:(" + EscapeXml(TenantInfoCache.Employee.EmployeeCode) + "&#xa0;&#xa0;" + gh.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeXml(gh.RejectedDesc);
                        }
                        fkRow += "</Paragraph>";
                    }

                    // All three placeholders are replaced, with empty strings for sections the
                    // state does not use.
                    template = template.Replace("#{KdInfo}", kdRow);
                    template = template.Replace("#{CzInfo}", czRow);
                    template = template.Replace("#{FkInfo}", fkRow);

                    // GhPrintTemplate's tenant footer helper is called without a width, unlike the
                    // wide layouts that pass 743.
                    template = GhPrintTemplate.MakeTenantInfo(template);


                    DoPrint(printDialog, GhPrintTemplate.MakeFlowDocument(template));
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Wide single-record slip laid out as a table; the column count of the chosen table
        /// decides how wide the final remark row spans.
        /// </summary>
        private static void PrintGhWide(Gh gh, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(gh);
                double height = GhPrintTemplate.GhBaseHeight;
                string template = GhPrintTemplate.GhTemplateWide;

                template = template.Replace("#{TenantName}", MakeTenantName(gh.PrintState.GetValueOrDefault()));


                // Both branches assign the same serial; any other state leaves it empty.
                string ghPx = "";
                if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFk || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFkZf)
                {
                    ghPx = gh.KdPxAsString;
                }
                else if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKd || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKdZf
                                                                || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCz || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCzZf)
                {
                    ghPx = gh.KdPxAsString;
                }

                // The void flag covers the three void states of a single record and drives both
                // the printed time and the void remark.
                bool isHasZf = gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFkZf
                               || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKdZf || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCzZf;
                template = template.Replace("#{VipName}", "买方:" + EscapeXml(gh.VipName)).Replace("#{Seller}", "卖方:" + EscapeXml(gh.Seller))
                    .Replace("#{CreatedTime}", "录入时间:" + gh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeXml(gh.EmployeeCode))
                    .Replace("#{OrderTitle}", "序号:No.")
                    .Replace("#{KdPx}", ghPx)
                    .Replace("#{VipPx}", gh.VipPxAsString)
                    .Replace("#{PrintTime}", "打印时间:" + MakePrintTime(isDirectly, gh.CreatedTime.GetValueOrDefault(), isHasZf, gh.RejectedTime.GetValueOrDefault()));

                // The car part starts with two non-breaking spaces so it can be appended straight
                // after the remark text, and is empty for a blank car number.
                string carNoRow = string.IsNullOrWhiteSpace(gh.CarNo) ? "" : " &#xa0;&#xa0;" + "车号:" + EscapeXml(gh.CarNo);

                // Stays 6 only when the state is in neither branch below; the gross table sets 5,
                // the weight table 3 and payment states 4.
                int columnNum = 6;
                string tableHeadRow = "";
                string tableColumnsWidthRow = "";
                string weight = "/";

                // A weight of zero or less prints as a slash; for example 150 with the
                // WeightUnitSj unit prints "150kg/" followed by WeightByWeightUnit.
                if (gh.Weight.GetValueOrDefault() > 0)
                {
                    weight = gh.Weight.GetValueOrDefault() + "kg";
                    if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                    {
                        weight += "/" + gh.WeightByWeightUnit;
                    }
                }

                string money = "/";
                string moneyAsText = "/";
                // Money above zero is shown with two decimals, while the upper-case text is
                // converted from the raw double's ToString, for example 250.5 gives "250.50"
                // beside the conversion of "250.5".
                if (gh.Money.GetValueOrDefault() > 0)
                {
                    money = MathCalculateUtil.RoundAsStringWithDecimalExactly(gh.Money.GetValueOrDefault(), 2);
                    moneyAsText = Dx.MoneyToUpper(gh.Money.GetValueOrDefault().ToString());
                }

                string description = "";
                string czInfoRow = "";

                // Order and weighing states share one table with two rows, a product row and a
                // money row; the layout depends on IsGross.
                if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKd || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateKdZf || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCz || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCzZf)
                {
                    if (gh.IsGross)
                    {
                        columnNum = 5;
                        tableHeadRow = GhPrintTemplate.TableHeadWithGrossRow;
                        tableColumnsWidthRow = GhPrintTemplate.TableColumnWithGrossRow;
                        string grossWeight = "/";
                        // A gross weight of zero or less prints as a slash; otherwise the nullable
                        // value is concatenated with "kg".
                        if (gh.GrossWeight.GetValueOrDefault() > 0)
                        {
                            grossWeight = gh.GrossWeight + "kg";
                        }

                        czInfoRow += "<TableRow>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" + EscapeXml(gh.ProductName) + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" + gh.TareWeight.GetValueOrDefault() + "kg</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" + grossWeight + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" + weight + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" +
                                     MathCalculateUtil.ConvertToPriceString(gh.Price.GetValueOrDefault()) + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                            </TableRow>\n";

                        // In the five-column table the money figure and its upper-case text each
                        // span two columns, so with the label the row fills all five.
                        czInfoRow += "<TableRow>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                                     "                                    <Paragraph TextAlignment='Center' >" + money + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" + moneyAsText + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                            </TableRow>\n";
                    }
                    else
                    {
                        // The three-column table has product, weight and price, and the money row
                        // uses one cell each for label, figure and text.
                        columnNum = 3;
                        tableColumnsWidthRow = GhPrintTemplate.TableColumnWithWeightRow;
                        tableHeadRow = GhPrintTemplate.TableHeadWithWeightRow;

                        czInfoRow += "<TableRow>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" + EscapeXml(gh.ProductName) + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" + weight + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" +
                                     MathCalculateUtil.ConvertToPriceString(gh.Price.GetValueOrDefault()) + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                            </TableRow>\n";

                        czInfoRow += "<TableRow>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center' >" + money + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                     "                                    <Paragraph TextAlignment='Center'>" + moneyAsText + "</Paragraph>\n" +
                                     "                                </TableCell>\n" +
                                     "                            </TableRow>\n";
                    }

                    // Order states take the order remark, weighing states replace it with the
                    // weighing remark, and the car part is appended in both cases.
                    description = EscapeXml(gh.KdDesc);

                    if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCz || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateCzZf)
                    {
                        description = EscapeXml(gh.CzDesc);
                    }

                    description += carNoRow;
                    // Adds a fixed 48.22 for the two rows of this section.
                    height += 48.22;
                }


                string fkInfoRow = "";
                // Payment states do not enter the branch above, so they print no product table,
                // their remark becomes FkDesc without the car part, and the remark row spans 4
                // columns.
                if (gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFk || gh.PrintState.GetValueOrDefault() == PrintStateConstants.PrintStateFkZf)
                {
                    columnNum = 4;
                    fkInfoRow += "<TableRow>\n" +
                                 "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                 "                                    <Paragraph TextAlignment='Center'>金额(小写)</Paragraph>\n" +
                                 "                                </TableCell>\n" +
                                 "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>\n" +
                                 "                                    <Paragraph TextAlignment='Center' >" + MathCalculateUtil.RoundAsStringWithDecimalExactly(gh.PayMoney.GetValueOrDefault(), 2) + "</Paragraph>\n" +
                                 "                                </TableCell>\n" +
                                 "                            </TableRow>\n";

                    // The upper-case amount is converted from the raw double's ToString, while the
                    // figure above is rounded to two decimals.
                    fkInfoRow += "<TableRow>\n" +
                                 "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                 "                                    <Paragraph TextAlignment='Center'>金额(大写)</Paragraph>\n" +
                                 "                                </TableCell>\n" +
                                 "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>\n" +
                                 "                                    <Paragraph TextAlignment='Center'>" + (Dx.MoneyToUpper(gh.PayMoney.GetValueOrDefault().ToString())) + "</Paragraph>\n" +
                                 "                                </TableCell>\n" +
                                 "                            </TableRow>\n";

                    fkInfoRow += "<TableRow>\n" +
                                 "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                 "                                    <Paragraph TextAlignment='Center'>支付方式</Paragraph>\n" +
                                 "                                </TableCell>\n" +
                                 "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>\n" +
                                 "                                    <Paragraph TextAlignment='Center' >" + EscapeXml(gh.ZFFS) + "</Paragraph>\n" +
                                 "                                </TableCell>\n" +
                                 "                            </TableRow>\n";
                    description = EscapeXml(gh.FkDesc);
                    height += 48.22;
                }

                // Unused placeholders receive empty strings, so for payment states the table
                // header and column width rows are empty.
                template = template.Replace("#{TableHeadRow}", tableHeadRow);
                template = template.Replace("#{tableColumnsWidthRow}", tableColumnsWidthRow);
                template = template.Replace("#{KdInfoRow}", czInfoRow);
                template = template.Replace("#{FkInfoRow}", fkInfoRow);

                // The void remark starts with two non-breaking spaces and uses the cached
                // employee's code.
                string zfbz = "";
                if (isHasZf)
                {
                    zfbz += "&#xa0;&#xa0;" + "作废:(" + EscapeXml(TenantInfoCache.Employee.EmployeeCode) + "&#xa0;&#xa0;" + gh.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeXml(gh.RejectedDesc);
                }
                // The ColumnSpan is written into the markup from columnNum, so it always matches
                // the column count chosen above.
                string descriptionRow = "                            <TableRow>\n" +
                                        "                                <TableCell ColumnSpan='" + columnNum + "' Style='{StaticResource BorderedCell}'>\n" +
                                        "                                    <Paragraph  TextAlignment='Left'>备注:" + description + zfbz + "</Paragraph>\n" +
                                        "                                </TableCell>\n" +
                                        "                            </TableRow>\n";

                template = template.Replace("#{DescriptionRow}", descriptionRow);

                template = GhPrintTemplate.MakeTenantInfo(template, 743);

                // Uses the default top margin of 30; the height includes GhBaseHeight plus 48.22
                // for each section that was built.
                DoPrintWide(printDialog, template, height);
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Only the latest object is kept; each successful call to a non-test Print path replaces
        /// the previous one.
        /// </summary>
        private static void SaveLastPrint(object o)
        {
            PrintConfig.LastPrintObject = o;
        }

        /// <summary>
        /// Null and empty strings are returned unchanged, so null values concatenate as nothing;
        /// other text has &lt;, &gt;, &amp;, quote and apostrophe replaced by XML entities by
        /// SecurityElement.Escape.
        /// </summary>
        private static string EscapeXml(string text)
        {
            return string.IsNullOrEmpty(text) ? text : SecurityElement.Escape(text);
        }

        /// <summary>
        /// Returns a PrintDialog aimed at the configured printer's queue, or null with a log entry
        /// when the name is blank or no installed printer matches; callers then end silently.
        /// </summary>
        private static PrintDialog CheckPrinter()
        {
            string printerName = PrintConfig.Get("printer_name");
            if (string.IsNullOrWhiteSpace(printerName))
            {
                App.log.Error("未设置打印机！");
                return null;
            }

            PrintDialog printDialog = new PrintDialog();
            PrintQueue queue = SelectedPrintServer(printerName);
            if (queue == null)
            {
                App.log.Error("没有找到打印机！");

                return null;
            }
            printDialog.PrintQueue = queue;
            return printDialog;
        }

        /// <summary>  
        /// 解决查找需要在服务器或共享打印机的名称问题  
        /// </summary>  
        /// <param name="printerName">打印机名称</param>  
        private static PrintQueue SelectedPrintServer(string printerName)
        {
            // Matching is by substring against installed printer names, so a configured name can
            // match a longer server or shared printer name; when several match, the last one in
            // the installed list wins.
            try
            {
                System.Drawing.Printing.PrinterSettings.StringCollection settings = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
                PrintServer server = null;
                string name = printerName;
                foreach (string p in settings)
                {
                    // Example: with "Front" configured and "Front Desk" and "Front Desk 2"
                    // installed, name ends as "Front Desk 2"; the server object is created only on
                    // the first match.
                    if (p.Contains(printerName))
                    {
                        name = p;
                        server = server ?? new PrintServer();
                    }
                }
                // No installed name contains the configured text, so null is returned without
                // creating a print server.
                if (server == null)
                {
                    return null;
                }

                // The queue is taken from the local print server by the full matched name. It opens
                // its own printer handle, so the server is released once it has handed the queue over.
                using (server)
                {
                    PrintQueue queue = server.GetPrintQueue(name);
                    return queue;
                }
            }
            catch (Exception ex)
            {
                // Any failure while listing printers or opening the queue is logged and reported
                // as null, which CheckPrinter treats like a missing printer.
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// True for the seven void constants; the refund state has no void counterpart in this
        /// list.
        /// </summary>
        private static bool IsZf(int state)
        {
            return (state == PrintStateConstants.PrintStateKdZf || state == PrintStateConstants.PrintStateCzZf || state == PrintStateConstants.PrintStateFkZf || state == PrintStateConstants.PrintStateGhHsZf || state == PrintStateConstants.PrintStateSzZf || state == PrintStateConstants.PrintStateJsZf || state == PrintStateConstants.PrintStateYfZf);
        }

        /// <summary>
        /// Wraps the shop name in a Run whose title-size placeholder is filled later; it calls
        /// MakeTenantName with the default state 0, which adds a suffix only if one of the state
        /// constants equals 0.
        /// </summary>
        private static string MakeTenantNameLarge()
        {
            return "<Run FontSize='#{FontSizeTitle}'>" + MakeTenantName() + "</Run>";
        }

        /// <summary>
        /// Chooses a suffix for the slip kind from the print state, where both void and non-void
        /// forms and PrintStateQp map to a suffix, and appends it after the escaped shop name or a
        /// fixed text when the name is blank.
        /// </summary>
        private static string MakeTenantName(int printState = 0)
        {
            string cgTitle = "";
            if (printState == PrintStateConstants.PrintStateKd || printState == PrintStateConstants.PrintStateKdZf)
            {
                cgTitle = "(开单)";
            }
            else if (printState == PrintStateConstants.PrintStateQp || printState == PrintStateConstants.PrintStateCz || printState == PrintStateConstants.PrintStateCzZf)
            {
                cgTitle = "(称重单)";
            }
            else if (printState == PrintStateConstants.PrintStateFk || printState == PrintStateConstants.PrintStateFkZf)
            {
                cgTitle = "(付款单)";
            }
            else if (printState == PrintStateConstants.PrintStateGhHs || printState == PrintStateConstants.PrintStateGhHsZf)
            {
                cgTitle = "(核算单)";
            }
            else if (printState == PrintStateConstants.PrintStateSz || printState == PrintStateConstants.PrintStateSzZf)
            {
                cgTitle = "(支出单)";
            }
            else if (printState == PrintStateConstants.PrintStateJs || printState == PrintStateConstants.PrintStateJsZf)
            {
                cgTitle = "(结算单)";
            }
            else if (printState == PrintStateConstants.PrintStateYf || printState == PrintStateConstants.PrintStateYfZf)
            {
                cgTitle = "(预付单)";
            }
            else if (printState == PrintStateConstants.PrintStateTk)
            {
                cgTitle = "(退款单)";
            }


            string tenantName = TenantInfoCache.TenantInfo.TenantName;
            return (string.IsNullOrWhiteSpace(tenantName) ? "未设置店铺名称" : EscapeXml(tenantName)) + cgTitle;
        }

        /// <summary>
        /// Builds the void note used by the wide remark rows: cached employee name, two
        /// non-breaking spaces and the void time in month-day hour:minute inside parentheses, then
        /// the escaped reason.
        /// </summary>
        public static string MakeZfBz(DateTime rejectedTime, string desc)
        {
            return "(" + EscapeXml(TenantInfoCache.Employee.EmployeeName) + "&#xa0;&#xa0;" + rejectedTime.ToString("MM-dd HH:mm")
                   + ")" + EscapeXml(desc);
        }

        /// <summary>
        /// Example: a direct print of a voided record shows the void time, a direct print otherwise
        /// shows the recorded time, and any reprint shows TimeInterval's current time; all use the
        /// full date and seconds.
        /// </summary>
        public static string MakePrintTime(bool isDirectly, DateTime recordedTime, bool isZf, DateTime rejectedTime)
        {
            if (isDirectly)
            {
                if (isZf)
                {
                    return rejectedTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                return recordedTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
        }


        /// <summary>
        /// Queries the WMI Win32_Printer class and decides by the first printer whose name contains
        /// the given text: false when its WorkOffline value reads "true", true otherwise, and false
        /// when no printer matches or the name is blank.
        /// </summary>
        private static bool IsPrinterOnline(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return false;
            }

            ManagementScope scope = new ManagementScope(@"\root\cimv2");
            scope.Connect();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            using (ManagementObjectCollection printers = searcher.Get())
            {
                string name = "";
                foreach (ManagementObject printer in printers)
                {
                    name = printer["Name"].ToString();
                    if (name.Contains(printerName))
                    {
                        if ("true".Equals(printer["WorkOffline"].ToString().ToLower()))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the XAML, sizes the page by the "print_wide_size" setting and prints up to three
        /// copies; docHeight of zero or less means the size is not known and a default is used.
        /// </summary>
        private static void DoPrintWide(PrintDialog printDialog, string template, double docHeight, double topMargin = 30)
        {
            XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(template));
            var flowDoc = System.Windows.Markup.XamlReader.Load(xmlTextReader) as FlowDocument;
            // Any value other than "11" gets a custom paper height computed below; "11" keeps the
            // printer's own page and lets the document paginate across pages.
            var wideSize = PrintConfig.Get("print_wide_size");
            double printableAreaHeight = printDialog.PrintableAreaHeight;
            var paginator = ((IDocumentPaginatorSource)flowDoc).DocumentPaginator;
            if (wideSize != "11")
            {
                // Example: docHeight 500 with top margin 30 gives 540; a docHeight of -1 gives
                // 341.
                double height = docHeight <= 0 ? 341 : docHeight + topMargin + 10;
                if (string.IsNullOrWhiteSpace(wideSize))
                {
                    // An unset size is treated as "15".
                    wideSize = "15";
                }
                if (wideSize == "16")
                {
                    // For "16" the page grows with the content: example 540 plus 10 gives a
                    // 550-unit page, while 341 plus 10 gives 351, which is raised to the 351.999
                    // minimum.
                    printableAreaHeight = height += 10;
                    if (height < 351.999)
                    {
                        printableAreaHeight = height = 351.999;
                    }
                }
                else
                {
                    if (wideSize == "15")
                    {
                        printableAreaHeight = 351.999;
                    }
                    else if (wideSize == "14")
                    {
                        printableAreaHeight = 529.066;
                    }
                    else if (wideSize == "13")
                    {
                        printableAreaHeight = 1058.132;
                    }

                    // Rounds up to the next whole multiple of the sheet height. Example: height
                    // 400 with printableAreaHeight 351.999 gives (1+1)×351.999 = 703.998. A height that is already
                    // an exact multiple still gains one extra sheet. For any size not listed here,
                    // printableAreaHeight stays at the printer's printable height.
                    height = (Math.Floor(height / printableAreaHeight) + 1) * printableAreaHeight;
                }
                // The paper keeps the printable width and takes the computed height.
                printDialog.PrintTicket.PageMediaSize = new PageMediaSize(printDialog.PrintableAreaWidth, height);
            }
            else
            {
                // Fixed page width with a height 40 below the printable height; ComputePageCount
                // then paginates with these settings before printing.
                flowDoc.PageWidth = 793;
                flowDoc.PageHeight = printDialog.PrintableAreaHeight - 40;
                paginator.ComputePageCount();
            }

            // Borderless output with 20 units of left padding and the caller's top margin applies
            // to every size setting.
            printDialog.PrintTicket.PageBorderless = PageBorderless.Borderless;
            flowDoc.PagePadding = new Thickness(20, topMargin, 0, 0);

            try
            {
                // Queues that are not direct print straight away; a direct queue prints only when
                // IsPrinterOnline finds the printer and it is not marked offline.
                if (!printDialog.PrintQueue.IsDirect || (printDialog.PrintQueue.IsDirect && IsPrinterOnline(printDialog.PrintQueue.Name)))
                {
                    // The copy count is clamped to 1 through 3; an unset value converts to 0 and
                    // becomes 1, while a non-numeric value throws, is logged, and nothing prints.
                    int printTimes = Convert.ToInt32(PrintConfig.Get("print_times"));
                    if (printTimes > 3) printTimes = 3;
                    if (printTimes < 1) printTimes = 1;
                    for (int i = 0; i < printTimes; i++)
                    {
                        // Each copy is sent as its own job from the same paginator with an empty
                        // job description.
                        printDialog.PrintDocument(paginator, "");
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error("PrintUtils->DoPrintWide");
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Narrow receipt printing: centres the content by setting the left padding to half the
        /// printable width beyond a width chosen by "print_size", then prints the copies on one
        /// tall page.
        /// </summary>
        private static void DoPrint(PrintDialog printDialog, string template)
        {
            XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(template));
            FlowDocument flowDoc = System.Windows.Markup.XamlReader.Load(xmlTextReader) as FlowDocument;
            var paginator = ((IDocumentPaginatorSource)flowDoc).DocumentPaginator;
            double w = printDialog.PrintableAreaWidth;
            string printSize = PrintConfig.Get("print_size");
            // Example: printable width 280 with size "2" gives (280 - 240) / 2 = 20 units of left
            // padding; a narrower printer is clamped so the padding becomes 0 rather than
            // negative.
            if (printSize == "1")
            {
                if (w < 183) w = 183;
                flowDoc.PagePadding = new Thickness((w - 183) / 2, 0, 0, 0);
            }
            else if (printSize == "2")
            {
                if (w < 240) w = 240;
                flowDoc.PagePadding = new Thickness((w - 240) / 2, 0, 0, 0);
            }
            else
            {
                // Any size other than "1" or "2", including an unset one, uses 272.
                if (w < 272) w = 272;
                flowDoc.PagePadding = new Thickness((w - 272) / 2, 0, 0, 0);
            }
            // A very tall page keeps a long receipt as a single page instead of splitting it.
            flowDoc.PageHeight = 10000;

            try
            {
                // Same online rule and 1 to 3 copy clamp as the wide path, with errors logged
                // instead of raised.
                if (!printDialog.PrintQueue.IsDirect || (printDialog.PrintQueue.IsDirect && IsPrinterOnline(printDialog.PrintQueue.Name)))
                {
                    int printTimes = Convert.ToInt32(PrintConfig.Get("print_times"));
                    if (printTimes > 3) printTimes = 3;
                    if (printTimes < 1) printTimes = 1;
                    for (int i = 0; i < printTimes; i++)
                    {
                        printDialog.PrintDocument(paginator, "");
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error("PrintUtils->DoPrintWide");
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }
    }
}
