/*
 * Code-behind for the data page. The constructor stores the view model and makes the page its
 * DataContext, then gives the view model a reference to this page and calls its OnNavigatedTo. One
 * toggle writes "on" or "off" under the "ComfyuiAutoUpdate" cache key. The expand toggle writes
 * under "ComfyuiExpand" and sets ViewModel.IsExpand. The skin toggles pass "Light" or "Dark" to
 * the view model, and the refresh control raises a list-refresh event.
 */
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Wpf.Ui.Demo.Mvvm.Views.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Serilog;
using Wpf.Ui.Demo.Mvvm.Models;
using Newtonsoft.Json.Linq;
using Downloader;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    /// <summary>
    /// DataPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataPage : Page, INavigableView<DataViewModel>
    {
        public DataViewModel ViewModel { get; }
        private readonly WindowsProviderService _windowsProviderService;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="windowsProviderService"></param>
        public DataPage(DataViewModel viewModel, WindowsProviderService windowsProviderService)
        {
            ViewModel = viewModel;
            DataContext = this;

            InitializeComponent();


            _windowsProviderService = windowsProviderService;

            // The back-reference is set before OnNavigatedTo, so that call can already reach the
            // page.
            ViewModel.DataPageUI = this;

            // This runs after InitializeComponent, so any named controls the view model reaches
            // through DataPageUI already exist.
            ViewModel.OnNavigatedTo();

        }

   

        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            // Only the cached value changes here, and no view model state is touched, unlike in
            // the expand handlers.
            CacheManager.instance().SaveToCache("ComfyuiAutoUpdate", "on");
        }

        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            CacheManager.instance().SaveToCache("ComfyuiAutoUpdate", "off");
        }

        private void Expand_Checked(object sender, RoutedEventArgs e)
        {
            CacheManager.instance().SaveToCache("ComfyuiExpand", "on");
            ViewModel.IsExpand = true;
        }

        private void Expand_Unchecked(object sender, RoutedEventArgs e)
        {
            CacheManager.instance().SaveToCache("ComfyuiExpand", "off");
            ViewModel.IsExpand = false;
        }




		private void OpenSetting(object sender, MouseButtonEventArgs e)
		{
			ViewModel.OpenSetting();
		}

		private void ToggleSwitchSkin_Checked(object sender, RoutedEventArgs e)
		{
			ViewModel.OnChangeTheme("Light");
		}

		private void ToggleSwitchSkin_Unchecked(object sender, RoutedEventArgs e)
		{
			ViewModel.OnChangeTheme("Dark");
		}

		private void RefreshBtnFun(object sender, MouseButtonEventArgs e)
        {
            // The refresh event carries an empty string as its argument.
            EventMgr.instance().emitEventRefreshList("");
        }
 
    }
}
