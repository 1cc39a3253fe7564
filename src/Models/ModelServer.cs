namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 用户为一个模型（项目 WorkPath）配置的服务器
    /// </summary>
    public class ModelServer
    {
        // 模型值，即项目 WorkPath
        public string Value { get; set; }
        // 显示名
        public string Label { get; set; }
        public List<ServerConfig> Servers { get; set; }
    }
}
