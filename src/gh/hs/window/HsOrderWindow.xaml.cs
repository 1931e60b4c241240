/*
 * Shows one saved accounting order (GhHs) in a centred dialog with its product lists, supplier fee
 * lines, creation time and tenant name, and offers voiding, printing and opening attachments.
 * HsModel wraps the order as the data context and builds the collections the list views use.
 * Voiding checks permissions and settled state, asks for an optional description and sends a
 * DELETE. If that succeeds, or a sync error reports the order as rejected, the HsWindow drops the
 * order and the dialog closes together with the shade window its ShowDialog sets as owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.attachment.window;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.customize;
using RenlaDex.gh.hs.model;
using RenlaDex.main.window;
using RenlaDex.print.utils;
using RenlaDex.result;

namespace RenlaDex.gh.hs.window
{
    /// <summary>
    /// 结算
    /// </summary>
    public partial class HsOrderWindow
    {
        /// <summary>
        /// Keeps the order by reference, so a state copied onto it during voiding is seen by later
        /// checks.
        /// </summary>
        class HsModel
        {
            public GhHs HsOrder { get; private set; }

            public string CurrentTimeAsString
            {
                get
                {
                    return TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

            public string RecordedTimeAsString
            {
                get
                {
                    // A null CreatedTime shows as 0001-01-01 00:00:00.
                    return HsOrder.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

            public string TenantName
            {
                get
                {
                    return TenantInfoCache.TenantInfo.TenantName;
                }
            }

            public readonly ObservableCollection<GhHsProduct> ObservedOverviewProducts = new ObservableCollection<GhHsProduct>();

            public readonly ObservableCollection<GhHsSz> ObservedSupplierSzs = new ObservableCollection<GhHsSz>();

            public HsModel(GhHs hsOrder)
            {
                HsOrder = hsOrder;

                // ProductList is iterated without a null check, so the order must carry one.
                foreach (var rowProduct in hsOrder.ProductList)
                {
                    ObservedOverviewProducts.Add(rowProduct);
                }

                if (hsOrder.SzList != null && hsOrder.SzList.Count > 0)
                {
                    foreach (var line in hsOrder.SzList)
                    {
                        // Each fee line becomes a new GhHsSz whose only set value is the type
                        // name, ": " and the amount rounded to 2 places.
                        ObservedSupplierSzs.Add(new GhHsSz
                        {
                            SzNameWithMoney = line.SzTypeName + ": " + MathCalculateUtil.RoundAsStringWithDecimalExactly(line.Money, 2)
                        });
                    }
                }

                // Mode 1 hides the detailed list and every other mode shows it, matching the
                // ItemsSource choice in the window constructor.
                ShowProductListWithDx = hsOrder.HsMode != 1;
            }

            public bool ShowProductListWithDx { get; private set; }
        }

        private readonly HsModel _hsModel;

        private readonly HsWindow _hsWindow;
        private ShadeWindow _shadeWindow;

        public HsOrderWindow(GhHs hsOrder, HsWindow hsWindow)
        {
            InitializeComponent();

            _hsWindow = hsWindow;
            _hsModel = new HsModel(hsOrder);

            ProductOverviewListView.ItemsSource = _hsModel.ObservedOverviewProducts;
            // Both list views share one collection, and in mode 1 the detailed view gets no items.
            if (hsOrder.HsMode != 1)
            {
                ProductWithDxListView.ItemsSource = _hsModel.ObservedOverviewProducts;
            }

            SupplierZcListView.ItemsSource = _hsModel.ObservedSupplierSzs;

            MainPanel.DataContext = _hsModel;

            var basicWidth = (double)Application.Current.Resources["BasicWidth"];

            // Height is the screen height less 10 BasicWidth and Top is 5, leaving equal gaps:
            // BasicWidth 20 on a 1080-high screen gives 600 by 880 at Top 100.
            Width = basicWidth * 30;
            Height = SystemParameters.PrimaryScreenHeight - basicWidth * 10;

            Top = basicWidth * 5;
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
        }

        /// <summary>
        /// 在Activate至少调用一次之前，你将无法控制该窗口激活呈现的方式。所以你不能控制第一次激活是否模态。Show()方法会有用的。
        /// <para>ShowDialog()方法模态地显示窗口。也就是说，在这个窗口关闭之前，你叫ShowDialog()方法，程序不会往下执行。</para>
        /// </summary>
        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow { Owner = _hsWindow };
            _shadeWindow.Show();

            Owner = _shadeWindow;

            base.ShowDialog();
        }

        private void DoClose()
        {
            // Focus goes to the HsWindow first, and Owner here is the shade window set in
            // ShowDialog.
            _hsWindow.Activate();

            this.Close();
            Owner.Close();
        }

        /// <summary>
        /// ESC快捷键
        /// </summary>
        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the key's live state rather than e.Key, so any key event while Escape is held
            // closes the window.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        /// <summary>
        /// 头部鼠标按下事件
        /// <para>用来拖动窗口位置</para>
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 关闭窗口按钮
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// 核算作废
        /// </summary>
        private void Zf_OnClick(object sender, RoutedEventArgs e)
        {
            // Voiding needs both the accounting and the void permission, checked in that order.
            if (!PermissionEnum.Check(PermissionEnum.GhHs, this, true)) return;
            if (!PermissionEnum.Check(PermissionEnum.Zf, this, true)) return;

            // Uses the locally held state, which an earlier sync error may have updated.
            if (OrderStateEnum.Js.Code == _hsModel.HsOrder.State)
            {
                new MessageWindow("该单据已结算 不能作废！", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }

            ConfirmWithDescriptionWindow confirmWithDescriptionWindow = new ConfirmWithDescriptionWindow("确认作废核算单据吗", this);
            // When the user submits, the confirm window calls DoZf with the entered description.
            confirmWithDescriptionWindow.SubmitButtonClick += DoZf;
            confirmWithDescriptionWindow.ShowDialog();
        }

        private async void DoZf(string desc)
        {
            bool deleted = false;

            // Blocks a second void while one is pending: the flag is set before the first await
            // and cleared in finally.
            if (_isOnHsOrder) return;
            _isOnHsOrder = true;
            try
            {
                // A blank description is sent as null.
                var postHs = new PostHs
                {
                    Id = _hsModel.HsOrder.Id,
                    Description = string.IsNullOrWhiteSpace(desc)? null : desc
                };

                LoadingWindow.Current.Show(this);

                // The HTTP call runs on a pool thread while the loading window is shown.
                Result<GhHs> result = await Task.Run(() =>
                    ByHttpClient.Delete<GhHs>("/tenant/gh/hs",
                        postHs, null, true));

                LoadingWindow.Current.Hide();

                // Code "1" marks success, and the order is then dropped from the HsWindow in
                // finally.
                if (result.Code == "1")
                {
                    deleted = true;

                    new MessageWindow("作废成功！", false, false, this, MessageType.Success).ShowDialog(false, true);
                }
                else if (ByHttpClient.IsSyncError(result))
                {
                    // A sync error may carry the server's current state. Rejected counts as
                    // already voided, any other value is copied onto the local order, and an
                    // unparsable value is ignored.
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        object stateObj = result.Others["state"];
                        if (stateObj != null)
                        {
                            try
                            {
                                int state = Convert.ToInt32(Convert.ToString(stateObj));

                                if (OrderStateEnum.Rejected.Code == state)
                                {
                                    deleted = true;
                                }
                                else
                                {
                                    _hsModel.HsOrder.State = state;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    
                        // Whenever a state key came back, even a null or unparsable one, the code
                        // is replaced before the error is reported.
                        result.Code = "sync.9999999";
                    }

                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged and the user sees no message, while finally still hides
                // the loading window and resets the guard.
                App.log.Error(e.Source);
                App.log.Error(e.Message);
            }
            finally
            {
                // Hides the loading window again for the paths where the call threw before the
                // earlier Hide.
                LoadingWindow.Current.Hide();

                if (deleted)
                {
                    // The HsWindow removes and reloads the order before this dialog and its shade
                    // close.
                    if (_hsWindow != null) _hsWindow.RemoveAndReload(_hsModel.HsOrder);

                    DoClose();
                }

                _isOnHsOrder = false;
            }
        }

        private volatile bool _isOnHsOrder = false;

        /// <summary>
        /// 打印
        /// </summary>
        private void Print_OnClick(object sender, RoutedEventArgs e)
        {
            //权限验证
            if (!GhPrintUtils.CanPrint(this)) return;

            // Marks the order with the accounting print state before it is handed to the print
            // utility.
            _hsModel.HsOrder.PrintState = gh.model.PrintStateConstants.PrintStateGhHs;
            GhPrintUtils.PrintGhHs(_hsModel.HsOrder, false);
        }

        /// <summary>
        /// 附件
        /// </summary>
        private void Attachment1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's Tag carries the attachment. A missing attachment, or any
                // exception such as a sender that is not a ByButton, ends the handler silently.
                Attachment attachment = ((ByButton)sender).Tag as Attachment;
                if (attachment == null)
                {
                    return;
                }

                new AttachmentWindow(this, attachment.Url).ShowDialog();
            }
            catch (Exception)
            {
                ;
            }
        }
    }
}
