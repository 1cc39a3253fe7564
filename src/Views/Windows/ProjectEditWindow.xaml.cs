/*
 * Window hosting a project editor bound through the injected view model. On each activation it
 * takes any project item left under "projectItem" in the shared uiSendData store and loads it into
 * the editor.
 */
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
            // 窗口已打开时再次显示：改显新送来的项目
            Activated += (s, e) =>
            {
                // Remove both reads and consumes the entry, so an item loads once; later
                // activations with no new entry leave the editor unchanged.
                if (Helpers.MyUtils.instance().uiSendData.Remove("projectItem", out object item)) EditComp.initUi((Models.ProjectItem)item);
            };
        }


        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

           

        }

        public object sendData { get; internal set; }
    }
}
