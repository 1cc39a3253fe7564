/*
 * Pre-downloads images into the disk cache that CachedImageConverter reads from. A private
 * converter instance supplies the cache directory and the file name derived from the URL, and also
 * does the download. A lazily created singleton holds that converter. CacheFileAsync skips blank
 * URLs and any target that already exists or has a .downloading marker beside it.
 */
using System.IO;
using Wpf.Ui.Demo.Mvvm.Converter;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 预先把海报下载进 CachedImageConverter 的磁盘缓存（同一目录、同一文件名），已缓存的不再下载
    /// </summary>
    public class CacheFile
    {
        private static CacheFile _instance;
        private static readonly object _lock = new object();
        private readonly CachedImageConverter _converter = new CachedImageConverter();

        /// <summary>
        /// Double-checked locking: the outer check avoids taking the lock once the instance exists,
        /// and the inner check stops two threads that both saw null from creating two instances.
        /// </summary>
        public static CacheFile instance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new CacheFile();
                    }
                }
            }
            return _instance;
        }

        // 已缓存或正在下载（转换器的 .downloading 标记）的不再下载；失败只记日志，不抛出
        public async Task CacheFileAsync(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            try
            {
                string localFilePath = Path.Combine(_converter.GetLocalCacheDirectory(), _converter.CreateLocalFileNameFromUrl(url));
                if (!File.Exists(localFilePath) && !File.Exists(localFilePath + ".downloading"))
                {
                    // new Uri throws on a malformed URL; the catch below logs that like a download
                    // error, so the caller sees no exception.
                    await _converter.SaveImageToFileAsync(new Uri(url), localFilePath);
                }
            }
            catch (Exception ex)
            {
                MyLogger.Instance.Error(ex, "缓存文件失败：" + url);
            }
        }
    }
}
