/*
 * Holds the details of one payment and polls the server about once a second until the payment has
 * an order, polling is cancelled, or 300 attempts pass. onShow copies the title and url from the
 * PayResult into bindable properties and starts polling. cancelTask stops the loop at its next
 * check. On success the current user is reloaded, an event is emitted, and curPage closes on the
 * UI thread with a message; on timeout curPage also closes with a message, so curPage must be set
 * before polling ends.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Serilog.Core;
using System.Threading.Tasks;
using System.Windows;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Wpf.Ui.Demo.Mvvm.Views.Pages;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class PersonViewModel : ObservableObject
    {
        private readonly ISnackbarService _snackbarService;
        private readonly IContentDialogService _contentDialogService;
        private readonly WindowsProviderService _windowsProviderService;
        private readonly INavigationService _navigationService;

        [ObservableProperty]
        private Visibility _loading;
        [ObservableProperty]
        private PayResult _payBean;
        // 定义控制任务退出的变量
        public bool shouldContinue { get; private set; }
        // 定义网页字符
        [ObservableProperty]
        private string _payUrl;
        [ObservableProperty]
        private string _myTitle;

        public PersonPage curPage { get; internal set; }

        public PersonViewModel(ISnackbarService snackbarService, IContentDialogService contentDialogService, WindowsProviderService windowsProviderService, INavigationService navigationService)
        {
            this._snackbarService = snackbarService;
            this._contentDialogService = contentDialogService;
            this._windowsProviderService = windowsProviderService;
            this._navigationService = navigationService;
        }

        public void OnNavigatedFrom()
        {
           
        }

        public void onShow(PayResult payBean)
        {
            PayBean = payBean;
            MyTitle= payBean.Title;
            PayUrl = payBean.url;
            // Not awaited, so onShow returns while polling carries on; PayBean is set first
            // because every request reads PayBean.UserPayId.
            MonitorVipStatusAsync();
        }
        // 取消退出任务
        public void cancelTask() {
            // The loop reads the flag only at the top of each pass, so a request or one-second
            // wait already in progress still finishes first.
            shouldContinue = false; PayUrl = null;
        }
        // 异步方法监听VIP状态
        public async Task MonitorVipStatusAsync()
        {
            // Set to true again here so that polling can start after an earlier cancelTask.
            shouldContinue = true;
            int attemptCount = 0; // 请求次数
            // With a one-second wait after each unfinished attempt, 300 attempts come to roughly
            // five minutes plus the time the requests take.
            while (shouldContinue && attemptCount < 300)
            {
                attemptCount++;
                UserPay pay = await HttpUtils.instance().GetUserPayAsync(PayBean.UserPayId);
                if (pay != null)
                {
                    // 去判断付款是否成功
                    if (pay.wxOrder != null)
                    {
                        // The cached user is cleared and then fetched again before the event is
                        // emitted, so listeners run only after the reload has finished.
                        HttpUtils.instance().CurUser=null;
                        await HttpUtils.instance().GetUser();
                        EventMgr.instance().emit(null);
                        // The page close and the message box run on the UI thread; this Invoke is
                        // synchronous, so the flag is false before the loop checks it again.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            curPage.Close();
                            shouldContinue = false; 
                            MessageBox.Show($"{PayBean.Title}成功", "支付成功");
                        });
                    }
                    else
                    { 
                        await Task.Delay(1000);
                    }
                }
                else
                {
                    await Task.Delay(1000);
                }
            }
            // 如果超过 300 次请求，输出信息
            if (attemptCount >= 300)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    curPage.Close();
                    shouldContinue = false; 
                    MessageBox.Show("请求超时", "未完成支付，已自动关闭");
                });
            }
        }
    }
} 
