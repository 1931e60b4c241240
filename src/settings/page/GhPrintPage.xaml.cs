/*
 * Drives a ticket print settings page. The constructor caps the preview width and queues PageLoad
 * onto the UI thread. PageLoad lists local printers, loads saved rows from t_print_config into the
 * settings model, binds the combo boxes and the sample product list, and applies the first font
 * and size layout. Selection handlers later rewrite the same named page resources from the model's
 * current values. The print button sends a fixed sample ticket whose kind depends on the login
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RenlaDex.common;
using RenlaDex.confirm.window;
using RenlaDex.gh.model;
using RenlaDex.login.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.settings.window;
using RenlaDex.sh.model;

namespace RenlaDex.settings.page
{
    /// <summary> 
    /// 果蔬小票设置
    /// </summary>
    public partial class GhPrintPage
    {
        private readonly GhSettingsWindow _settingsWindow;
        /// <summary>
        /// Printer choices built in PageLoad; each entry uses the queue's short Name as both Id and
        /// Name.
        /// </summary>
        private readonly ObservableCollection<PrintConfigModel> _printConfigModels = new ObservableCollection<PrintConfigModel>();

        /// <summary>
        /// Serves as the page's DataContext, and the font and size methods read its current values.
        /// </summary>
        private readonly PrintSettingsModel _printSettingsModel = new PrintSettingsModel();

        /// <summary>
        /// The wide ticket preview gets 60% of the primary screen width, capped at 1152 in the
        /// constructor.
        /// </summary>
        private readonly double _wideTicketWidth = SystemParameters.PrimaryScreenWidth * 0.6;

        /// <summary>
        /// A single sample product that feeds ProductListBox.
        /// </summary>
        private readonly List<Gh> _gh = new List<Gh>
        {
            new Gh
            {
                ProductName = "土豆",
                TareWeight = 100,
                Price = 1
            }
        };

        public GhPrintPage(GhSettingsWindow settingsWindow)
        {
            InitializeComponent();
            _settingsWindow = settingsWindow;

            // Example: 1920 × 0.6 = 1152 stays 1152, 2560 × 0.6 = 1536 becomes 1152, and 1366 ×
            // 0.6 = 819.6 is kept.
            _wideTicketWidth = _wideTicketWidth > 1152 ? 1152 : _wideTicketWidth;
            Resources["WideTicketWidth"] = _wideTicketWidth;
            // The constructor does not wait for loading; the background task marshals PageLoad
            // back onto the UI thread, which the printer queues and controls need.
            Task.Run(() =>
            {
                Dispatcher.Invoke(PageLoad);
            });
        }

        private void PrintSizeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null size falls back to "3", the widest layout, and fonts are reapplied with each
            // size change.
            SetPrintSize(_printSettingsModel.PrintSize ?? "3");
            SetFontSize();
        }

        private void SetFontSize()
        {
            // A null value converts to 0, and a non-numeric string throws a FormatException.
            var printFontSize = Convert.ToDouble(_printSettingsModel.PrintFontSize);
            Resources["PrintFontSize"] = printFontSize;
            // Mode "1" keeps the large font equal to the normal one; any other mode adds 4, so 12
            // gives a large size of 16.
            if (_printSettingsModel.PrintFontMode == "1")
            {
                Resources["PrintFontSizeLarge"] = printFontSize;
            }
            else
            {
                Resources["PrintFontSizeLarge"] = printFontSize + 4;
            }
        }

        private void PrintFontModeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetFontSize();
        }

        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The test print reads the saved printer setting; choosing a printer in the combo
            // saves it at once (PrintSettingsModel.PrinterName).
            var printerName = PrintConfig.Get("printer_name");
            if (string.IsNullOrWhiteSpace(printerName))
            {
                // The dialog is modal and owned by the settings window, and nothing is printed.
                new MessageWindow("请先选择打印机！", false, false, _settingsWindow, MessageType.Info).ShowDialog();
                return;
            }

            // 代收端打印示例收货单
            if (LoginWindow.CurrentMode == Constants.ShMode)
            {
                // Sample receipt for this mode; the early return stops the Gh sample below from
                // also printing.
                PrintUtils.PrintCjTest(new Sh
                {
                    CreatedTime = DateTime.Parse("2020-03-01 09:08:28"),
                    CjPx = 1,
                    VipPx = 1,
                    EmployeeCode = "0000",
                    VipName = "示例会员",
                    Seller = "昌盛公司",
                    ProductName = "优质老姜",
                    Price = 1.5,
                    CjDesc = "开单备注"
                });
                return;
            }

            var gh = new Gh
            {
                CreatedTime = DateTime.Parse("2020-03-01 09:08:28"),
                KdPx = 1,
                VipPx = 1,
                EmployeeCode = "0000",
                VipName = "示例会员",
                Seller = "昌盛公司",
                ProductName = "优质老姜",
                Price = 1.5,
                CarNo = "京A 12345",
                TareWeight = 100,
                KdDesc = "开单备注"
            };
            GhPrintUtils.PrintKdTest(gh);
        }

        void PageLoad()
        {
            //获取windows打印机列表  
            using (var server = new LocalPrintServer())
            using (var queues = server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local }))
            {
                foreach (var queue in queues)
                {
                    using (queue)
                    {
                        // "XPS" and "Fax" are matched case-sensitively, while "onenote" and "pdf"
                        // are matched in any case.
                        if (queue.FullName.Contains("XPS") ||
                            queue.FullName.Contains("Fax") ||
                            queue.FullName.ToLower().Contains("onenote") || queue.FullName.ToLower().Contains("pdf")) continue;
                        var queueName = queue.Name;
                        _printConfigModels.Add(new PrintConfigModel
                        {
                            Id = queueName,
                            Name = queueName,
                        });
                    }
                }
            }

            var printConfigList = SqliteHelper.Instance.Query<PrintConfig>(Constants.AutoMode, "select * from t_print_config");
            // Saved settings must be in the model before it becomes the DataContext, so the bound
            // controls show them on first display.
            _printSettingsModel.SetDefaultFromPrintConfigList(printConfigList);
            // PageLoad already runs on the UI thread, so this Invoke executes at once rather than
            // queueing.
            Dispatcher.Invoke(() =>
            {
                PrinterComboBox.ItemsSource = _printConfigModels;
                PrintTimesComboBox.ItemsSource = PrintConfig.PrintTimesSource;
                PrintTicketModeComboBox.ItemsSource = PrintConfig.PrintTicketModeSource;
                PrintSizeComboBox.ItemsSource = PrintConfig.PrintSizeSource;
                PrintFontSizeModeComboBox.ItemsSource = PrintConfig.PrintFontSizeModeSource;
                ProductListBox.ItemsSource = _gh;
                PrintWideSizeComboBox.ItemsSource = PrintConfig.PrintWideSizeSource;
                DataContext = _printSettingsModel;

                // Runs after DataContext is set, so the first layout matches the loaded settings
                // without waiting for a selection event.
                SetFontSize();
                SetPrintSize(_printSettingsModel.PrintSize);
            });
        }

        /// <summary>
        /// Three layouts: "3", null or blank → 272 wide; "2" → 240; any other value → 186. In each,
        /// the half width is exactly half the page width.
        /// </summary>
        private void SetPrintSize(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value == "3")
            {
                Resources["PrintPageWidth"] = 272.0;
                Resources["PrintPageHalfWidth"] = new GridLength(136);
                Resources["PrintProductNameWidth"] = new GridLength(73);
                Resources["PrintProductCountWidth"] = new GridLength(42);
                Resources["PrintProductPriceWidth"] = new GridLength(70);
                Resources["PrintTotalPriceWidth"] = new GridLength(87);
            }
            else if (value == "2")
            {
                Resources["PrintPageWidth"] = 240.0;
                Resources["PrintPageHalfWidth"] = new GridLength(120);
                Resources["PrintProductNameWidth"] = new GridLength(65);
                Resources["PrintProductCountWidth"] = new GridLength(37);
                Resources["PrintProductPriceWidth"] = new GridLength(62);
                Resources["PrintTotalPriceWidth"] = new GridLength(76);
            }
            else
            {
                Resources["PrintPageWidth"] = 186.0;
                Resources["PrintPageHalfWidth"] = new GridLength(93);
                Resources["PrintProductNameWidth"] = new GridLength(58);
                Resources["PrintProductCountWidth"] = new GridLength(30);
                Resources["PrintProductPriceWidth"] = new GridLength(42);
                Resources["PrintTotalPriceWidth"] = new GridLength(55);
            }
        }
    }
}
