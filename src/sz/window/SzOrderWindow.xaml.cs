/*
 * Shows one expense order as a receipt-style dialog that can be printed, voided, dragged or
 * closed. The constructor fills the text blocks from the order and the cached tenant info, then
 * sizes and centres the window from the BasicFontSize resource. ShowDialog places a ShadeWindow
 * owned by the parent SzWindow behind this window and makes the shade this window's owner, which
 * DoClose relies on to close both. Voiding runs in order: two permission checks, an
 * accounted-order check, a confirmation with a description, and then an asynchronous delete
 * request. On success the order is removed from the parent list.
 */
using System;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.cache;
using RenlaDex.confirm.window;
using RenlaDex.gh.model;
using RenlaDex.customize;
using RenlaDex.main.window;
using RenlaDex.result;
using RenlaDex.print.utils;
using RenlaDex.sz.model;

namespace RenlaDex.sz.window
{
    /// <summary>
    /// SzOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SzOrderWindow : Window
    {
        private readonly SzOrder _szOrder;
        private readonly SzWindow _szWindow;
        /// <summary>
        /// Created in ShowDialog and set as Owner, so it is closed through Owner in DoClose.
        /// </summary>
        private ShadeWindow _shadeWindow;
        /// <summary>
        /// Set while a void request is in flight so a second submit returns at once; it is cleared
        /// in the finally block.
        /// </summary>
        private volatile bool _isOnZf = false;

        public SzOrderWindow(SzOrder szOrder, SzWindow szWindow)
        {
            InitializeComponent();
            var fontSize = (double) Application.Current.Resources["BasicFontSize"];
            // Width scales with the font, for example a font size of 14 gives 14 × 50 = 700.
            Width = fontSize * 50;
            _szOrder = szOrder;
            //初始化窗体内容
            SzTitleTextBlock.Text = "支出名称";
            TenantTextBlock.Text = TenantInfoCache.TenantInfo.TenantName + "(支出单)";
            TelPhoneTextBlock.Text = "电话:" + TenantInfoCache.TenantInfo.TelPhone;
            AddressTextBlock.Text = "地址:" + TenantInfoCache.TenantInfo.Address;
            // A null RecordedTime becomes DateTime.MinValue here and is shown as 0001-01-01
            // 00:00:00.
            CreatedTimeTextBlock.Text = "录入时间:" + szOrder.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
            EmployeeTextBlock.Text = "职员:" + _szOrder.EmployeeName;
            // Without a batch code the text block keeps whatever the XAML gave it.
            if (!string.IsNullOrWhiteSpace(szOrder.BatchCode)) {
              BatchTextBlock.Text = "批    次:" + szOrder.BatchCode;
            }
            OrderTextBlock.Text = "单据编号:" + szOrder.SzCode;
            NowTextBlock.Text = "打印时间:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            VipTextBlock.Text = "客户:" + szOrder.VipName;
            SzNameTextBlock.Text = szOrder.SzTypeName;
            MoneyTextBlock.Text = "￥" + szOrder.PayMoneyAsString;
            // Converted from the same amount string shown in MoneyTextBlock, so the two always
            // match.
            MoneyDxTextBlock.Text = Dx.MoneyToUpper(szOrder.PayMoneyAsString);
            PayModeTextBlock.Text = szOrder.ZFFS;
            DescriptionTextBlock.Text = "备注:" + szOrder.Description;

            // With font size 14 the height is 287, and on a 1920-wide screen Left is (1920 − 700)
            // / 2 = 610.
            Height = fontSize * 20.5;
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            _szWindow = szWindow;
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// The Sz permission is checked before the Zf permission, and either failure ends the
        /// handler.
        /// </summary>
        private void DoZf(object sender, RoutedEventArgs e)
        {
            //检测权限
            if (!PermissionEnum.Check(PermissionEnum.Sz, this, true))
                return;
            //检测权限
            if (!PermissionEnum.Check(PermissionEnum.Zf, this, true))
                return;
            //已核算的单据不允许被作废
            if (OrderStateEnum.Hs.Code == _szOrder.State || !string.IsNullOrWhiteSpace(_szOrder.BatchCode))
            {
                // An order counts as accounted if it is in the Hs state or already has a batch
                // code.
                new MessageWindow("该单据已核算 不能作废！", false, false, this, MessageType.Info).ShowDialog(false, true);
            }
            else
            {
                var confirmWithDescriptionWindow = new ConfirmWithDescriptionWindow("确定作废该单据吗？", this);
                // The description typed in the confirmation is passed to the async overload below.
                confirmWithDescriptionWindow.SubmitButtonClick += (desc =>
                {
                    DoZf(desc);
                });
                confirmWithDescriptionWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Uses async void because it is called from an event callback, so every exception is
        /// caught here.
        /// </summary>
        private async void DoZf(string desc)
        {
            if (_isOnZf)
                return;
            else
                _isOnZf = true;
            bool zfSuccess = false;
            try
            {
                var postSz = new PostSz()
                {
                    Id = _szOrder.Id,
                    Description = string.IsNullOrWhiteSpace(desc) ? null : desc,
                };
                LoadingWindow.Current.Show(this);
                // The request runs off the UI thread so the loading window stays responsive.
                var result = await Task.Run(() => ByHttpClient.Delete<SzOrder>("/tenant/sz", postSz, null, true));
                // Hidden before any message window opens. The finally block hides it again to
                // cover exceptions.
                LoadingWindow.Current.Hide();
                if ("1" == result.Code)
                {
                    zfSuccess = true;
                }
                //同步本地数据 无论是否同步成功 只要同步完成了即可 本地数据不产生错误
                else if (ByHttpClient.IsSyncError(result))
                {
                    //同步本地数据
                    var state = _szOrder.State.GetValueOrDefault();
                    // Only a server reply that carries a state value can resync the local order.
                    // For example, a stateObj of 3 becomes "3" and then 3.
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        var stateObj = result.Others["state"];
                        var newBatchCode = result.Others.ContainsKey("batchCode") ? result.Others["batchCode"] as string : null;
                        try
                        {
                            state = Convert.ToInt32(Convert.ToString(stateObj));
                            //取消驳回 没什么好同步的 从已驳回转为待审核
                            if (OrderStateEnum.Rejected.Code == state)
                            {
                                // A rejected state is treated as a completed void, so the window
                                // still removes the order and closes in the finally block.
                                zfSuccess = true;
                            }
                            else
                            {
                                //已核算
                                if (OrderStateEnum.Hs.Code == state || !string.IsNullOrWhiteSpace(newBatchCode))
                                {
                                    // Copying the state and batch code means a later void attempt
                                    // is blocked by the accounted-order check.
                                    _szOrder.State = state;
                                    _szOrder.BatchCode = newBatchCode;
                                }
                                else
                                {
                                    //同步本地数据
                                    _szOrder.State = state;
                                }
                            }
                            // This line is reached only if the state parsed. The server code is
                            // replaced before the message is shown.
                            result.Code = "sync.9999999";
                        }
                        catch (Exception e)
                        {
                            App.log.Error(e.Message);
                            App.log.Error(e.StackTrace);
                        }

                    }
                    ByHttpClient.HandleErrorMessage(result, this);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            catch (Exception e)
            {
                App.log.Error(e.Source);
                App.log.Error(e.Message);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                if (zfSuccess)
                {
                    // Runs only on success, so a failed void leaves the order in the list and this
                    // window open.
                    _szWindow?.RemoveAndReload(_szOrder);
                    DoClose();
                }
                _isOnZf = false;
            }
        }

        public void ShowDialog()
        {
            // The shade is owned by the parent, and this window is owned by the shade, which links
            // the three windows for closing.
            _shadeWindow = new ShadeWindow()
            {
                Owner = _szWindow
            };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // The parent is activated before closing, so focus returns to the list instead of
            // another window.
            _szWindow.Activate();
            Close();
            // Owner is the shade window set in ShowDialog.
            Owner.Close();
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (_szOrder == null)
                return;
            if (!PrintUtils.CanPrint(this))
            {
                return;
            }
            // The print state is set on the order before printing, so PrintSz receives the updated
            // value.
            _szOrder.PrintState = PrintStateConstants.PrintStateSz;
            PrintUtils.PrintSz(_szOrder, false);
        }

        /// <summary>
        /// 加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
