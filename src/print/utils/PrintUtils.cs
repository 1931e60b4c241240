/*
 * Builds printable receipts as XAML flow-document markup from business records and sends them to
 * the configured printer. Most public Print methods first skip null records and zf states through
 * IsZf, then do the rest on a thread pool task. On that task, CheckPrinter resolves the PrintQueue
 * named by the printer_name setting, and SaveLastPrint stores the record so RepeatPrint can print
 * it again. The method then fills a PrintTemplate string by replacing #{...} placeholders with
 * escaped values, and DoPrint or DoPrintWide parses that markup and prints it. The
 * print_ticket_mode setting picks the layout: "w" routes to the *Wide methods, which build
 * bordered tables and track a page height, and anything else builds stacked paragraphs for a
 * narrow roll. Failures while building or printing are caught and written to App.log rather than
 * rethrown.
 */
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.print.model;
using RenlaDex.sh.hs.model;
using RenlaDex.sh.model;
using RenlaDex.sz.model;
using RenlaDex.tenant.model;
using RenlaDex.vip.model;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Management;
using System.Printing;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;

namespace RenlaDex.print.utils
{
    /// <summary>
    /// The class is static and has no mutable fields of its own. The one piece of state its methods
    /// share is PrintConfig.LastPrintObject, which every print path except the two CjTest ones
    /// writes through SaveLastPrint. Those writes happen on thread pool tasks started by the public
    /// Print methods. When two prints overlap, the one that reaches SaveLastPrint later decides
    /// what RepeatPrint prints next.
    /// </summary>
    public static class PrintUtils
    {
        private const string ForwardSlash = "/";

        /// <summary>
        /// A static constructor runs once, before the first access to any member of this class, so
        /// FontsClearup.FixRegistryFonts has already been called before any template is parsed or
        /// printed. If that call threw, the exception would surface as a
        /// TypeInitializationException on every later use of PrintUtils.
        /// </summary>
        static PrintUtils()
        {
            common.FontsClearup.FixRegistryFonts();
        }

