/*
 * Backs a page whose loading overlay is driven by WebView2 navigation events: Loading becomes
 * Visible with text when a navigation starts and Hidden with empty text when it completes. Its
 * commands copy a PowerShell execution-policy command to the clipboard with a snackbar hint, or
 * open a driver download page. Initialisation only records that the first navigation happened.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Interop;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class ShopMemberVM : ObservableObject, INavigationAware
    {
        private readonly ISnackbarService _snackbarService;

        private readonly IContentDialogService _contentDialogService;

        /// <summary>
        /// 是否已加载
        /// </summary>
        private bool _isInitialized;

        [ObservableProperty] private string _loadingTxt = "加载中...";
        /// <summary>
        /// Starts Hidden so nothing covers the page before the first navigation begins.
        /// </summary>
        [ObservableProperty] private Visibility _loading = Visibility.Hidden;

        private volatile WebView2 _myWebView;

        public ShopMemberVM(ISnackbarService snackbarService, IContentDialogService contentDialogService)
        {
            _snackbarService = snackbarService;
            _contentDialogService = contentDialogService;
        }


        public void OnNavigatedTo()
        {
            if (!_isInitialized)
                InitializeViewModel();

        }

        public void OnNavigatedFrom()
        {
        }

        private void InitializeViewModel()
        {
            _isInitialized = true;
        }

        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Loading = Visibility.Visible;
            LoadingTxt = "加载中";
        }

        /// <summary>
        /// NavigationCompleted fires for failed navigations too, and IsSuccess is not checked, so
        /// the overlay clears either way.
        /// </summary>
        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Loading = Visibility.Hidden;
            LoadingTxt = "";
        }


        /// <summary>
        /// The snackbar stays three seconds and tells the user to run the copied command in an
        /// administrator PowerShell; clipboard errors fall back to a message box.
        /// </summary>
        [RelayCommand]
        void Copy()
        {
            try
            {
                System.Windows.Clipboard.SetText("set-ExecutionPolicy RemoteSigned");
                _snackbarService.Show(
                    "复制成功",
                    "请以powershell管理员执行此命令",
                    Controls.ControlAppearance.Secondary,
                    new SymbolIcon(SymbolRegular.CopySelect24),
                    TimeSpan.FromSeconds(3)
                );
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("复制失败，请稍后再试");
            }
        }


        [RelayCommand]
        void ToNvidia()
        {
            MyUtils.openWeb("https://www.nvidia.cn/geforce/drivers/");
        }
    }
}
