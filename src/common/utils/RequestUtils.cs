using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using RenlaDex.app;
using RenlaDex.confirm.window;
using RenlaDex.result;

namespace RenlaDex.common.utils
{
    /// <summary>
    /// 窗口请求服务端：显示加载中、取列表第一页、从列表移除
    /// </summary>
    public static class RequestUtils
    {
        /// <summary>
        /// 显示加载中并在后台请求；成功交给 onSuccess，失败先交给 onFail 再提示错误，异常记日志
        /// </summary>
        internal static async Task Send<T>(Window owner, Func<Result<T>> request, Action<Result<T>> onSuccess, Action<Result<T>> onFail = null)
        {
            try
            {
                LoadingWindow.Current.Show(owner);
                var result = await Task.Run(request);
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    onSuccess(result);
                }
                else
                {
                    onFail?.Invoke(result);
                    ByHttpClient.HandleErrorMessage(result, owner);
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }
        }

        /// <summary>
        /// 取一页单据换掉 observed 的内容，再把结果交给 fillTotals（条数、合计）
        /// </summary>
        internal static Task LoadFirstPage<T>(Window owner, string url, ObservableCollection<T> observed, Action<Result<List<T>>> fillTotals = null)
        {
            return Send(owner, () => ByHttpClient.Get<List<T>>(url), result =>
            {
                observed.Clear();
                if (result.Data != null)
                {
                    foreach (var item in result.Data)
                    {
                        observed.Add(item);
                    }
                }
                fillTotals?.Invoke(result);
            });
        }

        /// <summary>
        /// 移除第一条符合 match 的单据
        /// </summary>
        internal static void Remove<T>(ObservableCollection<T> observed, Func<T, bool> match)
        {
            foreach (var item in observed)
            {
                if (match(item))
                {
                    observed.Remove(item);
                    break;
                }
            }
        }
    }
}
