/*
 * Shows a searchable, grouped list of project cards whose source depends on the TabName dependency
 * property, and lets the user select several cards and start or stop them as a batch. A change of
 * TabName, or a refresh event from EventMgr, runs initUi. initUi picks a data source per tab,
 * marks which projects are on disk, caches poster images and publishes the result to ProjectList.
 * The ProjectList setter regroups that list into ProjectGroups for the view, while srcProjectList
 * keeps the unfiltered list so text search can rebuild ProjectList without fetching again.
 * Multi-select state lives in SelectedProjects and _projectSelectionState, and the latter is
 * persisted through CacheManager. IsBatchRunning switches the batch button between start and stop
 * and locks the checkboxes while a batch runs.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Views.Windows;
using Application = System.Windows.Application;
using ButtonBase = Wpf.Ui.Controls.ButtonBase;
using CheckBox = System.Windows.Controls.CheckBox;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Orientation = System.Windows.Controls.Orientation;
using Point = System.Windows.Point;
using ProgressBar = System.Windows.Controls.ProgressBar;
using RadioButton = Wpf.Ui.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;

namespace Wpf.Ui.Demo.Mvvm.Components;

/// <summary>
/// ProjectListComp.xaml 的交互逻辑
/// </summary>
public partial class ProjectListComp : System.Windows.Controls.UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Raised by the plain CLR properties below so that bindings to this control, which is its own
    /// DataContext, see replaced collections.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    // TabName 依赖属性
    public string TabName
    {
        get { return (string)GetValue(TabNameProperty); }
        set { SetValue(TabNameProperty, value); }
    }

    /// <summary>
    /// Registered with an empty-string default; the change callback fires only when the value
    /// really changes, so assigning the same tab name again does not reload.
    /// </summary>
    public static readonly DependencyProperty TabNameProperty =
        DependencyProperty.Register("TabName", typeof(string), typeof(ProjectListComp), new PropertyMetadata(string.Empty, OnTabNameChanged));

    // 当 TabName 改变时调用的方法
    private static async void OnTabNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Every change of TabName starts a full reload; initUi returns at its first await, so the
        // load goes on after this callback has ended.
        try
        {
            if (d is ProjectListComp projectListComp)
            {
                projectListComp.initUi();// 调用 initUi 方法
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Holds the list the view shows, which is either the full tab list or a filtered subset of
    /// srcProjectList.
    /// </summary>
    private ObservableCollection<ProjectItem> _projectList;
    public ObservableCollection<ProjectItem> ProjectList
    {
        get { return _projectList; }
        set
        {
            // Only replacing the collection regroups the cards; adding to or removing from the
            // existing collection does not touch ProjectGroups.
            if (_projectList != value)
            {
                _projectList = value;
                OnPropertyChanged(nameof(ProjectList));
                // Runs after the notification, and ProjectGroups raises its own notification
                // through its setter.
                GroupProjects();
            }
        }
    }

    /// <summary>
    /// Hot-search tags for the current tab, filled by initUi from a config entry split on '、'.
    /// </summary>
    private ObservableCollection<string> _aiHotSearch;
    public ObservableCollection<string> AiHotSearch
    {
        get { return _aiHotSearch; }
        set
        {
            if (_aiHotSearch != value)
            {
                _aiHotSearch = value;
                OnPropertyChanged(nameof(AiHotSearch));
            }
        }
    }

    // 添加分组后的项目集合
    private ObservableCollection<IGrouping<string, ProjectItem>> _projectGroups;

    /// <summary>
    /// Grouped form of ProjectList; each element is a GroupedProjects keyed by digital_type.
    /// </summary>
    public ObservableCollection<IGrouping<string, ProjectItem>> ProjectGroups
    {
        get { return _projectGroups; }
        set
        {
            if (_projectGroups != value)
            {
                _projectGroups = value;
                OnPropertyChanged(nameof(ProjectGroups));
            }
        }
    }

    private ObservableCollection<string> _SearchType;
    public ObservableCollection<string> SearchType
    {
        get { return _SearchType; }
        set
        {
            if (_SearchType != value)
            {
                _SearchType = value;
                OnPropertyChanged(nameof(SearchType));
            }
        }
    }

    /// <summary>
    /// Category labels copied into SearchType once, in the constructor.
    /// </summary>
    private static readonly string[] searchTypes = ["大模型", "数字人", "AI视频", "语音", "换脸", "翻唱", "绘画", "照片", "编程", "工具"];

    // 分组后的项目集合
    private void GroupProjects()
    {
        // With no list the previous groups stay as they are. Projects with a null or empty
        // digital_type share the group "其他". Groups are ordered by their highest ZIndex, and items
        // inside a group by ZIndex descending. For example, A(5) and B(9) of type X with C(7) of
        // type Y give X[B, A] first and then Y[C].
        if (ProjectList == null) return;

        // 按 digital_type 分组
        var groupedProjects = ProjectList
            .GroupBy(p => string.IsNullOrEmpty(p.digital_type) ? "其他" : p.digital_type)
            .OrderByDescending(g => g.Max(p => p.ZIndex)) // 按组内最大 ZIndex 排序
            .Select(g => new GroupedProjects
            {
                Key = g.Key,
                Items = new ObservableCollection<ProjectItem>(g.OrderByDescending(p => p.ZIndex)) // 组内按 ZIndex 降序排序
            });

        // 更新分组后的项目集合
        ProjectGroups = new ObservableCollection<IGrouping<string, ProjectItem>>(groupedProjects);
    }

    /// <summary>
    /// Unfiltered result of the last load, used as the source of every search; it stays null until
    /// the first load finishes.
    /// </summary>
    private List<ProjectItem> srcProjectList;


    // 添加多选模式的选中项目集合
    private ObservableCollection<ProjectItem> _selectedProjects = [];
    /// <summary>
    /// Cards checked in multi-select mode; batch start and stop iterate over this collection.
    /// </summary>
    public ObservableCollection<ProjectItem> SelectedProjects
    {
        get { return _selectedProjects; }
        set
        {
            if (_selectedProjects != value)
            {
                _selectedProjects = value;
                OnPropertyChanged(nameof(SelectedProjects));
            }
        }
    }



    //防抖
    private readonly DebounceHelper _debounceHelper;

    //是否正在批量运行
    private bool _isBatchRunning;
    /// <summary>
    /// Set to true after a start and to false after a stop; the setter refreshes the button and
    /// checkboxes but raises no PropertyChanged.
    /// </summary>
    public bool IsBatchRunning
    {
        get { return _isBatchRunning; }
        set
        {
            if (_isBatchRunning != value)
            {
                _isBatchRunning = value;
                UpdateBatchActionButton();
            }
        }
    }

    /// <summary>
    /// In the running state the button shows a danger-styled "停止" and every card in ProjectList
    /// gets its checkbox disabled, so the selection cannot change mid-batch. In the idle state it
    /// shows "启动" and the checkboxes are enabled again. Only cards in the current ProjectList are
    /// touched, so items hidden by a search keep their earlier IsCheckEnabled.
    /// </summary>
    private void UpdateBatchActionButton()
    {
        if (IsBatchRunning)
        {
            BatchActionButton.Content = "停止";
            BatchActionButton.Appearance = Wpf.Ui.Controls.ControlAppearance.Danger;

            //禁用所有
            if (ProjectList != null)
            {
                foreach (ProjectItem project in ProjectList)
                {
                    project.IsCheckEnabled = false;
                }
            }
        }
        else
        {
            BatchActionButton.Content = "启动";
            BatchActionButton.Appearance = Wpf.Ui.Controls.ControlAppearance.Primary;
            if (ProjectList != null)
            {
                foreach (ProjectItem project in ProjectList)
                {
                    project.IsCheckEnabled = true;
                }
            }
        }
    }

    // 选中项目的缓存键
    private const string CACHE_KEY_SELECTED_PROJECTS = "HumanSelectedProjects";
    /// <summary>
    /// Maps project _id to a checked flag; SaveSelectionState writes only true entries, and the
    /// whole map is replaced when a non-empty cached one is loaded.
    /// </summary>
    private Dictionary<string, bool> _projectSelectionState = new();
    public ProjectListComp()
    {
        // DataContext is the control itself, so the XAML binds straight to the properties above.
        InitializeComponent();
        DataContext = this;
        SearchType = new ObservableCollection<string>(searchTypes); // 将数组转换为 ObservableCollection

        //初始化防抖
        _debounceHelper = new DebounceHelper(1000);

        // Text changes go through the debouncer built just above, so filtering waits for the text
        // to settle instead of running on each keystroke.
        AutoSuggestBox.TextChanged += AutoSuggestBox_TextChanged;

        // Each global refresh reloads the list with clearCache set to true.
        EventMgr.instance().onEventRefreshList += onEventRefreshListFun;

        // Reads the persisted selection as soon as the control is built.
        LoadSelectionStateFromCache();
    }

    private void LoadSelectionStateFromCache()
    {
        try
        {
            // 一次性读取所有状态
            var cachedState = CacheManager.instance().Get<Dictionary<string, bool>>(CACHE_KEY_SELECTED_PROJECTS);
            // Only a non-empty cached map replaces the in-memory state. The toggle is turned on
            // only on the Human tab, and only when a loaded project is marked true in that map.
            if (cachedState != null && cachedState.Count > 0)
            {
                _projectSelectionState = cachedState;

                // 如果是Human标签页，检查是否需要启用多选
                if (TabName == "Human" && ProjectList != null &&
                    ProjectList.Any(p => cachedState.ContainsKey(p._id) && cachedState[p._id]))
                {
                    MultiSelectToggle.IsChecked = true;
                }
            }
        }
        catch (Exception e)
        {
        }
    }

    private async void onEventRefreshListFun(object data)
    {
        // The event payload is not used.
        initUi(true);
    }

    // 初始化列表
    public async void initUi(bool clearCache = false)
    {
        // The four catalog tabs (Cloud, ZhuYe, comfyui, Human) read the same published-project
        // list and differ only in their filter and hot-search key; the other tabs fetch their own
        // lists. On the first load after start, a catalog tab shows the persisted copy and then
        // calls itself with clearCache true to reload from the server.
        try
        {
            MyUtils.instance().TitleProgressBar.Visibility = Visibility.Visible;
            // Set only when a catalog tab's url was not yet in ProjectListMap; when true, the
            // method ends by reloading itself instead of hiding the title progress bar.
            bool isFirst = false;
            RootStatusBar.Visibility = Visibility.Visible;
            NoDataText.Visibility = Visibility.Collapsed;

            List<ProjectItem> myProjectList = null;
            // All four catalog tabs use this one url, so they share a single cached list.
            var url = GlobalData.PublishProjectUrl;
            List<ProjectItem> _projectList = null;
            // 默认设置搜索提示为全局搜索
            AutoSuggestBox.PlaceholderText = "搜索项目";
            // Unknown tab names reach the default case and show an empty list with the no-data
            // text.
            switch (TabName)
            {
                case "Cloud":
                    {
                        // The config value holds tags joined by '、', so "a、b" becomes two tags.
                        Dictionary<string, object> configData = await HttpUtils.instance().GetComfyUIConfig();
                        if (configData != null)
                        {
                            string[] txtArray = configData["cloud_hot_search"].ToString().Split('、');
                            AiHotSearch = new ObservableCollection<string>(txtArray);
                        }

                        AutoSuggestBox.PlaceholderText = "搜索云AI项目";


                        // 处理本地缓存到内存的情况
                        if (!HttpUtils.instance().ProjectListMap.ContainsKey(url))
                        {
                            isFirst = true;
                            // A failed cache read or JSON parse is ignored here and falls through
                            // to the server request.
                            try
                            {
                                string projectItemsJson = (string)CacheManager.instance().GetFromCache("ProjectItems");
                                if (projectItemsJson != null)
                                {
                                    var serverProjectLists = JsonConvert.DeserializeObject<Dictionary<string, List<ProjectItem>>>(projectItemsJson);
                                    _projectList = serverProjectLists.ContainsKey(url) ? serverProjectLists[url] : null;
                                    // 获取到本地缓存后也放入 ProjectListMap
                                    if (_projectList != null)
                                    {
                                        HttpUtils.instance().ProjectListMap.Add(url, _projectList);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            // 如果本地持久化没有缓存，从服务器获取
                            if (_projectList == null)
                            {
                                // Neither memory nor disk had the list, so it is requested from
                                // the server.
                                _projectList = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl, clearCache);
                            }
                        }
                        else
                        {
                            // The url is already in memory this session; the list is requested
                            // through GetProjects with the caller's clearCache flag.
                            _projectList = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl, clearCache);
                        }
                        // A null list leaves myProjectList null, which shows the no-data text and
                        // ends the load.
                        if (_projectList == null) break;
                        // A pending shared project is looked up in the unfiltered list before tab
                        // filtering. The filter that follows keeps online projects that are
                        // neither digital-human nor ComfyUI and have at least one button with a
                        // CloudUrl.
                        OpenSharedProject(_projectList);
                        // 先过滤数据
                        myProjectList = _projectList.Where(p => p.Status == EProjectStatus.Online && !p.digital_human && !p.IsComfyui && p.Buttons.Any(b => !string.IsNullOrEmpty(b.CloudUrl))).ToList();
                        break;
                    }
                case "ZhuYe":
                {
                    Dictionary<string, object> configData = await HttpUtils.instance().GetComfyUIConfig();
                    if (configData != null)
                    {
                        // The hot-search tags for this tab come from the ai_hot_search key.
                        string[] txtArray = configData["ai_hot_search"].ToString().Split('、');
                        AiHotSearch = new ObservableCollection<string>(txtArray);
                    }

                        AutoSuggestBox.PlaceholderText = "搜索AI应用";


                        // 处理本地缓存到内存的情况
                        if (!HttpUtils.instance().ProjectListMap.ContainsKey(url))
                        {
                            isFirst = true;
                            try
                            {
                                string projectItemsJson = (string)CacheManager.instance().GetFromCache("ProjectItems");
                                if (projectItemsJson != null)
                                {
                                    var serverProjectLists = JsonConvert.DeserializeObject<Dictionary<string, List<ProjectItem>>>(projectItemsJson);
                                    _projectList = serverProjectLists.ContainsKey(url) ? serverProjectLists[url] : null;
                                    // 获取到本地缓存后也放入 ProjectListMap
                                    if (_projectList != null)
                                    {
                                        HttpUtils.instance().ProjectListMap.Add(url, _projectList);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            // 如果本地持久化没有缓存，从服务器获取
                            if (_projectList == null)
                            {
                                _projectList = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl, clearCache);
                            }
                        }
                        else
                        {
                            _projectList = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl, clearCache);
                        }
                        if (_projectList == null) break;
                        // The filter that follows matches the Cloud filter except that it needs a
                        // button with an empty CloudUrl, so a project with both kinds of button
                        // appears on both tabs.
                        OpenSharedProject(_projectList);
                        // 先过滤数据
                        myProjectList = _projectList.Where(p => p.Status == EProjectStatus.Online && !p.digital_human && !p.IsComfyui && p.Buttons.Any(b => string.IsNullOrEmpty(b.CloudUrl))).ToList();
                        break;
                    }
                case "comfyui":
                    {
                        Dictionary<string, object> configData = await HttpUtils.instance().GetComfyUIConfig();
                        if (configData != null)
                        {
                            // The hot-search tags for workflows come from the comfyui_hot_search
                            // key.
                            string[] txtArray = configData["comfyui_hot_search"].ToString().Split('、');
                            AiHotSearch = new ObservableCollection<string>(txtArray);
                        }

                        AutoSuggestBox.PlaceholderText = "搜索工作流";


                        // 处理本地缓存到内存的情况
                        if (!HttpUtils.instance().ProjectListMap.ContainsKey(url))
                        {
                            isFirst = true;
                            try
                            {
                                string projectItemsJson = (string)CacheManager.instance().GetFromCache("ProjectItems");
                                if (projectItemsJson != null)
                                {
                                    var serverProjectLists = JsonConvert.DeserializeObject<Dictionary<string, List<ProjectItem>>>(projectItemsJson);
                                    _projectList = serverProjectLists.ContainsKey(url) ? serverProjectLists[url] : null;
                                    // 获取到本地缓存后也放入 ProjectListMap
                                    if (_projectList != null)
                                    {
                                        HttpUtils.instance().ProjectListMap.Add(url, _projectList);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            // 如果本地持久化没有缓存，从服务器获取
                            if (_projectList == null)
                            {
                                _projectList = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl, clearCache);
                            }
                        }
                        else
                        {
                            _projectList = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl, clearCache);
                        }
                        if (_projectList == null) break;
                        // The filter that follows keeps online ComfyUI projects that are not
                        // digital-human and have at least one button without a CloudUrl.
                        OpenSharedProject(_projectList);
                        // 先过滤数据
                        myProjectList = _projectList.Where(p => p.Status == EProjectStatus.Online && !p.digital_human && p.IsComfyui && p.Buttons.Any(b => string.IsNullOrEmpty(b.CloudUrl))).ToList();
                        break;
                    }
                case "Human":
                    {
                        Dictionary<string, object> configData = await HttpUtils.instance().GetComfyUIConfig();
                        if (configData != null)
                        {
                            // The digital-human tab takes its tags from the reviewer_hot_search
                            // key.
                            string[] txtArray = configData["reviewer_hot_search"].ToString().Split('、');
                            AiHotSearch = new ObservableCollection<string>(txtArray);
                        }

                        AutoSuggestBox.PlaceholderText = "搜索数字人";



                        // 处理本地缓存到内存的情况
                        if (!HttpUtils.instance().ProjectListMap.ContainsKey(url))
                        {
                            isFirst = true;
                            try
                            {
                                string projectItemsJson = (string)CacheManager.instance().GetFromCache("ProjectItems");
                                if (projectItemsJson != null)
                                {
                                    var serverProjectLists = JsonConvert.DeserializeObject<Dictionary<string, List<ProjectItem>>>(projectItemsJson);
                                    _projectList = serverProjectLists.ContainsKey(url) ? serverProjectLists[url] : null;
                                    // 获取到本地缓存后也放入 ProjectListMap
                                    if (_projectList != null)
                                    {
                                        HttpUtils.instance().ProjectListMap.Add(url, _projectList);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            // 如果本地持久化没有缓存，从服务器获取
                            if (_projectList == null)
                            {
                                _projectList = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl, clearCache);
                            }
                        }
                        else
                        {
                            _projectList = await HttpUtils.instance().GetProjects(GlobalData.PublishProjectUrl, clearCache);
                        }
                        if (_projectList == null) break;
                        // The filter that follows keeps every online digital-human project,
                        // whatever its ComfyUI flag or buttons.
                        OpenSharedProject(_projectList);
                        // 先过滤数据
                        myProjectList = _projectList.Where(p => p.Status == EProjectStatus.Online && p.digital_human).ToList();
                        break;
                    }
                // The review, own-published, author and purchased tabs call their own endpoints,
                // skip the persisted cache and leave isFirst false.
                case "ShenHe":
                    {
                        // 处理审核任务逻辑
                        myProjectList = await HttpUtils.instance().GetProjects(GlobalData.ProjectsReview, clearCache);
                        break;
                    }
                case "MyPublish":
                    {
                        // 处理我发布的项目逻辑
                        myProjectList = await HttpUtils.instance().GetProjects(GlobalData.Projects, clearCache);
                        break;
                    }
                case "AuthorUi":
                    {
                        // The author comes in through uiSendData["toUser"]; without it,
                        // myProjectList stays null and the no-data text shows.
                        if (!MyUtils.instance().uiSendData.ContainsKey("toUser")) break;
                        var user = (User)MyUtils.instance().uiSendData["toUser"];
                        // The entry is removed once read, so a later reload of this tab finds no
                        // author until a new one is passed.
                        MyUtils.instance().uiSendData.Remove("toUser");
                        myProjectList = await HttpUtils.instance().GetProjects(GlobalData.ProjectsUser + "/" + user._id);
                        break;
                    }
                // The purchased list is always requested with clearCache false, whatever flag the
                // caller passed.
                case "MyBuy":
                    {
                        // 处理购买的项目逻辑
                        myProjectList = await HttpUtils.instance().GetProjects(GlobalData.ProjectsBuy, false);
                        break;
                    }
                default:
                    {
                        // 默认逻辑
                        myProjectList = new List<ProjectItem>();
                        break;
                    }
            }

            // The loading bar hides whatever the outcome. Null and empty lists both show
            // NoDataText, but only a null list stops here, so an empty list still clears
            // ProjectList below.
            RootStatusBar.Visibility = Visibility.Collapsed;
            if (myProjectList == null || myProjectList.Count <= 0)
                NoDataText.Visibility = Visibility.Visible;
            if (myProjectList == null) return;

            // The list is sorted by descending ZIndex, for example 9, 7, 5, and this order decides
            // which posters fall into the first batch of 12.
            myProjectList.Sort((x, y) => y.ZIndex.CompareTo(x.ZIndex));
            var localPath = MyUtils.instance().getAiPath();
            // Only the direct subfolders of the AI path are listed, once, for the whole loop.
            string[] subDirectories = Directory.GetDirectories(localPath);
            // Persisted map keyed by project _id; a missing cache entry gives an empty map.
            var pathList = CacheManager.instance().Get<Dictionary<string, string>>("pathList") ?? new();
            foreach (var item in myProjectList)
            {
                if (item.IsComfyui)
                {
                    // ComfyUI projects are looked for at localPath/comfyui/workflow/WorkPath. A
                    // null WorkPath gives a null path, and Directory.Exists returns false for
                    // null, so such a card shows as not downloaded.
                    string configFilePath = item.WorkPath == null ? null :
                        System.IO.Path.Combine(localPath, "comfyui", "workflow", item.WorkPath);
                    if (System.IO.Directory.Exists(configFilePath))
                    {
                        item.Downloaded = Visibility.Visible;
                    }
                    else
                    {
                        item.Downloaded = Visibility.Collapsed;
                    }
                }
                else
                {
                    if (item.WorkPath != null)
                    {
                        string fullPath = System.IO.Path.Combine(localPath, item.WorkPath);
                        // A project counts as downloaded when localPath combined with its WorkPath
                        // equals a listed subfolder by exact, case-sensitive string comparison, or
                        // when pathList has an entry for its _id.
                        item.Downloaded = subDirectories.Any(dir => dir.Equals(fullPath)) || pathList.ContainsKey(item._id) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        item.Downloaded = Visibility.Collapsed;
                    }
                }
            }

            // Stored before any filtering, so every search starts from the full tab list.
            srcProjectList = myProjectList;

            // Grows in ZIndex order across both batches, and each publish copies it into a new
            // ObservableCollection.
            List<ProjectItem> tempProjectList = new List<ProjectItem>();
            // The dispatcher assigns ProjectList on the UI thread.
            var dispatcher = Application.Current.Dispatcher;

            // 处理前12个图片(保持原有发送顺序)
            var firstBatchTasks = new List<Task>();
            // The first batch caches up to 12 posters and shows the list once they all finish; 30
            // items, for example, show 12 cards first and then all 30.
            for (int i = 0; i < Math.Min(12, myProjectList.Count); i++)
            {
                var item = myProjectList[i];
                var task = CacheFile.instance().CacheFileAsync(item.Poster);
                firstBatchTasks.Add(task);
                tempProjectList.Add(item);
            }

            // 等待所有前12个图片完成
            await Task.WhenAll(firstBatchTasks);
            // If any poster task fails, WhenAll rethrows and the outer catch logs the error before
            // anything is published.
            await dispatcher.InvokeAsync(() =>
            {
                ProjectList = new ObservableCollection<ProjectItem>(tempProjectList);
            });

            // 处理剩余的图片
            var remainingTasks = new List<Task>();
            // The loop starts at 12, so a list of 12 or fewer items adds nothing here and the
            // second publish repeats the first contents.
            for (int i = 12; i < myProjectList.Count; i++)
            {
                var item = myProjectList[i];
                var task = CacheFile.instance().CacheFileAsync(item.Poster);
                remainingTasks.Add(task);
                tempProjectList.Add(item);
            }

            // 等待所有剩余图片完成
            await Task.WhenAll(remainingTasks);
            await dispatcher.InvokeAsync(() =>
            {
                // The second publish replaces the collection, so the grouped view is rebuilt with
                // every card.
                ProjectList = new ObservableCollection<ProjectItem>(tempProjectList);
            });


            // A first pass has shown cached data, so the method calls itself with clearCache true
            // to fetch from the server. That pass takes the in-memory branch whenever the cached
            // list was added to ProjectListMap above.
            if (isFirst)
            {
                // 不使用本地缓存，从服务器获取数据
                initUi(true);
            }
            else
            {
                // Only the last pass hides the title progress bar.
                MyUtils.instance().TitleProgressBar.Visibility = Visibility.Collapsed;

                //加载已选中项目,修改选中状态
                if (TabName == "Human")
                {
                    // 本地持久化
                    var cachedState = CacheManager.instance().Get<Dictionary<string, bool>>(CACHE_KEY_SELECTED_PROJECTS);
                    // On the Human tab, a non-empty persisted selection replaces the in-memory map
                    // and switches MultiSelectToggle on.
                    if (cachedState != null && cachedState.Count > 0)
                    {
                        _projectSelectionState = cachedState;
                        MultiSelectToggle.IsChecked = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any error in the load is logged, not shown to the user.
            MyLogger.Instance.Error(ex, "列表渲染异常");
        }
    }

    public void filterByTxt(String txt)
    {
        // Before the first load there is nothing to filter, and blank or whitespace text restores
        // the full list.
        if (srcProjectList == null) return;
        if (string.IsNullOrWhiteSpace(txt))
        {
            ProjectList = new ObservableCollection<ProjectItem>(srcProjectList);
            return;
        }
        // An item matches when its Name or intro contains the text, ignoring case; "voice" matches
        // "AI Voice Clone", for example.
        var filteredList = srcProjectList.Where(item =>
            (item.Name != null && item.Name.IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0) ||
            (item.intro != null && item.intro.IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0))?.ToList();
        // A new collection each time, so grouping runs again; flags on the items such as IsChecked
        // stay as they were.
        ProjectList = new ObservableCollection<ProjectItem>(filteredList);
    }

    private async void AutoSuggestBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // The text is captured from this event before debouncing, so the delayed filter uses this
        // value.
        var searchText = args.Text;
        await _debounceHelper.Debounce(() => { filterByTxt(searchText); });
    }

    private async void toPageMy(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            // Each card's Tag carries its ProjectItem. The review tab passes the item through
            // uiSendData["projectItem"] and opens the edit window, and every other tab opens the
            // project dialog.
            var projectItem = (ProjectItem)element.Tag;
            Application.Current.Dispatcher.Invoke(async () =>
            {
                if (TabName == "ShenHe")
                {
                    try
                    {
                        MyUtils.instance().uiSendData["projectItem"] = projectItem;
                    }
                    catch (Exception)
                    {
                    }

                    MyUtils.instance().windowsProviderService.Show<ProjectEditWindow>();
                }
                else openByProjectItem(projectItem);
            });
        }
    }

    private async void openByProjectItem(ProjectItem projectItem)
    {
        // A null item opens nothing, such as a shared id that matched no project. Otherwise a
        // ProjectUi dialog is shown in the content presenter and awaited.
        if (projectItem != null)
        {

            //展示UI页面
            await new ProjectUi(MyUtils.instance().contentDialogService.GetContentPresenter(), projectItem).ShowAsync();
        }
    }

    private void ResetSearchButton_Click(object sender, RoutedEventArgs e)
    {
        // Clears the box and filters at once instead of waiting for the debounce.
        AutoSuggestBox.Text = "";
        filterByTxt("");
    }

    private void ClickTab_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // 在这里处理点击事件
        if (sender is FrameworkElement element)
        {
            // The clicked element's DataContext is a hot-search or category string; it goes into
            // the box and filters immediately.
            var text = element.DataContext as string;
            if (text != null && !string.IsNullOrEmpty(text))
            {
                AutoSuggestBox.Text = text;
                filterByTxt(text);
            }
        }
    }


    private void MultiSelectToggle_Checked(object sender, RoutedEventArgs e)
    {
        // Checkboxes first receive their stored checks, then SelectedProjects is rebuilt from
        // _projectSelectionState for the cards now in ProjectList.
        SetMultiSelectVisibility(Visibility.Visible);
        //还原之前勾选
        RestoreSelectionState();
    }

    private void MultiSelectToggle_Unchecked(object sender, RoutedEventArgs e)
    {
        // Hides checkboxes and the batch button but keeps SelectedProjects and the stored map, so
        // a later stop still finds the projects.
        SetMultiSelectVisibility(Visibility.Collapsed);
    }

    private void SaveSelectionState()
    {
        // The map is cleared and rebuilt from SelectedProjects on every change, then written as
        // JSON under CACHE_KEY_SELECTED_PROJECTS. An empty selection writes an empty map, which
        // the loaders treat as nothing to restore. Write failures are ignored.
        try
        {
            // 优化：只保存必要的信息
            if (SelectedProjects.Count > 0)
            {
                _projectSelectionState.Clear();
                foreach (var project in SelectedProjects)
                {
                    _projectSelectionState[project._id] = true;
                }
                // 将选中状态持久化
                CacheManager.instance().SaveToCache(CACHE_KEY_SELECTED_PROJECTS,
                    JsonConvert.SerializeObject(_projectSelectionState));
            }
            else
            {
                _projectSelectionState.Clear();
                CacheManager.instance().SaveToCache(CACHE_KEY_SELECTED_PROJECTS,
                    JsonConvert.SerializeObject(new Dictionary<string, bool>()));
            }
        }
        catch (Exception e)
        {
        }
    }

    private void RestoreSelectionState()
    {
        // Projects outside the current ProjectList, such as ones hidden by a search, are not added
        // even when the map marks them.
        if (ProjectList == null) return;

        // 清除现有选中项
        SelectedProjects.Clear();

        // 恢复之前保存的选中状态
        foreach (var project in ProjectList)
        {
            if (_projectSelectionState.ContainsKey(project._id) && _projectSelectionState[project._id])
            {
                SelectedProjects.Add(project);
            }
        }
    }

    /// <summary>
    /// Sets the multi-select flag on each card in ProjectList. When turning the mode on, each card
    /// takes IsChecked from the map, and its checkbox is enabled only if no batch is running.
    /// Grouping then runs again so the grouped view is rebuilt.
    /// </summary>
    private void SetMultiSelectVisibility(Visibility visibility)
    {
        // 显示/隐藏批量操作按钮
        BatchActionButton.Visibility = visibility;

        // 遍历所有项目卡片，设置IsMultiSelectMode属性
        if (ProjectList != null)
        {
            foreach (var project in ProjectList)
            {
                project.IsMultiSelectMode = visibility == Visibility.Visible;
                if(visibility == Visibility.Visible){
                    project.IsChecked = _projectSelectionState.ContainsKey(project._id) && _projectSelectionState[project._id];
                    //如果已经启动，就不允许勾选
                    project.IsCheckEnabled = !IsBatchRunning;
                }
            }

            GroupProjects();
        }
    }

    private void ProjectCheckBox_Checked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox)
        {
            // The CheckBox Tag carries the ProjectItem. The Contains check keeps a project from
            // being added twice, and each accepted change is persisted at once.
            var project = checkBox.Tag as ProjectItem;
            if (project != null && !SelectedProjects.Contains(project))
            {
                SelectedProjects.Add(project);
                SaveSelectionState();
            }
        }
    }

    private void ProjectCheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox)
        {
            var project = checkBox.Tag as ProjectItem;
            // Removing a project that is not in the collection does nothing, but the state is
            // still saved.
            if (project != null)
            {
                SelectedProjects.Remove(project);
                SaveSelectionState();
            }
        }
    }

    /// <summary>
    /// Returns the GPU index as text for the boot call: "-1" when there is no list or the only
    /// entry is "CPU", "0" for a single GPU, the chosen index when there are several, and null when
    /// the dialog ends without OK.
    /// </summary>
    private async Task<String> PromptSelectGpuAsync()
    {
        string[] gpuDescriptions = null;

        // The TaskCompletionSource turns the callback-based GPU query into an awaitable list.
        var tcs = new TaskCompletionSource<string[]>();
        await NvidiaSmiHelper.instance().GetGPUSAsync((gpuList) =>
        {
            tcs.SetResult(gpuList);
        });
        gpuDescriptions = await tcs.Task;

        if (gpuDescriptions == null || gpuDescriptions.Length == 0)
        {
            return "-1";
        }

        if (gpuDescriptions.Length == 1)
        {
            if (gpuDescriptions[0] == "CPU")
            {
                return "-1";
            }
            return "0";
        }


        // 显示模态对话框供用户选择显卡
        var window = new Window
        {
            Title = "选择显卡",
            Width = 300,
            Height = 150,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ResizeMode = ResizeMode.NoResize
        };

        StackPanel panel = new StackPanel
        {
            Margin = new Thickness(10)
        };

        // 创建 ComboBox 显示显卡列表
        var comboBox = new System.Windows.Controls.ComboBox()
        {
            Margin = new Thickness(0, 10, 0, 10)
        };
        for (int i = 0; i < gpuDescriptions.Length; i++)
        {
            // Entries read "GPU i: description", so the combo index equals the GPU's position in
            // the list, for example 1 for the second entry.
            comboBox.Items.Add($"GPU {i}: {gpuDescriptions[i]}");
        }
        comboBox.SelectedIndex = 0;

        // 添加确认按钮
        StackPanel buttonPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right
        };
        var okButton = new System.Windows.Controls.Button { Content = "确定", Margin = new Thickness(0, 0, 10, 0), Width = 75 };
        var cancelButton = new System.Windows.Controls.Button { Content = "取消", Width = 75 };

        okButton.Click += (s, e) =>
        {
            // Setting DialogResult closes the modal window, and its value becomes the result of
            // ShowDialog.
            window.DialogResult = true;
        };

        cancelButton.Click += (s, e) =>
        {
            window.DialogResult = false;
        };

        buttonPanel.Children.Add(okButton);
        buttonPanel.Children.Add(cancelButton);
        panel.Children.Add(comboBox);
        panel.Children.Add(buttonPanel);

        window.Content = panel;
        // 使用 InvokeAsync 保证在主线程中打开对话框
        bool? dialogResult = await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            return window.ShowDialog();
        });

        // Only OK returns an index; cancelling or closing the window gives false.
        if (dialogResult == true)
        {
            // 返回用户选择的显卡序号
            return comboBox.SelectedIndex.ToString();
        }
        else
        {
            // 如果用户取消选择，则返回空，防止启动项目
            return null;
        }
    }


    private async Task StartSelectedProjects()
    {

        // At least one selection is required, and the user is fetched once and shared by every
        // boot call.
        if (SelectedProjects.Count == 0)

        {
            MessageBox.Show("请先选择要启动的项目", "提示");
            return;
        }


        User curUser = await HttpUtils.instance().GetUser();

        // 显示显卡选择对话框
        string selectedGpu = await PromptSelectGpuAsync();

        // 如果用户取消了操作（返回null），则退出方法
        if (string.IsNullOrEmpty(selectedGpu))
        {
            return;
        }


        // Projects boot one after another. A failure shows a message and the loop moves on. A CPU
        // value of "-1" passes the empty check above, so CPU runs still start.
        foreach (var project in SelectedProjects)
        {
            try
            {
                await MyUtils.instance().BootProjectAsync(project, curUser, null, selectedGpu, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"启动项目 {project.Name} 时发生错误: {ex.Message}", "错误");
            }
        }

        // 更新批量运行状态
        IsBatchRunning = true;
        // The running state is set even if some boots failed. Unchecking the toggle leaves
        // multi-select mode but keeps SelectedProjects for the stop action.
        MultiSelectToggle.IsChecked = false;
    }

    private async Task StopSelectedProjects()
    {
        // Makes the same boot call for each selected project with a null GPU argument; the state
        // returns to idle once every call has finished, whatever the outcome.
        User curUser = await HttpUtils.instance().GetUser();

        foreach (var project in SelectedProjects)
        {
            try
            {
                await MyUtils.instance().BootProjectAsync(project, curUser, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"停止项目 {project.Name} 时发生错误: {ex.Message}", "错误");
            }
        }

        // 更新批量运行状态
        IsBatchRunning = false;
        MultiSelectToggle.IsChecked = false;
    }

    private async void BatchActionButton_Click(object sender, RoutedEventArgs e)
    {
        // The one button switches between the two actions based on IsBatchRunning.
        if (IsBatchRunning)
        {
            await StopSelectedProjects();
        }
        else
        {
            await StartSelectedProjects();
        }
    }

    private void OpenSharedProject(List<ProjectItem> _projectList)
    {
        // The pending share id is cleared before the dialog opens, so it opens at most once even
        // though each catalog tab load calls this method.
        if (!string.IsNullOrEmpty(MyUtils.instance().shareProjectId))
        {
            var item = _projectList.FirstOrDefault(item => item._id == MyUtils.instance().shareProjectId);
            MyUtils.instance().shareProjectId = null;
            openByProjectItem(item);
        }
    }

    // 辅助类
    private class GroupedProjects : IGrouping<string, ProjectItem>
    {
        /// <summary>
        /// Pairs a key with its sorted items so a group can sit in an ObservableCollection of
        /// IGrouping; enumeration walks Items in their stored ZIndex order.
        /// </summary>
        public string Key { get; set; }
        public ObservableCollection<ProjectItem> Items { get; set; }

        public IEnumerator<ProjectItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
