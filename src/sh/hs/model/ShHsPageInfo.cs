/*
 * Paged listing state extended with summed money columns for the settlement list. Each total
 * raises its own change notification. Unlike HsSummaryModel, setting a total does not recompute
 * TotalHsMoney, so the caller must set TotalHsMoney itself.
 */
using System.Data.SQLite;
using RenlaDex.common;
using RenlaDex.common.byenum;

namespace RenlaDex.sh.hs.model
{
    public class ShHsPageInfo : ByPage
    {

        #region 属性 TotalShPayMoney 合计收货应付

        private double _totalShPayMoney;

        public double TotalShPayMoney
        {
            get { return _totalShPayMoney; }
            set
            {
                _totalShPayMoney = value;
                OnPropertyChanged("TotalShPayMoney");
            }
        }

        #endregion
        #region 属性 TotalSzMoney 合计收支

        private double _totalSzMoney;

        public double TotalSzMoney
        {
            get { return _totalSzMoney; }
            set
            {
                _totalSzMoney = value;
                OnPropertyChanged("TotalSzMoney");
            }
        }

        #endregion
        #region 属性 TotalDsMoney 合计代收

        private double _totalDsMoney;

        public double TotalDsMoney
        {
            get { return _totalDsMoney; }
            set
            {
                _totalDsMoney = value;
                OnPropertyChanged("TotalDsMoney");
            }
        }

        #endregion
        #region 属性 TotalHsMoney 合计账单金额

        private double _totalHsMoney;

        public double TotalHsMoney
        {
            get { return _totalHsMoney; }
            set
            {
                _totalHsMoney = value;
                OnPropertyChanged("TotalHsMoney");
            }
        }

        #endregion

        /// <summary>
        /// Zeroes Count and the four totals; Count is the only inherited paging member changed
        /// here.
        /// </summary>
        public void Reset()
        {
            Count = 0;
            TotalShPayMoney = 0;
            TotalSzMoney = 0;
            TotalDsMoney = 0;
            TotalHsMoney = 0;
        }
    }
}
