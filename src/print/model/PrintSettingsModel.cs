using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.Properties;

namespace RenlaDex.print.model
{
    /// <summary>
    /// 打印设置页的状态；选择打印机、份数、纸张宽度、宽票纸张、字体模式时即保存到 t_print_config
    /// </summary>
    public class PrintSettingsModel : INotifyPropertyChanged
    {
        private string _printerName;
        private string _printTimes;
        private string _printWideSize;
        private string _printSize;
        private string _printFontMode;
        private string _printFontSize = "15";

        /// <summary>
        /// printer_name：打印机名称
        /// </summary>
        public string PrinterName
        {
            get { return _printerName; }
            set
            {
                _printerName = value;
                PrintConfig.Set("printer_name", value);
                OnPropertyChanged("PrinterName");
            }
        }

        /// <summary>
        /// print_times：打印份数 1-3
        /// </summary>
        public string PrintTimes
        {
            get { return _printTimes; }
            set
            {
                _printTimes = value;
                PrintConfig.Set("print_times", value);
                OnPropertyChanged("PrintTimes");
            }
        }

        /// <summary>
        /// print_wide_size：宽票纸张 11、13、14、15、16
        /// </summary>
        public string PrintWideSize
        {
            get { return _printWideSize; }
            set
            {
                _printWideSize = value;
                PrintConfig.Set("print_wide_size", value);
                OnPropertyChanged("PrintWideSize");
            }
        }

        /// <summary>
        /// print_size：1 58mm、2 76mm、3 80mm
        /// </summary>
        public string PrintSize
        {
            get { return _printSize; }
            set
            {
                _printSize = value;
                PrintConfig.Set("print_size", value);
                OnPropertyChanged("PrintSize");
            }
        }

        /// <summary>
        /// print_font_mode：1 标准、2 大字
        /// </summary>
        public string PrintFontMode
        {
            get { return _printFontMode; }
            set
            {
                _printFontMode = value;
                PrintConfig.Set("print_font_mode", value);
                OnPropertyChanged("PrintFontMode");
            }
        }

        /// <summary>
        /// print_font_size，默认 15
        /// </summary>
        public string PrintFontSize
        {
            get { return _printFontSize; }
            set
            {
                _printFontSize = value;
                OnPropertyChanged("PrintFontSize");
            }
        }

        /// <summary>
        /// 用已保存的设置作初值（不回写数据库）；没保存的项保持默认
        /// </summary>
        public void SetDefaultFromPrintConfigList(List<PrintConfig> list)
        {
            foreach (var printConfig in list)
            {
                if (string.IsNullOrWhiteSpace(printConfig.Value)) continue;
                switch (printConfig.Key)
                {
                    case "printer_name":
                        _printerName = printConfig.Value;
                        OnPropertyChanged("PrinterName");
                        break;
                    case "print_times":
                        _printTimes = printConfig.Value;
                        OnPropertyChanged("PrintTimes");
                        break;
                    case "print_wide_size":
                        _printWideSize = printConfig.Value;
                        OnPropertyChanged("PrintWideSize");
                        break;
                    case "print_size":
                        _printSize = printConfig.Value;
                        OnPropertyChanged("PrintSize");
                        break;
                    case "print_font_mode":
                        _printFontMode = printConfig.Value;
                        OnPropertyChanged("PrintFontMode");
                        break;
                    case "print_font_size":
                        PrintFontSize = printConfig.Value;
                        break;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
