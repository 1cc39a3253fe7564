// Stand-in for the Autoupdater.NET.Official package: reads the update XML
// (<item><version/><url/>...</item>), compares it with the entry assembly's version
// for the CheckForUpdateEvent handler, and downloads/starts the installer.
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        private static readonly HttpClient _client = new HttpClient();

        public static string AppTitle;

        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static void Start(string appCast)
        {
            Task.Run(async () =>
            {
                var args = await Check(appCast);
                // 在界面线程上通知订阅者
                Action report = () => CheckForUpdateEvent?.Invoke(args);
                if (Application.Current != null)
                    Application.Current.Dispatcher.Invoke(report);
                else
                    report();
            });
        }

        // 先下载安装包到临时目录再启动；出错时抛出，由调用方处理
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            if (string.IsNullOrEmpty(args?.DownloadURL)) return false;
            string path = Task.Run(() => Download(args.DownloadURL)).GetAwaiter().GetResult();
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return true;
        }

        private static async Task<UpdateInfoEventArgs> Check(string appCast)
        {
            var args = new UpdateInfoEventArgs { InstalledVersion = Assembly.GetEntryAssembly()?.GetName().Version };
            try
            {
                var item = XDocument.Parse(await _client.GetStringAsync(appCast)).Root;
                args.CurrentVersion = ((string)item.Element("version"))?.Trim();
                string url = ((string)item.Element("url"))?.Trim();
                args.DownloadURL = string.IsNullOrEmpty(url) ? null : new Uri(new Uri(appCast), url).ToString();
                args.IsUpdateAvailable = Version.TryParse(args.CurrentVersion, out var version) && version > args.InstalledVersion;
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            return args;
        }

        private static async Task<string> Download(string url)
        {
            using var response = await _client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            string name = response.Content.Headers.ContentDisposition?.FileName?.Trim('"');
            if (string.IsNullOrWhiteSpace(name)) name = Path.GetFileName(response.RequestMessage.RequestUri.LocalPath);
            string path = Path.Combine(Path.GetTempPath(), Path.GetFileName(name));
            using (var file = File.Create(path))
            {
                await response.Content.CopyToAsync(file);
            }
            return path;
        }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
        public string CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public string DownloadURL { get; set; }
        public Exception Error { get; set; }
    }
}
