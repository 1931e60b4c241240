/*
 * Shared constants: the three mode numbers passed to the database layer, and the brush that marks
 * editable items.
 */
using System.Windows.Media;

namespace RenlaDex.common
{
    /// <summary>
    /// 常量
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// 数据库按当前登录模式选择（LoginWindow.CurrentMode）
        /// </summary>
        public const int AutoMode = 0;

        /// <summary>
        /// 代收模式（售货端）
        /// </summary>
        public const int ShMode = 1;

        /// <summary>
        /// 代购模式（柜台端）
        /// </summary>
        public const int GhMode = 2;

        /// <summary>
        /// 可修改项的颜色
        /// </summary>
        public static readonly Brush ModifyColor = CreateModifyColor();

        private static Brush CreateModifyColor()
        {
            var brush = new SolidColorBrush(Color.FromRgb(0x3A, 0x8E, 0xE6));
            // Freezing makes the shared brush immutable, so it can be used from any thread and by
            // every element that references it.
            brush.Freeze();
            return brush;
        }
    }
}
