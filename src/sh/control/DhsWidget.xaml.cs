/*
 * A WPF control that shows one Sh item and turns clicks on its inner buttons into two bubbling
 * routed events, Click and RemoveClick. Button_OnClick flips Sh.Selected before raising Click, so
 * listeners already see the new selection state. Both handlers mark the inner button's event
 * handled, so ancestors receive only the widget's own event. Sh must be set before the main button
 * is clicked, because the handler reads it without a null check.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RenlaDex.common.utils;
using RenlaDex.Properties;
using RenlaDex.sh.model;

namespace RenlaDex.sh.control
{
    /// <summary>
    /// DhsWidget.xaml 的交互逻辑
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class DhsWidget
    {
        public DhsWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handlers go through the routed-event system, so they can be attached here or on any
        /// ancestor the event bubbles to.
        /// </summary>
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

        #region public properties


        public Sh Sh
        {
            get { return (Sh)GetValue(ShProperty); }
            set { SetValue(ShProperty, value); }
        }


        #endregion

        #region static Method
        static void OnShChanged(object sender, DependencyPropertyChangedEventArgs args)
        {

        }
        #endregion

        #region Event 

        /// <summary>
        /// Bubble routing lets one container handler serve every widget, with the widget passed as
        /// the event source.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(DhsWidget));


        public static readonly RoutedEvent RemoveClickEvent =
            EventManager.RegisterRoutedEvent("RemoveClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(DhsWidget));

        private void Remove_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RemoveClickEvent, this));
            // Stops the raw button click from bubbling on beside RemoveClick.
            e.Handled = true;
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggled before raising Click so handlers read the updated value; a null Sh throws
            // here.
            Sh.Selected = !Sh.Selected;
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            e.Handled = true;
        }

        public void DoSelect()
        {
        }

        public void DoUnSelect()
        {
        }


        #endregion
        #region static properties
        /// <summary>
        /// Defaults to null until a binding or caller assigns an item.
        /// </summary>
        public static readonly DependencyProperty ShProperty =
            DependencyProperty.Register("Sh", typeof(Sh), typeof(DhsWidget),
                new PropertyMetadata(null, OnShChanged));
        private static readonly SolidColorBrush SelectedColor = new SolidColorBrush(Color.FromRgb(204, 231, 245));

        #endregion
    }
}
