/*
 * Backs a help page that loads the current user and a service QR value the first time it is
 * navigated to, then refreshes the QR value whenever the show event fires. Commands copy a
 * PowerShell execution-policy command, open a driver download page and show a QR dialog after
 * login. If loading fails, the handler is unsubscribed and the flag is cleared so that the next
 * navigation retries.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Controls;
using System.Windows;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class HelpPageViewModel : ObservableObject, INavigationAware
    {
        private readonly ISnackbarService _snackbarService;
        private readonly IContentDialogService _contentDialogService;

        private bool _isInitialized = false;
        private volatile Microsoft.Web.WebView2.Wpf.WebView2 _myWebView;

        [ObservableProperty]
        private string _loadingTxt = "加载中...";

        [ObservableProperty]
        private Visibility _loading = Visibility.Hidden;

        [ObservableProperty]
        private User _curUser;

        [ObservableProperty]
        private string _serviceQr;

        [ObservableProperty]
        private bool _helpQr;

        public HelpPageViewModel(
            ISnackbarService snackbarService,
            IContentDialogService contentDialogService
            ) {
            _snackbarService = snackbarService;
            _contentDialogService = contentDialogService;
        }

        public void OnNavigatedTo()
        {
            // The flag is set synchronously before the first await, so a second navigation during
            // loading starts no second load.
            if (!_isInitialized)
                _= InitializeViewModelAsync();
        }

        public void OnNavigatedFrom() { }

        private async Task InitializeViewModelAsync() {
            _isInitialized = true;
            // Subscribing before the awaits means the catch must remove the handler; otherwise a
            // retry would add a duplicate.
            EventMgr.instance().OnShow += onShow;
            try
            {
                CurUser = await HttpUtils.instance().GetUser();
                ServiceQr = await MyUtils.instance().GetServiceQr();
                // Becomes true only after both loads succeed.
                HelpQr = true;
            }
            catch (Exception ex)
            {
                // 下次进入页面时重新加载
                MyLogger.Instance.Error(ex, "加载帮助页数据出错");
                EventMgr.instance().OnShow -= onShow;
                _isInitialized = false;
            }
        }

        private async void onShow(object obj) {
            // Each show event re-fetches the value; the event argument is not used.
            ServiceQr = await MyUtils.instance().GetServiceQr();

        }
        [RelayCommand]
        private void Copy() {
            try
            {
                // Clipboard access can throw when another process holds the clipboard, which lands
                // in the message-box fallback.
                Clipboard.SetText("set-ExecutionPolicy RemoteSigned");
                _snackbarService.Show("复制成功", "请以powershell管理员执行此命令", ControlAppearance.Secondary, new SymbolIcon(SymbolRegular.Checkmark24, 14), TimeSpan.FromSeconds(3));
            }
            catch (Exception) {
                MessageBox.Show("复制失败，请稍后再试");
            }
        }

        [RelayCommand]
        private void ToNvidia()
        {
            MyUtils.openWeb("https://www.nvidia.cn/geforce/drivers/");
        }

        [RelayCommand]
        private async Task OpenServiceQr()
        {
            User? user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            // A null result stops here with a prompt instead of opening the dialog.
            if (user == null)
            {
                MessageBox.Show("请先登录");
                return;
            }

            ServiceQr serviceQr = new ServiceQr(_contentDialogService.GetContentPresenter());
            // Not awaited, so the command finishes as soon as the dialog is launched.
            serviceQr.ShowAsync();
        }
    }
}
