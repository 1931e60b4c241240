/*
 * Collects a gross weight and optional description for a Gh record, checks it against the record's
 * tare weight, and posts it to "/tenant/gh/cz" on a worker thread. On success it may auto-print,
 * pushes the new state into GhMainWindow and closes. The window can also change the record's Vip
 * through a popup and show two kinds of history lists. Each network action is guarded by a
 * volatile flag so repeat clicks are ignored while a request is pending. It shows the shared
 * LoadingWindow and hides it again in finally. Open it with this class's ShowDialog, because
 * DoClose relies on the ShadeWindow owner chain that method sets up.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDex.app;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.confirm.window;
using RenlaDex.customize;
using RenlaDex.gh.model;
using RenlaDex.main.window;
using RenlaDex.print.model;
using RenlaDex.print.utils;
using RenlaDex.result;
using RenlaDex.vip.model;
using RenlaDex.vip.window;

namespace RenlaDex.gh.window
{
	/// <summary>
	/// CzWindow.xaml 的交互逻辑
	/// </summary>
	public partial class CzWindow : Window
	{

		/// <summary>
		/// Binding source for the window, assigned as DataContext in Loaded; created with IsOnCz
		/// set to true.
		/// </summary>
		private readonly PageCzInfo _pageCzInfo;

		/// <summary>
		/// Layout unit read from the "BasicWidth" application resource; all sizes and margins here
		/// are multiples of it.
		/// </summary>
		private readonly double _basicWidth;

		/// <summary>
		/// Set while a weighing post is in flight, so a second Confirm click returns without
		/// posting twice.
		/// </summary>
		private volatile bool _onCz;

		/// <summary>
		/// Shared by both history actions, so only one history request of either kind runs at a
		/// time.
		/// </summary>
		private volatile bool _loadingHistory;

		/// <summary>
		/// 是否正在切换 Vip s
		/// </summary>
		private volatile bool _onChangeVip;

		/// <summary>
		/// Created in ShowDialog and made this window's Owner; DoClose closes it after this window.
		/// </summary>
		private ShadeWindow _shadeWindow;

		public CzWindow(Gh gh,Window owner)
		{
			InitializeComponent();
			Owner = owner;
			_pageCzInfo = new PageCzInfo {Gh = gh, IsOnCz = true};
			_basicWidth = (double)Application.Current.Resources["BasicWidth"];
			// Example: BasicWidth 20 gives a 560 by 840 window.
			Width = _basicWidth * 28;
			Height = Width * 1.5;
			Owner = owner;
			double width = SystemParameters.PrimaryScreenWidth * .78;
			// Centers the window in the right three fifths of a span 78% of the primary screen
			// width; for a 1920 screen and Width 560, Left = 599.04 + (898.56 - 560) / 2 = 768.32.
			Left = width * 2 / 5 + (width * 3 / 5 - Width) / 2;
			Top = (double)Application.Current.Resources["ProductTypeButtonHeight"] * 2
			      + _basicWidth * 3;
		}

		private void CzWindow_OnLoaded(object sender , RoutedEventArgs e)
		{
			GrossWeightTextBox.Focus();
			DataContext = _pageCzInfo;
			// TareWeightTextBox.ActualHeight is only known after layout, which is why this margin
			// is set in Loaded and not in the constructor.
			double marginTop = TareWeightTextBox.ActualHeight;
			Thickness margin = new Thickness( _basicWidth * 0.6 , marginTop + _basicWidth , 0 , 0);
			SjPanel1.Margin = margin;
		}

		private void ConfirmButton_OnClick(object sender , RoutedEventArgs e)
		{
			if(_pageCzInfo.Gh == null)
				return;
			PostGhCz postCz = new PostGhCz {
				Description = string.IsNullOrWhiteSpace(_pageCzInfo.CzDesc) ? null : _pageCzInfo.CzDesc.Trim(),
			};
			if(string.IsNullOrWhiteSpace(_pageCzInfo.GrossWeight))
			{
				new MessageWindow("请填写毛重！", false, false, GhMainWindow.Current).ShowDialog();
				GrossWeightTextBox.Focus();
				return;
			}
			double grossWeight = Convert.ToDouble(_pageCzInfo.GrossWeight);
			if(grossWeight <= 0)
			{
				new MessageWindow("毛重不能为0！", false, false, GhMainWindow.Current).ShowDialog();
				GrossWeightTextBox.Focus();
				return;
			}
			// A missing tare counts as 0, so any positive gross weight passes; with tare 12.5 a
			// gross of 12.5 is rejected.
			double tareWeight = _pageCzInfo.Gh.TareWeight ?? 0;
			if(tareWeight >= grossWeight)
			{
				new MessageWindow("皮重不能大于等于毛重！", false, false, GhMainWindow.Current).ShowDialog();
				TareWeightTextBox.Focus();
				return;
			}
			postCz.GrossWeight = grossWeight;
			postCz.KdUid = _pageCzInfo.Gh.KdUid;
			postCz.Money = Convert.ToDouble(_pageCzInfo.Money);
			DoCz(postCz);
		}

		/// <summary>
		/// Posts the weighing and decides the outcome: isCzSuccess, read in finally, is what closes
		/// the window, so failures leave it open for another try.
		/// </summary>
		private async void DoCz(PostGhCz postCz)
		{
			bool isCzSuccess = false;
			if(_onCz)
				return;
			_onCz = true;
			try
			{
				// The loading window is hidden right after the request so message dialogs aren't
				// covered, and hidden again in finally for the exception path.
				LoadingWindow.Current.Show(GhMainWindow.Current);
				Result<Gh> czResult = await Task.Run(() => ByHttpClient.Post<Gh>("/tenant/gh/cz", postCz , null, true));
				LoadingWindow.Current.Hide();
				if(czResult.Code == "1")
				{
					try
					{
						// 称重成功打印
						Gh data = czResult.Data;
						// Copies display fields from the page's record and the posted values onto
						// the returned data before printing it.
						if(PrintConfig.IsDoAutoPrint("print_cz") && data != null)
						{
							data.ProductName = _pageCzInfo.Gh.ProductName;
							data.VipName = _pageCzInfo.Gh.VipName;
							data.CarNo = _pageCzInfo.Gh.CarNo;
							data.Seller = _pageCzInfo.Gh.Seller;
							data.Price = _pageCzInfo.Gh.Price;
							data.KdDesc = _pageCzInfo.Gh.Description;
							data.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
							data.GrossWeight = postCz.GrossWeight;
							data.TareWeight = _pageCzInfo.Gh.TareWeight;
							data.Weight = Convert.ToDouble(_pageCzInfo.Weight);
							data.Money = postCz.Money;
							data.CzDesc = postCz.Description;
							data.VipPx = _pageCzInfo.Gh.VipPx;
							data.PrintState = PrintStateConstants.PrintStateCz;
							GhPrintUtils.PrintGh(data, true);
						}
					}
					catch(Exception e)
					{
						App.log.Error(e.Message);
						App.log.Error(e.StackTrace);
					}
					GhMainWindow.Current.UpdateByKdUid(new Gh {
						KdUid = _pageCzInfo.Gh.KdUid,
						State = GhStateEnum.WeighedState,
						Weight = Convert.ToDouble(_pageCzInfo.Weight)
					});
					new MessageWindow("称重成功！", false, false, GhMainWindow.Current, MessageType.Success).ShowDialog();
					isCzSuccess = true;
				}
				else
				{
					// For sync errors, every code except "sync.000002" is treated as success, so
					// the window closes after the message.
					if(ByHttpClient.IsSyncError(czResult))
					{
						if(czResult.Code != "sync.000002")
							isCzSuccess = true;
						// When the server reports a state, that state and any batch code are
						// pushed into the main window's matching row.
						if(czResult.Others != null && czResult.Others.ContainsKey("state"))
						{
							object state = czResult.Others["state"];
							string batchCode = czResult.Others.ContainsKey("batchCode") ? czResult.Others["batchCode"] as string : null;
							try
							{
								if(state != null)
								{
									int stateInt = Convert.ToInt32(Convert.ToString(state));
									GhMainWindow.Current.UpdateByKdUid(new Gh {
										KdUid = _pageCzInfo.Gh.KdUid,
										State = stateInt,
										BatchCode = batchCode
									});
								}
								// Reached only if the state conversion didn't throw; the code is
								// rewritten before HandleErrorMessage sees it.
								czResult.Code = "sync.9999999";
							}
							catch(Exception e)
							{
								App.log.Error(e.Message);
								App.log.Error(e.StackTrace);
							}
						}
						// Sync errors are reported over this window, other errors over the main
						// window.
						ByHttpClient.HandleErrorMessage(czResult , this);
					}
					else
					{
						ByHttpClient.HandleErrorMessage(czResult , GhMainWindow.Current);
					}
				}
			}
			catch(Exception e)
			{
				App.log.Error(e.Source);
				App.log.Error(e.Message);
			}
			finally
			{
				LoadingWindow.Current.Hide();
				if(isCzSuccess)
				{
					// 重置数据
					DoClose();
				}
				// Cleared after DoClose, so no new post can start while the window is closing.
				_onCz = false;
			}
		}

		private void HistoryButton_OnClick(object sender , RoutedEventArgs e)
		{
			if(_pageCzInfo.Gh != null && !string.IsNullOrWhiteSpace(_pageCzInfo.Gh.KdUid))
			{
				LoadAndRenderHistory(_pageCzInfo.Gh.KdUid);
			}
		}

		/// <summary>
		/// 渲染历史重要
		/// </summary>
		private async void LoadAndRenderHistory(string uid)
		{
			if(_loadingHistory)
				return;
			_loadingHistory = true;
			try
			{
				LoadingWindow.Current.Show(GhMainWindow.Current);
				// The uid is joined into the URL path as it is.
				Result<System.Collections.Generic.List<Gh>> historyResult = await Task.Run(() =>
					ByHttpClient.Get<System.Collections.Generic.List<Gh>>("/tenant/gh/kd/" + uid + "/u/history" , null, true));
				LoadingWindow.Current.Hide();
				if(historyResult.Code == "1")
				{
					System.Collections.Generic.List<Gh> data = historyResult.Data;
					// A null or empty list shows nothing and gives no message.
					if(data != null && data.Count > 0)
					{
						ShGhUtil.ShowGhHistoryWindow(GhMainWindow.Current, 5 , data);
					}
				}
				else
				{
					ByHttpClient.HandleErrorMessage(historyResult , GhMainWindow.Current);
				}
			}
			finally
			{
				LoadingWindow.Current.Hide();
				_loadingHistory = false;
			}
		}

		/// <summary>
		/// Enter moves focus between the gross weight box and the description box;
		/// Keyboard.IsKeyDown checks the live key state instead of e.Key.
		/// </summary>
		private void TextBox_OnKeyDown(object sender , KeyEventArgs e)
		{
			// Key.Return 表示回车键
			try
			{
				TextBox textBox = (TextBox)sender;
				if(Keyboard.IsKeyDown(Key.Return))
				{
					e.Handled = true;
					switch(textBox.Name)
					{
						case "GrossWeightTextBox":
							DescriptionTextBox.Focus();
							DescriptionTextBox.SelectAll();
							break;
						case "DescriptionTextBox":
							GrossWeightTextBox.Focus();
							break;
					}
				}
			}
			catch(Exception exception)
			{
				App.log.Error(exception.Source);
				App.log.Error(exception.Message);
			}
		}

		private void VipName_OnClick(object sender , RoutedEventArgs e)
		{
			new VipListPopupWindow(GhMainWindow.Current){
				DoSelectVip = DoSelectVip
			}.ShowDialog();
		}

		/// <summary>
		/// Callback from VipListPopupWindow; sends a Patch that reassigns the record's Vip and, on
		/// success, updates this record and the main window row.
		/// </summary>
		private async void DoSelectVip(Vip vip)
		{
			if(_pageCzInfo.Gh == null || vip == null || string.IsNullOrWhiteSpace(_pageCzInfo.Gh.KdUid))
				return;
			if(_onChangeVip)
				return;
			_onChangeVip = true;
			try
			{
				// Choosing the same Vip returns here, and finally still hides the loading window
				// and clears the flag.
				if(vip.Id == _pageCzInfo.Gh.VipId)
					return;
				LoadingWindow.Current.Show(GhMainWindow.Current);
				Result<Gh> modifyResult = await Task.Run(() =>
					ByHttpClient.Patch<Gh>("/tenant/gh/kd/vip", new Gh {
						Uid = _pageCzInfo.Gh.KdUid,
						VipId = vip.Id
					}, null, true));
				LoadingWindow.Current.Hide();
				if(modifyResult.Code == "1")
				{
					Gh data = modifyResult.Data;
					// Local and main window fields change only when VipModifiedTime comes back,
					// but the success message is shown either way.
					if(data != null && data.VipModifiedTime != null)
					{
						_pageCzInfo.Gh.VipId = vip.Id;
						_pageCzInfo.Gh.VipCode = vip.VipCode;
						_pageCzInfo.Gh.VipName = vip.VipName;
						_pageCzInfo.Gh.VipModifiedTime = data.VipModifiedTime;
						_pageCzInfo.Gh.VipPx = data.VipPx;
						GhMainWindow.Current.UpdateByKdUid(new Gh {
							KdUid = _pageCzInfo.Gh.KdUid,
							VipId = vip.Id,
							VipName = vip.VipName,
							VipCode = vip.VipCode,
							State = _pageCzInfo.Gh.State,
							VipPx = data.VipPx
						});
					}
					new MessageWindow("买方修改成功！", false, false, GhMainWindow.Current).ShowDialog();
				}
				else
				{
					ByHttpClient.HandleErrorMessage(modifyResult , GhMainWindow.Current);
				}
			}
			finally
			{
				LoadingWindow.Current.Hide();
				_onChangeVip = false;
			}
		}

		/// <summary>
		/// 查询买方历史记录
		/// </summary>
		private async void KdVipHistoryButton_OnClick(object sender , RoutedEventArgs e)
		{
			// Same flow as LoadAndRenderHistory but for the Vip history endpoint, and it shares
			// the _loadingHistory guard.
			if(_pageCzInfo.Gh == null || string.IsNullOrWhiteSpace(_pageCzInfo.Gh.KdUid))
				return;
			if(_loadingHistory)
				return;
			_loadingHistory = true;
			try
			{
				LoadingWindow.Current.Show(GhMainWindow.Current);
				Result<List<Gh>> historyResult = await Task.Run(() =>
					ByHttpClient.Get<List<Gh>>("/tenant/gh/kd/vip/" + _pageCzInfo.Gh.KdUid + "/u/history" ,
						null, true));
				LoadingWindow.Current.Hide();
				if(historyResult.Code == "1")
				{
					List<Gh> data = historyResult.Data;
					if(data != null && data.Count > 0)
					{
						ShGhUtil.ShowGhHistoryWindow(GhMainWindow.Current, 8 , data);
					}
				}
				else
				{
					ByHttpClient.HandleErrorMessage(historyResult , GhMainWindow.Current);
				}
			}
			finally
			{
				LoadingWindow.Current.Hide();
				_loadingHistory = false;
			}
		}

		/// <summary>
		/// 移动窗口
		/// </summary>
		private void UIElement_OnMouseDown(object sender , MouseButtonEventArgs e)
		{
			// DragMove throws InvalidOperationException unless the left mouse button is down.
			DragMove();
		}

		private void CommandBinding_Executed(object sender , ExecutedRoutedEventArgs e)
		{
			
		}

		private void CommandBinding_CanExecute(object sender , CanExecuteRoutedEventArgs e)
		{
			// Marks the query handled while e.CanExecute keeps its default false, so the bound
			// command reports it cannot execute.
			e.Handled = true;
		}

		/// <summary>
		/// Hides Window.ShowDialog rather than overriding it, so a call through a Window reference
		/// skips the shade. A ShadeWindow owned by the original owner is shown first and then
		/// becomes this window's owner.
		/// </summary>
		public void ShowDialog()
		{
			_shadeWindow = new ShadeWindow {Owner = Owner};
			_shadeWindow.Show();
			Owner = _shadeWindow;
			base.ShowDialog();
		}

		/// <summary>
		/// Needs the chain set up by ShowDialog: Owner is the shade and Owner.Owner is the original
		/// window, which is activated before both dialogs close.
		/// </summary>
		private void DoClose()
		{
			DataContext = null;
			Owner.Owner.Activate();
			Close();
			Owner.Close();
		}

		private void Close_Click(object sender , RoutedEventArgs e)
		{
			DoClose();
		}
	}
}
