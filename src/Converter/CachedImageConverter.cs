/*
 * Resolves a media URL to something displayable through a disk cache whose file names come from
 * the SHA-256 of the URL. A cached image is loaded from disk; otherwise a background HttpClient
 * download is started and a BitmapImage streaming from the URL is returned meanwhile. Videos,
 * including .gif, come back as a Uri: local when cached, remote while a WebClient download fills
 * the cache. Downloads write to a side file first (".downloading" for images, ".tmp" for videos)
 * and move it onto the cache path only once complete. Failures fall back to GlobalData.Logo, and
 * ConvertAndCache follows the same path but returns only an existing local file path or null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.Converter
{
    public class CachedImageConverter : IValueConverter
    {
        private static readonly object fileLock = new object();
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is string mediaUrl && !string.IsNullOrWhiteSpace(mediaUrl))
                {
                    if (IsVideo(mediaUrl))
                    {
                        return LoadVideoWithDiskCache(mediaUrl);
                    }
                    else
                    {
                        // A null from LoadImageWithDiskCache, which it returns after logging its
                        // own exception, is replaced by the logo.
                        return (object)LoadImageWithDiskCache(mediaUrl) ?? GlobalData.Logo;
                    }
                }
            }
            catch (Exception e)
            {
                MyLogger.Instance.Error(e,"图片读缓存出错");
            }
            // Also reached for null, non-string or whitespace input.
            return GlobalData.Logo;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return GlobalData.Logo;
        }

        private bool IsVideo(string mediaUrl)
        {
            if (mediaUrl != null)
            {
                // Query and fragment are cut off before taking the extension, so "a/b.MP4?x=1"
                // yields ".mp4"; a URL with no extension yields "" and is treated as an image.
                string extension = Path.GetExtension(mediaUrl.Split('?', '#')[0]).ToLowerInvariant();
                return extension == ".mp4" || extension == ".avi" || extension == ".mov" || extension == ".mkv" || extension == ".gif";
            }

            return false;
        }

        private object LoadVideoWithDiskCache(string videoUrl)
        {
            string localFileName = CreateLocalFileNameFromUrl(videoUrl);
            string localFilePath = Path.Combine(GetLocalCacheDirectory(), localFileName);

            // A cached copy is returned as a file Uri; otherwise the download is started and the
            // remote Uri is returned so playback does not wait for it.
            if (File.Exists(localFilePath))
            {
                return new Uri(localFilePath);
            }
            else
            {
                SaveVideoToFile(new Uri(videoUrl), localFilePath);
                return new Uri(videoUrl);
            }
        }

        private void SaveVideoToFile(Uri videoUri, string localFilePath)
        {
            using (var webClient = new WebClient())
            {
                // Runs when the asynchronous download ends; on error or cancellation it returns
                // without moving the .tmp file onto the cache path.
                webClient.DownloadFileCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        return;
                    }
                    if (e.Cancelled)
                    {
                        return;
                    }
                    string tempFilePath = localFilePath + ".tmp";
                    if (!File.Exists(tempFilePath))
                    {
                        return;
                    }

                    bool moved = false;
                    int retryCount = 0;
                    int maxRetries = 5;
                    Random rand = new Random();
                    // The upper bound of Next is exclusive, so the delay is 300 to 600 ms; it is
                    // drawn once and reused for every retry.
                    int delayMilliseconds = rand.Next(300, 601);

                    while (!moved && retryCount < maxRetries)
                    {
                        try
                        {
                            File.Move(tempFilePath, localFilePath);
                            moved = true;
                        }
                        catch (IOException ex)
                        {
                            // Only this HResult is retried, at most five times; any other
                            // IOException deletes the temp file and stops.
                            if (ex.HResult == -2147024864)
                            {
                                retryCount++;
                                Thread.Sleep(delayMilliseconds);
                            }
                            else
                            {
                                // 目标已存在（同一视频已由另一次下载缓存）等：放弃这次缓存，不在事件里抛出
                                File.Delete(tempFilePath);
                                break;
                            }
                        }
                    }
                };
                    // The download targets the .tmp path that the completion handler later moves
                    // onto the cache path.
                    string tempFilePath = localFilePath + ".tmp";
                    webClient.DownloadFileAsync(videoUri, tempFilePath);
            }
        }

        private BitmapImage LoadImageWithDiskCache(string imageUrl)
        {
            try
            {
                    string localFileName = CreateLocalFileNameFromUrl(imageUrl);
                    string localFilePath = Path.Combine(GetLocalCacheDirectory(), localFileName);
                    string lockFilePath = localFilePath + ".downloading";

                // OnLoad reads the cached file fully at EndInit, and freezing lets the image be
                // shared across threads.
                if (File.Exists(localFilePath))
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = new Uri(localFilePath, UriKind.Absolute);
                    image.EndInit();
                    image.Freeze();
                    return image;
                }

                // No new download starts while a .downloading file exists, that is, while another
                // download is writing this URL; a call that passes this check at the same moment
                // fails at CreateNew in SaveImageToFileAsync instead.
                if (!File.Exists(lockFilePath))
                Task.Run(async () => await SaveImageToFileAsync(new Uri(imageUrl), localFilePath));
                
                // Meanwhile the image is shown straight from the URL, decoded without its embedded
                // color profile.
                BitmapImage imageFromUrl = new BitmapImage()
                {
                    CreateOptions = BitmapCreateOptions.IgnoreColorProfile
                };
                imageFromUrl.BeginInit();
                imageFromUrl.UriSource = new Uri(imageUrl);
                imageFromUrl.EndInit();
                    
                imageFromUrl.DownloadCompleted += (s, e) =>
                {

                };

                imageFromUrl.DownloadFailed += (s, e) =>
                {
                };

                return imageFromUrl;
            }
            catch(Exception e)
            {
                MyLogger.Instance.Error(e,"图片读缓存出错");
            }
            
            return null;
        }

        private bool IsValidImage(string filePath)
        {
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var decoder = BitmapDecoder.Create(fileStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal async Task SaveImageToFileAsync(Uri imageUri, string localFilePath)
        {
            // This is the same marker path that LoadImageWithDiskCache checks before starting a
            // download.
            string tempFilePath = localFilePath + ".downloading";
            bool created = false;
            try
            {
                // 创建临时文件以标记下载进行中
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(imageUri);
                    response.EnsureSuccessStatusCode();
                    // 同一地址已有下载在写临时文件时不再新建，也不删它的文件
                    using (FileStream fileStream = new FileStream(tempFilePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        // created is set only once this call owns the temp file, so the finally
                        // block never deletes a file that another download is writing.
                        created = true;
                        await response.Content.CopyToAsync(fileStream);
                    }
                    // Moving only after the copy completes keeps partly written data off the cache
                    // path; if the target already exists, Move throws and the finally block
                    // removes the temp file.
                    File.Move(tempFilePath, localFilePath);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (created && File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
        }

        /// <summary>
        /// The name is the 64-character lowercase hex SHA-256 of the full URL plus the extension of
        /// its path, so "x/a.png?v=2" gives a hash followed by ".png"; different query strings give
        /// different cache files.
        /// </summary>
        internal string CreateLocalFileNameFromUrl(string imageUrl)
        {
            // 创建SHA256实例
            using (var sha256 = SHA256.Create())
            {
                // 计算URL的SHA256散列值
                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(imageUrl));

                // 将散列值转换为十六进制字符串
                StringBuilder hashString = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    hashString.Append(hashBytes[i].ToString("x2"));
                }

                // 拼接散列值和文件扩展名
                return hashString.ToString() + Path.GetExtension(imageUrl.Split('?', '#')[0]);
            }
        }

        internal string GetLocalCacheDirectory()
        {
            // Created on demand under the application's cache path, so callers can combine file
            // names into it directly.
            string localDirectory = Path.Combine(MyUtils.instance().getCachePath(), "ImageCache");
            if (!Directory.Exists(localDirectory))
            {
                Directory.CreateDirectory(localDirectory);
            }
            return localDirectory;
        }

        public string ConvertAndCache(string mediaUrl)
        {
            try
            {
                // Returns a path only when the file is already cached; otherwise it starts the
                // same download as Convert and returns null, so a later call can find the file.
                if (!string.IsNullOrWhiteSpace(mediaUrl))
                {
                    string localFileName = CreateLocalFileNameFromUrl(mediaUrl);
                    string localFilePath = Path.Combine(GetLocalCacheDirectory(), localFileName);

                    if (File.Exists(localFilePath))
                    {
                        return localFilePath;
                    }

                    // 图片或视频不存在缓存则启动后台线程来下载文件到缓存
                    if (IsVideo(mediaUrl))
                    {
                        // 视频文件，启动后台线程来下载视频文件到缓存
                        LoadVideoWithDiskCache(mediaUrl);
                    }
                    else
                    {
                        // 图片文件，启动后台线程来下载图片文件到缓存
                        LoadImageWithDiskCache(mediaUrl);
                    }
                }
            }
            catch (Exception e)
            {
                MyLogger.Instance.Error(e,"图片读缓存出错");
            }
            return null;
        }
    }
}
