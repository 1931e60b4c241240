/*
 * Base class for paged results that holds the total row count. Every set of Count raises
 * PropertyChanged, even when the value is unchanged, so bound paging views refresh.
 */
using RenlaDex.common.model;

namespace RenlaDex.common
{
    /// <summary>
    /// 分页信息基类
    /// </summary>
    public class ByPage : NotifyPropertyChangedModel
    {
        private int _count;

        /// <summary>
        /// 总条数
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                OnPropertyChanged("Count");
            }
        }
    }
}
