// Stand-in for the Downloader package: configuration, package and event arguments.
namespace Downloader
{
    public class DownloadConfiguration
    {
        // 本替代实现按单流下载，分块设置仅为兼容调用方
        public int ChunkCount { get; set; } = 1;
        public bool ParallelDownload { get; set; }
        public int MaxTryAgainOnFailover { get; set; } = 3;
        // 毫秒：连接及每次读取的超时
        public int Timeout { get; set; } = 1000;
    }

    public class DownloadPackage
    {
        public string FileName { get; set; }
        public bool IsSaveComplete { get; set; }
    }

    public class DownloadStartedEventArgs : EventArgs
    {
        public DownloadStartedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>
    /// The library's progress args carry more figures, such as average speed; this stub gives only
    /// received bytes, total bytes and current speed.
    /// </summary>
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(long receivedBytesSize, long totalBytesToReceive, double bytesPerSecondSpeed)
        {
            ReceivedBytesSize = receivedBytesSize;
            TotalBytesToReceive = totalBytesToReceive;
            BytesPerSecondSpeed = bytesPerSecondSpeed;
        }

        public long ReceivedBytesSize { get; }
        public long TotalBytesToReceive { get; }
        public double BytesPerSecondSpeed { get; }
        public double ProgressPercentage => TotalBytesToReceive > 0 ? ReceivedBytesSize * 100.0 / TotalBytesToReceive : 0;
    }
}
