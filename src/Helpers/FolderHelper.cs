/*
 * Sums the sizes of all files under a folder on a thread-pool thread and formats the total with
 * MyUtils.FormatFileSize; a null, empty or missing path gives an empty string.
 */
using System.IO;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    public static class FolderHelper
    {
        /// <summary>
        /// 文件夹总大小（含子文件夹），如 "1.5g"；文件夹不存在时为空
        /// </summary>
        public static Task<string> GetFormattedDirectorySizeAsync(string path)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    return "";
                }
                // IgnoreInaccessible skips folders that deny access instead of throwing, and
                // AttributesToSkip = 0 also counts hidden and system files, which the default
                // options would skip.
                var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 };
                long size = new DirectoryInfo(path).EnumerateFiles("*", options).Sum(f => f.Length);
                return MyUtils.instance().FormatFileSize(size);
            });
        }
    }
}
