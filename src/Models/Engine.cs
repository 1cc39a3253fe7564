using System.Diagnostics;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 一个运行中的 ComfyUI 实例
    /// </summary>
    public class Engine
    {
        public string port { get; set; }
        public string gpu { get; set; }
        public string python { get; set; }
        public object process { get; set; }
        // 分享到公网的 frpc 进程和端口，未分享为 null
        public Process shareProcess { get; set; }
        public object sharePort { get; set; }
    }
}
