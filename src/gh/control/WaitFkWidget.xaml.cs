/*
 * A user control for one Gh item whose click handlers turn presses on inner buttons into the
 * widget's own bubbling routed events: Click, RemoveClick and ModifyClick. Each event is raised
 * with the widget as source, so a parent list can recover which item was acted on from the event's
 * source and its Gh property. The item itself is not changed here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RenlaDex.gh.hs;
using RenlaDex.gh.model;

namespace RenlaDex.gh.control {
    public partial class WaitFkWidget : UserControl {
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitFkWidget));

        public static readonly RoutedEvent RemoveClickEvent =
            EventManager.RegisterRoutedEvent("RemoveClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitFkWidget));

        /// <summary>
        /// Each event is registered with WaitFkWidget as owner, so it is distinct from same-named
        /// events on the other widgets, and a listener must name this class's field.
        /// </summary>
        public static readonly RoutedEvent ModifyClickEvent =
            EventManager.RegisterRoutedEvent("ModifyClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitFkWidget));

        /// <summary>
        /// 选中颜色
        /// </summary>
        private static readonly SolidColorBrush SelectedColor = new SolidColorBrush(Color.FromRgb(204, 231, 245));

        public static readonly DependencyProperty GhProperty =
            DependencyProperty.Register("Gh", typeof(Gh), typeof(WaitFkWidget),
                new PropertyMetadata(null, OnGhChanged));

        public event RoutedEventHandler Click {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public event RoutedEventHandler RemoveClick {
            add { AddHandler(RemoveClickEvent, value); }
            remove { RemoveHandler(RemoveClickEvent, value); }
        }

        public event RoutedEventHandler ModifyClick {
            add { AddHandler(ModifyClickEvent, value); }
            remove { RemoveHandler(ModifyClickEvent, value); }
        }

        /// <summary>
        /// 订单数据
        /// </summary>
        public Gh Gh {
            set { SetValue(GhProperty, value); }
            get { return (Gh)GetValue(GhProperty); }
        }

        private static void OnGhChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) { }

        public WaitFkWidget() {
            InitializeComponent();
        }

        private void Button_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            // Handling the inner button's Click keeps it from bubbling on to ancestors, so only
            // the widget-level event reaches them.
            e.Handled = true;
        }

        private void Remove_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(RemoveClickEvent, this));
            e.Handled = true;
        }

        private void Modify_OnClick(object sender, RoutedEventArgs e) {
            // The widget does no editing of its own; the whole reaction to a modify press belongs
            // to the ModifyClick handlers.
            RaiseEvent(new RoutedEventArgs(ModifyClickEvent, this));
            e.Handled = true;
        }

        private void MoreBtn_OnClick(object sender, RoutedEventArgs e) { }
    }
}
