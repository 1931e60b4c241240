/*
 * Backs the print settings page. Each property's setter goes through SetValue, which stores the
 * field, raises PropertyChanged and, when given a key, writes that key to t_print_config at once.
 * SetDefaultFromPrintConfigList fills the fields from saved rows with a null key, so loading does
 * not write back. PrintFontSize never writes through its own setter, because it passes a null key.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.Properties;

namespace RenlaDex.print.model
{
    /// <summary>
    /// 打印设置页的状态；选择打印机、份数、小票模式、纸张宽度、宽票纸张、字体模式时即保存到 t_print_config
    /// </summary>
    public class PrintSettingsModel : INotifyPropertyChanged
    {
        private string _printerName;
        private string _printTimes;
        private string _printTicketMode;
        private string _printWideSize;
        private string _printSize;
        private string _printFontMode;
        /// <summary>
        /// The only field with a default; the others stay null until set or loaded.
        /// </summary>
        private string _printFontSize = "15";

        /// <summary>
        /// printer_name：打印机名称
        /// </summary>
        public string PrinterName
        {
            get { return _printerName; }
            set { SetValue(ref _printerName, value, "printer_name"); }
        }

        /// <summary>
        /// print_times：打印份数 1-3
        /// </summary>
        public string PrintTimes
        {
            get { return _printTimes; }
            set { SetValue(ref _printTimes, value, "print_times"); }
        }

        /// <summary>
        /// print_ticket_mode：w 宽票，其余为窄票
        /// </summary>
        public string PrintTicketMode
        {
            get { return _printTicketMode; }
            set { SetValue(ref _printTicketMode, value, "print_ticket_mode"); }
        }

        /// <summary>
        /// print_wide_size：宽票纸张 11、13、14、15、16
        /// </summary>
        public string PrintWideSize
        {
            get { return _printWideSize; }
            set { SetValue(ref _printWideSize, value, "print_wide_size"); }
        }

        /// <summary>
        /// print_size：1 58mm、2 76mm、3 80mm
        /// </summary>
        public string PrintSize
        {
            get { return _printSize; }
            set { SetValue(ref _printSize, value, "print_size"); }
        }

        /// <summary>
        /// print_font_mode：1 标准、2 大字
        /// </summary>
        public string PrintFontMode
        {
            get { return _printFontMode; }
            set { SetValue(ref _printFontMode, value, "print_font_mode"); }
        }

        /// <summary>
        /// print_font_size，默认 15
        /// </summary>
        public string PrintFontSize
        {
            get { return _printFontSize; }
            // With a null key, this value is only kept in memory and raised to the UI.
            set { SetValue(ref _printFontSize, value, null); }
        }

        /// <summary>
        /// 用已保存的设置作初值（不回写数据库）；没保存的项保持默认
        /// </summary>
        public void SetDefaultFromPrintConfigList(List<PrintConfig> list)
        {
            // Rows are read in list order, so a repeated key leaves its last non-blank value.
            // Unknown keys are skipped.
            foreach (var printConfig in list)
            {
                // Blank values are skipped, so a saved empty print_font_size still leaves "15".
                if (string.IsNullOrWhiteSpace(printConfig.Value)) continue;
                switch (printConfig.Key)
                {
                    case "printer_name":
                        // The property name is given explicitly because CallerMemberName would
                        // otherwise supply SetDefaultFromPrintConfigList, and the UI would not
                        // refresh PrinterName.
                        SetValue(ref _printerName, printConfig.Value, null, "PrinterName");
                        break;
                    case "print_times":
                        SetValue(ref _printTimes, printConfig.Value, null, "PrintTimes");
                        break;
                    case "print_ticket_mode":
                        SetValue(ref _printTicketMode, printConfig.Value, null, "PrintTicketMode");
                        break;
                    case "print_wide_size":
                        SetValue(ref _printWideSize, printConfig.Value, null, "PrintWideSize");
                        break;
                    case "print_size":
                        SetValue(ref _printSize, printConfig.Value, null, "PrintSize");
                        break;
                    case "print_font_mode":
                        SetValue(ref _printFontMode, printConfig.Value, null, "PrintFontMode");
                        break;
                    case "print_font_size":
                        // Going through the setter is the same as the other cases here, since
                        // PrintFontSize already uses a null key.
                        PrintFontSize = printConfig.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// 改值并通知界面；key 不为空时同时保存到 t_print_config
        /// </summary>
        private void SetValue(ref string field, string value, string key, [CallerMemberName] string propertyName = null)
        {
            // There is no equality check, so setting the same value again still writes the row and
            // raises a notice.
            field = value;
            if (key != null) PrintConfig.Set(key, value);
            OnPropertyChanged(propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional skips the call when no one subscribes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
