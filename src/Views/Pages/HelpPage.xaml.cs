/*
 * Code-behind for the help page: it stores the injected view model and makes the page its own
 * DataContext before InitializeComponent, so the XAML binds through ViewModel.
 */
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.ViewModels;


namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    /// <summary>
    /// HelpPage.xaml 的交互逻辑
    /// </summary>
    public partial class HelpPage : Wpf.Ui.Controls.INavigableView<HelpPageViewModel>
    {
        public HelpPageViewModel ViewModel { get; }

        public HelpPage(HelpPageViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = this;
            InitializeComponent();

        }

       



    }
}
