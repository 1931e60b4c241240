/*
 * Carries one item's ids, type name, amount and payment-mode code; SzTypeName is the one property
 * that raises a change notification, and ZFFS derives a display name from PayModes.
 */
using System;
using RenlaDex.common.annotation;
using RenlaDex.common.byenum;
using RenlaDex.common.model;

namespace RenlaDex.gh.hs.model
{
    /// <summary>
    /// 挂号换算时计算的收支项
    /// </summary>
    public class GhHsSz : NotifyPropertyChangedModel
    {
        private string _szTypeName;

		public string SzId { get; set; }
        public string SzTypeId { get; set; }
        public string SzTypeName
        {
            get { return _szTypeName; }
            set
            {
                _szTypeName = value;
                OnPropertyChanged("SzTypeName");
            }
        }
        public double Money { get; set; }
        public string SzNameWithMoney { get; set; }

        public string PayModes { get; set; }

        
        /// <summary>
        /// 添加时不需要此属性，使用SzTypeId即可。
        /// </summary>
        [IgnoreCopy]
        public string ZFFS {
            get {
                // A null PayModes yields null, and any exception from the lookup is swallowed, so
                // an unrecognised code also yields null instead of propagating.
                try
                {
                    if (PayModes != null)
                        return PayModeEnum.FromCode(PayModes).Name;
                }
                catch (Exception) { }
                return null;
            }
        }
    }
}
