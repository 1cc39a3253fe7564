/*
 * A window view model that, when constructed, passes the injected navigation, window provider and
 * content dialog services to the shared MyUtils instance, where other code can reach them. It also
 * keeps its own references to the navigation and window provider services.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Demo.Mvvm.Views.Windows;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class ProjectEditWindowVM : ObservableObject
    {
        private readonly INavigationService _navigationService;
        private readonly WindowsProviderService _windowsProviderService;

        public ProjectEditWindowVM(INavigationService navigationService, WindowsProviderService windowsProviderService, IContentDialogService contentDialogService)
        {
            MyUtils.instance().windowsProviderService = windowsProviderService;
            MyUtils.instance().contentDialogService = contentDialogService;
            MyUtils.instance().navigationService = navigationService;
            _navigationService = navigationService;
            _windowsProviderService = windowsProviderService;
        }

        /// <summary>
        /// Has no body, so calling it has no effect.
        /// </summary>
        public void InitializeComponent()
        {
        }
    }
}
