/*
 * Holds the bindable state of a payment form: a Gh record, the amount, payment modes, description,
 * employee code and two visibility flags. Each notifying setter calls OnPropertyChanged, which
 * raises PropertyChanged with the setter's own property name, so a bound view refreshes field by
 * field. ShowOrder and ShowBack are kept opposite, because setting ShowOrder also sets ShowBack to
 * its negation. Reset clears the flags and then the data, while ResetData alone clears the fields
 * and leaves visibility as it is.
 */
using System;
using RenlaDex.common.cache;
using static RenlaDex.common.cache.TenantInfoCache;
using static RenlaDex.common.InputCheck;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDex.Properties;
using RenlaDex.vip.model;
using RenlaDex.product.model;

namespace RenlaDex.gh.model
{
    public class PageFkInfo : INotifyPropertyChanged
    {
        private volatile bool _showOrder;

        public void Reset()
        {
            // Setting ShowOrder to false also sets ShowBack to true, so after Reset the back flag
            // is on.
            ShowOrder = false; 
            ResetData();
        }

        public void ResetData()
        {
            Gh = null;
            Description = "";
            // This goes through the PayMoney setter, so "0.00" passes through MakeDoubleValue and
            // the cap check like typed input.
            PayMoney = "0.00";
            PayModes = "";
        }

        private Gh _gh;
        private string _description;
        private string _payMoney = "0.00";

        public Gh Gh
        {
            get { return _gh; }
            set
            {
                _gh = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Taken from TenantInfoCache.Employee when the object is constructed; ResetData leaves it
        /// unchanged.
        /// </summary>
        private string _employeeCode = TenantInfoCache.Employee.EmployeeCode;
        private string _payModes;

        public string EmployeeCode
        {
            get { return _employeeCode; }
            set
            {
                _employeeCode = value;
                OnPropertyChanged();
            }
        }

        public bool ShowOrder
        {
            get { return _showOrder; }
            set
            {
                _showOrder = value;
                // ShowBack is assigned and notified before ShowOrder's own notification fires.
                ShowBack = !_showOrder;
                OnPropertyChanged();
            }
        }

        private volatile bool _showBack;

        public bool ShowBack
        {
            get { return _showBack; }
            set 
            { 
                _showBack = value;
                OnPropertyChanged();
            }
        }

        public string PayMoney
        {
            get { return _payMoney; }
            set
            {
                value = MakeDoubleValue(value);
                double valueDouble = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    valueDouble = Convert.ToDouble(value);
                    if (valueDouble > 9999999.99)
                    {
                        value = "9999999.99";
                    }
                }
                _payMoney = value;
                OnPropertyChanged();
            }
        }

        public string PayModes
        {
            get { return _payModes; }
            set
            {
                _payModes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IsZf raises no PropertyChanged, so bound views are not told when it changes.
        /// </summary>
        private bool _isZf;
        public bool IsZf
        {
            get => _isZf;
            set => _isZf = value;
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate if a subscriber detaches meanwhile.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
