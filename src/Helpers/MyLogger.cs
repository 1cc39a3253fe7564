/*
 * Lazily builds a single Serilog file logger shared by the whole app, writing to the logs folder
 * under the cache path.
 */
using System.IO;
using Serilog;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 全局日志，按天写入缓存目录下的 logs/log-yyyyMMdd.txt
    /// </summary>
    public static class MyLogger
    {
        private static Serilog.ILogger _instance;
        private static readonly object _lock = new object();

        public static Serilog.ILogger Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            // With daily rolling, Serilog puts the date before the extension of
                            // "log-.txt", and retainedFileCountLimit deletes all but the newest 7
                            // files.
                            _instance = new LoggerConfiguration()
                                .WriteTo.File(Path.Combine(MyUtils.instance().getCachePath(), "logs", "log-.txt"),
                                    rollingInterval: RollingInterval.Day, retainedFileCountLimit: 7)
                                .CreateLogger();
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
