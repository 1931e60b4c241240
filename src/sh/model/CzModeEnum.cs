/*
 * Two fixed instances wrap the integers that Sh compares against CzMode. The private constructor
 * keeps other instances from being created outside the class, and Mode exposes the number.
 */
namespace RenlaDex.sh.model
{
    /// <summary>
    /// 代收称重方式，取值即 Sh.CzMode
    /// </summary>
    public class CzModeEnum
    {
        /// <summary>
        /// 皮重模式：称毛重，再去皮得净重（车载，显示车号）
        /// </summary>
        public static readonly CzModeEnum TareMode = new CzModeEnum(1);

        /// <summary>
        /// 净重模式：直接录入数量
        /// </summary>
        public static readonly CzModeEnum NetMode = new CzModeEnum(2);

        private readonly int _mode;

        private CzModeEnum(int mode)
        {
            _mode = mode;
        }

        public int Mode
        {
            get { return _mode; }
        }
    }
}
