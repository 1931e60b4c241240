/*
 * A user control for one Gh item that relays three inner buttons as bubbling routed events owned
 * by this class: Click, RemoveClick and ModifyClick. Each is raised with the widget itself as the
 * source. Unlike the selectable widget, it leaves the item untouched, so any change of state is up
 * to the listeners. A separate more button opens a popup declared in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RenlaDex.gh.hs;
using RenlaDex.gh.model;

namespace RenlaDex.gh.control {
    public partial class WaitCzWidget : UserControl {
        public static readonly RoutedEvent ClickEvent =
    EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitCzWidget));

        public static readonly RoutedEvent RemoveClickEvent =
            EventManager.RegisterRoutedEvent("RemoveClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitCzWidget));

        public static readonly RoutedEvent ModifyClickEvent =
            EventManager.RegisterRoutedEvent("ModifyClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitCzWidget));

        /// <summary>
        /// 选中颜色
        /// </summary>
        private static readonly SolidColorBrush SelectedColor = new SolidColorBrush(Color.FromRgb(204, 231, 245));

        /// <summary>
        /// Holding Gh as a dependency property lets a list template bind each widget to its own
        /// item.
        /// </summary>
        public static readonly DependencyProperty GhProperty =
            DependencyProperty.Register("Gh", typeof(Gh), typeof(WaitCzWidget),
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

        public WaitCzWidget() {
            InitializeComponent();
        }

        private void Remove_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(RemoveClickEvent, this));
            // Marking the inner button's event handled stops it from also bubbling past the
            // widget, so ancestors receive only RemoveClick.
            e.Handled = true;
        }

        private void Button_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            e.Handled = true;
        }

        private void Modify_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(ModifyClickEvent, this));
            e.Handled = true;
        }

        private void MoreBtn_OnClick(object sender, RoutedEventArgs e) {
            // This only opens the popup; closing it depends on the popup's own settings in the
            // XAML or on its contents.
            MorePopup.IsOpen = true;
        }
    }
}
