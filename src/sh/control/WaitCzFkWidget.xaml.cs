/*
 * A WPF control that shows one Sh item and raises three bubbling routed events: Click, RemoveClick
 * and ModifyClick. Each comes from a click on an inner button, and each handler marks the original
 * click handled so only the widget's event travels upward. The integer Mode property switches
 * between the Px1 and Px2 elements, and a separate button opens MorePopup. Unlike DhsWidget, the
 * main click does not change Sh.Selected, so any selection logic belongs to the listeners.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using RenlaDex.sh.model;

namespace RenlaDex.sh.control
{
    /// <summary>
    /// WaitCzFkWidget.xaml 的交互逻辑
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class WaitCzFkWidget
    {
        public WaitCzFkWidget()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }



        public event RoutedEventHandler RemoveClick
        {
            add { AddHandler(RemoveClickEvent, value); }
            remove { RemoveHandler(RemoveClickEvent, value); }
        }


        public event RoutedEventHandler ModifyClick
        {
            add { AddHandler(ModifyClickEvent, value); }
            remove { RemoveHandler(ModifyClickEvent, value); }
        }


        #region public properties




        public Sh Sh
        {
            get { return (Sh)GetValue(ShProperty); }
            set { SetValue(ShProperty, value); }
        }

        public int Mode
        {
            get { return (int)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
        #endregion

        #region static Method
        static void OnShChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Mode 2 shows Px2 and hides Px1, and Mode 1 does the reverse. Any other value leaves both
        /// as they were: setting 3 after 2 keeps Px2 visible. WPF does not call this callback for
        /// the registered default, so the look before the first change comes from the XAML.
        /// </summary>
        static void OnModeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var widget = (WaitCzFkWidget)sender;

            // The cast always succeeds because the property is registered with type int.
            if ((int)args.NewValue == 2)
            {
                widget.Px1.Visibility = Visibility.Collapsed;
                widget.Px2.Visibility = Visibility.Visible;
            }
            else if ((int)args.NewValue == 1)
            {
                widget.Px1.Visibility = Visibility.Visible;
                widget.Px2.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
        #region Event 

        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(WaitCzFkWidget));


        public static readonly RoutedEvent RemoveClickEvent =
            EventManager.RegisterRoutedEvent("RemoveClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(WaitCzFkWidget));

        /// <summary>
        /// Like the other two events, it passes the widget as the source so a shared parent handler
        /// can tell which item was edited.
        /// </summary>
        public static readonly RoutedEvent ModifyClickEvent =
            EventManager.RegisterRoutedEvent("ModifyClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(WaitCzFkWidget));




        private void Remove_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RemoveClickEvent, this));
            e.Handled = true;
        }



        private void Modify_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ModifyClickEvent, this));
            e.Handled = true;
        }

        /// <summary>
        /// Raises Click only; Sh is neither read nor changed here.
        /// </summary>
        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            e.Handled = true;
        }
        public void DoSelect()
        {
        }

        public void DoUnSelect()
        {
        }

        /// <summary>
        /// Only opens the popup; nothing in this class closes it.
        /// </summary>
        private void MoreBtn_OnClick(object sender, RoutedEventArgs e)
        {
            MorePopup.IsOpen = true;
        }

        #endregion
        #region static properties
        public static readonly DependencyProperty ShProperty =
            DependencyProperty.Register("Sh", typeof(Sh), typeof(WaitCzFkWidget),
                new PropertyMetadata(null, OnShChanged));


        /// <summary>
        /// The default of 1 matches the branch that shows Px1.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(int), typeof(WaitCzFkWidget),
                new PropertyMetadata(1, OnModeChanged));




        #endregion
    }
}
