/*
 * Holds bindable summary values: a count and three strings. Each is kept in a private field and
 * announced through PropertyChanged whenever it is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.Properties;

namespace RenlaDex.vip.model
{
    public class VipListModel : INotifyPropertyChanged
    {
        private string _yfye;
        private string _ysqk;
        private string _kw;
        private long _vipCount;

        /// <summary>
        /// Like the other setters, it raises the notification even when the new value equals the
        /// old one.
        /// </summary>
        public long VipCount
        {
            get { return _vipCount; }
            set
            {
                _vipCount = value;
                OnPropertyChanged("VipCount");
            }
        }

        public string Yfye
        {
            get { return _yfye; }
            set
            {
                _yfye = value;
                OnPropertyChanged("Yfye");
            }
        }

        public string Ysqk
        {
            get { return _ysqk; }
            set
            {
                _ysqk = value;
                OnPropertyChanged("Ysqk");
            }
        }

        public string Kw
        {
            get { return _kw; }
            set
            {
                _kw = value;
                OnPropertyChanged("Kw");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter passes its own name explicitly. When nothing has subscribed, the
        /// null-conditional call does nothing.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
