/*
 * Code-behind that points the view model's ComfyUI address at localhost on the configured port, or
 * 8188 when none is set, then binds the page to itself.
 */
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.ViewModels;

namespace Wpf.Ui.Demo.Mvvm.Views.Windows
{
    /// <summary>
    /// HomePage.xaml 的交互逻辑：在窗口中打开本地 ComfyUI 制作工作流
    /// </summary>
    public partial class HomePage
    {
        public HomeViewModel ViewModel { get; init; }

        public HomePage(HomeViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.ComfyUIUrl = new Uri("http://127.0.0.1:" + (MyUtils.instance().ComfyUIPort ?? "8188"));
            DataContext = this;

            InitializeComponent();
        }
    }
}
