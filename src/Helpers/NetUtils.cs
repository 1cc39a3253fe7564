/*
 * Downloads a file over HTTP with the Downloader library's DownloadService, reports progress into
 * a model object, and checks the saved file against an expected hash. downFile reports through a
 * DownInfo and a callback. downFileAsync writes into a UrlInfoExtra and, once the file checks out,
 * passes the archive to decompression, which extracts it on a background task. Both methods first
 * look for an already downloaded file, reuse it when its hash matches and delete it otherwise. The
 * DownloadService is stored on the model so that CancelAsync, Pause and Resume can later be called
 * with it.
 */
using System.IO;
using Downloader;
using System.Windows;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    public class NetUtils
    {
        /// <summary>
        /// Created lazily by instance(), so every caller of instance() shares one object and
        /// therefore one lastUpdatedTime.
        /// </summary>
        private static NetUtils _instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Minimum gap in milliseconds between two progress updates pushed to the UI, compared
        /// against lastUpdatedTime.
        /// </summary>
        private const int updateInterval = 200;

        public static NetUtils instance()
        {
            // 双重检查锁定模式确保线程安全的单例
            if (_instance == null)
            {
                lock (_lock)
                {
                    // Checked again inside the lock because another thread may have created the
                    // instance between the first check and taking the lock.
                    if (_instance == null)
                    {
                        _instance = new NetUtils();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Time of the last progress update that reached the dispatcher. It starts at MinValue so
        /// the first progress event always passes. Every download on this instance shares it, so
        /// with two downloads running, updates from one can suppress the other's for up to 200 ms.
        /// </summary>
        private DateTime lastUpdatedTime = DateTime.MinValue;

        // downurl：下载的链接，destDirectory：下载目录
        public async Task downFile(string url, string destDirectory, string fileHash, DownInfo downInfo, Action<DownInfo> ProgressFun)
        {
            // The download is saved to this same path, so the pre-check, the download target and
            // the final hash all refer to one file.
            string fileName = MyUtils.instance().GetFileNameFromUrl(url);
            // 下载前判断本地是否已经存在该文件, 同时计算hash，确保文件完整，否则重新下载
            string localFilePath = Path.Combine(destDirectory, fileName);
            if (File.Exists(localFilePath))
            {
                // DownProcess stays non-null while the existing file is hashed, and it is replaced
                // by the DownloadService if a download follows.
                downInfo.DownProcess = "downloader";
                downInfo.TextInfo = "检测到文件已下载，正在校验完整性...";
                string hash = await MyUtils.instance().ComputeHashAsync(localFilePath);
                // Both hashes are lowercased, so case does not matter. If either hash is null, the
                // file counts as invalid and is deleted. After a fresh download, a null hash
                // counts as success instead.
                if (fileHash != null && hash != null && hash.ToLower().Equals(fileHash.ToLower()))
                {
                    downInfo.Status = "success";
                    downInfo.TextInfo = "文件已存在，无需重新下载";
                    downInfo.DownProcess = null;
                    ProgressFun.Invoke(downInfo);
                    return;
                }
                else
                {
                    try
                    {
                        // A failed delete is ignored, and the download then targets the same path.
                        File.Delete(localFilePath);
                    }
                    catch (Exception) { }
                }

            }

            // Eight ranges of the file are fetched in parallel, with up to 20 retries on failover
            // and a 10 second timeout.
            var downloader = new DownloadService(new DownloadConfiguration()
            {
                ChunkCount = 8, // Number of file parts, default is 1
                ParallelDownload = true, // Download parts in parallel (default is false)
                MaxTryAgainOnFailover = 20,
                Timeout = 10000
            });
            // The service is stored on downInfo and the callback fires before any bytes arrive, so
            // the UI can offer cancel, pause and resume right away.
            downInfo.DownProcess = downloader;
            downInfo.TextInfo = "下载中...";
            ProgressFun.Invoke(downInfo);
            downloader.DownloadStarted += (sender, e) =>
            {

            };
            downloader.DownloadProgressChanged += (sender, e) =>
            {
                var currentTime = DateTime.Now;
                // Events closer than 200 ms to the last accepted one are dropped. For example,
                // with an update accepted at 0 ms, events at 150 ms and 250 ms are dropped and
                // passed respectively. Updates are also dropped when no WPF Application is
                // running.
                if ((currentTime - lastUpdatedTime).TotalMilliseconds > updateInterval && Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(async () =>
                    {
                        // The percentage is rounded to two decimals, away from zero, for example
                        // 12.3456 becomes 12.35.
                        downInfo.Progress = Math.Round(e.ProgressPercentage, 2, MidpointRounding.AwayFromZero);
                        // Above 99.9 percent, the status text announces the hash check that
                        // follows completion.
                        if (downInfo.Progress > 99.9)
                        {
                            downInfo.TextInfo = "正在校验文件...（考验磁盘性能，固态盘可加速）";
                        }
                        // Sizes are formatted on the thread pool and the results assigned back on
                        // the dispatcher thread.
                        downInfo.Speed = await Task.Run(() => MyUtils.instance().FormatFileSize(e.BytesPerSecondSpeed) + "/秒");
                        downInfo.TotalProgress = await Task.Run(() => MyUtils.instance().FormatFileSize(e.ReceivedBytesSize) + "/" + MyUtils.instance().FormatFileSize(e.TotalBytesToReceive));
                        ProgressFun.Invoke(downInfo);

                        lastUpdatedTime = currentTime;
                    });
                }
            };
            // Resets the progress fields and DownProcess, then picks one outcome: on a clean
            // finish with the package saved, the hash decides success or fail; on cancellation the
            // status is "cancel"; on an error the status is "fail" and a message box is shown.
            downloader.DownloadFileCompleted += async (sender, e) =>
            {
                downInfo.Progress = 0.01;
                downInfo.Speed = "";
                downInfo.TotalProgress = "";
                downInfo.DownProcess = null;

                if (!e.Cancelled && e.Error == null)
                {
                    var userState = e.UserState as DownloadPackage;
                    // A download without an error still counts as failed when UserState is not a
                    // DownloadPackage or the package is not marked as saved.
                    if (userState != null && userState.IsSaveComplete)
                    {
                        downInfo.TextInfo = "正在校验文件完整性...";
                        ProgressFun.Invoke(downInfo);
                        string hash = await MyUtils.instance().ComputeHashAsync(localFilePath);
                        // Only a definite mismatch fails. When either hash is null, the download
                        // is reported as a success.
                        if (hash != null && fileHash!=null && !hash.Equals(fileHash, StringComparison.OrdinalIgnoreCase))
                        {
                            downInfo.Status = "fail";
                            downInfo.TextInfo = "下载异常：文件不完整，请重新下载。";
                            ProgressFun.Invoke(downInfo);
                        }else
                        {
                            downInfo.Status = "success";
                            downInfo.TextInfo = "下载成功";
                            ProgressFun.Invoke(downInfo);
                        }
                        
                    }
                    else
                    {
                        downInfo.Status = "fail";
                        downInfo.TextInfo = "下载失败，请稍后再试";
                        ProgressFun.Invoke(downInfo);
                    }
                }
                else if (e.Cancelled)
                {
                    downInfo.Status = "cancel";
                    downInfo.TextInfo = "手动取消";
                    ProgressFun.Invoke(downInfo);
                }
                else
                {
                    // Disk-full is recognised only when both words appear in the exception
                    // message. Any other error shows the file name followed by the message.
                    if (e.Error.Message.Contains("space") && e.Error.Message.Contains("disk"))
                    {
                        downInfo.Status = "fail";
                        downInfo.TextInfo = "下载失败，磁盘空间不足";
                        ProgressFun.Invoke(downInfo);
                        MessageBox.Show("请清理磁盘后再下载", "磁盘空间不足");
                    }
                    else
                    {
                        downInfo.Status = "fail";
                        downInfo.TextInfo = "下载失败：" + e.Error.Message;
                        ProgressFun.Invoke(downInfo);
                        MessageBox.Show(fileName + e.Error.Message, "下载失败，请稍后再试");
                    }
                }


            };
            // Because the completion handler is an async lambda, its hash check can still be
            // running after this await returns. The final Status arrives through ProgressFun.
            await downloader.DownloadFileTaskAsync(url, localFilePath);
        }

        // 依赖注入容器不行, 要和model、view保持唯一性
        public Dictionary<string, object> downloadingDic = new Dictionary<string, object>();
        /// <summary>
        /// Returns at once while DownStatus is non-null, so DownStatus works as a busy flag for a
        /// hash check, a download or an extraction in progress. The method finishes once the
        /// download has started, and the outcome reaches progressCallback as 100 after a successful
        /// extraction or -1 on any failure.
        /// </summary>
        public async Task downFileAsync(UrlInfoExtra urlInfoExtra, string workPath, Action<double> progressCallback)
        {
            if (urlInfoExtra.DownStatus != null)
            {
                return;
            }
            string fileName = MyUtils.instance().GetFileNameFromUrl(urlInfoExtra.DownUrl);
            // 下载前判断本地是否已经存在该文件, 同时计算hash，确保文件完整，否则重新下载
            var localDirectory = MyUtils.instance().getDownLoadPath(workPath);




            // 保持实例当progressCallback对象的实例没丢失，因为除了下载进度，还有解压缩的进度

            string downPath = Path.Combine(localDirectory, fileName);

            // An existing file is reused only when SHA256 is known and matches. Without SHA256,
            // the file is deleted and downloaded again.
            if (File.Exists(downPath))
            {
                if (urlInfoExtra.SHA256 != null)
                {

                    urlInfoExtra.DownStatus = "检测到下载记录，正在校验文件完整性，请稍后...";

                    string hash = await MyUtils.instance().ComputeHashAsync(downPath);
                    if (hash != null && hash.ToLower().Equals(urlInfoExtra.SHA256.ToLower()))
                    {
                        urlInfoExtra.DownStatus = "解压中...";

                        // DownStatus is cleared only when decompression reports a final value,
                        // since decompression forwards nothing but 100 and -1.
                        decompression(downPath, workPath, zipProgress =>
                        {
                            urlInfoExtra.DownStatus = null;
                            progressCallback(zipProgress);
                        });
                        // Returns before extraction ends, because decompression runs on a
                        // background task.
                        return;
                    }
                    else
                    {
                        try
                        {
                            File.Delete(downPath);
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    try
                    {
                        File.Delete(downPath);
                    }
                    catch (Exception) { }
                }
            }


            var downloader = new DownloadService(new DownloadConfiguration()
            {
                ChunkCount = 8, // Number of file parts, default is 1
                ParallelDownload = true, // Download parts in parallel (default is false)
                MaxTryAgainOnFailover = 20,
                Timeout = 10000
            });

            urlInfoExtra.DownProcess = downloader;
            urlInfoExtra.DownStatus = "下载中...";
            downloader.DownloadStarted += (sender, e) =>
            {
                // The download targets a directory, so the service picks the file name. The later
                // hash check and extraction use the name reported here, not the one built from the
                // URL.
                downPath = e.FileName;
            };
            downloader.DownloadProgressChanged += (sender, e) =>
            {
                var currentTime = DateTime.Now;
                if ((currentTime - lastUpdatedTime).TotalMilliseconds > updateInterval)
                {
                    Application.Current.Dispatcher.Invoke(async () =>
                    {
                        // Only a positive rounded value is stored, so an early event rounding to 0
                        // (for example 0.004) does not overwrite the progress already shown.
                        if (Math.Round(e.ProgressPercentage, 2, MidpointRounding.AwayFromZero) > 0)
                        {
                            urlInfoExtra.DownProgress = Math.Round(e.ProgressPercentage, 2, MidpointRounding.AwayFromZero);
                        }
                        if (urlInfoExtra.DownProgress > 99.9)
                        {
                            urlInfoExtra.DownStatus = "正在校验文件...（考验磁盘性能，固态盘可加速）";
                        }

                        urlInfoExtra.DownSpeed = await Task.Run(() => MyUtils.instance().FormatFileSize(e.BytesPerSecondSpeed) + "/秒");
                        urlInfoExtra.DownInfo = await Task.Run(() => MyUtils.instance().FormatFileSize(e.ReceivedBytesSize) + "/" + MyUtils.instance().FormatFileSize(e.TotalBytesToReceive));

                        lastUpdatedTime = currentTime;
                    });
                }
            };
            // DownStatus and DownProcess are cleared on the UI thread before the outcome is
            // checked. The success path then sets DownStatus again for the hash check and the
            // extraction.
            downloader.DownloadFileCompleted += async (sender, e) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    urlInfoExtra.DownStatus = null;
                    urlInfoExtra.DownProcess = null;

                });
                if (!e.Cancelled && e.Error == null)
                {

                    var userState = e.UserState as DownloadPackage;
                    if (userState != null && userState.IsSaveComplete)
                    {
                        urlInfoExtra.DownStatus = "正在校验文件完整性...";
                        // succee,表示下载完成
                        string hash = await MyUtils.instance().ComputeHashAsync(downPath);
                        // As in downFile, only a definite mismatch is treated as a failure. A null
                        // hash or a missing SHA256 lets extraction go ahead.
                        if (hash != null && urlInfoExtra.SHA256 != null && !hash.ToLower().Equals(urlInfoExtra.SHA256.ToLower()))
                        {
                            urlInfoExtra.DownStatus = "下载异常：文件不完整，请重新下载。你可以重启此软件";
                            MessageBox.Show("下载文件不完整，请重新下载", "下载异常");
                            // -1 is the failure value, the same one decompression forwards when
                            // extraction fails.
                            progressCallback(-1);
                            return;
                        }
                        urlInfoExtra.DownStatus = "解压中...";
                        decompression(downPath, workPath, zipProgress =>
                        {
                            urlInfoExtra.DownStatus = null;
                            progressCallback(zipProgress);
                        });

                    }
                    else
                    {
                        progressCallback(-1);
                        MessageBox.Show("下载失败，请稍后再试");
                    }
                }
                else
                {
                    // A cancellation shows no message but still reports -1 to the callback.
                    if (!e.Cancelled)
                    {
                        if (e.Error.Message.Contains("space") && e.Error.Message.Contains("disk"))
                        {
                            MessageBox.Show("请清理磁盘后再下载", "磁盘空间不足");
                        }
                        else
                        {
                            MessageBox.Show(e.Error.Message, "下载失败，请稍后再试");
                        }

                    }
                    progressCallback(-1);

                }


            };

            // Not awaited: the method returns once the download is started, and all later results
            // arrive through the event handlers above.
            downloader.DownloadFileTaskAsync(urlInfoExtra.DownUrl, new DirectoryInfo(localDirectory));

        }
        /// <summary>
        /// Takes object so the model's DownProcess can be passed directly, and casts it to
        /// DownloadService.
        /// </summary>
        public async void CancelAsync(object downloader)
        {
            if (downloader != null)
            {
                await ((DownloadService)downloader).CancelTaskAsync();
            }
        }
        public void Pause(object downloader)
        {
            if (downloader != null)
            {
                ((DownloadService)downloader).Pause();
            }
        }
        public void Resume(object downloader)
        {
            if (downloader != null)
            {
                ((DownloadService)downloader).Resume();
            }
        }


        /// <summary>
        /// Extracts into workPath under the AI path. Extraction runs inside Task.Run, so this
        /// returns immediately. Intermediate progress is dropped, and only 100 (done) and -1
        /// (failed) reach the callback.
        /// </summary>
        public void decompression(string zipPath, string workPath, Action<double> progressCallback)
        {
            string extractPath = Path.Combine(MyUtils.instance().getAiPath(), workPath);
            Task.Run(() =>
            {
                // 调用解压函数
                ZipHelper.ExtractFile(zipPath, extractPath, progress =>
                {
                    if (progress == 100 || progress == -1)
                    {
                        progressCallback(progress);
                    }
                });
            });
        }


        /// <summary>
        /// Deletes the directory recursively. Exceptions are logged and not rethrown, so the caller
        /// gets no signal of failure.
        /// </summary>
        private void DeleteDirectory(string directoryPath)
        {
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    // 删除文件夹及其所有子文件夹和文件
                    Directory.Delete(directoryPath, true);
                }
            }
            catch (Exception e)
            {
                MyLogger.Instance.Error(e, "发生异常: " + e.Message);
            }
        }

    }
}
