/*
 * One server entry for a model, with its key, on/off flag and task count.
 */
namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class ServerConfig
    {
        public string ServerUrl { get; set; }
        public string ApiKey { get; set; }
        public bool Enabled { get; set; }
        // 正在运行的任务数
        public int RunningTasks { get; set; }
    }
}
