/*
 * Code-behind for the dashboard page. The constructor stores the injected view model and makes the
 * page its own DataContext, so the XAML binds through the ViewModel property. The expand toggles
 * write "on" or "off" under the "AIExpand" cache key and copy the same state into
 * ViewModel.IsExpand. The theme toggles pass "Light" or "Dark" to the view model, and the refresh
 * control raises a list-refresh event through the shared event manager.
 */
using Wpf.Ui;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using System.Windows.Controls;
using System.Windows;
using Wpf.Ui.Appearance;
using System.Threading;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Serilog;
using System.Windows.Input;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    /// <summary>
    /// DashboardPage.xaml 的交互逻辑
    /// </summary>
    public partial class DashboardPage : Page, Wpf.Ui.Controls.INavigableView<DashboardViewModel>
    {
        public DashboardPage(DashboardViewModel viewModel)
        {
            ViewModel = viewModel;
            // This is set before InitializeComponent so that bindings created while the XAML loads
            // already resolve against this page.
            DataContext = this;


            InitializeComponent();
        }



        



        private void StackPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
          
        }

        private void Expand_Checked(object sender, RoutedEventArgs e)
        {
            // The checked and unchecked handlers write to the same key, which keeps the cached
            // value in step with IsExpand.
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
            // A newly constructed CancellationToken can never be cancelled, so nothing here cuts
            // the wait short and the method resumes only when ShowAsync completes.
            await contentDialog.ShowAsync(new CancellationToken());
        }


        private void OpenSetting(object sender, MouseButtonEventArgs e)
        {
            ViewModel.OpenSetting();
        }

        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            ViewModel.OnChangeTheme("Light");
        }

        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewModel.OnChangeTheme("Dark");
        }
    

        public DashboardViewModel ViewModel { get; }


        private void RefreshBtnFun(object sender, MouseButtonEventArgs e)
        {
            // The refresh event carries an empty string as its argument.
            EventMgr.instance().emitEventRefreshList("");
        }
    }
}
