/*
 * Shows a dialog that lists environment packages fetched from the server, sorted by index, and
 * drives each package's download, pause, resume, cancel, reinstall and install. A download runs
 * through NetUtils.downFile with a DownInfo that is attached to the item so its row can show
 * progress. On success the old install folder is deleted, the archive is extracted into the
 * comfyui folder under the AI path, and the installed version is cached under "comfyui_" plus the
 * package name. Users whose uType is 3 or more can drop files onto a package's border to hash
 * them, enter a version number and upload the package details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Wpf.Ui.Demo.Mvvm.Views;
using Button = System.Windows.Controls.Button;
namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// 环境安装
    /// </summary>
	public partial class EnvComfyUI : ContentDialog
    {
        /// <summary>
        /// Raised by the ComfyUIs and DownInfoList setters with the property name, so anything
        /// bound to those properties is told to refresh.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private List<ComfyUI> _comfyUIs;
        private ObservableCollection<DownInfo> _downInfoList;
        public List<ComfyUI> ComfyUIs
        {
            get { return _comfyUIs; }
            set
            {
                // This is a reference comparison, so assigning the same list instance again raises
                // no notification.
                if (_comfyUIs != value)
                {
                    _comfyUIs = value;
                    OnPropertyChanged(nameof(ComfyUIs));
                }
            }
        }
        public ObservableCollection<DownInfo> DownInfoList
        {
            get { return _downInfoList; }
            set
            {
                if (_downInfoList != value)
                {
                    _downInfoList = value;
                    OnPropertyChanged(nameof(DownInfoList));
                }
            }
        }
        /// <summary>
        /// DataContext is the dialog itself, so the XAML binds to its own properties. initDataAsync
        /// is started without being awaited, so the dialog is built first and the list fills in
        /// when the server replies.
        /// </summary>
        public EnvComfyUI(System.Windows.Controls.ContentPresenter contentPresenter) : base(contentPresenter)
		{
            InitializeComponent();
            DataContext = this;
            initDataAsync();
        }

        /// <summary>
        /// 更新列表
        /// </summary>
        private async Task initDataAsync()
        {
            // When the server list arrives, the progress ring is hidden and the items are sorted
            // by index in ascending order. For example, indexes 3, 1, 2 are shown as 1, 2, 3. The
            // sorted copy is stored in ComfyUIs and also set directly as the list's ItemsSource.
            List<ComfyUI> comfyUIs = await HttpUtils.instance().GetComfyUIs();
            myProgressRing.Visibility = Visibility.Hidden;
            ComfyUIs = comfyUIs.OrderBy(ui => ui.index).ToList();
            ComfyUIList.ItemsSource = ComfyUIs;
        }
        #region 下载
        /// <summary>
        /// 点击下载
        /// </summary>
        private void StartDownload(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // The clicked button's CommandParameter must be the row's ComfyUI item, because
                // the cast throws for any other type.
                ComfyUI ComfyUIBean = (ComfyUI)button.CommandParameter;
                StartDown(ComfyUIBean);
            }
        }

        /// <summary>
        /// Starts a download for one package and then installs it. This path is shared by the
        /// download button and ReInstall.
        /// </summary>
        private void StartDown(ComfyUI ComfyUIBean)
        {
            try
            {
                // The archive goes into the comfyui subfolder of the download path. fileName is
                // taken from the URL so the finished archive can be found there for extraction.
                string  downDirectory = Path.Combine(MyUtils.instance().getDownLoadPath(null), "comfyui");
                string   fileName = MyUtils.instance().GetFileNameFromUrl(ComfyUIBean.url);
                // A fresh DownInfo is attached to the item, which puts the row into its
                // downloading state. downFile updates this object and passes a DownInfo back to
                // the callback.
                DownInfo currentDownInfo = new DownInfo() { TextInfo = "", Name = "环境包", Progress = 0, Speed = "", TotalProgress = "", DownProcess = null };
                ComfyUIBean.downInfo = currentDownInfo;
                NetUtils.instance().downFile(ComfyUIBean.url, downDirectory, ComfyUIBean.hash, currentDownInfo, async (DownInfo info) =>
                {
                    currentDownInfo = info;
                    // The callback can be called more than once. It only acts on the three final
                    // statuses: success, fail and cancel.
                    if (info.Status == "success" || info.Status == "fail" || info.Status == "cancel")
                    {
                        if (info.Status == "success")
                        {
                            currentDownInfo.TextInfo = "解压中...";
                            string ToPath = Path.Combine(MyUtils.instance().getAiPath(), "comfyui");
                            string zipFile = Path.Combine(downDirectory, fileName);
                            // The existing install is deleted before extracting, so no stale files
                            // are left over. For the name "env" this removes four tool folders
                            // instead of one.
                            await DeleteComfyUIEnv(ComfyUIBean.name);
                            // Install counts as complete only inside this callback. It caches the
                            // version, clears downInfo so the row leaves the download state, sets
                            // newest, and reports success.
                            NetUtils.instance().decompression(zipFile, ToPath, (zipProgress) =>
                            {
                                CacheManager.instance().SaveToCache("comfyui_" + ComfyUIBean.name, ComfyUIBean.version);
                                currentDownInfo.TextInfo = "解压完成";
                                currentDownInfo.DownProcess = null;
                                ComfyUIBean.downInfo = null;
                                ComfyUIBean.newest = true;
                                ComfyUIBean.LocalVersion = "";
                                System.Windows.MessageBox.Show(ComfyUIBean.cn, "安装成功");
                            });
                        }

                        // On fail or on cancel, downInfo is cleared so the row returns to its
                        // normal state. Only a failure shows a message.
                        if (info.Status == "fail")
                        {
                            ComfyUIBean.downInfo = null;
                            System.Windows.MessageBox.Show(ComfyUIBean.cn + " 安装失败", "提示");
                        }
                        if (info.Status == "cancel")
                        {
                            ComfyUIBean.downInfo = null;
                        }
                    }
                });
            }
            catch (System.Exception ex)
            {
                // Catches exceptions thrown while building the paths or starting the download, and
                // reports them with the package's cn text.
                System.Windows.MessageBox.Show(ex.Message, ComfyUIBean.cn + " 下载失败");
            }
        }

        /// <summary>
        /// The CommandParameter here is the DownInfo itself, not the package. The status text is
        /// changed before the DownProcess is paused.
        /// </summary>
        public void PauseDown(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                DownInfo Info = (DownInfo)button.CommandParameter;
                Info.TextInfo = "已暂停";
                //暂停
                NetUtils.instance().Pause(Info.DownProcess);
            }
        }

        /// <summary>
        /// Mirrors PauseDown: it sets the status text back to downloading, then resumes the same
        /// DownProcess.
        /// </summary>
        public void ResumeDown(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                DownInfo Info = (DownInfo)button.CommandParameter;
                Info.TextInfo = "下载中...";
                //继续
                NetUtils.instance().Resume(Info.DownProcess);
            }
        }

        /// <summary>
        /// Only asks for cancellation after the user confirms. Clearing downInfo happens later,
        /// when the download callback reports the cancel status.
        /// </summary>
        public void StopDown(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("确定要取消下载吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Button button = sender as Button;
                if (button != null)
                {
                    DownInfo Info = (DownInfo)button.CommandParameter;
                    Info.TextInfo = "正在取消，请稍后..";
                    //取消
                    NetUtils.instance().CancelAsync(Info.DownProcess);
                }
            }
        }
        #endregion
        /// <summary>
        /// 删除环境目录
        /// </summary>
        public async void ReInstall(object sender, RoutedEventArgs e)
        {
            // After confirmation, the cached version is emptied and newest is set to false. The
            // folder is deleted while the progress ring shows, and then StartDown runs a normal
            // install, which deletes the folder again before extracting.
            if (System.Windows.MessageBox.Show("确定要删除重装吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Button button = sender as Button;
                if (button != null)
                {
                    ComfyUI comfyUIBean = (ComfyUI)button.CommandParameter;
                    CacheManager.instance().SaveToCache("comfyui_" + comfyUIBean.name, "");
                    comfyUIBean.newest = false;
                    myProgressRing.Visibility = Visibility.Visible;
                    await DeleteComfyUIEnv(comfyUIBean.name);
                    myProgressRing.Visibility = Visibility.Hidden;
                    StartDown(comfyUIBean);
                }
            }
        }
        /// <summary>
        /// 删除环境目录
        /// </summary>
        private async Task DeleteComfyUIEnv(string dirName)
        {
            // "env" is a bundle name that maps to four separate tool folders, which are deleted
            // one after another. Any other name is treated as a single folder under comfyui.
            if(dirName == "env")
            {
                await DeleteOne("git-lfs");
                await DeleteOne("ffmpeg");
                await DeleteOne("CUDA");
                await DeleteOne("cmake");
            }
            else
            {
                await DeleteOne(dirName);
            }
        }


        /// <summary>
        /// Deletion runs on the thread pool so the UI stays responsive. A folder that does not
        /// exist is skipped silently.
        /// </summary>
        private async Task DeleteOne(string dirName)
        {
            await Task.Run(async () =>
            {
                string comfyUIPath = Path.Combine(MyUtils.instance().getAiPath(), "comfyui", dirName);
                if (Directory.Exists(comfyUIPath))
                {
                    // The ComfyUI folder, matched without regard to case, is only partly cleared.
                    // Subfolders whose path ends in models or custom_nodes are kept, so a folder
                    // named my_models would also be kept. All other subfolders and every top-level
                    // file are removed.
                    if (dirName.Equals("ComfyUI", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] directories = Directory.GetDirectories(comfyUIPath);
                        string[] files = Directory.GetFiles(comfyUIPath);
                        // 删除所有目录（排除 models 和 custom_nodes）
                        foreach (var dir in directories)
                        {
                            if (!dir.EndsWith("models", StringComparison.OrdinalIgnoreCase) &&
                                !dir.EndsWith("custom_nodes", StringComparison.OrdinalIgnoreCase))
                            {
                                // An error on one entry is ignored, so the remaining entries are
                                // still deleted.
                                try
                                {
                                    Directory.Delete(dir, true);
                                }
                                catch (Exception) { }
                            }
                        }
                        // 删除所有顶层文件
                        foreach (var file in files)
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception) { }
                        }
                    }
                    else
                    {
                        try
                        {
                            Directory.Delete(comfyUIPath, true);
                        }
                        catch (Exception) { }
                    }
                }
            });
        }

        /// <summary>
        /// 判断压缩包
        /// </summary>
        private bool IsCompressedFile(string filePath)
        {
            // The extension is lowercased before comparing, so "a.ZIP" counts as compressed. A
            // path without an extension gives an empty string and returns false.
            string fileExtension = System.IO.Path.GetExtension(filePath).ToLower();
            return fileExtension == ".rar" || fileExtension == ".zip";
        }

        /// <summary>
        /// 拖动菜单
        /// </summary>
        private void Border_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            // Restores the title that Border_DragOver changed during the drag.
            Title = "环境安装 - ComfyUI工作流";
        }

        /// <summary>
        /// 拖动菜单
        /// </summary>
        private void Border_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Offers a copy only if at least one dragged path is a .zip or .rar, and changes the
            // title as a hint. e.Handled is set in every case.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop, true))
            {
                string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];
                if (files != null && files.Any(IsCompressedFile))
                {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                    Title = "松开上传环境包信息";
                }
                else
                {
                    e.Effects = System.Windows.DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// 拖动菜单
        /// 将文件的本地路径给上传接口 上传本地文件 并且返回地址
        /// </summary>
        private void Border_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // The Border's Tag must hold the ComfyUI item that the dropped files belong to.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop, true))
            {
                Border? border = sender as Border;
                if (border != null)
                {
                    string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];
                    if (files != null)
                    {
                        foreach (string file in files)
                        {
                            // Each dropped file is handed to HandleFile only when a user is logged
                            // in with uType 3 or more.
                            if (HttpUtils.instance().CurUser != null && HttpUtils.instance().CurUser.uType >= 3)
                            {
                                // HandleFile is async void, so each file's upload starts without
                                // waiting for the one before it.
                                HandleFile(file, (ComfyUI)border.Tag);
                            }
                        }
                    }
                }
            }
            Title = "环境安装 - ComfyUI工作流";
        }

        /// <summary>
        /// Overwrites the item's hash and size from the local file, then asks for a version number,
        /// showing the previous one. Only an input that parses as an integer sets the version and
        /// uploads the item through UploadComfyUI. The progress ring is hidden on every path.
        /// </summary>
        private async void HandleFile(string localFilePath, ComfyUI comfyUI)
        {
            myProgressRing.Visibility = Visibility.Visible;
            FileInfo fileInfo = new FileInfo(localFilePath);
            //设置hash值
            comfyUI.hash = await MyUtils.instance().ComputeHashAsync(localFilePath);
            comfyUI.size = fileInfo.Length;
            int version;
            if (int.TryParse(DialogHelper.ShowInputDialog(Application.Current.Windows.OfType<MainWindow>().FirstOrDefault(), "请输入版本号", "上个版本：" + comfyUI.version.ToString()), out version))
            {
                comfyUI.version = version;
                ComfyUI? result = await HttpUtils.instance().UploadComfyUI(comfyUI);
                if (result != null)
                {
                    System.Windows.MessageBox.Show("上传成功");
                }
                else
                {
                    System.Windows.MessageBox.Show("上传失败");
                }
            }
            else
            {
                System.Windows.MessageBox.Show("输入的不是有效的整数，请重新输入。");
            }
            myProgressRing.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 打开下载目录
        /// </summary>
        public void OpenAiPath(object sender, RoutedEventArgs e)
        {
            // Opens the install root in Explorer, or reports that nothing is installed if the
            // folder does not exist.
            string AiPath = Path.Combine(MyUtils.instance().getAiPath(), "comfyui");
            if (Directory.Exists(AiPath))
            {
                // 使用Process.Start方法打开文件夹
                Process.Start("explorer.exe", AiPath);
            }
            else
            {
                System.Windows.MessageBox.Show("未安装任何环境");
            }
        }

        public void OpenDownloadPath(object sender, RoutedEventArgs e)
        {
            // Same as OpenAiPath, but for the comfyui folder under the download path, where
            // archives are stored.
            string downloadPath = Path.Combine(MyUtils.instance().getDownLoadPath(null), "comfyui");
            if (Directory.Exists(downloadPath))
            {
                // 使用Process.Start方法打开文件夹
                Process.Start("explorer.exe", downloadPath);
            }
            else
            {
                System.Windows.MessageBox.Show("未下载任何环境");
            }
        }
    }
}
