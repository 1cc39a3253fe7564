using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Wpf.Ui.Demo.Mvvm.Helpers;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class HomeViewModel : ObservableObject
    {
        // 本地 ComfyUI 地址
        [ObservableProperty]
        private Uri _comfyUIUrl = new Uri("http://127.0.0.1:" + (MyUtils.instance().ComfyUIPort ?? "8188"));
    }
}
