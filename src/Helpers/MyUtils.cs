/*
 * Keeps one shared object that holds UI services, view-model references and running-engine state,
 * and provides helpers for paths, hashing, file search, size formatting and starting processes.
 * The AI and download paths come from CacheManager, or from a folder under the current directory
 * when nothing is cached; they are created when needed and checked for CJK characters. CheckAuthor
 * uses the user's member level, a remote config flag and the project's UnlockLevel to decide
 * whether a project may run, and opens login, payment or membership dialogs when pop is true.
 * BootProjectAsync calls CheckAuthor and BootArgs, then does one of three things: it opens a cloud
 * URL, or it starts a ComfyUI engine after checking environment folders and ports and recording
 * the engine in Engines, or it starts or stops a button's script process. contentDialogService,
 * windowsProviderService and snackbarService must be assigned before any path that shows a dialog
 * or toast runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Runtime.CompilerServices;
using System.Globalization;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Converter;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;

using ComboBox = System.Windows.Controls.ComboBox;
using Microsoft.Win32;
using Wpf.Ui.Appearance;
using Wpf.Ui.Extensions;

using Wpf.Ui.Demo.Mvvm.Extensions;
using System.Windows.Controls;
using Application = System.Windows.Application;
namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 全局共享的工具类
    /// </summary>
    class MyUtils
    {

        /// <summary>
        /// Creates the shared instance lazily with double-checked locking. The outer null test
        /// skips the lock once the instance exists. The inner test stops two threads that both
        /// passed the outer test from each creating an instance. The constructor is public, so code
        /// can still build separate instances with new.
        /// </summary>
        public static MyUtils instance()
        {
            if (_instance == null)
            {
                lock (_lock) // 确保线程安全
                {
                    if (_instance == null)
                    {
                        _instance = new MyUtils();
                    }
                }
            }
            return _instance;
        }

        public WindowsProviderService windowsProviderService;
        /// <summary>
        /// The content presenter from contentDialogService is passed to the login, environment,
        /// author and member dialogs below.
        /// </summary>
        public INavigationService navigationService;
        /// <summary>
        /// This must be set before CheckAuthor or BootProjectAsync reach a branch that opens a
        /// dialog, because those branches call GetContentPresenter on it without a null check.
        /// </summary>
        public IContentDialogService contentDialogService;



        private ISnackbarService _snackbarService;

        /// <summary>
        /// BootProjectAsync reads this on the dispatcher; when it is null, the success toast is
        /// skipped and nothing else happens.
        /// </summary>
        public ISnackbarService snackbarService
        {
            get { return _snackbarService; }
            set { _snackbarService = value; }
        }


        public string shareProjectId;
        public string shareUserId;

        /// <summary>
        /// Builds a stable identifier from three values: machine name, OS version text and user
        /// name, joined with hyphens. These are hashed with SHA-256 over UTF-8, and each of the 32
        /// bytes is written as two lowercase hex digits, giving 64 characters. The same machine and
        /// account always produce the same value, and changing any of the three inputs changes it.
        /// </summary>
        public string CreateDeviceIdentifier()
        {
            string rawData = $"{Environment.MachineName}-{Environment.OSVersion}-{Environment.UserName}";
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    builder.Append(hashBytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }



        //获取设置ai环境存储路径
        public string getAiPath()
        {
            // The cached "AiPath" value is used only when it is a string; a missing entry or any
            // other type falls through to the default.
            var aiPath = CacheManager.instance().GetFromCache("AiPath") as string;

            // 如果 aiPath 为 null，则使用默认路径
            if (aiPath == null)
            {
                // Environment.CurrentDirectory is the working directory at call time, so the
                // default folder follows wherever the process was started from.
                aiPath = Path.Combine(Environment.CurrentDirectory, "ai");
            }

            // 确保目录存在
            if (!Directory.Exists(aiPath))
            {
                // CreateDirectory also creates any missing parent folders, so a newly configured
                // deep path works on first use.
                Directory.CreateDirectory(aiPath);
            }

            // This is only a warning: the path is still returned and used even when it contains
            // CJK characters.
            if (MyUtils.instance().ContainsChineseCharacters(aiPath))
            {
                System.Windows.MessageBox.Show("请将程序移动到不含中文的路径下运行", "中文路径警告", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); // 显示警告消息
            }

            return aiPath;
        }

        public bool refreshInstalled = false;
        /// <summary>
        /// Rejects any path containing CJK characters by returning null, so callers must handle
        /// null. Otherwise it saves the path under "AiPath" without checking or creating the
        /// folder; getAiPath creates it on its next call.
        /// </summary>
        public string setAiPath(string path)
        {
            if (MyUtils.instance().ContainsChineseCharacters(path))
            {
                System.Windows.MessageBox.Show("请选择不包含中文路径的目录", "中文路径警告", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); // 显示警告消息
                return null;
            }
            CacheManager.instance().SaveToCache("AiPath", path);
            return path;
        }

        //项目的默认下载路径
        public string getDownLoadPath(string workPath = null)
        {
            // Follows the same fallback and creation steps as getAiPath, but uses the
            // "DownloadPath" key and a "download" folder.
            var aiPath = CacheManager.instance().GetFromCache("DownloadPath") as string;

            // 如果 aiPath 为 null，则使用默认路径
            if (aiPath == null)
            {
                aiPath = Path.Combine(Environment.CurrentDirectory, "download");
            }

            // 确保目录存在
            if (!Directory.Exists(aiPath))
            {
                Directory.CreateDirectory(aiPath);
            }

            // workPath is appended after the directory is created, so the subfolder itself may not
            // exist yet. For example, workPath "projA" returns ".../download/projA" whether or not
            // that folder exists.
            if (workPath != null)
            {
                aiPath = Path.Combine(aiPath, workPath);
            }

            // The check runs on the combined path, so a CJK character in workPath alone also
            // triggers the warning.
            if (MyUtils.instance().ContainsChineseCharacters(aiPath))
            {
                System.Windows.MessageBox.Show("请将程序移动到不含中文的路径下运行", "中文路径警告", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); // 显示警告消息
            }
            return aiPath;
        }
        //下载文件的位置
        public string setDownLoadPath(string path)
        {
            // Follows the same rules as setAiPath: it returns null for a CJK path and otherwise
            // saves under "DownloadPath" without touching the disk.
            if (MyUtils.instance().ContainsChineseCharacters(path))
            {
                System.Windows.MessageBox.Show("请选择不包含中文路径的目录", "中文路径警告", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); // 显示警告消息
                return null;
            }
            CacheManager.instance().SaveToCache("DownloadPath", path);
            return path;
        }

        //获取缓存路径
        public string getCachePath()
        {
            // Returns a path under the user's LocalApplicationData folder; unlike the two getters
            // above, it does not create the folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), GlobalData.CachePath);
        }

        public Models.GpuInfo? MyGpuInfo { get; internal set; }


        //重启程序
        public void RestartApplication()
        {
            // The executable path is read before Shutdown is requested. A new process is then
            // started from the same file with no arguments.
            string path = Process.GetCurrentProcess().MainModule.FileName;
            Application.Current.Shutdown();
            Process.Start(path);
        }


        //判断是否有中文
        public bool ContainsChineseCharacters(string input)
        {
            // Tests each UTF-16 char against 0x4E00–0x9FFF (the CJK Unified Ideographs block) and
            // returns at the first match. An empty string returns false, and a null input throws
            // because foreach cannot enumerate null. For example, "D:\ai" gives false.
            foreach (char c in input)
            {
                if (c >= 0x4e00 && c <= 0x9fff)
                {
                    return true; // 如果找到中文字符，则返回 true
                }
            }
            return false; // 如果没有找到中文字符，则返回 false
        }


        /// <summary>
        /// Holds the ComfyUI engines started by BootProjectAsync. Each entry is added before its
        /// process is launched and removed when the launch callback reports the process has ended.
        /// </summary>
        public List<Engine> Engines { get; internal set; } = new List<Engine>();

        //文件大小格式化
        public string FormatFileSize(double size)
        {
            // Only negative sizes are rejected; zero formats as "0b".
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException("size", "文件大小不能为负数");
            }

            // Divides by 1024 at most three times, stopping at g. Anything from 1024 g upward
            // stays in g, for example "2048g".
            double tempSize = size;
            string unit = "b";

            if (tempSize >= 1024)
            {
                tempSize /= 1024;
                unit = "k";
            }
            if (tempSize >= 1024)
            {
                tempSize /= 1024;
                unit = "m";
            }
            if (tempSize >= 1024)
            {
                tempSize /= 1024;
                unit = "g";
            }

            // Bytes and k are always floored, m is floored only when it is a whole number, and
            // every other case shows up to two decimals. For example, 1536 → 1.5 k → "1k";
            // 1,572,864 → 1.5 m → "1.5m"; 3,221,225,472 → 3 g → "3g", because "0.##" drops
            // trailing zeros.
            if (unit == "b" || unit == "k" || (unit == "m" && tempSize == Math.Floor(tempSize)))
            {
                return $"{Math.Floor(tempSize)}{unit}";
            }
            else
            {
                return $"{tempSize:0.##}{unit}";
            }
        }


        public Mvvm.ViewModels.MainWindowViewModel MainWindowVM { get; internal set; }
        public Mvvm.ViewModels.DataViewModel DataViewModelInstance { get; internal set; }
        public object ComfyUIProcess { get; internal set; }
        /// <summary>
        /// BootProjectAsync sets this to the port of the most recently started ComfyUI engine.
        /// </summary>
        public string ComfyUIPort { get; internal set; }
        public System.Windows.Controls.ProgressBar TitleProgressBar { get; internal set; }


        /// <summary>
        /// Reads the cached "theme" value. "Dark" and "HighContrast" apply those themes; anything
        /// else, including a missing entry, applies Light. Every case uses the Mica backdrop. The
        /// raw cached value is returned, so it can be null even though Light was applied.
        /// </summary>
        public string initTheme()
        {
            var themeString = CacheManager.instance().GetFromCache("theme");
            switch (themeString)
            {
                case "Dark":
                    ApplicationThemeManager.Apply(
                        ApplicationTheme.Dark,
                        WindowBackdropType.Mica, //窗口背景类型
                        true,
                        false
                    );
                    break;
                case "HighContrast":
                    ApplicationThemeManager.Apply(
                        ApplicationTheme.HighContrast,//背景
                        WindowBackdropType.Mica,//窗口背景类型
                        true,
                        false
                    );
                    break;
                default:
                    ApplicationThemeManager.Apply(
                        ApplicationTheme.Light,//背景
                        WindowBackdropType.Mica,//窗口背景类型
                        true,
                        false
                    );
                    break;
            }
            return themeString as string;

        }


        /// <summary>
        /// With UseShellExecute, the string is passed to the shell, which opens it in the default
        /// handler, such as the browser for http URLs. Any exception from starting is caught and
        /// dropped, so the caller gets no signal that it failed.
        /// </summary>
        public static void openWeb(string url)
        {
            try
            {

                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception e)
            {
            }
        }

        //计算hash
        public async Task<string> ComputeHashAsync(string filePath)
        {
            // Hashing runs on the thread pool so reading a large file does not block the caller's
            // thread. The result is lowercase hex with no hyphens. A missing or locked file
            // throws, and that exception surfaces at the await.
            return await Task.Run(() =>
            {
                using (var stream = File.OpenRead(filePath))
                using (var sha = SHA256.Create())
                {
                    var hash = sha.ComputeHash(stream);
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            });
        }


        public string GetFileNameFromUrl(string url)
        {
            // 解析URL
            Uri uri = new Uri(url);

            // 尝试从URL路径中获取文件名
            string fileNameFromPath = Path.GetFileName(uri.LocalPath);

            // 尝试从查询参数中获取文件路径并提取文件名
            var queryParams = HttpUtility.ParseQueryString(uri.Query);
            string filePathFromQuery = queryParams.Get("FilePath");
            if (!string.IsNullOrEmpty(filePathFromQuery))
            {
                return HttpUtility.UrlDecode(Path.GetFileName(filePathFromQuery));
            }

            // 如果查询参数中没有文件路径，则返回URL路径中的文件名
            return HttpUtility.UrlDecode(fileNameFromPath);
        }

        /// <summary>
        /// Runs "cmd /c where name" without a window and waits for it to finish. Only the exit code
        /// matters: 0 means where found a match. The redirected output is never read.
        /// </summary>
        public bool CommandExists(string commandName)
        {
            var psi = new ProcessStartInfo("cmd.exe", "/c where " + commandName)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = new Process())
            {
                process.StartInfo = psi;
                process.Start();
                process.WaitForExit();

                return process.ExitCode == 0;
            }
        }


        /// <summary>
        /// Searches depth-first: it checks the directory itself, then each subdirectory in the
        /// order GetDirectories returns them, and returns the first hit. It returns null when the
        /// directory is missing or nothing matches. There is no depth limit, and an access error in
        /// any folder propagates to the caller.
        /// </summary>
        public string FindFileInDirectory(string directory, string filename)
        {
            var filepath = Path.Combine(directory, filename);
            if (File.Exists(filepath))
            {
                return filepath;
            }
            if (Directory.Exists(directory))
            {
                foreach (var subdir in Directory.GetDirectories(directory))
                {
                    var result = FindFileInDirectory(subdir, filename);
                    if (result != null)
                        return result; // 递归找到文件，返回路径
                }
            }
            return null; // 没找到文件
        }

        /// <summary>
        /// Collects .bat, .ps1 and .exe files from the root (depth 0) down to maxDepth levels below
        /// it; the default of 3 covers the root plus three levels of subfolders. The extension
        /// match is case-sensitive, so "RUN.EXE" is skipped. When one folder fails, the error is
        /// written to the console, that folder's subtree is skipped, and the search carries on
        /// elsewhere.
        /// </summary>
        public string[] FindFileTypeInDirectory(string directoryPath, int maxDepth = 3)
        {
            List<string> foundFiles = new List<string>();
            var fileExtensions = new[] { ".bat", ".ps1", ".exe" };

            void SearchDirectory(string currentDirectory, int currentDepth)
            {
                // 如果当前深度超过最大深度，则停止搜索
                if (currentDepth > maxDepth) return;

                try
                {
                    // 文件检查和添加逻辑
                    foreach (string file in Directory.GetFiles(currentDirectory))
                    {
                        if (fileExtensions.Contains(Path.GetExtension(file)))
                        {
                            // Makes each path relative by cutting off the root's length and any
                            // leading separator. For example, root "C:\p" and file
                            // "C:\p\bin\run.bat" give "bin\run.bat".
                            string relativePath = file.Substring(directoryPath.Length).TrimStart(Path.DirectorySeparatorChar);
                            foundFiles.Add(relativePath);
                        }
                    }

                    // 递归进入子目录
                    foreach (string directory in Directory.GetDirectories(currentDirectory))
                    {
                        SearchDirectory(directory, currentDepth + 1);
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // 无权限访问的目录
                    Console.WriteLine($"Error accessing directory {currentDirectory}: {ex.Message}");
                }
                catch (Exception ex)
                {
                    // 其他异常
                    Console.WriteLine($"Error accessing directory {currentDirectory}: {ex.Message}");
                }
            }

            // 从初始目录开始搜索，深度为0
            SearchDirectory(directoryPath, 0);

            return foundFiles.ToArray();
        }

        /// <summary>
        /// Filled by GetServiceQr after the first successful lookup. It stays null when no code is
        /// found, so each later call queries again.
        /// </summary>
        public string ServiceQr = null;
        public void PlayMedia(string url)
        {

            try
            {
                // Like openWeb, this hands the string to the shell and ignores any failure.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Returns the cached value when there is one. Otherwise it checks up to three users in
        /// order: the current user, then their parent, then the parent's parent, each fetched by
        /// GetUserById. The first user with a non-empty ServiceQr and a high enough member_level
        /// supplies the value. If none qualifies, or the current user is null, it returns null.
        /// </summary>
        public async Task<string> GetServiceQr()
        {
            if (ServiceQr != null)
            {
                return ServiceQr;
            }
            var _user = await HttpUtils.instance().GetUser();
            if (_user != null)
            {
                // The current user's own code is used only at member level 4 or above; otherwise
                // the search moves on to the parent even if the user has a code.
                if (_user.member_level >= 4 && !string.IsNullOrEmpty(_user.ServiceQr))
                {
                    ServiceQr = _user.ServiceQr;
                }
                else if (_user.parent_user != null)
                {
                    var p1 = await HttpUtils.instance().GetUserById(_user.parent_user);
                    if (p1 != null)
                    {
                        if (!string.IsNullOrEmpty(p1.ServiceQr) && p1.member_level > 3)
                        {
                            ServiceQr = p1.ServiceQr;
                        }
                        else if (p1.parent_user != null)
                        {
                            var p2 = await HttpUtils.instance().GetUserById(p1.parent_user);
                            if (p2 != null && !string.IsNullOrEmpty(p2.ServiceQr) && p2.member_level > 3)
                            {
                                ServiceQr = p2.ServiceQr;
                            }
                        }
                    }
                }
            }
            // When a code was found, its URL is run through CachedImageConverter before being
            // returned.
            if (ServiceQr != null)
            {
                var converter = new CachedImageConverter();
                var cachedImage = converter.Convert(ServiceQr, typeof(Uri), null, CultureInfo.InvariantCulture);
            }
            return ServiceQr;
        }

        /// <summary>
        /// CheckAuthor stores the project's user under "toUser" just before it opens the payment
        /// page or the author dialog.
        /// </summary>
        public Dictionary<string, object> uiSendData = new Dictionary<string, object>();

        /// <summary>
        /// Returns true when the project may run, checking in this order: the cached-user shortcut,
        /// the local config flag, login, then UnlockLevel. Many false results also open a dialog,
        /// but the method returns without waiting for it, so the caller must try again after the
        /// user acts.
        /// </summary>
        public async Task<bool> CheckAuthor(ProjectItem projectItem, bool pop = true, bool isLocal = false)
        {
            var CurUser = await HttpUtils.instance().GetUser();
            // When GlobalData.UseUserCache is set and the user is level 3 or above, access is
            // granted before any network or project check.
            if (GlobalData.UseUserCache && CurUser != null && CurUser.member_level >= 3)
            {
                return true;
            }
            if (isLocal)
            {
                // This applies only to local launches. A null config shows a network error and
                // denies access, while a true "local_skip_check" grants access without checking
                // the project.
                var result = await HttpUtils.instance().GetComfyUIConfig();
                if (result == null)
                {
                    System.Windows.MessageBox.Show("网络异常");
                    return false;
                }
                if (result != null)
                {
                    if ((bool)result["local_skip_check"])
                    {
                        return true;
                    }
                }
            }
            // Login is needed only when UnlockLevel is above 0 and there is no user. With pop
            // false, access is denied without showing any dialog.
            if (projectItem.UnlockLevel > 0 && CurUser == null)
            {
                if (pop)
                {
                    CurUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
                    if (CurUser == null)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            // UnlockLevel 0 and any value outside 1–3 are always allowed. Levels 1 and 3 call
            // ispayAsync with the project id, and level 2 calls it with the author's id. A
            // non-null result grants access.
            switch (projectItem.UnlockLevel)
            {
                case 1:

                    // On a null result at level 1 with pop true, PersonPage opens with the
                    // payResult, titled and priced from the project. The method still returns
                    // false afterwards.
                    var infos = await HttpUtils.instance().ispayAsync(projectItem._id);
                    if (infos != null)
                    {
                        return true;
                    }
                    if (!pop)
                    {
                        return false;
                    }
                    try
                    {
                        uiSendData["toUser"] = projectItem.user;
                    }
                    catch (Exception e)
                    {
                    }
                    var payResult = await HttpUtils.instance().UserpayVip(projectItem._id);
                    if (payResult != null)
                    {
                        payResult.Title = "购买项目：" + projectItem.Name;
                        payResult.Price = (int)projectItem.Price;
                        // Dispatcher.Invoke is needed because, after the awaits, this code may be
                        // running off the UI thread, and windows must be shown on it.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            MyUtils.instance().windowsProviderService.Show<Views.Pages.PersonPage>(payResult);
                        });
                    }
                    return false;
                case 2:
                    // Unlike levels 1 and 3, the lookup here passes null for the project id and
                    // the project author's _id instead.
                    var infos2 = await HttpUtils.instance().ispayAsync(null, projectItem.user._id);
                    if (infos2 == null)
                    {
                        if (!pop)
                        {
                            return false;
                        }
                        try
                        {
                            uiSendData["toUser"] = projectItem.user;
                        }
                        catch (Exception e)
                        {
                        }
                        var up = new AuthorUi(MyUtils.instance().contentDialogService.GetContentPresenter(), projectItem.user);
                        // The dialog task is discarded, so false is returned immediately while the
                        // dialog is still open.
                        _ = up.ShowAsync();
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                case 3:
                    var ifMemberLevelUp = await HttpUtils.instance().ispayAsync(projectItem._id);
                    if (ifMemberLevelUp == null)
                    {
                        if (!pop)
                        {
                            return false;
                        }
                        // When level 3 access is missing and pop is true, the membership shop
                        // dialog opens, again without being awaited.
                        var shopMemberUi = new ShopMemberUi(MyUtils.instance().contentDialogService.GetContentPresenter());
                        _ = shopMemberUi.ShowAsync();
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                default:
                    return true;
            }
        }



        //通用打开图片
        public async Task OpenImageWithDefaultViewerAsync(string resourcePath)
        {
            try
            {
                // http and https addresses are downloaded or cached locally first. If that gives
                // back an empty path, the URL continues unchanged into the branches below.
                if (resourcePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                    resourcePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    // 如果是 URL 格式，使用转换类来获取本地路径
                    var converter = new CachedImageConverter();
                    var localPath = converter.ConvertAndCache(resourcePath);

                    if (!string.IsNullOrEmpty(localPath))
                    {
                        resourcePath = localPath;
                    }
                }

                string finalFilePath;

                // A pack resource is extracted once into the temp folder under its file name. Any
                // existing temp file with that name is reused without extracting again.
                if (resourcePath.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
                {
                    string fileName = Path.GetFileName(resourcePath);
                    finalFilePath = Path.Combine(Path.GetTempPath(), fileName);
                    if (!File.Exists(finalFilePath))
                    {
                        // 提取资源到临时文件
                        var resourceStreamInfo = System.Windows.Application.GetResourceStream(new Uri(resourcePath, UriKind.RelativeOrAbsolute));
                        if (resourceStreamInfo != null)
                        {
                            using (resourceStreamInfo.Stream)
                            using (var fileStream = new FileStream(finalFilePath, FileMode.Create, FileAccess.Write))
                            {
                                resourceStreamInfo.Stream.CopyTo(fileStream);
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("资源未找到或路径无效。", "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            return;
                        }
                    }

                }
                else
                {
                    // Anything else must parse as an absolute URI. A plain Windows path such as
                    // "C:\img\a.png" parses as a file URI, and LocalPath gives the path back. A
                    // relative path throws, which the catch below turns into an error box.
                    var uri = new Uri(resourcePath);
                    finalFilePath = uri.LocalPath;

                    if (!File.Exists(finalFilePath))
                    {
                        System.Windows.MessageBox.Show("文件路径无效或文件不存在。", "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return;
                    }
                }

                // 使用系统默认应用程序打开图片文件
                Process.Start(new ProcessStartInfo(finalFilePath) { UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                // Every failure, including URI parsing and shell start errors, ends here as a
                // message box, so no exception reaches the caller.
                System.Windows.MessageBox.Show("打开图片时发生错误: " + ex.Message, "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// 启动 ComfyUI 用的显卡和端口：端口未给时数字人项目用其端口、其余用 8188，显卡默认 0
        /// </summary>
        public (string cuda, string port) BootArgs(ProjectItem CurProjectItem, string cuda, string port)
        {
            // When port is missing, digital-human projects use their digital_port and all other
            // projects use "8188". A missing cuda becomes "0". For example, a non-digital project
            // with both arguments null gives ("0", "8188").
            if (string.IsNullOrEmpty(port))
            {
                if (CurProjectItem.digital_human && CurProjectItem.digital_human)
                {
                    port = CurProjectItem.digital_port;
                }
                else
                {
                    port = "8188";
                }


            }


            if (string.IsNullOrEmpty(cuda))
            {
                cuda = "0";
            }
            return (cuda, port);
        }

        /// <summary>
        /// 启动项目
        /// </summary>
        /// <param name="CurProjectItem"></param>
        /// <param name="CurUser"></param>
        /// <param name="Name"></param>
        /// <param name="cuda"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public async Task BootProjectAsync(ProjectItem CurProjectItem, User CurUser, string Name = null, string cuda = null, string port = null)
        {

            // pop and isLocal are both true, so login or payment dialogs may appear and the remote
            // local_skip_check flag is honoured.
            if (!await instance().CheckAuthor(CurProjectItem, true, true))
            {
                return;
            }

            (cuda, port) = BootArgs(CurProjectItem, cuda, port);

            if (string.IsNullOrEmpty(Name))
            {
                // With no Name given, the first button is used. This runs outside the try, so a
                // project with no buttons, or a Name that matches no button in the First call
                // below, throws to the caller.
                Name = CurProjectItem.Buttons[0].Name;
            }
            var btnInfo = CurProjectItem.Buttons.First(item => item.Name.Equals(Name));
            // A cloud button never starts a local process. CurUser is replaced by the result of
            // OpenLoginUi, and the URL opens only when that result is not null.
            if (!string.IsNullOrEmpty(btnInfo.CloudUrl))
            {
                CurUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
                if (CurUser == null)
                {
                    System.Windows.MessageBox.Show("请先登录");
                    return;
                }
                openWeb(btnInfo.CloudUrl);
                return;
            }
            // The Downloaded visibility is used as the installed flag: Collapsed means the project
            // is not on disk.
            if (CurProjectItem.Downloaded == System.Windows.Visibility.Collapsed)
            {
                System.Windows.MessageBox.Show("请先下载项目 或 设置安装路径扫描已装项目", "项目未安装");
                return;
            }

            if (CurProjectItem.IsComfyui)
            {

                try
                {
                    string installPath = MyUtils.instance().getAiPath();
                    var comfyUIs = await HttpUtils.instance().GetComfyUIs();
                    if (comfyUIs == null)
                    {
                        System.Windows.MessageBox.Show("无法获取环境数据", "网络异常");
                        return;
                    }
                    //ComfyUI
                    var comfyUIPath = System.IO.Path.Combine(installPath, "comfyui", "ComfyUI");
                    var selectComfy = comfyUIs.FirstOrDefault(c => c.name.Equals("ComfyUI"));
                    // A folder counts as installed only when it exists and has at least one
                    // subdirectory; files alone are not enough. A failed check shows the
                    // environment dialog and stops the launch.
                    if (!Directory.Exists(comfyUIPath) || Directory.GetDirectories(comfyUIPath).Length == 0)
                    {
                        //引导下载环境
                        System.Windows.MessageBox.Show("环境异常，请先下载：" + selectComfy.cn, "提示");
                        EnvComfyUI envComfyUI = new EnvComfyUI(MyUtils.instance().contentDialogService.GetContentPresenter());
                        _ = envComfyUI.ShowAsync(); // 显示对话框
                        return;
                    }

                    //cuda
                    if (!string.IsNullOrEmpty(CurProjectItem.CUDA))
                    {
                        // The CUDA runtime is expected at comfyui/CUDA/<CUDA>, and its display
                        // name is taken from the entry named "env".
                        var cudaPath = System.IO.Path.Combine(installPath, "comfyui", "CUDA",
                        CurProjectItem.CUDA);
                        var selectCuda = comfyUIs.FirstOrDefault(c => c.name.Equals("env"));
                        if (!Directory.Exists(cudaPath) || Directory.GetDirectories(cudaPath).Length == 0)
                        {
                            //引导下载环境
                            System.Windows.MessageBox.Show("环境异常，请先下载：" + selectCuda.cn, "提示");
                            EnvComfyUI envComfyUI = new EnvComfyUI(MyUtils.instance().contentDialogService.GetContentPresenter());
                            _ = envComfyUI.ShowAsync(); // 显示对话框
                            return;
                        }
                    }

                    //python
                    if (!string.IsNullOrEmpty(CurProjectItem.Python))
                    {
                        // The Python environment folder and its display name are both keyed by the
                        // project's Python value.
                        var pythonPath = System.IO.Path.Combine(installPath, "comfyui", CurProjectItem.Python);
                        var selectPython = comfyUIs.FirstOrDefault(c => c.name.Equals(CurProjectItem.Python));
                        if (!Directory.Exists(pythonPath) || Directory.GetDirectories(pythonPath).Length == 0)
                        {
                            //引导下载环境
                            System.Windows.MessageBox.Show("环境异常，请先下载：" + selectPython.cn, "提示");
                            EnvComfyUI envComfyUI = new EnvComfyUI(MyUtils.instance().contentDialogService.GetContentPresenter());
                            _ = envComfyUI.ShowAsync(); // 显示对话框
                            return;
                        }
                    }

                    // Compares the Python environment version cached under "comfyui_<Python>" with
                    // the project's PythonVersion. For example, a cached "3" against a required 5
                    // prompts an update. A missing or non-numeric cached value skips this check.
                    var _pythonVersion = CacheManager.instance().GetFromCache("comfyui_" + CurProjectItem.Python);

                    if (_pythonVersion != null && int.TryParse(_pythonVersion.ToString(), out int cachedVersion))
                    {
                        if (CurProjectItem.PythonVersion > cachedVersion)
                        {
                            var pythonPath = System.IO.Path.Combine(installPath, "comfyui", CurProjectItem.Python);
                            var selectPython = comfyUIs.FirstOrDefault(c => c.name.Equals(CurProjectItem.Python));
                            System.Windows.MessageBox.Show("请先更新：" + selectPython.cn, "提示");
                            EnvComfyUI envComfyUI = new EnvComfyUI(MyUtils.instance().contentDialogService.GetContentPresenter());
                            _ = envComfyUI.ShowAsync(); // 显示对话框
                            return;
                        }
                    }

                    //把工作流json文件复制到comfyui对应目录下
                    var aiPath = MyUtils.instance().getAiPath();
                    // Copies <ai>/comfyui/workflow/<WorkPath>/<CommandFile> into ComfyUI's
                    // web/workflow folder, overwriting any earlier copy. The file name without its
                    // extension becomes the pid in the browser URL and is passed to WriteJsCode.
                    var commandFile = btnInfo.CommandFile;
                    var filename = Path.GetFileNameWithoutExtension(commandFile);
                    var workFlowPath = Path.Combine(Path.Combine(aiPath, "comfyui",
                       "workflow",
                       CurProjectItem.WorkPath), commandFile);
                    var workFlowTargetPath = Path.Combine(new string[] { aiPath, "comfyui", "ComfyUI", "web", "workflow" });
                    if (!System.IO.Directory.Exists(workFlowTargetPath))
                    {
                        System.IO.Directory.CreateDirectory(workFlowTargetPath);
                    }
                    File.Copy(workFlowPath, Path.Combine(workFlowTargetPath, commandFile), true);


                    WorkflowHttpServer.instance.WriteJsCode(filename);
                    var engineItem = new Engine() { port = port, gpu = cuda, python = CurProjectItem.Python };

                    if (MyUtils.instance().Engines.FirstOrDefault(e => e.port == engineItem.port && e.gpu == engineItem.gpu && e.python == engineItem.python) != null)
                    {

                        openWeb($"http://127.0.0.1:{port}?pid=" + filename);//打开已有
                        return;
                    }

                    if (MyUtils.instance().Engines != null)
                    {

                        var Engines = MyUtils.instance().Engines;
                        // From here on the port must be an integer.
                        if (!int.TryParse(port, out int portNumber))
                        {
                            // 显示错误信息
                            System.Windows.MessageBox.Show("端口格式不正确，请输入有效的端口号", "启动失败");
                            return;
                        }

                        // 检查端口是否已经被占用
                        if (Engines.FirstOrDefault(engine => engine.port == port) != null)
                        {
                            // 显示错误信息
                            System.Windows.MessageBox.Show(port + " 端口已经被占用，请输入其他启动端口", "启动失败");
                            return;
                        }

                        // 检查端口是否与已有端口相邻
                        if (Engines.Any(engine => int.TryParse(engine.port, out int existingPortNumber) && Math.Abs(existingPortNumber - portNumber) <= 1))
                        {
                            // 显示错误信息
                            System.Windows.MessageBox.Show(port + " 端口与已有端口相差 2 以内，请输入更大端口", "启动失败");
                            return;
                        }
                    }


                    // The engine is registered before launch, so a second boot that starts right
                    // after this sees the port as taken.
                    if (!MyUtils.instance().Engines.Contains(engineItem))
                    {
                        MyUtils.instance().Engines.Add(engineItem);
                    }


                    // The callback gets the process once it starts, or null when it ends. A
                    // non-null process marks the project as running and records the port. A null
                    // process stops any share process, clears the status and removes the engine,
                    // which frees its port and GPU pairing.
                    ExecuteFile.instance.RunComfyUI(new Action<dynamic>((myProcess) =>
                    {
                        // 进程结束时执行的方法
                        engineItem.process = myProcess;
                        if (myProcess != null)
                        {
                            CurProjectItem.LocalStatus = "运行中...";
                            MyUtils.instance().ComfyUIPort = port;
                        }
                        else
                        {
                            if (engineItem.shareProcess != null)
                            {
                                WorkflowHttpServer.instance.StopProcess((Process)engineItem.shareProcess);

                            }

                            CurProjectItem.LocalStatus = null;
                            if (MyUtils.instance().Engines.Contains(engineItem))
                            {
                                MyUtils.instance().Engines.Remove(engineItem);
                            }
                        }
                    }), CurProjectItem.Python, CurProjectItem.CUDA, cuda, port);//启动项目

                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show(e.Message, "启动异常");
                }

            }
            else
            {
                // This branch works as a toggle: a null RunProcess means nothing is running, so
                // the script is started; otherwise the same call stops it.
                if (btnInfo.RunProcess == null)
                {
                    ExecuteFile.RunScriptOrBatchFileAsync(CurProjectItem, btnInfo, new Action<dynamic>(async (myProcess) =>
                    {
                        // 进程结束时执行的方法
                        btnInfo.RunProcess = myProcess;
                        if (myProcess != null)
                        {
                            CurProjectItem.LocalStatus = "运行中...";

                            if (myProcess != null)
                            {
                                // The toast is shown on the UI thread, and any exception from Show
                                // is ignored.
                                await Application.Current.Dispatcher.InvokeAsync(async () =>
                                {
                                    var sn = snackbarService;
                                    if (sn != null)
                                    {
                                        try
                                        {
                                            sn.Show(
                                 "启动成功",
                                 $"滑到项目页底部可查看控制台输出",
                                 ControlAppearance.Success,
                                 new SymbolIcon(SymbolRegular.Checkmark24),
                                 TimeSpan.FromSeconds(5)
                             );
                                        }
                                        catch (Exception e)
                                        {
                                        }
                                    }
                                });
                            }

                        }
                        else
                        {
                            // When the script ends, the status is cleared and any share process is
                            // stopped, with its fields cleared so a later share starts fresh.
                            CurProjectItem.LocalStatus = null;
                            if (btnInfo.shareProcess != null)
                            {
                                WorkflowHttpServer.instance.StopProcess((Process)btnInfo.shareProcess);

                            }
                            btnInfo.shareProcess = null;
                            btnInfo.ShareUrl = null;

                        }

                    }), cuda, port);
                }
                else
                {
                    try
                    {
                        if (btnInfo.RunProcess != null)
                        {
                            Process RunProcess = (Process)btnInfo.RunProcess;

                            // Scans every process and kills, with its whole tree, each one whose
                            // Parent() id equals RunProcess's id. Processes whose parent cannot be
                            // read are skipped by the inner catch. Finally, RunProcess's own tree
                            // is killed.
                            foreach (var process in Process.GetProcesses())
                            {
                                try
                                {
                                    // 检查父进程
                                    if (process.Parent()?.Id == RunProcess.Id)
                                    {
                                        process.Kill(true); // 父进程结束，所有子进程应该也会被终止
                                    }
                                }
                                catch (Exception e)
                                {

                                }
                            }
                            RunProcess.Kill(true);
                            btnInfo.RunProcess = null;
                            CurProjectItem.LocalStatus = null;
                        }

                        if (btnInfo.shareProcess != null)
                        {
                            WorkflowHttpServer.instance.StopProcess((Process)btnInfo.shareProcess);
                            btnInfo.shareProcess = null;
                            btnInfo.sharePort = null;
                            btnInfo.ShareUrl = null;
                        }

                        // The index is the button's position in the list and is never -1, because
                        // the First call above has already matched this Name. For example,
                        // WorkPath "sd" with the second button gives "sd_1". A Gpu record with
                        // status 0 is then uploaded.
                        var index = CurProjectItem.Buttons.ToList().FindIndex(item => item.Name.Equals(Name));
                        var workId = CurProjectItem.WorkPath + "_" + index.ToString();
                        Models.Gpu gpu = new Models.Gpu() { workid = workId, project = CurProjectItem, status = 0 };
                        HttpUtils.instance().UploadGpu(gpu);
                        // The stop toast follows the same rules as the start toast: it is shown on
                        // the UI thread and any error from Show is ignored.
                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            var sn = snackbarService;
                            if (sn != null)
                            {
                                try
                                {
                                    sn.Show(
                                 "停止成功",
                                 $"已强制结束所有相关进程",
                                 ControlAppearance.Success,
                                 new SymbolIcon(SymbolRegular.Checkmark24),
                                 TimeSpan.FromSeconds(5)
                             );
                                }
                                catch (Exception e)
                                {
                                }
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // Errors while stopping any of the processes, or from the Gpu upload, end
                        // up in this message box.
                        System.Windows.MessageBox.Show("结束进程失败: " + e.Message, "操作异常");
                    }
                }
            }


        }



        public List<SelectDownUrl> downloadingProject = new List<SelectDownUrl>();

        public Dictionary<string, object> RunningDic = new Dictionary<string, object>();


        #region 单例
        /// <summary>
        /// The constructor is public, so instance() is the shared access point only by convention.
        /// </summary>
        public MyUtils()
        {
        }
        // 定义一个静态变量来保存类的实例
        private static MyUtils _instance;

        /// <summary>
        /// This lock guards only the creation of the instance inside instance().
        /// </summary>
        private static readonly object _lock = new object();
        #endregion


        public Wpf.Ui.Demo.Mvvm.ViewModels.CloudPageVM CloudPageVMInstance { get; internal set; }
    }

}
