using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class HomeViewModel : ObservableObject
    {
        // 本地 ComfyUI 地址（窗口打开时按 ComfyUI 的启动端口设置）
        [ObservableProperty]
        private Uri _comfyUIUrl;
    }
}
