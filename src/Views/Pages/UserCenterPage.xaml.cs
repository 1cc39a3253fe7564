/*
 * Code-behind for the user center page. It sets itself as the data context, registers itself on
 * the view model as CurUi, then calls initUi. refreshUi sets the tab names of the published and
 * bought project list components. Mouse handlers read a ProjectItem from the sender's Tag, and the
 * settings icon forwards to OnOpenSettingUi.
 */
using System.Windows;
using Page = System.Windows.Controls.Page;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Button = Wpf.Ui.Controls.Button;
using Image = System.Windows.Controls.Image;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    /// <summary>
    /// Interaction logic for UserCenterPage.xaml
    /// </summary>
    public partial class UserCenterPage : Page, INavigableView<UserCenterViewModel>
    {
        public UserCenterViewModel ViewModel { get; }

        public UserCenterPage(UserCenterViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = this;
            InitializeComponent();
            // CurUi is set after InitializeComponent and before initUi, so the view model holds
            // the page, with its named controls already created, when initUi runs.
            ViewModel.CurUi = this;
            ViewModel.initUi();

        }
        public void refreshUi(string publishTabName, string buyTabName) {
           this.myProjectListComp.TabName = publishTabName;
            this.MyProjectsBuy.TabName = buyTabName;
        }

        private void ToDownload(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(sender is FrameworkElement element)
            {
                // The cast throws InvalidCastException if Tag is not a ProjectItem.
                ProjectItem item = (ProjectItem)element.Tag;
            }
        }
        private void ToTutorial(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                ProjectItem item = (ProjectItem)element.Tag;

                if (string.IsNullOrEmpty( item.Tutorial))
                {
                    _ = item.Github;
                }

            }
        }

        private void CancelDownload(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                ProjectItem item = (ProjectItem)element.Tag;
            }
        }

        private void BtnOpenSetting(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ViewModel.OnOpenSettingUi();
        }
    }
}
