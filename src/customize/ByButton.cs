using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RenlaDex.customize
{
    /// <summary>
    /// 自定义按钮：鼠标悬停时文字颜色显示为 MouseOverForeground
    /// </summary>
    public class ByButton : Button
    {
        /// <summary>
        /// 鼠标悬停时的文字颜色，为空时不变
        /// </summary>
        public static readonly DependencyProperty MouseOverForegroundProperty = DependencyProperty.Register(
            "MouseOverForeground", typeof(Brush), typeof(ByButton),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ForegroundProperty)));

        private bool _isMouseOver;

        static ByButton()
        {
            ForegroundProperty.OverrideMetadata(typeof(ByButton),
                new FrameworkPropertyMetadata((PropertyChangedCallback) null, CoerceForeground));
        }

        public Brush MouseOverForeground
        {
            get { return (Brush) GetValue(MouseOverForegroundProperty); }
            set { SetValue(MouseOverForegroundProperty, value); }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            _isMouseOver = true;
            CoerceValue(ForegroundProperty);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            _isMouseOver = false;
            CoerceValue(ForegroundProperty);
        }

        /// <summary>
        /// 悬停时用 MouseOverForeground 代替 Foreground，Foreground 本身的值不变
        /// </summary>
        private static object CoerceForeground(DependencyObject d, object baseValue)
        {
            var button = (ByButton) d;
            if (button._isMouseOver && button.MouseOverForeground != null)
            {
                return button.MouseOverForeground;
            }

            return baseValue;
        }
    }
}
