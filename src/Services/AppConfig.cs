namespace Wpf.Ui.Demo.Mvvm.Services
{
    /// <summary>
    /// appsettings.json 中 AppConfig 一节
    /// </summary>
    public class AppConfig
    {
        /// <summary>服务器根地址，GlobalData 的所有地址都建立在它上面；未设置时用 GlobalData 的默认值</summary>
        public string BaseUrl { get; set; }
    }
}
