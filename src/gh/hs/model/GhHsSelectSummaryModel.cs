/*
 * Holds the running count, weight and money shown in the selection window. Each setter stores its
 * value and raises PropertyChanged by name so bound labels refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.Properties;

namespace RenlaDex.gh.hs.model
{
    /// <summary>
    /// 选单窗口的合计：已选单数、重量、金额
    /// </summary>
    public class GhHsSelectSummaryModel : INotifyPropertyChanged
    {
        private int _count;
        private double _weight;
        private double _money;

        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged("Count");
            }
        }

        public double Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                OnPropertyChanged("Weight");
            }
        }

        public double Money
        {
            get { return _money; }
            set
            {
                _money = value;
                OnPropertyChanged("Money");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
