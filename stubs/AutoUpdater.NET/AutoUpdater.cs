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
            // Unlike the library, which shows its own download dialog, this stub blocks the caller
            // until the installer is saved to the temp folder and then starts it with no dialog.
            string path = Task.Run(() => Download(args.DownloadURL)).GetAwaiter().GetResult();
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return true;
        }

        private static async Task<UpdateInfoEventArgs> Check(string appCast)
        {
            var args = new UpdateInfoEventArgs();
            try
            {
                var item = XDocument.Parse(await _client.GetStringAsync(appCast)).Root;
                args.CurrentVersion = ((string)item.Element("version"))?.Trim();
                string url = ((string)item.Element("url"))?.Trim();
                args.DownloadURL = string.IsNullOrEmpty(url) ? null : new Uri(new Uri(appCast), url).ToString();
                args.IsUpdateAvailable = Version.TryParse(args.CurrentVersion, out var version) && version > Assembly.GetEntryAssembly()?.GetName().Version;
            }
            catch (Exception)
            {
                // 取不到或读不懂更新信息：报告没有更新
            }
            // A failed check comes back as plain no-update; the library instead reports the
            // exception in the args' Error property, which this stub lacks.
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
        // 安装包地址，供 DownloadUpdate 使用
        internal string DownloadURL { get; set; }
    }
}
