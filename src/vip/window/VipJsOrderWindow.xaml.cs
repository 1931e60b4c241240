/*
 * Shows a settlement slip for one VipPay, filling every field in the constructor from the record
 * and the cached tenant info. ShowDialog puts a ShadeWindow over the order list window and makes
 * it this window's owner, and DoClose closes both. Voiding checks two permissions and the Js
 * state, asks for a note, then sends a delete on a worker thread. On success or a Rejected state
 * it removes the record from the list. Printing passes the record and the VIP's balance to
 * PrintVipJs.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.main.window;
using RenlaDex.print.utils;
using RenlaDex.vip.model;
using RenlaDex.vip.service;


namespace RenlaDex.vip.window
{
    /// <summary>
    /// VipJsOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipJsOrderWindow : Window
    {
        private readonly VipRechargeOrderListWindow _vipRechargeOrderListWindow;
        private readonly VipPay _vipPay;
        /// <summary>
        /// Set while a void request is in flight, so a second confirmation returns at once; the
        /// finally block clears it.
        /// </summary>
        private volatile bool _isOnZf=false;
        /// <summary>
        /// Backdrop created in ShowDialog; it becomes this window's Owner, which DoClose closes
        /// after this window.
        /// </summary>
        private ShadeWindow _shadeWindow;

        public VipJsOrderWindow(VipPay vipPay,VipRechargeOrderListWindow vipRechargeOrderListWindow)
        {
            InitializeComponent();
            _vipRechargeOrderListWindow = vipRechargeOrderListWindow;
            // Size scales with the BasicFontSize resource: a value of 14 gives a 700 by 280
            // window.
            var basicFontSize = (double) Application.Current.Resources["BasicFontSize"];
            Width = basicFontSize * 50;
            Height = basicFontSize * 20;
            this._vipPay = vipPay;
            // A null PayMoney shows as zero with exactly two decimals, and the same string feeds
            // the uppercase amount.
            var jsje = MathCalculateUtil.RoundAsStringWithDecimalExactly(_vipPay.PayMoney ?? 0, 2);
            Tenant.Text = TenantInfoCache.TenantInfo.TenantName+ "(结算单)";
            TelPhone.Text = "电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = "地址:" + TenantInfoCache.TenantInfo.Address;
            Vip.Text = "客户:" + _vipPay.VipName;
            MobilePhone.Text = "手    机:" + _vipPay.VipMobilePhone;
            CreatedTime.Text = "录入时间:" + _vipPay.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
            Employee.Text = "职员:" + _vipPay.EmployeeName;
            Order.Text = "单据编号:" + _vipPay.PayCode;
            Now.Text = "打印时间:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            Jsje.Text = "￥" + jsje;
            DxJsje.Text = Dx.MoneyToUpper(jsje);
            var yhje = MathCalculateUtil.RoundAsStringWithDecimalExactly(_vipPay.PayDiscountMoney ?? 0, 2);
            Yhje.Text = "￥" + yhje;
            DxYhje.Text = Dx.MoneyToUpper(yhje);
            PayMode.Text = _vipPay.ZFFS;
            // When the recorded and created times differ, the created month-day goes before the
            // description; two null times compare equal and add nothing.
            Description.Text = "备注:" + ( _vipPay.RecordedTime!=_vipPay.CreatedTime ? ("(结:" + _vipPay.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")") : "") + _vipPay.Description;
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void JsOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 作废该档口下的该订单 判断是否可以作废 并更新订单的相关信息
        /// </summary>
        private void DoZf(object sender, RoutedEventArgs e)
        {
            if(!PermissionEnum.Check(PermissionEnum.VipJs,this,true)) return;
            if (!PermissionEnum.Check(PermissionEnum.Zf ,this,true)) return;
            // A record already in the Js state only gets an info message and is not sent.
            if (
                OrderStateEnum.Js.Code == _vipPay.State)
            {
                new MessageWindow("该单据已结算 不能作废！", false, false, this, MessageType.Info)
                    .ShowDialog(false, true);
                return;
            }
            var confirmWithDescriptionWindow = new ConfirmWithDescriptionWindow("确定作废该单据吗？", this);
            confirmWithDescriptionWindow.SubmitButtonClick += desc=>{
                DoZf(desc);
            };
            confirmWithDescriptionWindow.ShowDialog();
        }

        private async void DoZf(string desc)
        {
            if (_isOnZf) return;
            _isOnZf =true;
            var refresh = false;
            try
            {
                // A blank or whitespace note is sent as null.
                var postVipPay = new PostVipPay
                {
                    Id =_vipPay.Id,
                    Description = string.IsNullOrWhiteSpace(desc)?null:desc
                };
                // The overlay is hidden again in finally, so it also goes away if the request
                // throws.
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() =>
                {
                    // The delete runs on a thread-pool thread, and the await resumes on the UI
                    // thread before any window is touched.
                    return ByHttpClient.Delete<VipPay>("/tenant/vips/pay", postVipPay,null,true);
                });
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    refresh = true;
                    
                }
                else if(ByHttpClient.IsSyncError(result))
                {
                    // A sync error may carry the server's current state in Others; otherwise the
                    // local state, or 0, is kept.
                    var state = _vipPay.State ?? 0;
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        var stateObject = result.Others["state"];
                        try
                        {
                            // Converting through a string accepts a boxed number or numeric text;
                            // anything else throws, is only logged, and leaves the code unchanged.
                            state = Convert.ToInt32(Convert.ToString(stateObject));
                            // Rejected is handled like success: the record leaves the list and the
                            // window closes.
                            if (OrderStateEnum.Rejected.Code == state)
                            {
                                refresh = true;
                                
                            }
                            else
                            {
                                _vipPay.State = state;
                            }
                            
                           
                            // The code changes only after a state was parsed, and
                            // HandleErrorMessage below receives it.
                            result.Code = "sync.9999999";
                            
                        }
                        catch (Exception e)
                        {
                            App.log.Error(e.Message);
                            App.log.Error(e.StackTrace);
                        }

                    }
                    ByHttpClient.HandleErrorMessage(result,this);
                }else
                {
                    ByHttpClient.HandleErrorMessage(result,this);
                }
            }
            finally
            {
                // The list update and close run after the overlay is hidden, even when an
                // exception follows a successful reply.
                LoadingWindow.Current.Hide();
                if (refresh)
                {
                    _vipRechargeOrderListWindow?.RemoveAndReload(_vipPay);
                    DoClose();
                }
                _isOnZf =false;
            }
            
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        public void ShowDialog()
        {
            _shadeWindow=  new ShadeWindow
            {
                Owner =_vipRechargeOrderListWindow
            };
            _shadeWindow.Show();

            // With the shade as owner, this dialog stays above it while the shade covers the list
            // window.
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // The list is reactivated first, then this window and its Owner close; after
            // ShowDialog, that Owner is the shade.
            _vipRechargeOrderListWindow.Activate();
            Close();
            Owner.Close();
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (_vipPay == null) return;
            if (!PrintUtils.CanPrint(this)) return;
            _vipPay.PrintState = (int) PrintStateEnum.Xj;
            // The balance for VipId is fetched and printed with the record.
            var balance = VipService.SelectAccountBalance(_vipPay.VipId);
            PrintUtils.PrintVipJs(_vipPay, balance,false);
        }
    }
}