        /// <summary>
        /// 是否可以打印
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static bool CanPrint(Window window)
        {
            // Checks only that a printer name is configured. It does not look the printer up or
            // test whether it is online; CheckPrinter and the print methods do that later. A blank
            // name shows a modal info box owned by window, which blocks until it is closed, and
            // returns false so the caller can stop before starting a print task.
            if (string.IsNullOrWhiteSpace(PrintConfig.Get("printer_name")))
            {
                new confirm.window.MessageWindow("请先在设置中选择打印机！", false, false, window, confirm.window.MessageType.Info).ShowDialog();
                return false;
            }
            else
            {
                return true;
            }
        }
        // 找到选定的打印服务器
        private static PrintQueue SelectedPrintServer(string printerName)
        {
            try
            {
                // InstalledPrinters lists the names of the printers installed on this machine.
                // myDefaultPrinter starts as the configured name, but it is only used after a
                // match has replaced it, because with no match the server stays null and the
                // method returns early.
                System.Drawing.Printing.PrinterSettings.StringCollection standardPrinterCol = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
                PrintServer myPrintServer = null;
                string myDefaultPrinter = printerName;
                // Matching uses a substring test, not equality: the configured name only has to
                // appear inside an installed name. Each match overwrites myDefaultPrinter, so the
                // last match in list order wins. For example, with installed names Front-1 and
                // Front-2 and a configured Front, the queue for Front-2 is opened. Only one
                // PrintServer is created, however many names match.
                foreach (string str in standardPrinterCol)
                {
                    if (str.Contains(printerName))
                    {
                        myDefaultPrinter = str;
                        myPrintServer = myPrintServer ?? new PrintServer();
                    }
                }
                // No installed name contains printerName, so there is no queue to open.
                // CheckPrinter turns this null into its 没有找到打印机 log line and stops the print.
                if (myPrintServer == null)
                {
                    return null;
                }
                // The queue opens its own printer handle, so the server is released once it has
                // handed the queue over.
                using (myPrintServer)
                {
                    PrintQueue myPrintQueue = myPrintServer.GetPrintQueue(myDefaultPrinter);
                    return myPrintQueue;
                }

            }
            catch (Exception e)
            {
                // Any failure while listing printers or opening the queue is logged and reported
                // as null, the same result as finding no match.
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Prints a handing-cost slip showing the 货款, 装卸费 and 结余货款 amounts. The work runs on a
        /// thread pool task, so the call returns at once and the caller learns nothing about
        /// success. Unlike PrintSh and the other record printers, it runs no null or IsZf check
        /// before starting. The header time is the current time from TimeInterval, not a time
        /// stored on handingCost.
        /// </summary>
        public static void PrintHandingCost(HandingCost handingCost)
        {
            Task.Run(() =>
            {
                // CheckPrinter runs outside the try. When no printer is configured or found, it
                // logs and returns null, and the task ends before SaveLastPrint, so the previous
                // reprint object stays in place.
                PrintDialog printDialog = CheckPrinter();
                if (null == printDialog)
                {
                    return;
                }
                try
                {
                    // The object is saved before the markup is built. If parsing or printing fails
                    // below, RepeatPrint still has this slip to retry.
                    SaveLastPrint(handingCost);
                    string 
                    templateAsString = PrintTemplate.HandingCostTemplate;

                    // Every record value placed into the markup goes through XamlText first. A
                    // seller name holding < or & would otherwise make the XAML unparseable, and
                    // the whole print would end in the catch below. The employee code comes from
                    // TenantInfoCache.Employee rather than from handingCost.
                    templateAsString = templateAsString.Replace("#{TenantName}", MakeTenantName())
                        .Replace("#{CreatedTime}", TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss"))
                        .Replace("#{EmployeeInfo}", XamlText(TenantInfoCache.Employee.EmployeeCode))
                        .Replace("#{SellerName}", XamlText(handingCost.Seller))
                        ;

                    string ZxInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                    // RoundAsStringWithDecimalExactly receives 2 as the decimal count for each of
                    // the three amounts. The <LineBreak /> elements keep all three in one
                    // paragraph under the top rule.
                    ZxInfo += "货款: " + MathCalculateUtil.RoundAsStringWithDecimalExactly(handingCost.Hk, 2) + "<LineBreak />" +
                        "装卸费: " + MathCalculateUtil.RoundAsStringWithDecimalExactly(handingCost.Zxf, 2) + "<LineBreak />" +
                        "结余货款: " + MathCalculateUtil.RoundAsStringWithDecimalExactly(handingCost.Jy, 2) +"</Paragraph>";
                    templateAsString = templateAsString.Replace("#{ZxInfo}", ZxInfo);

                    templateAsString = PrintTemplate.MakeTenantInfo(templateAsString);

                    // Only the exact value "w" chooses the wide path; a missing setting or any
                    // other value prints the narrow roll through DoPrint. The wide call passes -1
                    // as docHeight, which makes DoPrintWide start from its fixed 341 height. It
                    // passes 20 as the top margin, where the other wide receipts use 30 or 50.
                    if (PrintConfig.Get("print_ticket_mode") == "w")
                    {
                        DoPrintWide(printDialog, PrintTemplate.MakeFlowDocument(templateAsString), -1, 20);
                    }
                    else
                    {
                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument(templateAsString));
                    }
                }
                catch (Exception e)
                {
                    App.log.Error(e.Message);
                    App.log.Error(e.StackTrace);
                }
            });
        }
        /// <summary>
        /// Prints a trial receipt from sh, using fixed literal text for the tenant name. It skips
        /// both the IsZf check and SaveLastPrint, so a trial print never changes what RepeatPrint
        /// reprints. The narrow form fills only the CJ section and empties #{CzInfo} and #{FkInfo};
        /// the wide form is PrintCjTestWide.
        /// </summary>
        public static void PrintCjTest(Sh sh)
        {
            Task.Run(() =>
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintCjTestWide(sh);
                }
                else
                {
                    PrintDialog printDialog = CheckPrinter();
                    if (null == printDialog)
                    {
                        return;
                    }

                    try
                    {
                        string templateAsString = PrintTemplate.ShTemplate;

                        // The literal name is wrapped in a Run carrying the #{FontSizeTitle}
                        // placeholder, the same wrapping MakeTenantNameLarge gives real receipts.
                        // This method does not replace that placeholder itself.
                        templateAsString = templateAsString.Replace("#{TenantName}", "<Run FontSize='#{FontSizeTitle}'>" + "示例代收商行" + "</Run>")
                            .Replace("#{CjPx}", sh.CjPxAsString)
                            .Replace("#{VipPx}", sh.VipPxAsString)
                            .Replace("#{CreatedTime}", sh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                            .Replace("#{EmployeeInfo}", XamlText(sh.EmployeeCode))
                            .Replace("#{VipName}", XamlText(sh.VipName))
                            .Replace("#{SellerName}", XamlText(sh.CarNoOrSeller))
                            ;
                        // The 去杂 text is added when either WeightMinusRatio or MinusWeight is
                        // above zero, and it shows the ratio. For example, a ratio of 5 prints
                        // 去杂:5% inside a #{FontSizeLarge} run.
                        string WeightMinusBy = sh.WeightMinusRatio.GetValueOrDefault() > 0 || sh.MinusWeight.GetValueOrDefault() > 0 ?
                            "去杂:<Run FontSize='#{FontSizeLarge}'>" + sh.WeightMinusRatio + "%</Run>" : "";
                        string CjInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                        // &#xa0; is the character reference for a non-breaking space. Two of them
                        // keep a visible gap between the price and the 去杂 text, where ordinary
                        // spaces in XAML content would collapse to one. The 备注 line is added only
                        // when CjDesc is not blank.
                        CjInfo += "商品:" + XamlText(sh.ProductName)
                            + "<LineBreak />价格:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.ConvertToPriceString(sh.Price.GetValueOrDefault()) + "</Run>&#xa0;&#xa0;" + WeightMinusBy
                            + (string.IsNullOrWhiteSpace(sh.CjDesc) ? "" : "<LineBreak />备注:" + XamlText(sh.CjDesc)) + "</Paragraph>";
                        templateAsString = templateAsString.Replace("#{CjInfo}", CjInfo);

                        templateAsString = templateAsString.Replace("#{CzInfo}", "");

                        templateAsString = templateAsString.Replace("#{FkInfo}", "");

                        // PrintTemplate.MakeTenantInfoForTest is used here in place of the
                        // MakeTenantInfo call that the real narrow receipts make.
                        templateAsString = PrintTemplate.MakeTenantInfoForTest(templateAsString);

                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument(templateAsString));
                    }
                    catch (Exception e)
                    {
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }
                }
            });
        }
        /// <summary>
        /// Wide counterpart of the trial print. It uses the same six-column gross table that a real
        /// CJ-state receipt uses in gross mode, with / in the gross, tare, net and amount cells.
        /// The height starts at PrintTemplate.ShBaseHeight plus 48.22 for the CJ section, and goes
        /// to DoPrintWide with a top margin of 30.
        /// </summary>
        private static void PrintCjTestWide(Sh sh)
        {
            PrintDialog printDialog = CheckPrinter();
            if (null == printDialog)
            {
                return;
            }
            try
            {
                double fixedDocHeight = PrintTemplate.ShBaseHeight;
                string templateAsString = PrintTemplate.ShTemplateWide;

                // The tenant title is a literal that carries the (开单) suffix MakeTenantName gives
                // the cj state. #{PrintTime} is filled from sh.CreatedTime rather than through
                // MakePrintTime.
                templateAsString = templateAsString.Replace("#{TenantName}", "示例代收商行(开单)");
                templateAsString = templateAsString.Replace("#{VipName}", "买方:" + XamlText(sh.VipName))
                    .Replace("#{Seller}", "卖方:" + XamlText(sh.CarNoOrSeller))
                    .Replace("#{CreatedTime}", "录入时间:" + sh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + XamlText(sh.EmployeeCode))
                    .Replace("#{OrderTitle}", "序号:No.")
                    .Replace("#{CjPx}", sh.CjPxAsString)
                    .Replace("#{VipPx}", sh.VipPxAsString)
                    .Replace("#{PrintTime}", "打印时间:" + sh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    ;
                string TableHeadWithGrossRow = PrintTemplate.TableHeadWithGrossRow;
                string TableColumnWithGrossRow = PrintTemplate.TableColumnWithGrossRow;
                // columnNum becomes the ColumnSpan of the remark row, so that row stretches across
                // all six cells of the first CJ row.
                int columnNum = 6;
                string CjInfoRow = "", FkInfoRow = "";

                CjInfoRow += "<TableRow>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + XamlText(sh.ProductName) + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + "/" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + "/" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + sh.WeightMinusRatio + "%" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + "/" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + MathCalculateUtil.ConvertToPriceString(sh.Price.GetValueOrDefault()) + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";

                // The amount row spans 1 + 2 + 3 = 6 columns, matching the six cells of the row
                // above so the table borders line up.
                CjInfoRow += "<TableRow>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + "金额" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>" +
                                    "<Paragraph TextAlignment='Center' >" + "/" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>" +
                                    "<Paragraph TextAlignment='Center'>" + "/" + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";
                // 48.22 is added once for the CJ section as a whole, not once per row. PrintShWide
                // adds the same figure for its CJ section.
                fixedDocHeight += 48.22;

                templateAsString = templateAsString.Replace("#{TableHeadRow}", TableHeadWithGrossRow);
                templateAsString = templateAsString.Replace("#{tableColumnsWidthRow}", TableColumnWithGrossRow);
                templateAsString = templateAsString.Replace("#{CjInfoRow}", CjInfoRow);
                // FkInfoRow is empty, so this Replace removes the payment placeholder instead of
                // leaving #{FkInfoRow} in the markup.
                templateAsString = templateAsString.Replace("#{FkInfoRow}", FkInfoRow);

                // Only CjDesc is used for the remark. For a null CjDesc, XamlText returns null,
                // string concatenation treats it as empty, and the row prints just 备注:.
                string Description = XamlText(sh.CjDesc);

                string DescriptionRow = "<TableRow>" +
                                "<TableCell ColumnSpan='" + columnNum + "' Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph>" + "备注:" + Description + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";
                templateAsString = templateAsString.Replace("#{DescriptionRow}", DescriptionRow);

                // Address and phone are filled with fixed literals directly; this path makes no
                // MakeTenantInfo call.
                templateAsString = templateAsString.Replace("#{TenantAddress}", "示例市示例区示例路1号")
                                    .Replace("#{TenantPhone}", "000-0000000");

                DoPrintWide(printDialog, templateAsString, fixedDocHeight, 30);
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
        /// <summary>
        /// Returns true for exactly the seven states listed. PrintSh, PrintShHs, PrintSz and
        /// PrintVipJs return before starting a task when their record's state is one of these;
        /// PrintHandingCost and PrintCjTest do not call this method. A null state arrives here as 0
        /// through GetValueOrDefault.
        /// </summary>
        private static bool IsZf(int state)
        {
            if (state == (int)SHPrintState.EnumState.zf
                || state == (int)SHPrintState.EnumState.sz_zf
                || state == (int)SHPrintState.EnumState.fk_zf
                || state == (int)SHPrintState.EnumState.hs_zf
                || state == (int)SHPrintState.EnumState.zx_zf
                || state == (int)SHPrintState.EnumState.js_zf
                || state == (int)SHPrintState.EnumState.yfyj_zf
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps MakeTenantName() in a Run sized by the #{FontSizeTitle} placeholder, for the
        /// narrow titles. It passes no state, so MakeTenantName receives its default 0, and the
        /// suffix then depends only on whether one of MakeTenantName's listed states has that
        /// value.
        /// </summary>
        private static string MakeTenantNameLarge()
        {
            return "<Run FontSize='#{FontSizeTitle}'>" + MakeTenantName() + "</Run>";
        }

        /// <summary>
        /// Prints a receipt for sh in the layout chosen by print_ticket_mode. The null and IsZf
        /// checks run on the caller's thread, before the task starts. isDirectly only reaches the
        /// wide layout, where MakePrintTime uses it; the narrow layout prints CreatedTime and has
        /// no print-time line.
        /// </summary>
        public static void PrintSh(Sh sh, bool isDirectly)
        {
            if (sh == null || (IsZf(sh.PrintState.GetValueOrDefault())))
            {
                return;
            }
            Task.Run(() =>
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintShWide(sh, isDirectly);
                }
                else
                {
                    PrintDialog printDialog = CheckPrinter();
                    if (null == printDialog)
                    {
                        return;
                    }
                    try
                    {
                        SaveLastPrint(sh);
                        string templateAsString = PrintTemplate.ShTemplate;

                        string CjPx = sh.CjPxAsString;
                        // fontSizeFactor marks which section gets the #{FontSizeLarge} runs: 1
                        // enlarges the CJ price and 去杂, 2 enlarges the weights and amount of the
                        // CZ section, and 3 enlarges the payment lines. A cz state enters the
                        // middle branch, is set to 1 and then to 2, so its price prints at normal
                        // size. A state that no branch names keeps the starting value of 1.
                        int fontSizeFactor = 1;
                        if (sh.PrintState == (int)SHPrintState.EnumState.fk || sh.PrintState == (int)SHPrintState.EnumState.fk_zf)
                        {
                            fontSizeFactor = 3;
                        }
                        else if (sh.PrintState == (int)SHPrintState.EnumState.cj || sh.PrintState == (int)SHPrintState.EnumState.cz || sh.PrintState == (int)SHPrintState.EnumState.zf)
                        {
                            fontSizeFactor = 1;
                            if (sh.PrintState == (int)SHPrintState.EnumState.cz)
                            {
                                fontSizeFactor = 2;
                            }
                        }
                        else if (sh.PrintState == (int)SHPrintState.EnumState.sz || sh.PrintState == (int)SHPrintState.EnumState.sz_zf)
                        {
                            fontSizeFactor = 2;
                        }

                        // The title uses MakeTenantNameLarge, with no state suffix. The wide form
                        // differs here: it passes sh.PrintState to MakeTenantName.
                        templateAsString = templateAsString.Replace("#{TenantName}", MakeTenantNameLarge())
                            .Replace("#{CjPx}", CjPx)
                            .Replace("#{VipPx}", sh.VipPxAsString)
                            .Replace("#{CreatedTime}", sh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                            .Replace("#{EmployeeInfo}", XamlText(sh.EmployeeCode))
                            .Replace("#{VipName}", XamlText(sh.VipName))
                            .Replace("#{SellerName}", XamlText(sh.CarNoOrSeller))
                            ;
                        // In the narrow form, 去杂 shows WeightMinusRatio with %, on its own line
                        // after the price, and is enlarged only when fontSizeFactor is 1. The
                        // weight section further down shows MinusWeight in kg instead.
                        string WeightMinusBy = sh.WeightMinusRatio.GetValueOrDefault() > 0 || sh.MinusWeight.GetValueOrDefault() > 0 ?
                            "<LineBreak />去杂:" + (fontSizeFactor == 1 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + sh.WeightMinusRatio + "%" + (fontSizeFactor == 1 ? "</Run>" : "") : "";
                        string CjInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                        CjInfo += "商品:" + XamlText(sh.ProductName) + "<LineBreak />" +
                            "价格:" + (fontSizeFactor == 1 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + MathCalculateUtil.ConvertToPriceString(sh.Price.GetValueOrDefault()) + (fontSizeFactor == 1 ? "</Run>" : "") + WeightMinusBy
                            + (string.IsNullOrWhiteSpace(sh.CjDesc) ? "" : "<LineBreak />备注:" + XamlText(sh.CjDesc));
                        // The 作废 line names the employee from TenantInfoCache, not
                        // sh.EmployeeCode. It is followed by RejectedTime as MM-dd HH:mm and the
                        // escaped RejectedDesc. A null RejectedTime prints DateTime's default
                        // value.
                        if (sh.PrintState == (int)SHPrintState.EnumState.zf)
                        {
                            CjInfo += "<LineBreak />作废:(" + XamlText(TenantInfoCache.Employee.EmployeeCode) + "&#xa0;&#xa0;" + sh.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + XamlText(sh.RejectedDesc);
                        }
                        CjInfo += "</Paragraph>";

                        string CzInfo = "";
                        // For cz only the gross weight is filled, in a large run whatever
                        // fontSizeFactor is. The 皮重 and 净重 labels are printed with nothing after
                        // them.
                        if (sh.PrintState == (int)SHPrintState.EnumState.cz)
                        {
                            CzInfo += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                            CzInfo += "毛重:<Run FontSize='#{FontSizeLarge}'>" + sh.GrossWeight + "</Run>kg" +
                                "<LineBreak />" + "皮重:" +
                                "<LineBreak />" + "净重:" +
                                (string.IsNullOrWhiteSpace(sh.CzDesc) ? "" : "<LineBreak />备注:" + XamlText(sh.CzDesc)) + "</Paragraph>";
                        }
                        // Weight section for fk and sz states. IsTareMode picks between
                        // gross-plus-tare lines and a single 数量 line. Both end with
                        // MinusWeightInfo, which shows the absolute MinusWeight in kg rather than
                        // the ratio, followed by net weight, amount and the CZ remark.
                        if (sh.PrintState == (int)SHPrintState.EnumState.fk || sh.PrintState == (int)SHPrintState.EnumState.fk_zf
                            || sh.PrintState == (int)SHPrintState.EnumState.sz || sh.PrintState == (int)SHPrintState.EnumState.sz_zf)
                        {
                            string MinusWeightInfo = (sh.WeightMinusRatio.GetValueOrDefault() > 0 || sh.MinusWeight.GetValueOrDefault() > 0) ? 
                                        "<LineBreak />去杂:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + sh.MinusWeight + (fontSizeFactor == 2 ? "</Run>" : "") + "kg" : "";

                            // The net weight, printed on the net weight line.
                            string NetWeight = sh.NetWeight.ToString();
                            string NetWeightAsSj = "";
                            // NetWeightAsSj is appended after a slash only when it is not blank.
                            // For example, a net weight of 50 with NetWeightAsSj 100 prints
                            // 净重:50kg/100.
                            if (!string.IsNullOrWhiteSpace(sh.NetWeightAsSj))
                            {
                                NetWeightAsSj = "/" + sh.NetWeightAsSj;
                            }

                            CzInfo += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                            if (sh.IsTareMode)
                            {
                                CzInfo += "毛重:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + sh.GrossWeight + (fontSizeFactor == 2 ? "</Run>" : "") + "kg" +
                                "<LineBreak />" + "皮重:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + sh.TareWeight + (fontSizeFactor == 2 ? "</Run>" : "") + "kg" + MinusWeightInfo;
                            }
                            else
                            {
                                CzInfo += "数量:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + sh.Weight + (fontSizeFactor == 2 ? "</Run>" : "") + "kg" + MinusWeightInfo;
                            }
                            // The amount is sh.Money with 2 passed as the decimal count; a null
                            // Money prints as 0 through GetValueOrDefault.
                            CzInfo += "<LineBreak />" + "净重:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + NetWeight + (fontSizeFactor == 2 ? "</Run>" : "") + "kg" + NetWeightAsSj +
                                "<LineBreak />" + "金额:" + (fontSizeFactor == 2 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + MathCalculateUtil.RoundAsStringWithDecimalExactly(sh.Money.GetValueOrDefault(), 2) + (fontSizeFactor == 2 ? "</Run>" : "") +
                                (string.IsNullOrWhiteSpace(sh.CzDesc) ? "" : "<LineBreak />备注:" + XamlText(sh.CzDesc));
                            if (sh.PrintState == (int)SHPrintState.EnumState.sz_zf)
                            {
                                CzInfo += "<LineBreak />作废:(" + XamlText(TenantInfoCache.Employee.EmployeeCode) + "&#xa0;&#xa0;" + sh.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + XamlText(sh.RejectedDesc);
                            }
                            CzInfo += "</Paragraph>";
                        }

                        string FkInfo = "";
                        // Payment section for fk states. 抹零 is added only when PayDiscountMoney is
                        // above zero, while 付款 and 方式 are written whenever the section is built.
                        // All three are enlarged when fontSizeFactor is 3.
                        if (sh.PrintState == (int)SHPrintState.EnumState.fk || sh.PrintState == (int)SHPrintState.EnumState.fk_zf)
                        {
                            string Discount = sh.PayDiscountMoney.GetValueOrDefault() > 0 ? "<LineBreak/>抹零:" +
                                          (fontSizeFactor == 3 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + MathCalculateUtil.RoundAsStringWithDecimalExactly(sh.PayDiscountMoney.GetValueOrDefault(), 2) + (fontSizeFactor == 3 ? "</Run>" : "") + "" : "";
                            FkInfo += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                            FkInfo += "付款:" +
                                    (fontSizeFactor == 3 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + MathCalculateUtil.RoundAsStringWithDecimalExactly(sh.PayMoney.GetValueOrDefault(), 2) + (fontSizeFactor == 3 ? "</Run>" : "") + "" +
                                    Discount +
                                    "<LineBreak/>方式:" + (fontSizeFactor == 3 ? "<Run FontSize='#{FontSizeLarge}'>" : "") + XamlText(sh.ZFFS) + (fontSizeFactor == 3 ? "</Run>" : "");
                            FkInfo += (string.IsNullOrWhiteSpace(sh.FkDesc) ? "" : "<LineBreak />备注:" + XamlText(sh.FkDesc));
                            if (sh.PrintState == (int)SHPrintState.EnumState.fk_zf)
                            {
                                FkInfo += "<LineBreak />作废:(" + XamlText(TenantInfoCache.Employee.EmployeeCode) + "&#xa0;&#xa0;" + sh.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + XamlText(sh.RejectedDesc);
                            }
                            FkInfo += "</Paragraph>";
                        }

                        // Sections are substituted in CJ, CZ, FK order. Any section not built for
                        // this state is still an empty string, so its placeholder is removed
                        // rather than left in the markup.
                        templateAsString = templateAsString.Replace("#{CjInfo}", CjInfo);
                        templateAsString = templateAsString.Replace("#{CzInfo}", CzInfo);
                        templateAsString = templateAsString.Replace("#{FkInfo}", FkInfo);

                        // MakeTenantInfo runs after the record placeholders are filled and before
                        // MakeFlowDocument. The handing-cost, expense and payment narrow receipts
                        // use the same order.
                        templateAsString = PrintTemplate.MakeTenantInfo(templateAsString);

                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument(templateAsString));
                    }
                    catch (Exception e)
                    {
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }
                }
            });
        }

        /// <summary>
        /// Wide table form of a sh receipt, reached from PrintSh's task. The title gets a bracketed
        /// type from MakeTenantName(state), and the print time comes from MakePrintTime. The height
        /// starts at PrintTemplate.ShBaseHeight and gains 48.22 for the section that is built. The
        /// CJ-state set and the fk set share no state, so at most one 48.22 is added.
        /// </summary>
        private static void PrintShWide(Sh sh, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (null == printDialog)
            {
                return;
            }
            try
            {
                SaveLastPrint(sh);

                double fixedDocHeight = PrintTemplate.ShBaseHeight;
                string templateAsString = PrintTemplate.ShTemplateWide;

                templateAsString = templateAsString.Replace("#{TenantName}", MakeTenantName(sh.PrintState.GetValueOrDefault()));
                string CjPx = sh.CjPxAsString;
                // isZf here covers zf, sz_zf and fk_zf. It switches MakePrintTime to RejectedTime
                // for direct prints, and it adds the 作废 text to the remark row below.
                bool isZf = sh.PrintState == (int)SHPrintState.EnumState.zf
                    || sh.PrintState == (int)SHPrintState.EnumState.sz_zf
                    || sh.PrintState == (int)SHPrintState.EnumState.fk_zf;
                templateAsString = templateAsString.Replace("#{VipName}", "买方:" + XamlText(sh.VipName))
                    .Replace("#{Seller}", "卖方:" + XamlText(sh.CarNoOrSeller))
                    .Replace("#{CreatedTime}", "录入时间:" + sh.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + XamlText(sh.EmployeeCode))
                    .Replace("#{OrderTitle}", "序号:No.")
                    .Replace("#{CjPx}", CjPx)
                    .Replace("#{VipPx}", sh.VipPxAsString)
                    .Replace("#{PrintTime}", "打印时间:" + MakePrintTime(isDirectly, sh.CreatedTime.GetValueOrDefault(), isZf, sh.RejectedTime.GetValueOrDefault()))
                    ;

                int columnNum = 6;
                string TableHeadRow = string.Empty;
                string TableColumnsWidthRow = string.Empty;
                string CjInfoRow = "", FkInfoRow = "", Description = "";
                // CJ table for the five states listed: one row of weights and price, plus an
                // amount row. Each cell shows / when its value is missing or not above zero, so a
                // receipt printed before weighing shows a full grid of / marks.
                if (sh.PrintState == (int)SHPrintState.EnumState.cz
                    || sh.PrintState == (int)SHPrintState.EnumState.cj
                    || sh.PrintState == (int)SHPrintState.EnumState.zf
                    || sh.PrintState == (int)SHPrintState.EnumState.sz
                    || sh.PrintState == (int)SHPrintState.EnumState.sz_zf)
                {
                    columnNum = 6;
                    // WeightMinusBy shows the ratio, and for sz states the minus weight as well. A
                    // ratio of 5 with MinusWeight 12.5 prints 5%/12.5kg on a sz receipt and 5% on
                    // a cj one. A ratio of 0 or null gives /, whatever MinusWeight holds.
                    string WeightMinusBy = sh.WeightMinusRatio.GetValueOrDefault() > 0 ? sh.WeightMinusRatio + "%" : "/";
                    if (sh.WeightMinusRatio.GetValueOrDefault() > 0 && (sh.PrintState == (int)SHPrintState.EnumState.sz || sh.PrintState == (int)SHPrintState.EnumState.sz_zf))
                    {
                        WeightMinusBy += "/" + sh.MinusWeight + "kg";
                    }
                    string NetWeight = "/";
                    // NetWeight is nullable, and a lifted > comparison against null is false. So a
                    // null net weight stays /, as does a net weight of 0.
                    if (sh.NetWeight > 0)
                    {
                        NetWeight = sh.NetWeight + "kg";
                        // When the tenant's weight unit is TenantConfig.WeightUnitSj,
                        // NetWeightByWeightUnit follows the kg figure after a slash.
                        if(TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                        {
                            NetWeight += "/" + sh.NetWeightByWeightUnit;
                        }
                    }
                    string Money = "/", MoneyPx = "/";
                    // Money and MoneyPx both stay / unless Money is above zero. Money is printed
                    // with 2 as the decimal count, while the unrounded Money string is what
                    // Dx.MoneyToUpper receives.
                    if(sh.Money > 0)
                    {
                        Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(sh.Money.GetValueOrDefault(), 2);
                        MoneyPx = RenlaDex.common.Dx.MoneyToUpper(sh.Money.ToString());
                    }
                    // IsGross picks the six-column layout with separate gross and tare cells.
                    // Otherwise columnNum becomes 5 and one 数量 cell replaces those two. The header
                    // row and column widths are switched together with the data row, so all three
                    // agree on the column count.
                    if (sh.IsGross)
                    {
                        TableHeadRow = PrintTemplate.TableHeadWithGrossRow;
                        TableColumnsWidthRow = PrintTemplate.TableColumnWithGrossRow;
                        CjInfoRow += "<TableRow>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + XamlText(sh.ProductName) + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + (sh.GrossWeight > 0 ? sh.GrossWeight + "kg" : "/") + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + (sh.TareWeight > 0 ? sh.TareWeight + "kg" : "/") + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + WeightMinusBy + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + NetWeight + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + MathCalculateUtil.ConvertToPriceString(sh.Price.GetValueOrDefault()) + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";
                    }
                    else
                    {
                        columnNum = 5;
                        TableHeadRow = PrintTemplate.TableHeadWithWeightRow;
                        TableColumnsWidthRow = PrintTemplate.TableColumnWithWeightRow;
                        CjInfoRow += "<TableRow>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + XamlText(sh.ProductName) + "</Paragraph>"+ 
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + (sh.Weight > 0 ? sh.Weight + "kg" : "/") + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + WeightMinusBy + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + NetWeight + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + MathCalculateUtil.ConvertToPriceString(sh.Price.GetValueOrDefault()) + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";
                    }
                    // The last span is 2 for five columns and 3 for six. The amount row therefore
                    // covers 1 + 2 + 2 = 5 or 1 + 2 + 3 = 6 columns, the same as the row above.
                    CjInfoRow += "<TableRow>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + "金额" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>" +
                                    "<Paragraph TextAlignment='Center' >" + Money + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='" + (columnNum == 5 ? 2 : 3) + "'>" +
                                    "<Paragraph TextAlignment='Center'>" + MoneyPx + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";
                    // The remark is CjDesc, replaced by CzDesc for sz states; fk states set it
                    // from FkDesc below.
                    Description = XamlText(sh.CjDesc);
                    if (sh.PrintState == (int)SHPrintState.EnumState.sz || sh.PrintState == (int)SHPrintState.EnumState.sz_zf)
                    {
                        Description = XamlText(sh.CzDesc);
                    }
                    fixedDocHeight += 48.22;
                }

                // Payment rows for fk states. Each row spans 1 + 2 + 3 or 1 + 5 = 6 columns,
                // matching columnNum's default of 6. For these states TableHeadRow,
                // TableColumnsWidthRow and CjInfoRow all stay empty, so the table holds only
                // payment and remark rows.
                if (sh.PrintState == (int)SHPrintState.EnumState.fk
                    || sh.PrintState == (int)SHPrintState.EnumState.fk_zf)
                {
                    FkInfoRow = "<TableRow>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + "付款金额" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>" +
                                    "<Paragraph TextAlignment='Center' >" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sh.PayMoney.GetValueOrDefault(), 2) + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>" +
                                    "<Paragraph TextAlignment='Center'>" + RenlaDex.common.Dx.MoneyToUpper(sh.PayMoney.GetValueOrDefault().ToString()) + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";
                    FkInfoRow += "<TableRow>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + "抹零" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>" +
                                    "<Paragraph TextAlignment='Center' >" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sh.PayDiscountMoney.GetValueOrDefault(), 2) + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>" +
                                    "<Paragraph TextAlignment='Center'>" + RenlaDex.common.Dx.MoneyToUpper(sh.PayDiscountMoney.GetValueOrDefault().ToString()) + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";
                    FkInfoRow += "<TableRow>" +
                                "<TableCell Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Center'>" + "支付方式" + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='5'>" +
                                    "<Paragraph TextAlignment='Center' >" + XamlText(sh.ZFFS) + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";
                    Description = XamlText(sh.FkDesc);
                    fixedDocHeight += 48.22;
                }

                templateAsString = templateAsString.Replace("#{TableHeadRow}", TableHeadRow);
                templateAsString = templateAsString.Replace("#{tableColumnsWidthRow}", TableColumnsWidthRow);
                templateAsString = templateAsString.Replace("#{CjInfoRow}", CjInfoRow);
                templateAsString = templateAsString.Replace("#{FkInfoRow}", FkInfoRow);

                string ZfBz = "";
                if (isZf)
                {
                    ZfBz += "&#xa0;&#xa0;作废:(" + XamlText(TenantInfoCache.Employee.EmployeeCode) + "&#xa0;&#xa0;" + sh.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + XamlText(sh.RejectedDesc);
                }
                // The remark row spans columnNum, so it fits the 5-column weight table, the
                // 6-column gross table and the payment rows alike. The 作废 text follows the remark
                // on the same line.
                string DescriptionRow = "                            <TableRow>" +
                                "<TableCell ColumnSpan='" + columnNum + "' Style='{StaticResource BorderedCell}'>" +
                                    "<Paragraph TextAlignment='Left'>" + "备注:" + Description + ZfBz + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";

                templateAsString = templateAsString.Replace("#{DescriptionRow}", DescriptionRow);

                // 743 is passed here, as in the wide ShHs, VipJs and Sz receipts.
                templateAsString = PrintTemplate.MakeTenantInfo(templateAsString, 743);

                // fixedDocHeight, together with the 30 top margin, decides the page length in
                // DoPrintWide. For example, a height of 400 becomes 400 + 30 + 10 = 440 before it
                // is rounded up to the configured page size.
                DoPrintWide(printDialog, templateAsString, fixedDocHeight, 30);
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// 核对详情：逐条列出结算单的单据并合计；核算选择窗口中没选的单据不列，结算单自带的单据全列
        /// </summary>
        public static string MakeShHsXq(ShHs shHs)
        {
            // Returns an empty string when print_sh_hs_xq is "0" or ShList is null or empty; any
            // other value, including a missing setting, turns the section on. A non-empty result
            // ends with an unfilled #{TenantInfoRow}. PrintShHs checks the result's length to
            // choose the top margin of the header that follows.
            string ShInfoList = "";
            //核对详情
            if (PrintConfig.Get("print_sh_hs_xq") != "0" && shHs.ShList != null && shHs.ShList.Count > 0)
            {
                ShInfoList += "<Paragraph TextAlignment='Center'><Run FontSize='#{FontSizeTitle}'>核对收货单据</Run></Paragraph>";
                ShInfoList += "<Paragraph Margin='0 2 0 0'>时间:" + shHs.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                            "<LineBreak/>客户:" + XamlText(shHs.VipName) +
                            "<LineBreak/>批次:" + XamlText(shHs.BatchCode) +
                            "</Paragraph>";

                // Only selected orders are counted and summed, so 单数 can be lower than
                // ShList.Count. The four sums are doubles, accumulated in loop order.
                int singleCount = 0;
                double weightSum = 0, moneySum = 0, paySum = 0, discountSum = 0;
                // The orders are walked from last to first, so they print in reverse
                // list order. Orders left unselected in the selection window are skipped;
                // a settlement's own list carries no Selected, so all of it counts.
                for (int i = shHs.ShList.Count - 1; i >= 0; i--)
                {
                    Sh sh = shHs.ShList[i];
                    if (sh.Selected.GetValueOrDefault(true))
                    {
                        singleCount += 1;
                        // A lifted > comparison on a null ratio or minus weight is false, so when
                        // both are null no bracket is printed. Otherwise the bracket reads, for
                        // example, (12.5kg), with a null MinusWeight shown as 0.
                        string MinusWeightText = (sh.WeightMinusRatio > 0 || sh.MinusWeight > 0) ? "(" + sh.MinusWeight.GetValueOrDefault() + "kg)" : "";
                        string WeightRow = sh.NetWeight + "kg";
                        string NetWeightAsSj = "";
                        if (!string.IsNullOrWhiteSpace(sh.NetWeightAsSj))
                        {
                            NetWeightAsSj = "/" + sh.NetWeightAsSj;
                        }

                        ShInfoList += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" +
                            "No." + sh.CjPxAsString + "-<Run FontSize='#{FontSizeLarge}'>" + sh.VipPxAsString + "</Run>" +
                            "<LineBreak/>时间:" + sh.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss") +
                            "<LineBreak/>卖方:" + XamlText(sh.CarNoOrSeller) +
                            "<LineBreak/>商品:" + XamlText(sh.ProductName) +
                            (sh.IsTareMode ? "<LineBreak/>毛重:" + sh.GrossWeight + "kg<LineBreak />皮重:" + sh.TareWeight + "kg" + MinusWeightText :
                            "<LineBreak/>数量:" + sh.Weight + "kg" + MinusWeightText
                            ) +
                            "<LineBreak/>净重:" + WeightRow + NetWeightAsSj +
                            "<LineBreak/>单价:" + MathCalculateUtil.ConvertToPriceString(sh.Price.GetValueOrDefault()) +
                            "<LineBreak/>金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sh.Money.GetValueOrDefault(), 2) +
                            "<LineBreak/>实付:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sh.PayMoney.GetValueOrDefault(), 2) +
                            "<LineBreak/>抹零:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sh.PayDiscountMoney.GetValueOrDefault(), 2) +
                            "</Paragraph>";

                        // Null values add 0. An order with no recorded payment still counts toward
                        // 单数 but adds nothing to 实付.
                        weightSum += sh.NetWeight.GetValueOrDefault();
                        moneySum += sh.Money.GetValueOrDefault();
                        paySum += sh.PayMoney.GetValueOrDefault();
                        discountSum += sh.PayDiscountMoney.GetValueOrDefault();
                    }
                }
                string shNetWeightAverage = "";
                // The totals line shows kg rounded to 2 places, then the second unit if it is
                // enabled, then tons rounded to 4 places. For example, 150 kg prints 150kg/0.15t,
                // or 150kg/300斤/0.15t with TenantConfig.WeightUnitSj.
                string weightRow = MathCalculateUtil.Round(weightSum, 2) + "kg";
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj)
                {
                    weightRow += "/" + MathCalculateUtil.Round(weightSum * 2, 2) + "斤";
                    // With the second unit enabled, the average is the paid total
                    // divided by the weight in that unit. For example, 600 paid over
                    // 150 kg gives 600 / 300 = 2 per unit, instead of 4 per kg. No weight gives
                    // an average of 0, as on the selection window.
                    shNetWeightAverage = MathCalculateUtil.ConvertToPriceString(weightSum <= 0 ? 0 : MathCalculateUtil.Round(paySum / (weightSum * 2), 4));
                }
                else
                {
                    shNetWeightAverage = MathCalculateUtil.ConvertToPriceString(weightSum <= 0 ? 0 : MathCalculateUtil.Round(paySum / weightSum, 4));
                }
                weightRow += "/" + MathCalculateUtil.Round(weightSum / 1000, 4) + "t";

                ShInfoList += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" +
                            "单数:" + singleCount +
                            "<LineBreak/>数量:" + weightRow +
                            "<LineBreak/>金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(moneySum, 2) +
                            "<LineBreak/>实付:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(paySum, 2) +
                            "<LineBreak/>均价:" + shNetWeightAverage +
                            "<LineBreak/>抹零:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(discountSum, 2) +
                            "</Paragraph>";
                // The placeholder is left unfilled here. PrintShHs runs the whole string through
                // PrintTemplate.MakeTenantInfo before printing.
                ShInfoList += "#{TenantInfoRow}";
            }
            return ShInfoList;
        }

        /// <summary>
        /// Prints a settlement for shHs. The narrow form stacks, in order: the optional MakeShHsXq
        /// detail, a header, per-product lines, 代收费, fee lines, 核算货款, a remark and, when CarNo is
        /// set, a transport section. As with PrintSh, isDirectly matters only in the wide form.
        /// </summary>
        public static void PrintShHs(ShHs shHs, bool isDirectly)
        {
            if (shHs == null || (IsZf(shHs.PrintState.GetValueOrDefault())))
            {
                return;
            }
            Task.Run(() =>
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintShHsWide(shHs, isDirectly);
                }
                else
                {
                    PrintDialog printDialog = CheckPrinter();
                    if (null == printDialog)
                    {
                        return;
                    }

                    try
                    {
                        SaveLastPrint(shHs);
                        string templateAsString = PrintTemplate.ShHsTemplate;

                        string ShInfoList = MakeShHsXq(shHs);
                        // When the detail section is present, the 80 top margin separates the
                        // settlement from the order list above it. When the header stands alone,
                        // it gets no extra gap.
                        if (ShInfoList.Length > 0)
                        {
                            ShInfoList += "<Paragraph TextAlignment='Center' Margin='0 80 0 0'>" + MakeTenantNameLarge() + "</Paragraph>";
                        }
                        else
                        {
                            ShInfoList += "<Paragraph TextAlignment='Center'>" + MakeTenantNameLarge() + "</Paragraph>";
                        }

                        ShInfoList += "<Paragraph Margin='0 2 0 0'>时间:" + shHs.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                                    "<LineBreak/>单号:" + XamlText(shHs.HsCode) +
                                    "<LineBreak/>职员:" + XamlText(shHs.EmployeeName) +
                                    "<LineBreak/>客户:" + "<Run FontSize='#{FontSize}'>" + XamlText(shHs.VipName) + "</Run>" +
                                    "<LineBreak/>批次:" + XamlText(shHs.BatchCode) +
                                    "</Paragraph>";

                        // count only marks the first paragraph of each list. That paragraph
                        // carries the top rule and margin, and the rest get only padding, so each
                        // list reads as one block under one divider. count is reset before each
                        // list.
                        int count = 0;
                        // ProductList is read without a null check, so shHs must carry a list,
                        // even an empty one.
                        foreach (ShHsProduct product in shHs.ProductList)
                        {
                            var AveragePriceString = MathCalculateUtil.ConvertToPriceString(product.AveragePrice);
                            if (count == 0)
                            {
                                ShInfoList += "<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                            }
                            else
                            {
                                ShInfoList += "<Paragraph TextAlignment='Left' Padding='0 7 0 0'>";
                            }
                            ShInfoList += "商品:" + XamlText(product.ProductName) +
                                    "<LineBreak/>数量:<Run FontSize='#{FontSize}'>" + product.WeightByWeightUnit + "</Run>" +
                                    "<LineBreak/>金额:<Run FontSize='#{FontSize}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(product.PayMoney, 2) + "</Run>" +
                                    "<LineBreak/>均价:<Run FontSize='#{FontSize}'>" + AveragePriceString + "</Run>" +
                                    "</Paragraph>";
                            count++;
                        }
                        ShInfoList += "<Paragraph TextAlignment='Right' Padding='0 5 8 0'>" + "货款:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.ShPayMoney.GetValueOrDefault(), 2) + "</Run></Paragraph>";

                        // HsMode 1 prints 代收费 as a single total, once as a line and again as the
                        // right-aligned subtotal. Any other mode lists each product's DsMoney and
                        // then the total.
                        if (shHs.HsMode == 1)
                        {
                            string DsMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.DsMoney.GetValueOrDefault(), 2);
                            ShInfoList += "<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>代收费:" + DsMoneyAsString + "</Paragraph>";
                            ShInfoList += "<Paragraph TextAlignment='Right' Padding='0 5 8 0'>" + "代收费:<Run FontSize='#{FontSizeLarge}'>" + DsMoneyAsString + "</Run></Paragraph>";
                        }
                        else
                        {
                            count = 0;
                            foreach (ShHsProduct product in shHs.ProductList)
                            {
                                if (count == 0)
                                {
                                    ShInfoList += "<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                                }
                                else
                                {
                                    ShInfoList += "<Paragraph TextAlignment='Left' Padding='0 5 0 0'>";
                                }
                                ShInfoList += XamlText(product.ProductName) + ":" + MathCalculateUtil.RoundAsStringWithDecimalExactly(product.DsMoney, 2) + "</Paragraph>";
                                count++;
                            }
                            ShInfoList += "<Paragraph TextAlignment='Right' Padding='0 5 8 0'>" + "代收费:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.DsMoney.GetValueOrDefault(), 2) + "</Run></Paragraph>";
                        }

                        count = 0;
                        // When there are fee items, each SzTypeName is listed before the 费用支出
                        // total. Without items only the total is printed, and it carries the top
                        // rule itself because no item paragraph did.
                        if (shHs.SzList != null && shHs.SzList.Count > 0)
                        {
                            foreach (ShHsSz sz in shHs.SzList)
                            {
                                if (count == 0)
                                {
                                    ShInfoList += "<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                                }
                                else
                                {
                                    ShInfoList += "<Paragraph TextAlignment='Left' Padding='0 5 0 0'>";
                                }
                                ShInfoList += XamlText(sz.SzTypeName) + ":" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sz.Money, 2) + "</Paragraph>";
                                count++;
                            }
                            ShInfoList += "<Paragraph TextAlignment='Right' Padding='0 5 8 0'>" + "费用支出:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.SzMoney.GetValueOrDefault(), 2) + "</Run></Paragraph>";
                        }
                        else
                        {
                            ShInfoList += "<Paragraph TextAlignment='Right' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 8 0'>" + "费用支出:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.SzMoney.GetValueOrDefault(), 2) + "</Run></Paragraph>";
                        }

                        ShInfoList += "<Paragraph TextAlignment='Right' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 8 0'>" + "核算货款:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.HsMoney.GetValueOrDefault(), 2) + "</Run></Paragraph>";

                        // Remark and 作废 go here only when CarNo is blank; with a CarNo they are
                        // printed inside the transport section instead. The builder's length shows
                        // whether a paragraph is already open. The 作废 line therefore either opens
                        // a paragraph or follows a line break, and the closing tag is added only
                        // if something was opened.
                        StringBuilder bzAndZf = new StringBuilder();
                        if (string.IsNullOrWhiteSpace(shHs.CarNo))
                        {
                            if (!string.IsNullOrWhiteSpace(shHs.Description))
                            {
                                bzAndZf.Append("<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>" + "备注:" + XamlText(shHs.Description));
                            }
                            if (shHs.PrintState == (int)SHPrintState.EnumState.hs_zf)
                            {
                                if (bzAndZf.Length == 0)
                                {
                                    bzAndZf.Append("<Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>");
                                }
                                else
                                {
                                    bzAndZf.Append("<LineBreak />");
                                }
                                bzAndZf.Append("作废:(" + XamlText(TenantInfoCache.Employee.EmployeeName) +
                                    " " + shHs.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" +
                                    XamlText(shHs.RejectedDesc));
                            }
                            if (bzAndZf.Length > 0)
                            {
                                bzAndZf.Append("</Paragraph>");
                            }
                        }
                        ShInfoList += bzAndZf.ToString();
                        // #{TenantInfoRow} follows the settlement. With a CarNo, a second one
                        // follows the transport section, so the placeholder appears twice in that
                        // case.
                        ShInfoList += "#{TenantInfoRow}";

                        if (!string.IsNullOrWhiteSpace(shHs.CarNo))
                        {
                            //托运信息
                            ShInfoList += "<Paragraph TextAlignment='Center' Margin='0 80 0 0'><Run FontSize='#{FontSizeTitle}'>托运交接信息</Run></Paragraph>" +
                                "<Paragraph TextAlignment='Left' Padding='0 5 0 0'>开单时间:" + shHs.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                                "<LineBreak/>运输车号:" + XamlText(shHs.CarNo) +
                                "<LineBreak/>手机:<Run FontSize='#{FontSizeLarge}'>" + XamlText(shHs.CarPhone) + "</Run>" +
                                "<LineBreak/>运输单价:" + shHs.TransportUnitFeeAsString +
                                "<LineBreak/>单据附件:" + ((shHs.AttachmentUrls != null && shHs.AttachmentUrls.Count > 0) ? "查看附件" : "") +
                                "</Paragraph><Paragraph TextAlignment='Left' BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>接货人:" + XamlText(shHs.Receiver) +
                                    "<LineBreak/>手机:<Run FontSize='#{FontSizeLarge}'>" + XamlText(shHs.ReceiverPhone) + "</Run>" +
                                    "<LineBreak/>备注:" + XamlText(shHs.Description);
                            if (shHs.PrintState == (int)SHPrintState.EnumState.hs_zf)
                            {
                                ShInfoList += "<LineBreak/>作废:(" + XamlText(TenantInfoCache.Employee.EmployeeName) + " " + shHs.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" +
                                    XamlText(shHs.RejectedDesc);
                            }
                            ShInfoList += "</Paragraph>";
                            ShInfoList += "#{TenantInfoRow}";
                        }
                        // MakeTenantInfo runs on ShInfoList alone, before ShInfoList replaces
                        // #{HsXq}. It therefore reaches the placeholders in MakeShHsXq's output
                        // and both #{TenantInfoRow} entries, but not the rest of ShHsTemplate.
                        ShInfoList = PrintTemplate.MakeTenantInfo(ShInfoList);

                        templateAsString = templateAsString.Replace("#{HsXq}", ShInfoList);

                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument(templateAsString));
                    }
                    catch (Exception e)
                    {
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }
                }
            });
        }
        /// <summary>
        /// Wide table form of a settlement. Each table row adds PrintTemplate.TableRowHeight to
        /// fixedDocHeight, and the transport block adds 266.6. The total plus HsBaseHeight and 2
        /// goes to DoPrintWide as the content height. isZf here means hs_zf only.
        /// </summary>
        private static void PrintShHsWide(ShHs shHs, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (null == printDialog)
            {
                return;
            }
            try
            {
                SaveLastPrint(shHs);

                bool isZf = shHs.PrintState == (int)SHPrintState.EnumState.hs_zf;

                string templateAsString = PrintTemplate.ShHsTemplateWide;
                
                // The transport template is inserted before the other Replace calls, so the
                // #{CarNo}, #{Receiver} and similar placeholders it brings in are filled further
                // down. #{MarginTop} is replaced only on this branch.
                bool hasTransport = false;
                if(!string.IsNullOrWhiteSpace(shHs.CarNo))
                {
                    hasTransport = true;
                    templateAsString = templateAsString.Replace("#{TransportInfo}", PrintTemplate.ShHsTransportTemplateWide);
                    templateAsString = templateAsString.Replace("#{MarginTop}", "0 70 0 0");
                }
                else
                {
                    templateAsString = templateAsString.Replace("#{TransportInfo}", "");
                }

                templateAsString = templateAsString.Replace("#{TenantName}", MakeTenantName(shHs.PrintState.GetValueOrDefault()));
                    
                templateAsString = templateAsString.Replace("#{VipInfo}", XamlText(shHs.VipName))
                    .Replace("#{BatchCode}", XamlText(shHs.BatchCode))
                    .Replace("#{CreatedTime}", shHs.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", XamlText(shHs.EmployeeName))
                    .Replace("#{OrderCode}", XamlText(shHs.HsCode))
                    .Replace("#{PrintTime}", MakePrintTime(isDirectly, shHs.CreatedTime.GetValueOrDefault(), isZf, shHs.RejectedTime.GetValueOrDefault()));

                // For example, two products with HsMode 1, no fee items and no CarNo give seven
                // rows: 2 product rows, the 货款 subtotal, 代收费, the 代收费 subtotal, 合计 and the remark
                // row, so 7 × TableRowHeight in all.
                double fixedDocHeight = 0;

                string carNo = "";
                // A car row holding the number and phone, counted as one TableRowHeight.
                if (!string.IsNullOrEmpty(shHs.CarNo))
                {
                    carNo += "<TableRow>" +
                                "<TableCell>" +
                                    "<Paragraph>" + "车号:" + XamlText(shHs.CarNo) + "</Paragraph>" +
                                "</TableCell>" +
                                "<TableCell>" +
                                    "<Paragraph>" + "手机:" + XamlText(shHs.CarPhone) + "</Paragraph>" +
                                "</TableCell>" +
                            "</TableRow>\n";
                    fixedDocHeight += PrintTemplate.TableRowHeight;
                }
                templateAsString = templateAsString.Replace("#{CarNoInfoRow}", carNo);

                string ShInfoRow = "";
                foreach (ShHsProduct product in shHs.ProductList)
                {
                    var AveragePriceString = MathCalculateUtil.ConvertToPriceString(product.AveragePrice);
                    ShInfoRow += "<TableRow>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Center'>" + XamlText(product.ProductName) + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + product.WeightByWeightUnit + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(product.PayMoney, 2) + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + AveragePriceString + "</Paragraph>" +
                            "</TableCell>" +
                        "</TableRow>\n";
                    fixedDocHeight += PrintTemplate.TableRowHeight;
                }

                ShInfoRow += "<TableRow>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Center'>" + "小计" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3' >" +
                                "<Paragraph TextAlignment='Right'>" + "货款:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.ShPayMoney.GetValueOrDefault(), 2) + "</Paragraph>" +
                            "</TableCell>" +
                        "</TableRow>\n";
                fixedDocHeight += PrintTemplate.TableRowHeight;

                string DsMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.DsMoney.GetValueOrDefault(), 2);

                // HsMode 1 prints one 代收费 row with the total in the last column; other modes print
                // one row per product with its DsMoney. Either way, a 代收费 subtotal follows.
                if (shHs.HsMode == 1)
                {
                    ShInfoRow += "<TableRow>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Center'>" + "代收费" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + "" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + "" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + DsMoneyAsString + "</Paragraph>" +
                            "</TableCell>" +
                        "</TableRow>\n";
                    fixedDocHeight += PrintTemplate.TableRowHeight;
                }
                else
                {
                    foreach (ShHsProduct product in shHs.ProductList)
                    {
                        ShInfoRow += "<TableRow>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Center'>" + XamlText(product.ProductName) + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + "" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + "" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(product.DsMoney, 2) + "</Paragraph>" +
                            "</TableCell>" +
                        "</TableRow>\n";
                        fixedDocHeight += PrintTemplate.TableRowHeight;
                    }
                }

                ShInfoRow += "<TableRow>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Center'>" + "小计" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell ColumnSpan='3' Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + "代收费:" + DsMoneyAsString + "</Paragraph>" +
                            "</TableCell>" +
                        "</TableRow>\n";
                fixedDocHeight += PrintTemplate.TableRowHeight;

                // Fee rows and their 费用支出 subtotal appear only when SzList has items. Unlike the
                // narrow form, no fee total is printed otherwise.
                if (shHs.SzList != null && shHs.SzList.Count > 0)
                {
                    foreach (ShHsSz sz in shHs.SzList)
                    {
                        ShInfoRow += "<TableRow>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Center'>" + XamlText(sz.SzTypeName) + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + "" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + "" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sz.Money, 2) + "</Paragraph>" +
                            "</TableCell>" +
                        "</TableRow>\n";
                        fixedDocHeight += PrintTemplate.TableRowHeight;
                    }
                    ShInfoRow += "<TableRow>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Center'>" + "小计" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell ColumnSpan='3' Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + "费用支出:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.SzMoney.GetValueOrDefault(), 2) + "</Paragraph>" +
                            "</TableCell>" +
                        "</TableRow>\n";
                    fixedDocHeight += PrintTemplate.TableRowHeight;
                }

                ShInfoRow += "<TableRow>" +
                            "<TableCell Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Center'>" + "合计" + "</Paragraph>" +
                            "</TableCell>" +
                            "<TableCell ColumnSpan='3' Style='{StaticResource BorderedCell}'>" +
                                "<Paragraph TextAlignment='Right'>" + "核算货款:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(shHs.HsMoney.GetValueOrDefault(), 2) + "</Paragraph>" +
                            "</TableCell>" +
                        "</TableRow>\n";
                fixedDocHeight += PrintTemplate.TableRowHeight;

                // With transport, the remark goes into #{Description} in the transport template
                // rather than into a table row. The block is counted as a fixed 266.6 instead of
                // row by row.
                if (hasTransport)
                {
                    templateAsString = templateAsString.Replace("#{CarNo}", XamlText(shHs.CarNo))
                        .Replace("#{CarPhone}", XamlText(shHs.CarPhone))
                        .Replace("#{TransportUnitFee}", shHs.TransportUnitFeeAsString)
                        .Replace("#{AttachmentUrl}", ((shHs.AttachmentUrls != null && shHs.AttachmentUrls.Count > 0) ? "查看附件" : ""))
                        .Replace("#{Receiver}", XamlText(shHs.Receiver))
                        .Replace("#{ReceiverPhone}", XamlText(shHs.ReceiverPhone))
                        .Replace("#{Description}", XamlText(shHs.Description));

                    fixedDocHeight += 266.6;
                }
                else
                {
                    // Without transport, the remark row spans all four columns, and when isZf it
                    // carries the 作废 text after a space.
                    string DescText = "备注:" + XamlText(shHs.Description);
                    if (isZf)
                    {
                        DescText += " 作废:(" + XamlText(TenantInfoCache.Employee.EmployeeName) + "&#xa0;&#xa0;" + shHs.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + XamlText(shHs.RejectedDesc);
                    }
                    ShInfoRow += "<TableRow>" +
                        "<TableCell ColumnSpan='4' Style='{StaticResource BorderedCell}'>" +
                            "<Paragraph TextAlignment='Left'>" + DescText + "</Paragraph>" +
                        "</TableCell>" +
                    "</TableRow>\n";
                    fixedDocHeight += PrintTemplate.TableRowHeight;
                }

                templateAsString = templateAsString.Replace("#{ProductListRow}", ShInfoRow);

                templateAsString = PrintTemplate.MakeTenantInfo(templateAsString, 743);

                // The table rows, HsBaseHeight and 2 together form the content height. DoPrintWide
                // then adds the 30 top margin and 10 more.
                DoPrintWide(printDialog, templateAsString, fixedDocHeight + PrintTemplate.HsBaseHeight + 2, 30);
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }

            
        }
        /// <summary>
        /// Prints an expense order. The narrow form shows header lines, the type name with its
        /// amount and payment method, then a remark paragraph; the wide form is PrintSzWide. zx_zf
        /// is the state checked for the 作废 line.
        /// </summary>
        public static void PrintSz(SzOrder szOrder, bool isDirectly)
        {
            if (szOrder == null || (IsZf(szOrder.PrintState.GetValueOrDefault())))
            {
                return;
            }
            Task.Run(() =>
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintSzWide(szOrder, isDirectly);
                }
                else
                {
                    PrintDialog printDialog = CheckPrinter();
                    if (null == printDialog)
                    {
                        return;
                    }
                    try
                    {
                        SaveLastPrint(szOrder);
                        string templateAsString = PrintTemplate.JsTemplate;

                        string TitleInfo = "时间:" + szOrder.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                                    "<LineBreak/>单号:" + XamlText(szOrder.SzCode) +
                                    "<LineBreak/>职员:" + XamlText(szOrder.EmployeeName) +
                                    "<LineBreak/>客户:" + XamlText(szOrder.VipName);
                        // 批次 is added only when BatchCode is not blank, so an order with no batch
                        // prints one line fewer.
                        if (!string.IsNullOrWhiteSpace(szOrder.BatchCode))
                        {
                            TitleInfo += "<LineBreak/>批次:" + XamlText(szOrder.BatchCode);
                        }

                        templateAsString = templateAsString.Replace("#{TenantName}", MakeTenantNameLarge())
                                .Replace("#{TitleInfo}", TitleInfo);

                        // PayMoneyAsString is used as it stands, with no rounding call here.
                        string JsInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>" +
                                XamlText(szOrder.SzTypeName) + ":<Run FontSize='#{FontSizeLarge}'>" + szOrder.PayMoneyAsString + "</Run> " +
                                "<LineBreak/>支付:" + XamlText(szOrder.ZFFS) +
                                "</Paragraph>";
                        templateAsString = templateAsString.Replace("#{JsInfo}", JsInfo);

                        bool isZf = szOrder.PrintState == (int)SHPrintState.EnumState.zx_zf;
                        StringBuilder stringBuilder = new StringBuilder("");
                        // The remark paragraph is built only when there is a remark or a 作废 line;
                        // when both are present, a line break separates them. The paragraph goes
                        // into #{VipInfoRow}; otherwise an empty string removes that placeholder.
                        if (!string.IsNullOrWhiteSpace(szOrder.Description) || isZf)
                        {
                            stringBuilder.Append("<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>");
                            if (!string.IsNullOrWhiteSpace(szOrder.Description))
                            {
                                stringBuilder.Append("备注:").Append(XamlText(szOrder.Description));
                            }
                            if (isZf)
                            {
                                if (!string.IsNullOrWhiteSpace(szOrder.Description))
                                {
                                    stringBuilder.Append("<LineBreak />");
                                }
                                stringBuilder.Append("作废:(").Append(XamlText(TenantInfoCache.Employee.EmployeeName))
                                    .Append(" ").Append(szOrder.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm")).Append(")")
                                    .Append(XamlText(szOrder.RejectedDesc));
                            }
                            stringBuilder.Append("</Paragraph>");
                        }
                        templateAsString = templateAsString.Replace("#{VipInfoRow}", stringBuilder.ToString());

                        templateAsString = PrintTemplate.MakeTenantInfo(templateAsString);

                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument(templateAsString));
                    }
                    catch (Exception e)
                    {
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }
                }
            });
        }
        /// <summary>
        /// accountBalance is the client's account balance. A positive value prints as a prepaid balance. Zero
        /// or negative prints as debt owed, shown as its absolute value.
        /// </summary>
        public static void PrintVipJs(VipPay vipPay, double accountBalance, bool isDirectly)
        {
            // The null and IsZf checks run before the task starts. accountBalance is read only in
            // the narrow form; the wide form, PrintVipJsWide, prints no balance.
            if (vipPay == null || (IsZf(vipPay.PrintState.GetValueOrDefault())))
            {
                return;
            }
            Task.Run(() =>
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintVipJsWide(vipPay, isDirectly);
                }
                else
                {
                    PrintDialog printDialog = CheckPrinter();
                    if (null == printDialog)
                    {
                        return;
                    }
                    try
                    {
                        SaveLastPrint(vipPay);
                        string templateAsString = PrintTemplate.JsTemplate;

                        string TitleInfo = "时间:" + vipPay.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                                    "<LineBreak/>单号:" + XamlText(vipPay.PayCode) +
                                    "<LineBreak/>职员:" + XamlText(vipPay.EmployeeName);

                        templateAsString = templateAsString.Replace("#{TenantName}", MakeTenantNameLarge())
                                .Replace("#{TitleInfo}", TitleInfo);

                        string JsInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
                        // js states print the amount, 抹零 when it is above zero, and the payment
                        // method. yfyj states print the amount and method. tk prints the absolute
                        // amount with 退款方式, so a negative refund value such as -80 prints as 80.
                        // Any other state leaves an empty paragraph.
                        if (vipPay.PrintState == (int)SHPrintState.EnumState.js || vipPay.PrintState == (int)SHPrintState.EnumState.js_zf)
                        {
                            JsInfo += "金额:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayMoney.GetValueOrDefault(), 2) + "</Run>";
                            if (vipPay.PayDiscountMoney.GetValueOrDefault() > 0)
                            {
                                JsInfo += "<LineBreak/>抹零:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayDiscountMoney.GetValueOrDefault(), 2) + "</Run>";
                            }
                            JsInfo += "<LineBreak/>支付方式:" + XamlText(vipPay.ZFFS);
                        }
                        else if (vipPay.PrintState == (int)SHPrintState.EnumState.yfyj || vipPay.PrintState == (int)SHPrintState.EnumState.yfyj_zf)
                        {
                            JsInfo += "金额:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayMoney.GetValueOrDefault(), 2) + "</Run>";
                            JsInfo += "<LineBreak/>支付方式:" + XamlText(vipPay.ZFFS);
                        }
                        else if (vipPay.PrintState == (int)SHPrintState.EnumState.tk)
                        {
                            JsInfo += "金额:<Run FontSize='#{FontSizeLarge}'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(vipPay.PayMoney.GetValueOrDefault()), 2) + "</Run>";
                            JsInfo += "<LineBreak/>退款方式:" + XamlText(vipPay.ZFFS);
                        }
                        JsInfo += "</Paragraph>";
                        templateAsString = templateAsString.Replace("#{JsInfo}", JsInfo);

                        // JsInfo is reused here: the amount section has already been placed, so
                        // the variable now builds #{VipInfoRow}. With accountBalance -120.5, the
                        // absolute value 120.5 is printed after 应收欠款. A balance of exactly 0 also
                        // gets the 应收欠款 label.
                        JsInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>" +
                            "客户:" + XamlText(vipPay.VipName) + "&#xa0;&#xa0;" + (accountBalance > 0 ? "预付余额:" : "应收欠款:") + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(accountBalance), 2);
                        JsInfo += "</Paragraph>";

                        bool isZf = vipPay.PrintState == (int)SHPrintState.EnumState.js_zf
                            || vipPay.PrintState == (int)SHPrintState.EnumState.yfyj_zf;

                        // isBackdated compares the two nullable times. It is true when they differ
                        // or when only one of them is null. A backdated payment gets a 结: line
                        // showing CreatedTime as MM-dd.
                        bool isBackdated = vipPay.RecordedTime != vipPay.CreatedTime;

                        // The remark paragraph holds up to three lines: 结:, 备注 and 作废. Line breaks
                        // are written only between lines that are present, so any single line
                        // prints without a leading break.
                        if (!string.IsNullOrWhiteSpace(vipPay.Description) || isZf || isBackdated)
                        {
                            JsInfo += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                            if (isBackdated)
                            {
                                JsInfo += "结:" + vipPay.CreatedTime.GetValueOrDefault().ToString("MM-dd");
                            }
                            if (!string.IsNullOrWhiteSpace(vipPay.Description))
                            {
                                if (isBackdated)
                                {
                                    JsInfo += "<LineBreak />";
                                }
                                JsInfo += "备注:" + XamlText(vipPay.Description);
                            }
                            if (isZf)
                            {
                                if (!string.IsNullOrWhiteSpace(vipPay.Description) || isBackdated)
                                {
                                    JsInfo += "<LineBreak />";
                                }
                                JsInfo += "作废:(" + XamlText(TenantInfoCache.Employee.EmployeeName) + "&#xa0;&#xa0;" + vipPay.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + XamlText(vipPay.RejectedDesc);
                            }
                            JsInfo += "</Paragraph>";
                        }
                        templateAsString = templateAsString.Replace("#{VipInfoRow}", JsInfo);

                        templateAsString = PrintTemplate.MakeTenantInfo(templateAsString);

                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument(templateAsString));
                    }
                    catch (Exception e)
                    {
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }
                }
            });
        }
        /// <summary>
        /// Wide form of a payment receipt. The header shows RecordedTime as the entry time, while
        /// the print time passes CreatedTime to MakePrintTime. DoPrintWide receives -1 as
        /// docHeight, so it starts from its fixed 341 height, with a 50 top margin.
        /// </summary>
        private static void PrintVipJsWide(VipPay vipPay, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (null == printDialog)
            {
                return;
            }
            try
            {
                SaveLastPrint(vipPay);

                bool isZf = vipPay.PrintState == (int)SHPrintState.EnumState.js_zf
                    || vipPay.PrintState == (int)SHPrintState.EnumState.yfyj_zf;
                string templateAsString = PrintTemplate.JsTemplateWide;

                templateAsString = templateAsString.Replace("#{TenantName}", MakeTenantName(vipPay.PrintState.GetValueOrDefault()))
                    .Replace("#{VipInfo}", "客户:" + XamlText(vipPay.VipName))
                    .Replace("#{VipMobilePhone}", "手    机:" + XamlText(vipPay.VipMobilePhone))
                    .Replace("#{CreatedTime}", "录入时间:" + vipPay.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + XamlText(vipPay.EmployeeName))
                    .Replace("#{OrderCode}", "单据编号:" + XamlText(vipPay.PayCode))
                    .Replace("#{PrintTime}", "打印时间:" + MakePrintTime(isDirectly, vipPay.CreatedTime.GetValueOrDefault(), isZf, vipPay.RejectedTime.GetValueOrDefault()));

                string JsRow = "";
                // js states get three rows: the amount with its Dx.MoneyToUpper text, 抹零 in the
                // same form, and the payment method spanning two columns. Both MoneyToUpper calls
                // receive the already rounded strings.
                if (vipPay.PrintState == (int)SHPrintState.EnumState.js || vipPay.PrintState == (int)SHPrintState.EnumState.js_zf)
                {
                    string PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayMoney.GetValueOrDefault(), 2);
                    string DiscountMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(vipPay.PayDiscountMoney.GetValueOrDefault(), 2);
                    JsRow += "<TableRow>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + "金额" + "</Paragraph>" +
                                    "</TableCell>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + "￥" + PayMoney + "</Paragraph>" +
                                    "</TableCell>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + RenlaDex.common.Dx.MoneyToUpper(PayMoney) + "</Paragraph>" +
                                    "</TableCell>" +
                                "</TableRow>\n" +
                                "<TableRow>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + "抹零" + "</Paragraph>" +
                                    "</TableCell>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + "￥" + DiscountMoney + "</Paragraph>" +
                                    "</TableCell>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + RenlaDex.common.Dx.MoneyToUpper(DiscountMoney) + "</Paragraph>" +
                                    "</TableCell>" +
                                "</TableRow>\n" +
                                "<TableRow>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + "支付方式" + "</Paragraph>" +
                                    "</TableCell>" +
                                    "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>" +
                                        "<Paragraph TextAlignment='Center'>" + XamlText(vipPay.ZFFS) + "</Paragraph>" +
                                    "</TableCell>" +
                                "</TableRow>\n";
                    templateAsString = templateAsString.Replace("#{JsRow}", JsRow);
                }
                else if (vipPay.PrintState == (int)SHPrintState.EnumState.yfyj || vipPay.PrintState == (int)SHPrintState.EnumState.yfyj_zf
                    || vipPay.PrintState == (int)SHPrintState.EnumState.tk)
                {
                    // yfyj and tk print the absolute amount twice, once as figures and once
                    // through Dx.MoneyToUpper, followed by the payment method.
                    string PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(vipPay.PayMoney.GetValueOrDefault()), 2);
                    JsRow += "<TableRow>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + "金额(小写)" + "</Paragraph>" +
                                    "</TableCell>" +
                                    "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>" +
                                        "<Paragraph TextAlignment='Center'>" + "￥" + PayMoney + "</Paragraph>" +
                                    "</TableCell>" +
                                "</TableRow>\n" +
                                "<TableRow>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + "金额(大写)" + "</Paragraph>" +
                                    "</TableCell>" +
                                    "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>" +
                                        "<Paragraph TextAlignment='Center'>" + RenlaDex.common.Dx.MoneyToUpper(PayMoney) + "</Paragraph>" +
                                    "</TableCell>" +
                                "</TableRow>\n" +
                                "<TableRow>" +
                                    "<TableCell Style='{StaticResource BorderedCell}'>" +
                                        "<Paragraph TextAlignment='Center'>" + "支付方式" + "</Paragraph>" +
                                    "</TableCell>" +
                                    "<TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>" +
                                        "<Paragraph TextAlignment='Center'>" + XamlText(vipPay.ZFFS) + "</Paragraph>" +
                                    "</TableCell>" +
                                "</TableRow>\n";
                    templateAsString = templateAsString.Replace("#{JsRow}", JsRow);
                }

                string Description = XamlText(vipPay.Description);
                //普通结算 或 预先预收核对 时需要增加结算时间
                bool isBackdated = vipPay.RecordedTime != vipPay.CreatedTime;
                // When the recorded and created times differ, the remark is prefixed with (结: and
                // CreatedTime as MM-dd), so the slip shows both times.
                if (isBackdated)
                {
                    Description = "(结:" + vipPay.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")" + XamlText(vipPay.Description);
                }

                // The 作废 text comes from MakeZfBz only when isZf; otherwise an empty string is
                // passed. The last argument is 3.
                templateAsString = PrintTemplate.MakeBzWide(templateAsString, Description,
                    isZf ? MakeZfBz(vipPay.RejectedTime.GetValueOrDefault(), vipPay.RejectedDesc) : "", 3);

                templateAsString = PrintTemplate.MakeTenantInfo(templateAsString, 743);

                DoPrintWide(printDialog, templateAsString, -1, 50);
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
        /// <summary>
        /// Wide form of an expense order. The title, order content and tenant info all come from
        /// PrintTemplate helpers. DoPrintWide receives -1 and 50, the same height and margin as the
        /// wide payment receipt.
        /// </summary>
        private static void PrintSzWide(SzOrder szOrder, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (null == printDialog)
            {
                return;
            }
            try
            {
                SaveLastPrint(szOrder);
                string templateAsString = PrintTemplate.SzTemplateWide;

                templateAsString = templateAsString.Replace("#{TenantName}", MakeTenantName(szOrder.PrintState.GetValueOrDefault()));

                templateAsString = PrintTemplate.MakeSzTitle(templateAsString, szOrder, isDirectly);

                templateAsString = PrintTemplate.MakeSzOrderContentWide(templateAsString, szOrder);

                templateAsString = PrintTemplate.MakeTenantInfo(templateAsString, 743);

                DoPrintWide(printDialog, templateAsString, -1, 50);
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
        /// <summary>
        /// Reprints PrintConfig.LastPrintObject according to its runtime type. It passes isDirectly
        /// as false, so wide receipts show the current time as 打印时间. A VipPay's balance is not
        /// stored with it, so it is read again through VipService.SelectAccountBalance. Each Print
        /// method saves the object again when it prints, so repeated calls keep reprinting it until
        /// another print replaces it. Types not listed are ignored.
        /// </summary>
        public static void RepeatPrint()
        {
            try
            {
                if (PrintConfig.LastPrintObject == null)
                    return;
                else if (PrintConfig.LastPrintObject is Sh)
                {
                    PrintSh((Sh)PrintConfig.LastPrintObject, false);
                }
                else if (PrintConfig.LastPrintObject is ShHs)
                {
                    PrintShHs((ShHs)PrintConfig.LastPrintObject, false);
                }
                else if (PrintConfig.LastPrintObject is VipPay)
                {
                    VipPay vipPay = (VipPay)PrintConfig.LastPrintObject;
                    double accountBalance = vip.service.VipService.SelectAccountBalance(vipPay.VipId);
                    PrintVipJs(vipPay, accountBalance, false);
                }
                else if (PrintConfig.LastPrintObject is SzOrder)
                {
                    PrintSz((SzOrder)PrintConfig.LastPrintObject, false);
                }
                else if(PrintConfig.LastPrintObject is HandingCost)
                {
                    PrintHandingCost((HandingCost)PrintConfig.LastPrintObject);
                }
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
        /// <summary>
        /// Returns a PrintDialog bound to the configured queue, or logs and returns null when no
        /// printer name is set or no installed printer matches. Each print path calls this first
        /// and stops on null. The dialog is not shown here; it only carries the queue, ticket and
        /// printable area for DoPrint and DoPrintWide.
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
            PrintQueue printServer = SelectedPrintServer(printerName);
            if (printServer == null)
            {
                App.log.Error("没有找到打印机！");
                return null;
            }
            printDialog.PrintQueue = printServer;
            return printDialog;
        }
        /// <summary>
        /// Formats the bracketed 作废 detail: the employee name from TenantInfoCache.Employee, two
        /// non-breaking spaces and the rejected time as MM-dd HH:mm, followed by the escaped desc.
        /// PrintVipJsWide passes the result to MakeBzWide.
        /// </summary>
        public static string MakeZfBz(DateTime rejectedTime, string desc)
        {
            return "(" + XamlText(TenantInfoCache.Employee.EmployeeName) + "&#xa0;&#xa0;" + rejectedTime.ToString("MM-dd HH:mm")
                + ")" + XamlText(desc);
        }
        /// <summary>
        /// SecurityElement.Escape turns &lt;, &gt;, &amp;, " and ' into XML entities, so a name
        /// such as A&amp;B becomes A&amp;amp;B and parses as plain text inside the markup. null is
        /// passed through unchanged, and the callers' concatenation then treats it as empty.
        /// </summary>
        private static string XamlText(string value)
        {
            return value == null ? null : SecurityElement.Escape(value);
        }
        /// <summary>
        /// Stores a reference to the object, so later changes to the same instance show up in a
        /// reprint.
        /// </summary>
        private static void SaveLastPrint(object o)
        {
            PrintConfig.LastPrintObject = o;
        }
        /// <summary>
        /// Builds the escaped tenant name from TenantInfoCache, followed by a bracketed document
        /// type for the given state. Each zf state shares its base state's suffix, with zf itself
        /// sharing cj's, and a state outside the list gets no suffix. For cz the result is the name
        /// plus (待去皮); a blank tenant name gives 未设置店铺名称(待去皮).
        /// </summary>
        private static string MakeTenantName(int printState = 0)
        {
            string bizType = "";
            if(printState == (int)SHPrintState.EnumState.cj 
                || printState == (int)SHPrintState.EnumState.zf)
            {
                bizType = "(开单)";
            }
            else if (printState == (int)SHPrintState.EnumState.cz)
            {
                bizType = "(待去皮)";
            }
            else if(printState == (int)SHPrintState.EnumState.sz
                || printState == (int)SHPrintState.EnumState.sz_zf)
            {
                bizType = "(称重单)";
            }
            else if(printState == (int)SHPrintState.EnumState.fk
                || printState == (int)SHPrintState.EnumState.fk_zf)
            {
                bizType = "(付款单)";
            }
            else if(printState == (int)SHPrintState.EnumState.hs
                || printState == (int)SHPrintState.EnumState.hs_zf)
            {
                bizType = "(核算单)";
            }
            else if(printState == (int)SHPrintState.EnumState.zx
                || printState == (int)SHPrintState.EnumState.zx_zf)
            {
                bizType = "(支出单)";
            }
            else if(printState == (int)SHPrintState.EnumState.js 
                || printState == (int)SHPrintState.EnumState.js_zf)
            {
                bizType = "(结算单)";
            }
            else if(printState == (int)SHPrintState.EnumState.yfyj
                || printState == (int)SHPrintState.EnumState.yfyj_zf)
            {
                bizType = "(预付单)";
            }
            else if(printState == (int)SHPrintState.EnumState.tk)
            {
                bizType = "(退款单)";
            }
            string tenantName = TenantInfoCache.TenantInfo.TenantName;
            return (string.IsNullOrWhiteSpace(tenantName) ? "未设置店铺名称" : XamlText(tenantName)) + bizType;
        }
        /// <summary>
        /// With isDirectly, the printed time is the record's own time: RejectedTime for a zf
        /// record, the recorded time otherwise. Without it, as in RepeatPrint, the printed time is
        /// the current time from TimeInterval. Both branches format as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public static string MakePrintTime(bool isDirectly, DateTime recordedTime, bool isZf, DateTime rejectedTime)
        {
            if (isDirectly)
            {
                if (isZf)
                {
                    return rejectedTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    return recordedTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            else
            {
                return TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        /// <summary>
        /// Queries WMI's Win32_Printer class for every printer and uses the first whose Name
        /// contains printerName. This is the same substring rule as SelectedPrintServer, but it
        /// takes the first match instead of the last. It returns false when the name is blank, when
        /// no printer matches, or when WorkOffline reads true.
        /// </summary>
        private static bool IsPrinterOnline(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return false;
            }
            ManagementScope theScope = new ManagementScope(@"\root\cimv2");
            theScope.Connect();
            using (ManagementObjectSearcher searcher1 =
              new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            using (ManagementObjectCollection printers = searcher1.Get())
            {
                string name = "";
                foreach (ManagementBaseObject printer in printers)
                {
                    ManagementObject printer1 = (ManagementObject)printer;
                    name = printer1["Name"].ToString();
                    if (name.Contains(printerName))
                    {
                        // WorkOffline is read through ToString and lowercased, so both True and
                        // true count as offline.
                        if ("true".Equals(printer1["WorkOffline"].ToString().ToLower()))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Parses template into a FlowDocument and prints it on the wide form. Outside size 11, the
        /// page length comes from the content height: a positive docHeight plus topMargin plus 10,
        /// or 341 when docHeight is 0 or less. That height is rounded up to whole pages for sizes
        /// 13 to 15, or used directly for 16. Size 11 uses a fixed page width and lets the
        /// paginator split pages. Parsing happens outside the try, so a malformed template fails
        /// into the caller's catch.
        /// </summary>
        private static void DoPrintWide(PrintDialog printDialog, string template, double docHeight, double topMargin = 30)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(template));
            // DTD processing is prohibited, so a template containing a DOCTYPE throws instead of
            // being processed.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            // as yields null when the root element is not a FlowDocument; reading
            // DocumentPaginator below then throws, and the caller's catch logs it.
            FlowDocument doc = XamlReader.Load(reader) as FlowDocument;

            string print_wide_size = PrintConfig.Get("print_wide_size");
            double docWide = 793;
            double printableAreaHeight = printDialog.PrintableAreaHeight;
            DocumentPaginator paginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;
            //长款
            if (print_wide_size != "11")
            {
                double newDocHeight = docHeight <= 0 ? 341 : docHeight + topMargin + 10;
                if (string.IsNullOrWhiteSpace(print_wide_size))
                {
                    // A missing setting behaves as size 15.
                    print_wide_size = "15";
                }
                if (print_wide_size == "16")
                {
                    // Size 16 makes the page exactly as tall as the content plus 10, with a
                    // minimum of 351.999. A docHeight of -1 gives 341 + 10 = 351, which is raised
                    // to 351.999, while 400 with topMargin 30 gives 450.
                    printableAreaHeight = newDocHeight = newDocHeight + 10;
                    if (newDocHeight < 351.999)
                    {
                        printableAreaHeight = newDocHeight = 351.999;
                    }
                }
                else
                {
                    // Sizes 15, 14 and 13 set the page height; any other value keeps the printer's
                    // own PrintableAreaHeight.
                    if (print_wide_size == "15")
                    {
                        printableAreaHeight = 351.999;
                    }
                    else if (print_wide_size == "14")
                    {
                        printableAreaHeight = 529.066;
                    }
                    else if (print_wide_size == "13")
                    {
                        printableAreaHeight = 1058.132;
                    }
                    // Rounds up to whole pages. For example, 440 on size 15 gives (Floor(440 /
                    // 351.999) + 1) × 351.999 = 2 × 351.999 = 703.998. A height that is an exact
                    // multiple also gains one more page, because the + 1 is added regardless.
                    newDocHeight = (Math.Floor(newDocHeight / printableAreaHeight) + 1) * printableAreaHeight;
                }

                // The media size uses the printer's printable width and the computed height; the
                // document's own page size is not set on this branch.
                printDialog.PrintTicket.PageMediaSize = new PageMediaSize(printDialog.PrintableAreaWidth, newDocHeight);
            }
            else
            {
                doc.PageWidth = docWide; //297mm 1123 21cm 794 15cm 567 10cm 396 3cm 113 2cm 74
                // The page height is the printable height less 40, and ComputePageCount lays out
                // the pages before printing.
                doc.PageHeight = printDialog.PrintableAreaHeight - 40;
                paginator.ComputePageCount();
            }

            // Borderless is requested on both branches. Left padding 20 and topMargin position the
            // content, with no right or bottom padding.
            printDialog.PrintTicket.PageBorderless = PageBorderless.Borderless;
            doc.PagePadding = new Thickness(20, topMargin, 0, 0);

            try
            {
                // A queue that does not report IsDirect prints at once. A direct queue prints only
                // if IsPrinterOnline finds it and it is not marked offline; when that check fails,
                // nothing is printed and nothing is logged.
                if (!printDialog.PrintQueue.IsDirect || (printDialog.PrintQueue.IsDirect && IsPrinterOnline(printDialog.PrintQueue.Name)))
                {
                    // print_times is clamped to 1–3 copies. A missing setting converts to 0 and
                    // becomes 1. A non-numeric setting throws FormatException, which the catch
                    // below logs, so nothing prints.
                    int printTimes = Convert.ToInt32(PrintConfig.Get("print_times"));
                    if (printTimes > 3)
                        printTimes = 3;
                    if (printTimes < 1)
                        printTimes = 1;
                    for (int i = 0; i < printTimes; i++)
                    {
                        // Each pass sends the same paginator as a separate job with an empty
                        // description.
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
        /// Narrow-roll printing: parses template the same way as DoPrintWide, centers the content
        /// for the paper width chosen by print_size, and prints print_times copies. PageHeight
        /// 10000 keeps a receipt on a single tall page unless its content runs longer than that.
        /// </summary>
        private static void DoPrint(PrintDialog printDialog, string template)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(template));
            reader.DtdProcessing = DtdProcessing.Prohibit;
            FlowDocument doc = XamlReader.Load(reader) as FlowDocument;
            DocumentPaginator paginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;

            double bufferLeft = printDialog.PrintableAreaWidth;
            string print_size = PrintConfig.Get("print_size");
            // print_size 1, 2 and any other value select widths 183, 240 and 272. The left padding
            // centers that width in the printable area: a printable width of 300 with size 1 gives
            // (300 − 183) / 2 = 58.5. When the printable width is smaller than the paper width,
            // bufferLeft is raised to match it, so the padding is 0 rather than negative.
            if (print_size == "1")
            {
                //58mm 纸 183
                if (bufferLeft < 183)
                    bufferLeft = 183;
                doc.PagePadding = new Thickness((bufferLeft - 183) / 2, 0, 0, 0);
            }
            else if (print_size == "2")
            {
                //76mm 纸 240
                if (bufferLeft < 240)
                    bufferLeft = 240;
                doc.PagePadding = new Thickness((bufferLeft - 240) / 2, 0, 0, 0);
            }
            else
            {
                //80mm 纸 272
                if (bufferLeft < 272)
                    bufferLeft = 272;
                doc.PagePadding = new Thickness((bufferLeft - 272) / 2, 0, 0, 0);
            }
            doc.PageHeight = 10000;

            try
            {
                // Same online check and copy limit as DoPrintWide: a direct queue must be found
                // online, and print_times is clamped to 1–3.
                if (!printDialog.PrintQueue.IsDirect || (printDialog.PrintQueue.IsDirect && IsPrinterOnline(printDialog.PrintQueue.Name)))
                {
                    int printTimes = Convert.ToInt32(PrintConfig.Get("print_times"));
                    if (printTimes > 3)
                        printTimes = 3;
                    if (printTimes < 1)
                        printTimes = 1;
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
