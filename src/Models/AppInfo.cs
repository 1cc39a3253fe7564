namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 应用信息
    /// </summary>
    public class AppInfo
    {
    }
}
