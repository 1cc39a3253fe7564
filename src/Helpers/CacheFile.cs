using System.IO;
using System.Net.Http;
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
        private static readonly HttpClient _client = new HttpClient();
        private readonly CachedImageConverter _converter = new CachedImageConverter();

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

        // 失败只记日志，不抛出
        public async Task CacheFileAsync(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            string tempFilePath = null;
            try
            {
                string localFilePath = Path.Combine(_converter.GetLocalCacheDirectory(), _converter.CreateLocalFileNameFromUrl(url));
                // 与转换器相同的下载中标记：存在说明已在下载
                string downloading = localFilePath + ".downloading";
                if (File.Exists(localFilePath) || File.Exists(downloading))
                {
                    return;
                }
                using (var fileStream = new FileStream(downloading, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    tempFilePath = downloading;
                    using (var response = await _client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();
                        await response.Content.CopyToAsync(fileStream);
                    }
                }
                File.Move(tempFilePath, localFilePath, true);
            }
            catch (Exception ex)
            {
                MyLogger.Instance.Error(ex, "缓存文件失败：" + url);
                if (tempFilePath != null && File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
        }
    }
}
