/*
 * Code-behind for a page that hosts a HumanPageVM and wires XAML events to it. Toggle handlers
 * persist the AI panel state through CacheManager and switch the theme. Other handlers open
 * settings, broadcast a list refresh through EventMgr, or open the GlobalData.humanUrl link in a
 * browser.
 */
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.CustomUi;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    /// <summary>
    /// Interaction logic for HumanPage.xaml
    /// </summary>
    public partial class HumanPage : INavigableView<HumanPageVM>
    {
        public HumanPageVM ViewModel { get; }

        public HumanPage(HumanPageVM viewModel)
        {
            ViewModel = viewModel;
            // Sets the page itself as the binding source, so XAML binds through the ViewModel
            // property; this is done before InitializeComponent so bindings resolve on load.
            DataContext = this;
            InitializeComponent();
        }

        private void StackPanel_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void Expand_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stores "on" or "off" under the "AIExpand" cache key, then mirrors the same state
            // into IsExpand.
            Helpers.CacheManager.instance().SaveToCache("AIExpand", "on");
            ViewModel.IsExpand = true;
        }
        private void Expand_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Helpers.CacheManager.instance().SaveToCache("AIExpand", "off");
            ViewModel.IsExpand = false;
        }

        public async void OnOpenSettingUi()
        {
            await new SettingUi(MyUtils.instance().contentDialogService.GetContentPresenter()).ShowAsync();
        }

        private void OpenSetting(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ViewModel.OpenSetting();
        }

        /// <summary>
        /// Checked maps to the Light theme and unchecked maps to the Dark theme.
        /// </summary>
        private void ToggleSwitch_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.OnChangeTheme("Light");
        }

        private void ToggleSwitch_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.OnChangeTheme("Dark");
        }
        private void RefreshBtnFun(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Passes an empty argument, so every subscriber refreshes its list.
            Helpers.EventMgr.instance().emitEventRefreshList("");
        }

        private void ShowH5(object sender, System.Windows.RoutedEventArgs e){
            try
            {
                string url = GlobalData.humanUrl;
                // The URL is copied to the clipboard before the browser is opened, and the catch
                // below covers both steps.
                System.Windows.Clipboard.SetDataObject(url);
                MyUtils.openWeb(url);
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show("链接异常，请稍后再试");
            }
        }
    }
}
