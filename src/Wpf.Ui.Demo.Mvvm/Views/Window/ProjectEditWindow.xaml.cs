using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.ViewModels;

namespace Wpf.Ui.Demo.Mvvm.Views.Windows
{
    /// <summary>
    /// ProjectEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectEditWindow 
    {
        public ProjectEditWindowVM ViewModel { get; init; }

        public ProjectEditWindow(ProjectEditWindowVM viewModel,IPageService pageService, INavigationService navigationService)
        {
            ViewModel = viewModel;
            DataContext = this;

            InitializeComponent();
        }


        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

           

        }

        public object sendData { get; internal set; }
    }
}
