/*
 * A user control that shows one Gh item and turns presses on its inner buttons into its own
 * bubbling routed events, Click and RemoveClick, each raised with the widget as source. The main
 * button also flips the item's Selected flag before raising Click, so handlers up the tree read
 * the new state. Each handler marks the inner button's event handled, so ancestors only see the
 * widget's own events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RenlaDex.gh.model;

namespace RenlaDex.gh.control {
    /// <summary>
    /// DhsWidget.xaml 的交互逻辑
    /// </summary>
    public partial class DhsWidget : UserControl {
        /// <summary>
        /// Registered with this class as owner, so a parent can listen for it on any ancestor
        /// through AddHandler while it bubbles up.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DhsWidget));

        public static readonly RoutedEvent RemoveClickEvent =
            EventManager.RegisterRoutedEvent("RemoveClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler),typeof(DhsWidget));

        public static readonly DependencyProperty GhProperty =
            DependencyProperty.Register("Gh", typeof(Gh), typeof(DhsWidget),
                new PropertyMetadata(null, OnGhChanged));

        /// <summary>
        /// 选中颜色
        /// </summary>
        private static readonly SolidColorBrush SelectedColor = new SolidColorBrush(Color.FromRgb(204, 231, 245));

        /// <summary>
        /// 订单Click
        /// </summary>
        public event RoutedEventHandler Click {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// 删除Click
        /// </summary>
        public event RoutedEventHandler RemoveClick {
            add { AddHandler(RemoveClickEvent, value); }
            remove { RemoveHandler(RemoveClickEvent, value); }
        }

        /// <summary>
        /// 订单数据
        /// </summary>
        public Gh Gh {
            set { SetValue(GhProperty, value); }
            get { return (Gh) GetValue(GhProperty); }
        }

        private static void OnGhChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {}

        public DhsWidget() {
            InitializeComponent();
        }

        private void Remove_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(RemoveClickEvent, this));
            e.Handled = true;
        }


        private void Button_OnClick(object sender, RoutedEventArgs e) {
            //切换选中状态
            Gh.Selected = !Gh.Selected;
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));

            e.Handled = true;
        }

        public void DoSelect() {
        }

        public void DoUnSelect() {
        }
    }
}
