/*
 * Shows a member prepaid voucher built from one VipPay record and the tenant details, and lets the
 * user print, void or close it. Voiding checks two permissions and the order state, asks for
 * confirmation with an optional description, sends a delete request off the UI thread, and then
 * interprets the reply. A successful void, or a sync reply saying the order is rejected, removes
 * the record from the list window and closes this dialog. Opening and closing use the same
 * shade-window arrangement as the refund voucher.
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
using RenlaDex.result;
using RenlaDex.vip.model;
using System.Threading.Tasks;
using RenlaDex.vip.service;

namespace RenlaDex.vip.window
{
    /// <summary>
    /// 预付费的单据
    /// </summary>
    public partial class VipYfOrderWindow : Window
    {
        private ShadeWindow _shadeWindow;
        private readonly VipRechargeOrderListWindow _vipRechargeOrderListWindow;
        private readonly VipPay _vipPay;

        public VipYfOrderWindow(VipPay vipPay, VipRechargeOrderListWindow vipRechargeOrderListWindow)
        {
            InitializeComponent();
            _vipRechargeOrderListWindow = vipRechargeOrderListWindow;
            var fontSize = (double)Application.Current.Resources["BasicFontSize"];
            Width = fontSize * 50;
            Height = fontSize * 20;

            _vipPay = vipPay;

            // Unlike the refund voucher, the signed amount is shown as is. A null amount shows as
            // 0.
            var money = MathCalculateUtil.RoundAsStringWithDecimalExactly(_vipPay.PayMoney ?? 0, 2);
            Tenant.Text = TenantInfoCache.TenantInfo.TenantName + "(预付单)";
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
            Description.Text = "备注:"+ _vipPay.Description;
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (_vipPay == null) return;
            if (!PrintUtils.CanPrint(this)) return;
            // Tags the record with the prepaid print state before it is printed, together with the
            // balance read at print time.
            _vipPay.PrintState = PrintStateConstants.PrintStateYf;

            var balance = VipService.SelectAccountBalance(_vipPay.VipId);

            PrintUtils.PrintVipJs(_vipPay, balance, false);
        }

        private void DoZf(object sender, RoutedEventArgs e)
        {
            // Voiding needs both the VipJs and Zf permissions. If either check fails, nothing more
            // happens.
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this, true)) return;
            if (!PermissionEnum.Check(PermissionEnum.Zf, this, true)) return;
            // A settled order cannot be voided, so the user is told and no confirmation dialog is
            // shown.
            if (OrderStateEnum.Js.Code == _vipPay.State)
            {
                new MessageWindow("该单据已结算 不能作废！", false, false, this, MessageType.Info).ShowDialog(false, true, 0);
                return;
            }
            var confirmWithDescriptionWindow = new ConfirmWithDescriptionWindow("确定作废该单据吗？", this);
            // The confirmed description goes to the async overload, which sends the actual
            // request.
            confirmWithDescriptionWindow.SubmitButtonClick += desc =>
            {
                DoZf(desc);
            };
            confirmWithDescriptionWindow.ShowDialog();
        }

        private async void DoZf(string desc)
        {
            // The flag ignores repeated voids while a request is still running. It is cleared in
            // the finally block.
            if (_isOnZf) return;
            _isOnZf = true;
            var refresh = false;
            try
            {
                var postVipPay = new PostVipPay();
                postVipPay.Id = _vipPay.Id;
                // A blank or whitespace-only description is sent as null.
                postVipPay.Description = string.IsNullOrWhiteSpace(desc) ? null : desc;

                LoadingWindow.Current.Show(this);
                // The delete call runs on a worker thread so the loading window stays responsive.
                // The code after await continues on the UI thread.
                var result = await Task.Run(() =>
                    ByHttpClient.Delete<VipPay>("/tenant/vips/pay", postVipPay, null, true));
                LoadingWindow.Current.Hide();
                // A code of "1" means the void succeeded. The list refresh and the close happen in
                // the finally block.
                if (result.Code == "1")
                {
                    refresh = true;
                }
                else if (ByHttpClient.IsSyncError(result))
                {
                    // On a sync error, the reply may carry the order's current server state in
                    // Others under "state".
                    var state = _vipPay.State.GetValueOrDefault();
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        var stateObject = result.Others["state"];
                        try
                        {
                            // The state is read through a string, so numbers and numeric text both
                            // convert. If conversion fails, this is only logged and the unmodified
                            // result is reported.
                            state = Convert.ToInt32(Convert.ToString(stateObject));
                            // If the state is Rejected, the order is treated as gone and
                            // refreshed. Any other state is copied onto the local record.
                            if (OrderStateEnum.Rejected.Code == state)
                            {
                                refresh = true;
                            }
                            else
                            {
                                _vipPay.State = state;
                            }
                            // The result code is replaced before the message is shown, so the sync
                            // case gets its own wording.
                            result.Code = "sync.9999999";
                        }
                        catch (Exception e)
                        {
                            App.log.Error(e.Message);
                            App.log.Error(e.StackTrace);
                        }
                    }
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                // Hiding the loading window again here covers an exception from the request, which
                // would otherwise skip the earlier Hide.
                LoadingWindow.Current.Hide();
                _isOnZf = false;
                if (refresh)
                {
                    // The record is removed from the list window before this dialog and its shade
                    // window close.
                    if (_vipRechargeOrderListWindow != null) _vipRechargeOrderListWindow.RemoveAndReload(_vipPay);
                    DoClose();
                }
            }
        }

        private volatile bool _isOnZf = false;

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow { Owner = _vipRechargeOrderListWindow };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // DoClose closes Owner after this dialog, and expects it to be the shade window set in
            // ShowDialog.
            _vipRechargeOrderListWindow.Activate();
            Close();
            Owner.Close();
        }
    }
}
