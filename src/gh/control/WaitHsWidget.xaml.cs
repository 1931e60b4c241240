/*
 * A user control for one Gh item that relays inner button presses as its own bubbling Click,
 * RemoveClick and ModifyClick events and opens a popup from a more button. It also has an integer
 * Mode that chooses which of two elements, Px1 or Px2, is visible: 1 shows Px1 and 2 shows Px2.
 * Every handler raises its event with the widget as source and marks the inner event handled.
 */
using System.Windows;
using System.Windows.Controls;
using RenlaDex.gh.hs;
using RenlaDex.gh.model;

namespace RenlaDex.gh.control {
    public partial class WaitHsWidget : UserControl {
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitHsWidget));

        public static readonly RoutedEvent RemoveClickEvent =
            EventManager.RegisterRoutedEvent("RemoveClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitHsWidget));

        public static readonly RoutedEvent ModifyClickEvent =
    EventManager.RegisterRoutedEvent("ModifyClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitHsWidget));

        public static readonly DependencyProperty GhProperty =
            DependencyProperty.Register("Gh", typeof(Gh), typeof(WaitHsWidget),
                new PropertyMetadata(null, OnGhChanged));

        /// <summary>
        /// Mode defaults to 1, and the change callback only runs when the value actually changes,
        /// so a widget left at 1 keeps whatever visibility Px1 and Px2 have in the XAML.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(int), typeof(WaitHsWidget),
                new PropertyMetadata(1, OnModeChanged));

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

        public Gh Gh {
            set { SetValue(GhProperty, value); }
            get { return (Gh)GetValue(GhProperty); }
        }

        public int Mode {
            set { SetValue(ModeProperty, value); }
            get { return (int)GetValue(ModeProperty); }
        }

        public WaitHsWidget() {
            InitializeComponent();
        }

        private static void OnGhChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) { }

        private static void OnModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            // The callback is static, so it casts the sender to reach this instance's named
            // elements.
            var widget = (WaitHsWidget)sender;
            var mode=(int)args.NewValue;
            // Only 1 and 2 are handled. Setting Mode to 2 collapses Px1 and shows Px2, and setting
            // it back to 1 reverses that; any other value, such as 3, leaves both as they were.
            if (mode == 2) {
                widget.Px1.Visibility = Visibility.Collapsed;
                widget.Px2.Visibility = Visibility.Visible;
            } else if (mode == 1) {
                widget.Px1.Visibility = Visibility.Visible;
                widget.Px2.Visibility = Visibility.Collapsed;
            }

        }

        private void Remove_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(RemoveClickEvent, this));
            e.Handled = true;
        }

        private void Modify_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(ModifyClickEvent, this));
            e.Handled = true;
        }
        private void Button_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            e.Handled = true;
        }

        public void DoSelect() { }

        public void DoUnSelect() { }

        private void MoreBtn_OnClick(object sender, RoutedEventArgs e) {
            MorePopup.IsOpen = true;
        }
    }
}
