/*
 * Holds paging state plus four money totals for a page of records, raising a change notification
 * on every assignment so bound views refresh; Reset returns the count and all four totals to zero.
 */
using RenlaDex.common;
using RenlaDex.common.annotation;

namespace RenlaDex.gh.hs.model
{
    public class GhHsPageInfo : ByPage
    {
        private double _totalGhMoney, _totalSzMoney, _totalDsMoney,_totalHsMoney;

        public double TotalGhMoney
        {
            get { return _totalGhMoney; }
            set
            {
                _totalGhMoney = value;
                // The string must match the property name exactly, or listeners watching
                // TotalGhMoney will not update.
                OnPropertyChanged("TotalGhMoney");
            }
        }
        public double TotalSzMoney
        {
            get { return _totalSzMoney; }
            set
            {
                _totalSzMoney = value;
                OnPropertyChanged("TotalSzMoney");
            }
        }
        public double TotalDsMoney
        {
            get { return _totalDsMoney; }
            set
            {
                _totalDsMoney = value;
                OnPropertyChanged("TotalDsMoney");
            }
        }
        public double TotalHsMoney
        {
            get { return _totalHsMoney; }
            set
            {
                _totalHsMoney = value;
                OnPropertyChanged("TotalHsMoney");
            }
        }

        /// <summary>
        /// Assigning through the properties rather than the fields makes each cleared total raise
        /// its own change notification; Count is inherited from ByPage.
        /// </summary>
        public void Reset()
        {
            Count = 0;
            TotalGhMoney = 0;
            TotalSzMoney = 0;
            TotalDsMoney = 0;
            TotalHsMoney = 0;
        }
    }
}
