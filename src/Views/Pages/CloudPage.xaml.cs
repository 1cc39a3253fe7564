/*
 * Code-behind for a page whose XAML binds through the injected view model, since the page sets
 * itself as the data context. Its handlers store the expand toggle in the cache and mirror it on
 * the view model, pass theme and settings requests to the view model, broadcast a list refresh
 * through the event manager, and build a share link that is copied to the clipboard and opened in
 * a browser.
 */
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using System.Windows.Controls;
using System.Windows;
using Wpf.Ui.Appearance;
using System.Threading;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Serilog;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System;
using System.Security.Cryptography;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Views.Windows;
using Newtonsoft.Json.Linq;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    /// <summary>
    /// CloudPage.xaml 的交互逻辑
    /// </summary>
    public partial class CloudPage : Page, INavigableView<CloudPageVM>
    {
        public CloudPageVM ViewModel { get; }

        public CloudPage(CloudPageVM viewModel)
        {
            ViewModel = viewModel;
            // Setting DataContext to the page before InitializeComponent means bindings written as
            // ViewModel.X resolve as soon as the XAML loads.
            DataContext = this;
            
            InitializeComponent();
        }

        private void StackPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
          
        }

        private void Expand_Checked(object sender, RoutedEventArgs e)
        {
            // The cached "on"/"off" value under "AIExpand" always moves together with the IsExpand
            // flag; the Unchecked handler writes the opposite pair.
            CacheManager.instance().SaveToCache("AIExpand", "on");
            ViewModel.IsExpand = true;
        }

        private void Expand_Unchecked(object sender, RoutedEventArgs e)
        {
            CacheManager.instance().SaveToCache("AIExpand", "off");
            ViewModel.IsExpand = false;
        }



        /// <summary>
        /// 打开设置窗口
        /// </summary>
        public async void OnOpenSettingUi()
        {
            var contentDialog = new SettingUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            // A new CancellationToken is a default, non-cancelable token, so the dialog closes
            // only through its own UI.
            await contentDialog.ShowAsync(new CancellationToken());
        }


        private void OpenSetting(object sender, MouseButtonEventArgs e)
        {
            ViewModel.OpenSetting();
        }

        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            // Checked selects "Light" and unchecked selects "Dark".
            ViewModel.OnChangeTheme("Light");
        }

        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewModel.OnChangeTheme("Dark");
        }
    

  

        private void RefreshBtnFun(object sender, MouseButtonEventArgs e)
        {
            // Refreshing is left to whatever listens for this event; the page only raises it with
            // an empty argument.
            EventMgr.instance().emitEventRefreshList("");
        }

        private void ShowH5(object sender, RoutedEventArgs e)
        {
            try
            {
                // Falls back to h5Url unless a current user with a shortid exists; for shortid
                // "abc" the link becomes ShareHost + "/i/abc".
                var shareUrl = GlobalData.h5Url;
                if ((HttpUtils.instance().CurUser != null) && (HttpUtils.instance().CurUser.shortid != null))
                {
                    shareUrl = GlobalData.ShareHost + "/i/" + HttpUtils.instance().CurUser.shortid;
                }

                // The link is copied before the browser opens; a failure in either step lands in
                // the catch and shows a message instead of propagating.
                Clipboard.SetDataObject(shareUrl);

                MyUtils.openWeb(shareUrl);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("链接异常，请稍后再试");
            }
        }
    }
}
