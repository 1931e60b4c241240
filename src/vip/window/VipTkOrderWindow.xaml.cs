/*
 * Shows a member refund voucher built from one VipPay record and the cached tenant details, and
 * lets the user print or close it. The constructor fills every text field once. Printing tags the
 * record with the refund print state and reads the member's current balance. The window must be
 * opened through its own ShowDialog, which places a shade window between the list window and this
 * dialog; closing relies on that shade being the owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.gh.model;
using RenlaDex.main.window;
using RenlaDex.print.utils;
using RenlaDex.vip.model;
using RenlaDex.vip.service;

namespace RenlaDex.vip.window
{
    /// <summary>
    /// 退款的单据
    /// </summary>
    public partial class VipTkOrderWindow : Window
    {
        private ShadeWindow _shadeWindow;
        private readonly VipRechargeOrderListWindow _vipRechargeOrderListWindow;
        private readonly VipPay _vipPay;

        public VipTkOrderWindow(VipPay vipPay, VipRechargeOrderListWindow vipRechargeOrderListWindow)
        {
            InitializeComponent();
            _vipRechargeOrderListWindow = vipRechargeOrderListWindow;
            // The window is sized from the shared base font size, so a font size of 14 gives 700
            // by 280.
            var fontSize = (double)Application.Current.Resources["BasicFontSize"];
            Width = fontSize * 50;
            Height = fontSize * 20;

            _vipPay = vipPay;

            // The absolute value is shown, so a stored amount of -120.5 is displayed as a positive
            // two-decimal amount and in the upper-case wording. A null amount shows as 0.
            var money = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(vipPay.PayMoney ?? 0), 2);
            Tenant.Text = TenantInfoCache.TenantInfo.TenantName + "(退款单)";
            TelPhone.Text = "电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = "地址:" + TenantInfoCache.TenantInfo.Address;
            Vip.Text = "客户:" + _vipPay.VipName;
            MobilePhone.Text = "手    机:" + _vipPay.VipMobilePhone;
            CreatedTime.Text = "录入时间:" + _vipPay.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
            Employee.Text = "职员:" + _vipPay.EmployeeName;
            Order.Text = "单据编号:" + _vipPay.PayCode;
            Now.Text = "打印时间:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            Money.Text = "￥" + money;
            Money2.Text = Dx.MoneyToUpper(money);
            PayMode.Text = _vipPay.ZFFS;
            Description.Text = "备注:" + _vipPay.Description;
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (_vipPay == null) return;
            if (!PrintUtils.CanPrint(this)) return;
            // The refund print state is set on the record, then the record and the balance fetched
            // at print time are passed to the print helper.
            _vipPay.PrintState = PrintStateConstants.PrintStateTk;
            var balance = VipService.SelectAccountBalance(_vipPay.VipId);
            PrintUtils.PrintVipJs(_vipPay, balance, false);
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        public new void ShowDialog()
        {
            // The shade window is owned by the list window and in turn owns this dialog, so it
            // sits between them while the dialog is modal.
            _shadeWindow = new ShadeWindow { Owner = _vipRechargeOrderListWindow };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // Reactivates the list window, then closes this dialog and its owner, the shade window
            // created in ShowDialog.
            _vipRechargeOrderListWindow.Activate();
            Close();
            Owner.Close();
        }

        private void DoZf(object sender, RoutedEventArgs e)
        {
            // Refund vouchers cannot be voided at all; only a message is shown.
            new MessageWindow("退款单不允许作废！",false,false, this,MessageType.Info).ShowDialog(false, true, 0);
        }
    }
}
