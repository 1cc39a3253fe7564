using CommunityToolkit.Mvvm.ComponentModel;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class PreviewWindowVM : ObservableObject
    {
        // 预览视频地址
        [ObservableProperty]
        private string _posterVideo;
    }
}
