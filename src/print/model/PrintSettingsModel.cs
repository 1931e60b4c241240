using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.Properties;

namespace RenlaDex.print.model
{
    /// <summary>
    /// 打印设置页的状态；选择纸张宽度、字体模式时即保存到 t_print_config
    /// </summary>
    public class PrintSettingsModel : INotifyPropertyChanged
    {
        private string _printSize;
        private string _printFontMode;
        private string _printFontSize = "15";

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
