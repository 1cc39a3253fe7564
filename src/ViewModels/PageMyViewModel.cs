/*
 * Backs a page that lists projects: it loads a public catalog plus the signed-in user's own
 * projects, then marks each one as installed if its folder exists under the AI path or its id is
 * in the cached pathList. Installed items are sorted first, and an unfiltered copy is kept in
 * srcProjectList so keyword filtering can always start from the full list. Events from
 * WindowsProviderService start downloads of a chosen project's parts. Events from EventMgr trigger
 * a refresh, a search, a selection or a mode switch. Per-item methods open folders, run launcher
 * buttons, share links and pause, resume or cancel downloads.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.Views.Windows;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    /// <summary>
    /// 项目项のViewModel。
    /// </summary>
    public partial class PageMyViewModel : ObservableObject
    {
        /// <summary>
        /// Set to true as soon as InitializeViewModel begins, so the constructor's guard only skips
        /// it if it has already started on this instance.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// サンプル項目リストを取得。
        /// </summary>
        [ObservableProperty]
        private List<ProjectItem> _projectList;
        /// <summary>
        /// The complete list from the last load. filterByTxt reads from here and writes into
        /// ProjectList, so ProjectList may be a filtered subset while this one stays complete.
        /// </summary>
        private List<ProjectItem> srcProjectList;

        /// <summary>
        /// -1 means no selection. scrollToIndex sets it to a position counted only among items
        /// whose Downloaded is Visible, not among all items.
        /// </summary>
        [ObservableProperty]
        private int _selectedIndex = -1; // 用于绑定选中项

        /// <summary>
        /// Assigned from outside through the internal setter. scrollToIndex reads its Items, so it
        /// has to be set before any selection or download event arrives.
        /// </summary>
        public System.Windows.Controls.ListView myListView { get; internal set; }  // 公开的ListView引用

        private readonly INavigationService _navigationService;
        private readonly IContentDialogService _contentDialogService;

        private readonly WindowsProviderService _windowsProviderService;
        private readonly ISnackbarService _snackbarService;

        [ObservableProperty]
        private string _dragTxt = "（选择或拖入整合包 zip/rar/safetensors）";

        /// <summary>
        /// Collapsed only when the cached "PageMyModel" value or an onEventSwitch payload equals
        /// "off". Null or any other string gives Visible.
        /// </summary>
        [ObservableProperty]
        private Visibility _modeSwitch;

        [ObservableProperty]
        private Process _myProcess;


        /// <summary>
        /// Each construction overwrites the services held by the MyUtils singleton, so other code
        /// that reaches them through MyUtils.instance() uses this instance's services.
        /// </summary>
        public PageMyViewModel(INavigationService navigationService, WindowsProviderService windowsProviderService,
            ISnackbarService snackbarService, IContentDialogService contentDialogService)
        {
            MyUtils.instance().windowsProviderService = windowsProviderService;
            MyUtils.instance().contentDialogService = contentDialogService;
            MyUtils.instance().navigationService = navigationService;
            MyUtils.instance().snackbarService = snackbarService;

            _navigationService = navigationService;
            _windowsProviderService = windowsProviderService;
            _snackbarService = snackbarService;
            _contentDialogService = contentDialogService;

            // The returned Task is not awaited, so the constructor returns at the first await
            // inside InitializeViewModel. The event subscriptions at its end happen only after the
            // project load completes.
            if (!_isInitialized)
                InitializeViewModel();
        }


        private async Task InitializeViewModel()
        {
            // Set before the first await so the flag is already true while the load is still
            // running.
            _isInitialized = true;

            // 注册编码提供程序
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // A null cache entry passes null to onEventSwitchFun, which counts as on.
            object mode = CacheManager.instance().GetFromCache("PageMyModel");
            onEventSwitchFun(mode);

            // Loads only when no list exists yet. Otherwise the existing list and its download
            // state are kept.
            if (ProjectList == null) //防止来回点击
            {
                MyUtils.instance().MainWindowVM.MyLoading = Visibility.Visible;
                ProjectList = await LoadProjects();
                // updatePath marks installed items and replaces ProjectList with a sorted copy, so
                // srcProjectList on the next line receives the sorted list.
                updatePath();
                srcProjectList = ProjectList;
            }

            // 隐藏状态栏
            MyUtils.instance().MainWindowVM.MyLoading = Visibility.Collapsed;


            // Every constructed instance adds its own handlers to these shared event sources, and
            // no handler is removed here.
            _windowsProviderService.onEvent += OnEventFun;

            EventMgr.instance().onEventSelect += onEventSelectFun;

            EventMgr.instance().onEventPageMy += onEventPageMyFun;

            EventMgr.instance().onEventSearch += onEventSearchFun;

            EventMgr.instance().onEventSwitch += onEventSwitchFun;
        }


        private async void onEventPageMyFun(object projectId)
        {
            // The payload must be a string or null. Any other type makes the cast throw
            // InvalidCastException.
            RefreshUI((string)projectId);
        }

        private async void onEventSearchFun(object keyword)
        {

            filterByTxt((string)keyword);
        }


        private async void onEventSwitchFun(object str)
        {
            // Casting to string happens only after the null check, so a null payload takes the
            // Visible branch.
            if (str != null && ((string)str).Equals("off"))
            {
                ModeSwitch = Visibility.Collapsed;
            }
            else
            {
                ModeSwitch = Visibility.Visible;
            }
        }


        private async void onEventSelectFun(object projectId)
        {
            scrollToIndex((string)projectId);
        }

        /// <summary>
        /// 按关键字过滤项目列表
        /// </summary>
        /// <param name="txt"></param>
        public void filterByTxt(string txt)
        {
            // Before the first load there is nothing to filter, so the call does nothing.
            if (srcProjectList == null) return;
            if (string.IsNullOrWhiteSpace(txt))
            {
                // A blank or whitespace-only keyword restores the full unfiltered list.
                ProjectList = srcProjectList;
                return;
            }
            // Case-insensitive substring match on Name or Description, with null fields never
            // matching. Example: "sd" keeps an item named "SDXL Pack" and one whose Description
            // contains "Sd", and drops an item with both fields null.
            var newList = srcProjectList
             .Where(item => (item.Name != null && item.Name.IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0) || (item.Description != null && item.Description.IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0))
             .ToList();
            ProjectList = newList;
        }


        /// <summary>
        /// メッセージリスナー。
        /// </summary>
        private async void OnEventFun(object pagePara)
        {
            // The payload must be a SelectDownUrl. Its projectItem only supplies the _id used to
            // find the live item in ProjectList.
            SelectDownUrl selectProject = (SelectDownUrl)pagePara;
            // When no list is loaded yet, only the public catalog is fetched here. User projects
            // are not merged and updatePath is not run before the lookup.
            if (ProjectList == null) //防止来回点击
            {
                MyUtils.instance().MainWindowVM.MyLoading = Visibility.Visible;
                ProjectList = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl);
                srcProjectList = ProjectList;
            }
            MyUtils.instance().MainWindowVM.MyLoading = Visibility.Collapsed;
            //用整合包ID查找列表整合包信息
            ProjectItem _projectItem = ProjectList.FirstOrDefault(item => item._id == selectProject.projectItem._id);
            // Unknown ids stop the handler before any folder is touched.
            if (_projectItem == null)
            {
                System.Windows.MessageBox.Show("没有数据，请刷新或者重启后再试");
                return;
            }

            // 项目目录（ComfyUI 工作流项目在 comfyui/workflow 下）
            string directoryPath = ProjectPath(MyUtils.instance().getAiPath(), _projectItem);
            // An existing folder asks for overwrite confirmation, and Cancel ends the handler
            // before any download starts. A missing folder is created. Exceptions from the check
            // or the creation are swallowed, and the download still proceeds.
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    // 弹出覆盖确认框
                    System.Windows.MessageBoxResult overWriteRes = System.Windows.MessageBox.Show("检测到项目文件夹" + _projectItem.WorkPath + "已经存在，点击确定将执行覆盖安装。", "覆盖安装警告", System.Windows.MessageBoxButton.OKCancel);
                    if (overWriteRes == System.Windows.MessageBoxResult.Cancel)
                    {
                        //拒绝后，结束函数
                        return;
                    }
                }
                else
                {
                    // 文件夹不存在，创建文件夹
                    Directory.CreateDirectory(directoryPath);
                }
            }
            catch (Exception ex)
            {
            }

            // When no extra parts are listed, the main Name and Url become the single part. This
            // changes the passed-in urlInfo and guarantees the loop below has at least one entry.
            if (selectProject.urlInfo.UrlInfoExtras.Count <= 0)
            {
                selectProject.urlInfo.UrlInfoExtras.Add(new UrlInfoExtra()
                {
                    Name = selectProject.urlInfo.Name,
                    DownUrl = selectProject.urlInfo.Url
                });
            }
            // Shared by all part callbacks. finishCount is raised with Interlocked.Increment so
            // the count stays correct if callbacks run on different threads.
            int finishCount = 0;
            bool failed = false;
            //整合包下任选一个版本下载
            for (int i = 0; i < selectProject.urlInfo.UrlInfoExtras.Count; i++)
            {
                UrlInfoExtra urlInfoExtra = selectProject.urlInfo.UrlInfoExtras[i];
                // Every part is started without waiting. Files go to
                // selectProject.projectItem.WorkPath, which is passed as-is rather than the
                // directoryPath computed above.
                NetUtils.instance().downFileAsync(urlInfoExtra, selectProject.projectItem.WorkPath, (code) =>
                {
                    // Only code 100 counts as success. Any other code marks the whole install as
                    // failed.
                    if (code != 100) failed = true;
                    urlInfoExtra.DownProcess = null;
                    urlInfoExtra.DownStatus = null;
                    // The callback whose increment reaches the part count clears the item's
                    // download state. Example: three parts return 100, 100 and 500; the third
                    // increment gives 3, failed is true, and no success message is shown.
                    if (Interlocked.Increment(ref finishCount) >= selectProject.urlInfo.UrlInfoExtras.Count)
                    {
                        _projectItem.MySelectDownUrl = null;
                        // 任一部分失败都不算安装成功
                        if (!failed) System.Windows.MessageBox.Show(_projectItem.Name + "安装成功", "安装成功");
                    }
                });
            }


            // 数据源更新时，自动更新UI选中状态
            {
                // Attached after the downloads start, and cleared by the last finishing callback
                // above.
                _projectItem.MySelectDownUrl = selectProject;
                // 刷新本地路径
                updatePath();

            }

            #region 触发选中状态
            // updatePath contains no await, so it has already finished here. A folder created
            // above therefore makes the item count as installed and selectable.
            scrollToIndex(selectProject.projectItem._id);

            #endregion

        }


        private async void RefreshUI(string projectId)
        {

            // The loading indicator is hidden before the null check, so it is cleared on both
            // success and failure.
            MyUtils.instance().MainWindowVM.MyLoading = Visibility.Visible;
            // clearCache is true, so this refresh skips any cached response.
            List<ProjectItem> projectListTemp = await LoadProjects(true);
            MyUtils.instance().MainWindowVM.MyLoading = Visibility.Collapsed;
            if (projectListTemp == null)
            {
                // A null result means the catalog request failed. The current list is left
                // unchanged.
                System.Windows.MessageBox.Show("刷新失败，请检查网络后重试", "网络异常");
                return;
            }
            //列表更新的时候，刷新下载路径
            // 遍历对比项目列表
            foreach (ProjectItem itemA in projectListTemp)
            {
                // The refresh is dropped, with no message, if any current item matching a new one
                // has a part with a live DownProcess. This keeps running downloads attached to
                // their objects. Only items in the current ProjectList, which may be filtered, are
                // checked.
                ProjectItem itemB = ProjectList.Find(item => item != null && item._id == itemA._id);
                //如果有任一数据在下载，则不更新数据列表
                if (itemB != null && itemB.UrlList != null)
                {
                    if (itemB.UrlList.FirstOrDefault(u => u.UrlInfoExtras != null && u.UrlInfoExtras.FirstOrDefault(item2 => item2 != null && item2.DownProcess != null) != null) != null) return;
                }
            }
            this.ProjectList = projectListTemp;
            // 刷新本地路径
            updatePath();
            // Resetting srcProjectList drops any earlier search filter.
            srcProjectList = ProjectList;

            // Selection is attempted only when the requested id exists after the refresh.
            if (ProjectList.FirstOrDefault(item => item._id == projectId) == null)
            {
                return;
            }
            #region 触发选中状态
            scrollToIndex(projectId);

            #endregion
        }

        /// <summary>
        ///触发选中状态
        /// </summary>
        /// <param name="projectId"></param>
        private void scrollToIndex(string projectId)
        {
            // Positions are counted among installed items only. Example: for ProjectList [A not
            // installed, B installed, C installed] and id C, data is [B, C] and index is 1.
            List<ProjectItem> data = new List<ProjectItem>(ProjectList.Where(item => item.Downloaded == Visibility.Visible));

            // 获取当前数据在集合中的索引
            int index = data.FindIndex(item => item._id == projectId);

            // 验证索引是否有效
            if (index != -1)
            {
                // 获取选中的项
                ProjectItem selectedItem = data[index];
                // Rebuilt with the same filter, so IndexOf returns the same position as index, 1
                // in the example above.
                int indexLast = new List<ProjectItem>(ProjectList.Where(item => item.Downloaded == Visibility.Visible)).IndexOf(selectedItem);

                // When the id is not among installed items, this line is never reached and
                // SelectedIndex keeps its old value.
                SelectedIndex = indexLast;
                // 将选中的项滚动到视图中
                if (indexLast != -1 && myListView.Items != null && SelectedIndex >= 0 && SelectedIndex < myListView.Items.Count)
                {
                    // Exceptions from ScrollIntoView are ignored, so SelectedIndex stays set even
                    // if scrolling fails.
                    try
                    {
                        myListView.ScrollIntoView(myListView.Items[SelectedIndex]);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // 公开目录加上自己的项目（添加已有项目上传的草稿不在目录里，按 pathList 识别为已装）
        private async Task<List<ProjectItem>> LoadProjects(bool clearCache = false)
        {
            // The public catalog. A null result here makes the method return null.
            List<ProjectItem> list = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl, clearCache);
            // User projects are fetched only when the catalog loaded and GetUser returns a user.
            // Otherwise mine is null and only the catalog is returned.
            List<ProjectItem> mine = list == null || await HttpUtils.instance().GetUser() == null ? null : await HttpUtils.instance().GetProjects(GlobalData.Projects, clearCache);
            // Catalog items come first, followed by user items whose _id is not already in the
            // catalog. Example: catalog [a, b] and mine [b, c] give [a, b, c].
            return mine == null ? list : list.Concat(mine.Where(m => list.All(p => p._id != m._id))).ToList();
        }

        private async void updatePath()
        {
            // With no list to mark, the user is told to retry and the application is restarted.
            if (ProjectList == null)
            {
                System.Windows.MessageBox.Show("无法请求数据，请检查网络后重启 或者 联系作者。", "网络异常", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                MyUtils.instance().RestartApplication();
                return;
            }
            string aiPath = MyUtils.instance().getAiPath();// 获取所有服务端aibox项目目录
            // Only immediate subfolders of the AI path are listed. Contains compares full strings,
            // so ProjectPath must build paths in the same form that GetDirectories returns.
            string[] allServerProject = Directory.GetDirectories(aiPath);
            foreach (ProjectItem item in ProjectList)
            {
                // Items without a WorkPath cannot form a path, since Path.Combine throws on a null
                // part, so they are marked not installed.
                if (item.WorkPath != null)
                {
                    string subPath = ProjectPath(aiPath, item);
                    // 对比
                    item.Downloaded = (item.IsComfyui ? Directory.Exists(subPath) : allServerProject.Contains(subPath)) ? Visibility.Visible : Visibility.Collapsed;
                    // Fallback for items installed elsewhere: the cached JSON maps _id to a local
                    // folder. A match marks the item installed and records that folder in
                    // LocalPath.
                    if (item.Downloaded == Visibility.Collapsed && CacheManager.instance().GetFromCache("pathList") != null)
                    {
                        Dictionary<string, string> pathList = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>((string)CacheManager.instance().GetFromCache("pathList"));
                        if (pathList.ContainsKey(item._id))
                        {
                            item.Downloaded = Visibility.Visible;
                            item.LocalPath = pathList[item._id];
                        }
                    }
                }
                else
                {
                    item.Downloaded = Visibility.Collapsed;
                }
            }
            // 已下载的排序在通讯的上方，首先更新一次
            List<ProjectItem> tempList = ProjectList.OrderByDescending(item => item.Downloaded == Visibility.Visible).ThenByDescending(item => item.ZIndex).ToList();  // 然后按Downloaded排序


            // 后台计算已下载项目的文件夹大小
            Task.Run(async () =>
            {
                // May run before or after the assignment at the end of the method. Either list
                // holds the same item objects, so FoldSize ends up on the items that are shown.
                foreach (ProjectItem item in ProjectList)
                {
                    if (item.Downloaded == Visibility.Visible)
                    {
                        string subPath = ProjectPath(aiPath, item);
                        // Uses the expected project folder when it exists, and otherwise the
                        // LocalPath taken from pathList.
                        item.FoldSize = await FolderHelper.GetFormattedDirectorySizeAsync(Directory.Exists(subPath) ? subPath : item.LocalPath);
                    }
                }
            });

            //列表赋值
            this.ProjectList = tempList;
        }

        // 项目目录：ComfyUI 工作流项目在 comfyui/workflow 下，其余在 AI 目录下
        private static string ProjectPath(string aiPath, ProjectItem item)
        {
            // Example: aiPath "D:\ai" and WorkPath "x" give "D:\ai\comfyui\workflow\x" when
            // IsComfyui is set, and "D:\ai\x" otherwise.
            return item.IsComfyui ? Path.Combine(aiPath, "comfyui", "workflow", item.WorkPath) : Path.Combine(aiPath, item.WorkPath);
        }

        /// <summary>
        /// 删除指定项
        /// </summary>
        /// <param name="Id"></param>
        public void OnDelete(string Id)
        {
            //用整合包ID查找列表整合包信息
            ProjectItem itemData = ProjectList.FirstOrDefault(item => item._id == Id);
            // 使用 Path.Combine 合并路径
            string directoryPath = ProjectPath(MyUtils.instance().getAiPath(), itemData);
            // 检查路径是否存在
            if (directoryPath != null && Directory.Exists(directoryPath))
            {
                //提示手动删除
                Process.Start("explorer.exe", directoryPath);
                // No files are removed by code. Explorer opens on the folder and the user is asked
                // to delete it by hand. The expected project folder is preferred and LocalPath is
                // the fallback.
                System.Windows.MessageBox.Show("请手动删除项目目录：" + itemData.WorkPath);
            }
            else if (itemData.LocalPath != null)
            {
                //提示手动删除
                Process.Start("explorer.exe", itemData.LocalPath);
                // Same manual-delete prompt for projects known only through the cached pathList.
                System.Windows.MessageBox.Show("请手动删除项目目录：" + itemData.WorkPath);
            }
            else System.Windows.MessageBox.Show("无法找到项目");
        }

        /// <summary>
        /// 打开项目目录
        /// </summary>
        /// <param name="Id"></param>
        public void OnOpenPath(string Id)
        {
            //用整合包ID查找列表整合包信息
            ProjectItem itemData = ProjectList.FirstOrDefault(item => item._id == Id);
            // 使用 Path.Combine 合并路径
            string directoryPath = ProjectPath(MyUtils.instance().getAiPath(), itemData);
            // 检查路径是否存在
            if (directoryPath != null && Directory.Exists(directoryPath))
            {
                //指定目录
                Process.Start("explorer.exe", directoryPath);
            }
            else if (itemData.LocalPath != null)
            {
                //指定目录
                Process.Start("explorer.exe", itemData.LocalPath);
            }
            else System.Windows.MessageBox.Show("无法找到项目");
        }

        /// <summary>
        /// 编辑项目
        /// </summary>
        /// <param name="Id"></param>
        public async void EditProject(string Id)
        {
            //用整合包ID查找列表整合包信息
            ProjectItem itemData = ProjectList.FirstOrDefault(item => item._id == Id);
            //发个数据过去用户打开后再请求
            try
            {
                // Stores the item under "projectItem" before the window is shown. Any exception
                // from storing it is ignored and the window still opens.
                MyUtils.instance().uiSendData["projectItem"] = itemData;
            }
            catch (Exception ex)
            {
            }
            //窗口告诉主程序要打开
            MyUtils.instance().windowsProviderService.Show<ProjectEditWindow>();

        }


        /// <summary>
        /// 打开AI路径
        /// </summary>
        [RelayCommand]
        public void OnOpenAiPath()
        {
            // Opens Explorer at the AI root folder rather than at a single project.
            string aiPath = MyUtils.instance().getAiPath();
            // 指定目录
            Process.Start("explorer.exe", aiPath);
        }


        /// <summary>
        /// 打开下载路径
        /// </summary>
        [RelayCommand]
        public void OnOpenDownloadPath()
        {
            // Opens Explorer at the download folder returned by MyUtils.
            string fileDownPath = MyUtils.instance().getDownLoadPath();
            // 指定目录
            Process.Start("explorer.exe", fileDownPath);
        }


        /// <summary>
        /// 环境检查
        /// </summary>
        /// <param name="Id"></param>
        public void CheckEnvs(string Id)
        {
            //用整合包ID查找列表整合包信息
            ProjectItem itemData = ProjectList.FirstOrDefault(item => item._id == Id);

            // Shows the item's Envs list through the content dialog service.
            EnvRequire.instance().ShowEnvs(_contentDialogService, itemData.Envs);
        }


        /// <summary>
        /// 点击启动器
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Name"></param>
        public async void OnRun(string Id, string Name)
        {


            //用整合包ID查找列表整合包信息
            ProjectItem itemData = ProjectList.FirstOrDefault(item => item._id == Id);
            // Items with IsComfyui skip the author check and the button lookup. They are handed to
            // BootProjectAsync together with the clicked button name.
            if (itemData.IsComfyui)
            {
                //工作流项目由 ComfyUI 加载
                await MyUtils.instance().BootProjectAsync(itemData, null, Name);
                return;
            }
            // A false result from CheckAuthor stops the launch silently here.
            bool isAuthor = await MyUtils.instance().CheckAuthor(itemData, true);
            if (!isAuthor) return;

            // First throws InvalidOperationException when no button has this Name.
            ButtonInfo btnInfo = itemData.Buttons.First(item => item.Name.Equals(Name));


            //如果没有运行过，则执行执行
            if (btnInfo.RunProcess == null)
            {
                // Starts only when this button has no recorded process. The callback stores the
                // started process on the button, so later clicks show the manual-close notice
                // instead.
                ExecuteFile.RunScriptOrBatchFileAsync(itemData, btnInfo, _myProcess =>
                //在代码中启动一个新的进程并执行外部命令 
                {
                    btnInfo.RunProcess = _myProcess;
                }, "0", null);
            }
            else
            {
                System.Windows.MessageBox.Show("为了你的数据安全，请手动关闭命令行窗口", "提示");
            }


        }


        /// <summary>
        /// Stop处理
        /// </summary>
        /// <param name="Id"></param>
        [RelayCommand]
        private void OnItemStop(int Id)
        {
            // Nothing is stopped. The user only sees an eight-second notice asking them to close
            // the windows by hand.
            _snackbarService.Show("请手动关闭", "命令行界面和应用程序，为了您的数据安全。", ControlAppearance.Secondary, new SymbolIcon(SymbolRegular.AlertOff24), TimeSpan.FromSeconds(8));
        }

        /// <summary>
        /// Stop处理
        /// </summary>
        /// <param name="urlInfoExtra"></param>
        [RelayCommand]
        public void OnStopDown(UrlInfoExtra urlInfoExtra)
        {
            // 弹出取消确认框
            System.Windows.MessageBoxResult stopRes = System.Windows.MessageBox.Show("取消后，你需要彻底删除项目文件夹，再重新下载哦", "确定要取消下载吗？", System.Windows.MessageBoxButton.OKCancel);
            // Cancelling needs OK and a live DownProcess. The status text is set first so the row
            // shows feedback while cancellation runs.
            if (stopRes == System.Windows.MessageBoxResult.OK)
            {
                if (urlInfoExtra.DownProcess != null)
                {
                    urlInfoExtra.DownStatus = "正在取消，请稍后..";
                    NetUtils.instance().CancelAsync(urlInfoExtra.DownProcess);
                }
            }
        }


        /// <summary>
        /// 点击暂停
        /// </summary>
        /// <param name="urlInfoExtra"></param>
        [RelayCommand]
        public void OnPauseDown(UrlInfoExtra urlInfoExtra)
        {
            // The status label is set after Pause is called, without checking its outcome.
            NetUtils.instance().Pause(urlInfoExtra.DownProcess);
            urlInfoExtra.DownStatus = "已暂停";
        }


        /// <summary>
        /// 继续按钮
        /// </summary>
        /// <param name="urlInfoExtra"></param>
        [RelayCommand]
        public void OnResumeDown(UrlInfoExtra urlInfoExtra)
        {
            // The status label is set after Resume is called, without checking its outcome.
            NetUtils.instance().Resume(urlInfoExtra.DownProcess);
            urlInfoExtra.DownStatus = "下载中...";
        }


        /// <summary>
        /// 分享整合包
        /// </summary>
        /// <param name="Id"></param>
        [RelayCommand]
        public void ShareProject(string Id)
        {
            //用整合包ID查找列表整合包信息
            ProjectItem itemData = ProjectList.FirstOrDefault(item => item._id == Id);

            // The task is discarded rather than awaited, so the click returns immediately.
            // Clipboard errors are handled inside ShareProjectAsync.
            _ = ShareProjectAsync(itemData);
        }


        private async Task ShareProjectAsync(ProjectItem itemData)
        {
            // A login prompt is shown, and a null user ends the share.
            User user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                System.Windows.MessageBox.Show("请先登录");
                return;
            }
            try
            {
                // In a raw string literal, the indentation of the closing quotes is removed from
                // every line. The link combines ShareHost, the user's shortid and the item's _id.
                string copyTxt = $"""
                    🔔 {itemData.Name}
                            ---------------------​
                            {itemData.intro}
                            🚀 项目链接：
                            {GlobalData.ShareHost}/i/{user.shortid}/p_{itemData._id}
                    """;

                // The text is copied before it is displayed, so the copy is done once the message
                // box appears.
                System.Windows.Clipboard.SetDataObject(copyTxt);
                System.Windows.MessageBox.Show(copyTxt, "专属链接复制成功，快去分享吧");
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("链接异常，请稍后再试");
            }
        }

        /// <summary>
        /// 点击启动器
        /// </summary>
        [RelayCommand]
        private void RunCommand()
        {
            // Works as a toggle: a live process stored by an earlier run is stopped here, and
            // otherwise a new one is started.
            if (_myProcess != null && !_myProcess.HasExited)
            {
                try
                {
                    // 优雅退出
                    _myProcess.CloseMainWindow();
                    // 强制退出
                    _myProcess.Kill();
                    // Waiting for exit before Dispose makes sure the process is gone before the
                    // handle is released and cleared.
                    _myProcess.WaitForExit();
                    _myProcess.Dispose();
                    _myProcess = null;
                }
                catch (Exception ex)
                {
                    // On any failure the process reference is not cleared, so the next call tries
                    // to stop it again.
                    System.Windows.MessageBox.Show(ex.Message);
                }

            }
            else
            {
                // The script is written into the web folder under comfyui/ComfyUI before launch.
                // Its startCount check sets the listed localStorage keys only on the first page
                // load.
                string webPath = Path.Combine(MyUtils.instance().getAiPath(), "comfyui", "ComfyUI", "web");
                // JS文件路径
                string filePath = Path.Combine(webPath, "aibox.js");

                // 定义JS内容
                string jsContent = """

                var startCount = parseInt(localStorage.getItem('startCount')) || 0;
                if (startCount === 0) {
                  localStorage.setItem('startCount', 1);
                    localStorage.setItem('AGL.Locale', 'zh-CN');
                    localStorage.setItem('Comfy.Settings.AGL.Locale', 'zh-CN');
                    localStorage.setItem('Comfy.Settings.Comfy.UseNewMenu', 'Top');
                }

                """;
                //设置系统中文
                try
                {
                    // 如果目录不存在则创建
                    Directory.CreateDirectory(webPath);

                    // 将JS内容写入文件
                    File.WriteAllText(filePath, jsContent);
                }
                catch (Exception ex)
                {
                }

                // The callback stores the started process, so the next call to RunCommand takes
                // the stop branch.
                ExecuteFile.instance.RunComfyUI(myProcess =>
                  {
                      _myProcess = (System.Diagnostics.Process)myProcess;
                  }, "0", "8188", "0", "8188");
            }
        }
    }
}
