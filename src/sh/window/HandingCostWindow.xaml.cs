/*
 * Shows a HandingCost's amounts, rounded to two decimals, in a draggable popup over a shade
 * window, and lets the user print them. ShowDialog places the shade between the popup and its
 * owner, and DoClose depends on that chain to close both windows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common.utils;
using RenlaDex.main.window;
using RenlaDex.print.utils;
using RenlaDex.sh.model;

namespace RenlaDex.sh.window
{
    public partial class HandingCostWindow
    {
        private readonly HandingCost _handingCost;
        private ShadeWindow _shadeWindow;

        public HandingCostWindow(Window owner, HandingCost handingCost)
        {
            _handingCost = handingCost;
            Owner = owner;
            InitializeComponent();
            var basicWidth = (double) Application.Current.Resources["BasicWidth"];
            // For example, a BasicWidth of 20 gives a 560 by 360 window.
            Width = basicWidth*28;
            Height = basicWidth*18;
            // The text boxes exist only after InitializeComponent, so they are filled after that
            // call.
            Hk.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(handingCost.Hk, 2);
            Zxf.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(handingCost.Zxf, 2);
            Jy.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(handingCost.Jy, 2);
            ZxfAsString.Text = handingCost.ZxfAsString;
        }

        /// <summary>
        /// This hides Window.ShowDialog and does not block, because it calls Show.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.MouseLeftButtonUp += (sender, args) => { DoClose(); };
            _shadeWindow.Show();
            // Re-parenting to the shade lets DoClose reach the original owner as Owner.Owner.
            Owner = _shadeWindow;
            Show();
        }

        private void DoClose()
        {
            // The original owner is activated first so that focus returns to it.
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // If CanPrint refuses, this returns without printing or logging.
                if (!PrintUtils.CanPrint(this)) {
                    return ;
                }
                PrintUtils.PrintHandingCost(_handingCost);
            }
            catch (Exception exception)
            {
                // Print failures are logged and not rethrown, so the window stays open.
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }
    }
}
