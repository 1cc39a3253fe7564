/*
 * Unpacks one archive into a folder in a single blocking call, creating the folder, keeping entry
 * paths and overwriting existing files. The callback never gets partial values, only one final
 * call after success or after the error is logged.
 */
using System.IO;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    public static class ZipHelper
    {
        /// <summary>
        /// 解压 zip/7z/rar/tar 到目录，完成时回调 100，失败回调 -1
        /// </summary>
        public static void ExtractFile(string archivePath, string extractPath, Action<double> progress)
        {
            bool ok;
            try
            {
                Directory.CreateDirectory(extractPath);
                using (var archive = ArchiveFactory.OpenArchive(archivePath, null))
                {
                    archive.WriteToDirectory(extractPath, new ExtractionOptions { ExtractFullPath = true, Overwrite = true }, null);
                }
                ok = true;
            }
            catch (Exception ex)
            {
                MyLogger.Instance.Error(ex, "解压失败：" + archivePath);
                ok = false;
            }
            // Called outside the try, so an exception thrown by the callback is not logged as an
            // extraction failure.
            progress(ok ? 100 : -1);
        }
    }
}
