// Stand-in for the Downloader package: one HTTP stream per download, resumed with a Range
// request from the bytes already in "<file>.download", retried on network failures.
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;

namespace Downloader
{
    public class DownloadService
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly DownloadConfiguration _config;
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private Task _task = Task.CompletedTask;
        private volatile bool _paused;
        private bool _started;

        public DownloadService(DownloadConfiguration options)
        {
            _config = options ?? new DownloadConfiguration();
        }

        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        public Task DownloadFileTaskAsync(string address, string fileName) => Start(address, fileName, null);

        public Task DownloadFileTaskAsync(string address, DirectoryInfo folder) => Start(address, null, folder.FullName);

        public void Pause() => _paused = true;

        public void Resume() => _paused = false;

        public async Task CancelTaskAsync()
        {
            _cts.Cancel();
            await _task;
        }

        private Task Start(string url, string path, string dir)
        {
            _cts = new CancellationTokenSource();
            _paused = false;
            _started = false;
            return _task = Task.Run(() => Run(url, path, dir, _cts.Token));
        }

        // 出错和取消都不抛出，经 DownloadFileCompleted 报告
        private async Task Run(string url, string path, string dir, CancellationToken ct)
        {
            var package = new DownloadPackage { FileName = path };
            Exception error = null;
            try
            {
                for (int tries = 0; ; tries++)
                {
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    try
                    {
                        await Attempt(url, dir, package, timeout, ct);
                        break;
                    }
                    catch (Exception ex) when (!ct.IsCancellationRequested && tries < _config.MaxTryAgainOnFailover && Transient(ex))
                    {
                        await Task.Delay(1000, ct);
                    }
                }
                File.Move(Part(package.FileName), package.FileName, true);
                package.IsSaveComplete = true;
            }
            catch (Exception ex)
            {
                if (!ct.IsCancellationRequested) error = ex;
            }
            DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, !package.IsSaveComplete && error == null, package));
        }

        private async Task Attempt(string url, string dir, DownloadPackage package, CancellationTokenSource timeout, CancellationToken ct)
        {
            long have = package.FileName != null && File.Exists(Part(package.FileName)) ? new FileInfo(Part(package.FileName)).Length : 0;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (have > 0) request.Headers.Range = new RangeHeaderValue(have, null);
            timeout.CancelAfter(_config.Timeout);
            using var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
            timeout.CancelAfter(Timeout.Infinite);
            if (have > 0 && response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // 残留的部分文件与服务器上的不符
                File.Delete(Part(package.FileName));
                response.Dispose();
                await Attempt(url, dir, package, timeout, ct);
                return;
            }
            response.EnsureSuccessStatusCode();
            if (package.FileName == null)
            {
                package.FileName = Path.Combine(dir, NameOf(response));
                if (File.Exists(Part(package.FileName)))
                {
                    response.Dispose();
                    await Attempt(url, dir, package, timeout, ct);
                    return;
                }
            }
            if (response.StatusCode != HttpStatusCode.PartialContent) have = 0;
            long total = response.Content.Headers.ContentLength is long length ? length + have : -1;
            if (!_started)
            {
                _started = true;
                DownloadStarted?.Invoke(this, new DownloadStartedEventArgs(package.FileName));
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(package.FileName)));
            using var file = new FileStream(Part(package.FileName), have > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write);
            using var stream = await response.Content.ReadAsStreamAsync(ct);
            var buffer = new byte[81920];
            var clock = Stopwatch.StartNew();
            long received = have, lastReceived = have;
            double speed = 0;
            while (true)
            {
                while (_paused) await Task.Delay(100, ct);
                timeout.CancelAfter(_config.Timeout);
                int n = await stream.ReadAsync(buffer, timeout.Token);
                timeout.CancelAfter(Timeout.Infinite);
                if (n == 0) break;
                await file.WriteAsync(buffer.AsMemory(0, n), ct);
                received += n;
                if (clock.ElapsedMilliseconds >= 500)
                {
                    speed = (received - lastReceived) * 1000.0 / clock.ElapsedMilliseconds;
                    lastReceived = received;
                    clock.Restart();
                }
                DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(received, total, speed));
            }
            if (total >= 0 && received < total) throw new HttpIOException(HttpRequestError.ResponseEnded);
        }

        // 网络类错误才重试（超时、断线、5xx），磁盘等错误直接报告
        private static bool Transient(Exception ex) => ex is HttpRequestException h
            ? h.StatusCode == null || (int)h.StatusCode >= 500
            : ex is OperationCanceledException || ex is HttpIOException || ex.InnerException is SocketException;

        private static string NameOf(HttpResponseMessage response)
        {
            var disposition = response.Content.Headers.ContentDisposition;
            string name = disposition?.FileNameStar ?? disposition?.FileName?.Trim('"');
            if (string.IsNullOrWhiteSpace(name)) name = Uri.UnescapeDataString(Path.GetFileName(response.RequestMessage.RequestUri.AbsolutePath));
            return string.IsNullOrWhiteSpace(name) ? "download" : Path.GetFileName(name);
        }

        private static string Part(string path) => path + ".download";
    }
}
