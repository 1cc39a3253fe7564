/*
 * Shows one ProjectItem in a dialog and drives everything the user can do with it: a poster video,
 * a primary download button whose label depends on payment rules, download progress, per-button
 * share toggles, and an editor for model server settings. The constructor assigns CurProjectItem
 * and then calls initUI, which loads the user, restores any download already running for this
 * project and fills the GPU list. The primary button leads to StartDown. That method sends
 * IsComfyui projects to four part downloaders, which share the CurCount and TotalCount counters,
 * and sends other projects through a route picker to DownLoadingProject. Download state lives in
 * MyUtils.downloadingProject and NetUtils.downloadingDic, keyed by project _id, so a dialog opened
 * later for the same project can rebind to the progress.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Converter;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Views;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Demo.Mvvm.Views.Windows;
using Button = Wpf.Ui.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using HyperlinkButton = Wpf.Ui.Controls.HyperlinkButton;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using StackPanel = System.Windows.Controls.StackPanel;
using TextBlock = System.Windows.Controls.TextBlock;
using ToggleSwitch = Wpf.Ui.Controls.ToggleSwitch;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    public partial class ProjectUi : ContentDialog, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the property setters below; since DataContext is this dialog, XAML bindings to
        /// those properties refresh through this event.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; callers pass nameof(...) so the name matches
        /// the bound property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Backing field of the displayed project. Most methods read it without a null check, so
        /// they assume initUI did not close the dialog for a null item.
        /// </summary>
        private ProjectItem? _curProjectItem;
        /// <summary>
        /// Raises a notification only when a different instance is assigned, as Out does with the
        /// uploaded copy; changing members of the current item is not announced through this
        /// setter.
        /// </summary>
        public ProjectItem? CurProjectItem
        {
            get => _curProjectItem;
            set { if (_curProjectItem != value) { _curProjectItem = value; OnPropertyChanged(nameof(CurProjectItem)); } }
        }

        /// <summary>
        /// Null means no logged-in user. initUI fills it from GetUser; ShareProjectAsync and
        /// ShareAILink overwrite it with the result of OpenLoginUi. RefreshPayBtn compares its _id
        /// with the project owner.
        /// </summary>
        private User? _curUser;
        public User? CurUser
        {
            get => _curUser;
            set { if (_curUser != value) { _curUser = value; OnPropertyChanged(nameof(CurUser)); } }
        }

        /// <summary>
        /// Rows for comfyui part downloads, shown in DownList1. initUI creates it by writing the
        /// backing field, so no PropertyChanged is raised; the downloaders bind it by setting
        /// DownList1.ItemsSource themselves.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<DownInfo>? _downInfoList;
        public System.Collections.ObjectModel.ObservableCollection<DownInfo>? DownInfoList
        {
            get => _downInfoList;
            set { if (_downInfoList != value) { _downInfoList = value; OnPropertyChanged(nameof(DownInfoList)); } }
        }


        /// <summary>
        /// Tracks whether the inline poster video is playing. The setter only swaps PlayIcon and
        /// PauseIcon and raises no PropertyChanged. Starting or pausing mediaElement is left to the
        /// callers.
        /// </summary>
        private bool _videoPlaying = false;
        public bool VideoPlaying
        {
            get => _videoPlaying;
            set
            {
                if (_videoPlaying != value)
                {
                    _videoPlaying = value;
                    // true shows the pause icon (the next click pauses); false shows the play
                    // icon.
                    if (_videoPlaying)
                    {
                        PlayIcon.Visibility = Visibility.Collapsed;
                        PauseIcon.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        PlayIcon.Visibility = Visibility.Visible;
                        PauseIcon.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Model catalogue from GetModels. The downloaders look up each requested path in it with
        /// an exact path match, so it must be loaded before any of them runs; StartDown fetches it
        /// again if initUI has not finished.
        /// </summary>
        private List<Model>? modelList;

        /// <summary>
        /// Loop flag for LoopStatusAsync. Only code in this class can set it, and that method sets
        /// it to true on entry and to false once a user is found.
        /// </summary>
        public bool shouldContinue { get; private set; } = false; // 控制轮询是否继续

        /// <summary>
        /// Server settings for digital_human projects, bound to ModelServerList. The add, remove
        /// and save commands work only on the first entry.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ModelServer>? _modelServers;
        public System.Collections.ObjectModel.ObservableCollection<ModelServer>? ModelServers
        {
            get => _modelServers;
            set { if (_modelServers != value) { _modelServers = value; OnPropertyChanged(nameof(ModelServers)); } }
        }

        private bool _hasActiveProcesses = false;
        public bool HasActiveProcesses
        {
            get => _hasActiveProcesses;
            set { if (_hasActiveProcesses != value) { _hasActiveProcesses = value; OnPropertyChanged(nameof(HasActiveProcesses)); } }
        }

        /// <summary>
        /// Completion counters for a comfyui download. TotalCount is the number of recognised
        /// parts; each part downloader adds one to CurCount when its whole part is done, and the
        /// call that brings CurCount up to TotalCount reports completion. Example: custom_nodes,
        /// models and workflow give TotalCount 3, and the third finish (CurCount 3) shows the done
        /// message.
        /// </summary>
        private int CurCount;
        private int TotalCount;
        /// <summary>
        /// Model paths still waiting in downModels, popped by its two download chains at once. Each
        /// call to downModels replaces it.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentStack<string> downStack;

        // 更新标签页显示
        private void UpdateConsoleTabs()
        {
            // Rebuilds the console tabs from the project's buttons. Any exception is swallowed, so
            // a null Buttons list or a missing template part leaves the tabs as they were.
            try
            {
                // A new list of anonymous Header/Content pairs on every call, so the whole tab set
                // is replaced rather than updated. A null CurProjectItem gives null, which empties
                // the tabs.
                var allTabs = CurProjectItem?.Buttons.Select(b => new
                {
                    Header = b.Name,
                    Content = b.ConsoleOutput
                }).ToList();

                // 立即更新UI
                if (ConsoleTabControl != null)
                {
                    // Assigning ItemsSource from the caller's thread; callers are expected to be
                    // on the UI thread.
                    ConsoleTabControl.ItemsSource = allTabs;

                    // 强制滚动到底部
                    if (ConsoleTabControl.Items.Count > 0 && ConsoleTabControl.SelectedItem != null)
                    {
                        // FindName looks up PART_ScrollViewer in the TabControl's own template. If
                        // the template has no such part, the as-cast yields null and ?. skips the
                        // scroll.
                        var scrollViewer = ConsoleTabControl.Template.FindName("PART_ScrollViewer", ConsoleTabControl) as ScrollViewer;
                        scrollViewer?.ScrollToBottom();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// The argument is not read. The whole tab set is rebuilt so the console of a newly started
        /// process appears.
        /// </summary>
        private void OnProcessStarted(ButtonInfo buttonInfo)
        {
            // 立即唤醒UI
            UpdateConsoleTabs();
        }

        /// <summary>
        /// Appends a "process ended" line of type output to that button's console, then rebuilds
        /// the tabs so the line shows up.
        /// </summary>
        private void OnProcessEnded(ButtonInfo buttonInfo)
        {
            buttonInfo.AddConsoleMessage(new ConsoleMessage
            {
                Message = "进程已结束",
                Type = "output",
                Timestamp = DateTime.Now
            });
            // 立即唤醒UI
            UpdateConsoleTabs();
        }

        /// <summary>
        /// Order matters: InitializeComponent creates the named elements; DataContext = this lets
        /// XAML bind to the properties and generated commands here; CurProjectItem must be set
        /// before initUI reads it.
        /// </summary>
        public ProjectUi(ContentPresenter contentPresenter, ProjectItem _projectItem) : base(contentPresenter)
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.CurProjectItem = _projectItem;
            // initUI is async void, so the constructor continues once initUI reaches its first
            // await (GetUser). UpdateConsoleTabs therefore runs before the rest of initUI.
            this.initUI();
            UpdateConsoleTabs();
        }

        /// <summary>
        /// Handler for every EventMgr event. The payload is ignored, and each event recomputes the
        /// primary button text, for example after a payment or login elsewhere.
        /// </summary>
        private async void OnEventFun(object para)
        {
            RefreshPayBtn();
        }

        private async void initUI()
        {
            // The subscription is removed when the dialog is closed with the Close button or when
            // the author page is opened.
            EventMgr.instance().onEvent += OnEventFun;
            // Awaited before RefreshPayBtn so the owner and author checks see the current user;
            // null here means not logged in.
            CurUser = await HttpUtils.instance().GetUser();
            // Without a project there is nothing to show, so the dialog hides itself at once.
            if (CurProjectItem == null)
            {
                Hide(ContentDialogResult.None);
                return;
            }

            Title = CurProjectItem.Name ?? "";

            // Installed state first, then button text, then the server list (RefreshModelServers
            // returns at once unless digital_human).
            refreshDownloaded();
            RefreshPayBtn();
            RefreshModelServers();

            // Waits 300 ms, then resolves PosterVideo through CachedImageConverter asking for a
            // Uri. A result that is not a Uri leaves Source null. PosterImage stays visible until
            // MediaOpened fires.
            if (CurProjectItem.PosterVideo != null)
            {
                await Task.Delay(300);
                CachedImageConverter converter = new CachedImageConverter();
                this.mediaElement.Source = converter.Convert(CurProjectItem.PosterVideo, typeof(Uri), null, System.Globalization.CultureInfo.InvariantCulture) as Uri ?? null;
                this.mediaElement.Play();
            }

            // A non-comfyui download started earlier for this project, even from another instance
            // of this dialog, is kept in downloadingProject. Rebinding its UrlInfoExtras restores
            // the progress rows.
            SelectDownUrl? selectDownUrl = MyUtils.instance().downloadingProject.FirstOrDefault(item => item.projectItem._id.Equals(CurProjectItem._id));
            if (selectDownUrl != null)
            {
                DownList.ItemsSource = selectDownUrl.urlInfo.UrlInfoExtras;
                DownSP2.Visibility = Visibility.Visible;
            }
            // The same for comfyui downloads, which the part downloaders register in
            // downloadingDic under the project _id.
            if (NetUtils.instance().downloadingDic.ContainsKey(CurProjectItem._id))
            {
                DownList1.ItemsSource = (System.Collections.IEnumerable)NetUtils.instance().downloadingDic[CurProjectItem._id];
                DownSP1.Visibility = Visibility.Visible;
            }

            //获取显卡信息，显存，型号
            NvidiaSmiHelper.instance().GetGPUSAsync(_gpus =>
            {
                // The GPU callback may arrive off the UI thread, so the ComboBox is filled through
                // the dispatcher. The first GPU is preselected, and its index is what OpenPageMy
                // passes on. Exceptions here are swallowed.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        GPUS_ComboBox.ItemsSource = new List<string>(_gpus);
                        GPUS_ComboBox.SelectedIndex = 0;
                    }
                    catch (Exception ex) { }
                });
            });
            // Written to the field directly, so no PropertyChanged is raised for this list.
            _downInfoList = new System.Collections.ObjectModel.ObservableCollection<DownInfo>();

            // Engines are matched by their python value. If one already runs for this project's
            // Python, its port is prefilled so OpenPageMy boots against it.
            Engine? existingEngine = MyUtils.instance().Engines.FirstOrDefault(e => e.python == CurProjectItem.Python);
            if (existingEngine != null)
            {
                BootPort.Text = existingEngine.port.ToString();
            }
            // Loaded last. A download clicked before this returns finds modelList null, and
            // StartDown fetches it itself.
            modelList = await HttpUtils.instance()!.GetModels();
            
        }

        private void mediaElement_MediaOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            // The first frame is ready, so the static poster is hidden, and setting the flag
            // switches to the pause icon.
            this.PosterImage.Visibility = Visibility.Collapsed;
            this.VideoPlaying = true;
        }

        private void mediaElement_MediaEnded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Rewinds to the start when playback ends. VideoPlaying stays true, so the icons still
            // show the playing state.
            this.mediaElement.Position = TimeSpan.Zero;
        }

        /// <summary>
        /// Nothing is done here, so on failure the poster image stays visible and the icons stay on
        /// play.
        /// </summary>
        private void mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        private void PlayButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Toggles both the flag (icons) and the player, keeping the two in step.
            if (this.VideoPlaying)
            {
                this.VideoPlaying = false;
                this.mediaElement.Pause();
            }
            else
            {
                this.VideoPlaying = true;
                this.mediaElement.Play();
            }
        }

        private void FullButton_Click(object sender, RoutedEventArgs e)
        {
            // Pauses the inline video before opening PreviewWindow with the same PosterVideo, so
            // the two do not play at once.
            if (this.VideoPlaying)
            {
                this.VideoPlaying = false;
                this.mediaElement.Pause();
            }
            MyUtils.instance().windowsProviderService.Show<PreviewWindow>(this.CurProjectItem.PosterVideo);
        }
        //刷新支付信息
        private async void RefreshPayBtn()
        {
            // The primary button text is chosen step by step: AppType 1 only clears the secondary
            // text and keeps the primary text; no UrlList clears the primary text; the owner sees
            // a free download; otherwise UnlockLevel and member_level pick the label. Only the
            // label and colour change here, and StartDown repeats the author check when clicked.
            if (GlobalData.AppType == 1)
            {
                this.SecondaryButtonText = "";
                return;
            }
            //无预览链接
            if (CurProjectItem.UrlList == null || CurProjectItem.UrlList.Count <= 0)
            {
                // An empty text leaves nothing to click, since a project without a UrlList has
                // nothing to download.
                this.PrimaryButtonText = "";
                return;
            }

            // The project owner always gets a free download in the Info style, without calling
            // CheckAuthor.
            if ((CurUser != null && CurUser._id == CurProjectItem.user._id) || GlobalData.AppType == 1)
            {
                this.PrimaryButtonText = "免费下载";
                this.PrimaryButtonAppearance = ControlAppearance.Info;
                return;
            }

            // When CheckAuthor returns true the button reads "free download" in the Success style;
            // otherwise the text names what must be paid or joined.
            bool isAuthor = await MyUtils.instance().CheckAuthor(CurProjectItem);
            switch (CurProjectItem.UnlockLevel)
            {
                // UnlockLevel 1 is paid. Example: Price 30 gives "解锁并下载（30钻石）" in the Caution
                // style.
                case 1:
                    //付费
                    if (isAuthor)
                    {
                        this.PrimaryButtonText = "免费下载";
                        this.PrimaryButtonAppearance = ControlAppearance.Success;
                    }
                    else
                    {
                        this.PrimaryButtonText = "解锁并下载（" + CurProjectItem.Price + "钻石）";
                        this.PrimaryButtonAppearance = ControlAppearance.Caution;
                    }
                    break;
                // UnlockLevel 2 asks a non-author to join the author's membership, in the Danger
                // style.
                case 2:
                    if (isAuthor)
                    {
                        this.PrimaryButtonText = "免费下载";
                        this.PrimaryButtonAppearance = ControlAppearance.Success;
                    }
                    else
                    {
                        this.PrimaryButtonText = "免费下载（开通他的会员）";
                        this.PrimaryButtonAppearance = ControlAppearance.Danger;
                    }
                    break;
                // UnlockLevel 3 needs a site membership tier: member_level 1 to 4 map to silver,
                // gold, platinum and diamond labels, and any other value falls back to a free
                // download.
                case 3:
                    switch (CurProjectItem.member_level)
                    {
                        case 1:
                            if (isAuthor)
                            {
                                this.PrimaryButtonText = "免费下载";
                                this.PrimaryButtonAppearance = ControlAppearance.Success;
                            }
                            else
                            {
                                this.PrimaryButtonText = "开通并下载（白银会员）";
                                this.PrimaryButtonAppearance = ControlAppearance.Danger;
                            }
                            break;
                        case 2:
                            if (isAuthor)
                            {
                                this.PrimaryButtonText = "免费下载";
                                this.PrimaryButtonAppearance = ControlAppearance.Success;
                            }
                            else
                            {
                                this.PrimaryButtonText = "开通并下载（黄金会员）";
                                this.PrimaryButtonAppearance = ControlAppearance.Danger;
                            }
                            break;
                        case 3:
                            if (isAuthor)
                            {
                                this.PrimaryButtonText = "免费下载";
                                this.PrimaryButtonAppearance = ControlAppearance.Success;
                            }
                            else
                            {
                                this.PrimaryButtonText = "开通并下载（铂金会员）";
                                this.PrimaryButtonAppearance = ControlAppearance.Danger;
                            }
                            break;
                        case 4:
                            if (isAuthor)
                            {
                                this.PrimaryButtonText = "免费下载";
                                this.PrimaryButtonAppearance = ControlAppearance.Success;
                            }
                            else
                            {
                                this.PrimaryButtonText = "开通并下载（钻石会员）";
                                this.PrimaryButtonAppearance = ControlAppearance.Danger;
                            }
                            break;
                        default:
                            this.PrimaryButtonText = "免费下载";
                            this.PrimaryButtonAppearance = ControlAppearance.Info;
                            break;
                    }
                    break;
                // Any other UnlockLevel, 0 included, is a free download in the Info style.
                default:
                    this.PrimaryButtonText = "免费下载";
                    this.PrimaryButtonAppearance = ControlAppearance.Info;
                    break;
            }
        }

        public async Task LoopStatusAsync() //检查是否登录成功
        {
            // Polls GetUser once per second until it returns a user, then hides the dialog.
            // Nothing else in this class clears the flag, so the loop runs until a login succeeds.
            shouldContinue = true;
            while (shouldContinue)
            {
                User? user = await HttpUtils.instance().GetUser();
                if (user != null)
                {
                    shouldContinue = false;
                    Hide(ContentDialogResult.None);
                }
                else
                {
                    await Task.Delay(1000);
                }
            }
        }

        private UrlInfo ShowCustomDialog(List<UrlInfo> UrlList)
        {
            // Stays null unless a route button is clicked, so closing the window returns null,
            // which StartDown treats as "no download".
            UrlInfo userSelection = null;
            // The height grows 60 px per route on top of a 200 px base; three routes give 380 px.
            // The window is owned by the main window and centred on it.
            Window dialog = new Window
            {
                Width = 300,
                Height = 200 + (UrlList.Count * 60),
                Title = "请选择下载线路",
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dialog.Owner = Application.Current.MainWindow;

            StackPanel panel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            dialog.Content = panel;

            // 按钮样式共用
            Style buttonStyle = CreateButtonStyle();

            // 创建选项按钮
            for (int i = 0; i < UrlList.Count; i++)
            {
                // Copied into a local on each pass so every click handler captures its own route,
                // not the loop variable.
                UrlInfo? option = UrlList[i];
                Button buttonOption = CreateStyledButton(UrlList[i].Name, buttonStyle, (sender, e) =>
                {
                    userSelection = option;
                    dialog.Close();
                });
                panel.Children.Add(buttonOption);
            }
            // ShowDialog blocks until a button closes the window or the user closes it, so
            // userSelection is final by the time it is returned.
            dialog.ShowDialog();
            return userSelection;
        }
        private Style CreateButtonStyle()
        {
            // One Style shared by all route buttons: 200 × 50 px, 16 pt white text on SteelBlue
            // with no border.
            Style buttonStyle = new Style(typeof(System.Windows.Controls.Button));
            buttonStyle.Setters.Add(new Setter(Control.FontSizeProperty, 16.0));
            buttonStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, 50.0));
            buttonStyle.Setters.Add(new Setter(FrameworkElement.WidthProperty, 200.0));
            buttonStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(15)));
            buttonStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.SteelBlue)));
            buttonStyle.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.White));
            buttonStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Transparent));
            buttonStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));

            // 圆角和背景色通过自定义模板设置
            buttonStyle.Setters.Add(new Setter(Control.TemplateProperty, CreateButtonTemplate(new CornerRadius(10))));

            return buttonStyle;
        }
        private ControlTemplate CreateButtonTemplate(CornerRadius cornerRadius)
        {
            // Builds the visual tree in code: a Border template-bound to Background, BorderBrush
            // and BorderThickness, holding a centred ContentPresenter. It has no triggers, so the
            // button looks the same when hovered or pressed.
            ControlTemplate template = new ControlTemplate(typeof(System.Windows.Controls.Button));

            FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.SetValue(Border.CornerRadiusProperty, cornerRadius);
            borderFactory.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            borderFactory.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            borderFactory.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));

            FrameworkElementFactory contentPresenterFactory = new FrameworkElementFactory(typeof(ContentPresenter));
            contentPresenterFactory.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
            contentPresenterFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            contentPresenterFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            borderFactory.AppendChild(contentPresenterFactory);
            template.VisualTree = borderFactory;

            return template;
        }
        //建立样式
        private Button CreateStyledButton(string content, Style style, RoutedEventHandler clickEvent)
        {
            // Makes a Wpf.Ui Button with the shared style and hooks the handler passed in;
            // ShowCustomDialog uses one per route.
            Button button = new Button
            {
                Content = content,
                Style = style,
            };
            button.Click += clickEvent;
            return button;
        }

        private async Task StartDown(ProjectItem projectItem)
        {
            // Repeats the author and payment check with the second argument true; when it returns
            // false the download stops here.
            if (!await MyUtils.instance().CheckAuthor(projectItem, true))
            {
                return;
            }
            // The first number in the Gpu text is the VRAM needed, in GB; "8GB" gives 8, and no
            // number gives 0, which always passes. Values above int.MaxValue are capped. A null
            // Gpu makes Regex.Match throw, and OnButtonClick shows the message.
            double requiredVram = 0;
            Match match = Regex.Match(projectItem.Gpu, @"-?\d+(\.\d+)?");
            if (match.Success)
            {
                requiredVram = double.Parse(match.Value) > int.MaxValue ? int.MaxValue : double.Parse(match.Value);
            }
            // The user is warned when the local memory_total_num is below the requirement but may
            // still go ahead with OK.
            if (MyUtils.instance().MyGpuInfo.memory_total_num < requiredVram)
            {
                var result = MessageBox.Show($"您的GPU显存为：{MyUtils.instance().MyGpuInfo.memory_total_num}G，而运行此项目需要：{requiredVram}G。", "显存不足，是否仍要下载？", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    return; // 用户取消下载
                }
            }

            //检查安装环境
            if (!EnvRequire.instance().PassEnvs(MyUtils.instance().contentDialogService, CurProjectItem.Envs, false))
            {
                MessageBoxResult iSSkip = MessageBox.Show("是否跳过环境安装？", "环境异常", MessageBoxButton.OKCancel);
                if (iSSkip == MessageBoxResult.Cancel)
                {
                    EnvRequire.instance().PassEnvs(MyUtils.instance().contentDialogService, CurProjectItem.Envs, true);
                    return;
                }
            }
            // comfyui projects are assembled from named parts rather than one archive.
            if (projectItem.IsComfyui)
            {
                // One comfyui download per project at a time; the part downloaders register the
                // project in downloadingDic.
                if (NetUtils.instance().downloadingDic.ContainsKey(CurProjectItem._id))
                {
                    MessageBox.Show("下载中，请耐心等待");
                    return;
                }
                if (modelList == null)
                {
                    modelList = await HttpUtils.instance().GetModels();
                }
                if (modelList == null)
                {
                    MessageBox.Show("请检查网络后重试", "模型获取失败");
                    return;
                }
                //DataPage
                if (MyUtils.instance().DataViewModelInstance == null)
                {
                    MyUtils.instance().navigationService.Navigate(typeof(DataPage));
                    return;
                }
                // The "(downloading...)" suffix is removed when the last part finishes.
                Title = CurProjectItem.Name + "（下载中...）";
                //下载模型
                CurCount = 0;
                // 先数齐各部分，先完成的部分不会提前报完成
                TotalCount = projectItem.UrlList.Count(urlInfo => urlInfo.Name is "custom_nodes" or "models" or "workflow" or "hf");
                // Each recognised part starts its own downloader; entries with other names are
                // skipped and, like the count above, are not included.
                foreach (var urlInfo in projectItem.UrlList)
                {
                    if (urlInfo.Name.Equals("custom_nodes"))
                    {
                        downNodes(urlInfo.Url);
                    }
                    else if (urlInfo.Name.Equals("models"))
                    {
                        downModels(urlInfo.Url);
                    }
                    else if (urlInfo.Name.Equals("workflow"))
                    {
                        downWorkflow(urlInfo.Url);
                    }
                    else if (urlInfo.Name.Equals("hf"))
                    {
                        downHF(urlInfo.Url);
                    }
                }

            }
            else
            {
                // 使用自定义的对话框类
                UrlInfo? _urlInfo = null;
                if (projectItem.UrlList != null)
                {
                    // The async lambda runs as async void inside Dispatcher.Invoke. The route
                    // dialog is modal, so this call returns once the user has chosen or closed it.
                    Application.Current.Dispatcher.Invoke(async () =>
                    {
                        _urlInfo = ShowCustomDialog(projectItem.UrlList.ToList());
                        if (_urlInfo != null && !string.IsNullOrEmpty(_urlInfo.Url))
                        {
                            // When another project is already downloading, the user is warned
                            // about memory use and can cancel.
                            if (MyUtils.instance().downloadingProject.Count > 0 && System.Windows.MessageBox.Show("同时下载多个项目，需要消耗大量内存，建议一个个下载", "内存不足警告！", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                            {
                                return;
                            }
                            DownLoadingProject(_urlInfo);
                        }
                    });
                }
                else
                {
                    MessageBox.Show("请联系客服", "找不到下载地址");
                }

            }

        }
        //下载comfyui模型
        private async void downModels(string Url)
        {
            // Model files go under comfyui/ComfyUI/models in the AI path, each into the subfolder
            // given by its catalogue path.
            var modelsDirectory = Path.Combine(MyUtils.instance().getAiPath(), "comfyui", "ComfyUI", "models");

            // Url holds one catalogue path per line, separated by Environment.NewLine.
            string[] lines = Url.Split(Environment.NewLine);
            downStack = new System.Collections.Concurrent.ConcurrentStack<string>(lines);//放入栈，两路下载同时取
            // Two download chains run at once. Each chain pops a path, downloads it, and on any
            // final status calls updateDown again for the next path; chains counts the chains
            // still running.
            int chains = 2;

            // When the stack is empty, the first chain to find it empty only decrements chains and
            // stops; the second brings it to zero and counts the models part once in CurCount.
            // Example with three paths: A takes p3, B takes p2, A finishes and takes p1, B finds
            // it empty (chains 1), A finishes and finds it empty (chains 0), and CurCount goes up.
            void updateDown()
            {
                if (!downStack.TryPop(out string currentPath))
                {
                    // 两路都走完，模型部分才算完成一次
                    if (Interlocked.Decrement(ref chains) > 0)
                    {
                        return;
                    }
                    // curCount is captured before dispatching so the UI callback compares the
                    // value this call produced, not a later one.
                    int curCount = Interlocked.Increment(ref CurCount);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DownText.Visibility = Visibility.Collapsed;
                        if (curCount >= TotalCount)
                        {
                            DownSP1.Visibility = Visibility.Collapsed;
                            Title = CurProjectItem.Name ?? "";
                            if (NetUtils.instance().downloadingDic.ContainsKey(CurProjectItem._id))
                            {
                                NetUtils.instance().downloadingDic.Remove(CurProjectItem._id);
                            }
                            refreshDownloaded();
                            MessageBox.Show("下载完成");
                        }
                    });
                    return;
                }
                // The path must match a catalogue entry exactly; a missing model is reported and
                // the chain moves on at once to the next path.
                Model? modelItem = modelList.Find(item => item.path.Equals(currentPath));
                if (modelItem == null)
                {
                    MessageBox.Show("请联系客服解决", currentPath + "模型丢失");
                    updateDown();
                    return;
                }
                // GetDirectoryName keeps the subfolder of the catalogue path; "checkpoints/a.bin"
                // goes to models/checkpoints. A path such as "../../x/a.bin" resolves outside
                // models and is rejected.
                string modelTargetDirectory = Path.Combine(modelsDirectory, Path.GetDirectoryName(currentPath));
                if (!IsWithinDirectory(modelsDirectory, modelTargetDirectory))
                {
                    MessageBox.Show("请联系客服解决", currentPath + "路径无效");
                    updateDown();
                    return;
                }

                string fileName = MyUtils.instance().GetFileNameFromUrl(modelItem.url);
                DownInfo currentDownInfo = new DownInfo
                {
                    TextInfo = "",
                    Name = fileName,
                    Progress = 0,
                    Speed = "",
                    TotalProgress = "",
                    DownProcess = null
                };
                try
                {
                    // Runs one file download. The callback may pass back a different DownInfo, so
                    // the captured variable is replaced before the status is checked.
                    NetUtils.instance().downFile(modelItem.url, modelTargetDirectory, modelItem.hash, currentDownInfo, (info) =>
                        {
                            currentDownInfo = info;
                            // success, fail and cancel all end this file and let the chain
                            // continue; only cancel empties the stack, so both chains drain and
                            // the part still completes.
                            if (info.Status == "success" || info.Status == "fail" || info.Status == "cancel")
                            {
                                if (info.Status == "cancel")
                                {
                                    downStack.Clear();
                                }
                                updateDown();
                            }
                        });
                }
                catch (Exception ex)
                {
                    updateDown();
                }
                // Runs after the download has been started: shows how many paths are left in the
                // stack and adds the row, using the DownInfo current at that point.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DownText.Text = "模型下载剩余：" + downStack.Count;
                    DownInfoList.Add(currentDownInfo);
                    DownList1.ItemsSource = DownInfoList;
                });
            }
            // 同时开启两路下载
            updateDown();
            updateDown();

            // Shows the remaining count once both chains have taken their first path; two paths
            // leave "0".
            DownText.Text = "模型下载剩余：" + downStack.Count;
            DownText.Visibility = Visibility.Visible;
            DownSP1.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each line names a catalogue entry for a node archive. It is downloaded into the download
        /// path under comfyui and extracted into custom_nodes/&lt;archive name without
        /// extension&gt;.
        /// </summary>
        private void downNodes(string Url)
        {
            // Counts finished lines. Every outcome (missing entry, fail, cancel, throw, extraction
            // done) calls finish once, so the part completes after lines.Length calls. An empty
            // Url still gives one empty line, which counts once.
            int finishCount = 0;
            string[] lines = Url.Split(Environment.NewLine);
            Action finish = () =>
            {
                // Only the call that finishes the last line adds to CurCount. If that makes the
                // total, the title is restored, the project leaves downloadingDic and the
                // installed state is refreshed.
                if (Interlocked.Increment(ref finishCount) == lines.Length)
                {
                    if (Interlocked.Increment(ref CurCount) >= TotalCount)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Title = CurProjectItem.Name ?? "";
                        });
                        if (NetUtils.instance().downloadingDic.ContainsKey(CurProjectItem._id))
                        {
                            NetUtils.instance().downloadingDic.Remove(CurProjectItem._id);
                        }
                        refreshDownloaded();
                        MessageBox.Show("下载完成");
                    }
                }
            };
            foreach (string currentPath in lines)
            {
                Model? modelItem = modelList.Find(item => item.path.Equals(currentPath));
                if (modelItem == null)
                {
                    MessageBox.Show("请联系客服解决", currentPath + "节点丢失");
                    finish();
                    continue;
                }
                DownInfo currentDownInfo = new DownInfo
                {
                    TextInfo = "",
                    Name = currentPath,
                    Progress = 0,
                    Speed = "",
                    TotalProgress = "",
                    DownProcess = null
                };
                DownInfoList.Add(currentDownInfo);

                try
                {
                    string downDirectory = Path.Combine(MyUtils.instance().getDownLoadPath(null), "comfyui");
                    NetUtils.instance().downFile(modelItem.url, downDirectory, modelItem.hash, currentDownInfo, (info) =>
                        {
                            currentDownInfo = info;
                            if (info.Status == "success" || info.Status == "fail" || info.Status == "cancel")
                            {
                                // Only a successful download is extracted; finish waits for the
                                // extraction callback so the part is not counted before the folder
                                // exists.
                                if (info.Status == "success")
                                {
                                    currentDownInfo.TextInfo = "解压中...";
                                    string fileName = MyUtils.instance().GetFileNameFromUrl(modelItem.url);
                                    string zipFileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                                    string ExtractDir = Path.Combine(MyUtils.instance().getAiPath(), "comfyui", "ComfyUI", "custom_nodes");
                                    var zipPath = Path.Combine(downDirectory, fileName);
                                    NetUtils.instance().decompression(zipPath, Path.Combine(ExtractDir, zipFileNameWithoutExt), (zipProgress) =>
                                    {
                                        currentDownInfo.TextInfo = "解压完成";
                                        currentDownInfo.DownProcess = null;
                                        //完成处理
                                        finish();
                                    });
                                }
                                else
                                {
                                    finish();
                                }
                            }
                        });
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "下载失败");
                    finish();
                }
            }
            // Registers the shared row list under the project _id while the project is not yet
            // complete, so initUI can rebind it later. ContainsKey keeps a second part from adding
            // the key twice.
            if (CurCount < TotalCount && !NetUtils.instance().downloadingDic.ContainsKey(CurProjectItem._id))
            {
                NetUtils.instance().downloadingDic.Add(CurProjectItem._id, DownInfoList);
            }
            //绑定数据
            Application.Current.Dispatcher.Invoke(() =>
            {
                DownList1.ItemsSource = DownInfoList;
            });
        }
        //下载工作流json文件
        private void downWorkflow(string Url)
        {
            int finishCount = 0;
            string[] lines = Url.Split(Environment.NewLine);
            // Workflow files go into comfyui/workflow/<WorkPath>. refreshDownloaded treats that
            // folder's existence as "installed".
            string workflowBaseDirectory = Path.Combine(MyUtils.instance().getAiPath(), "comfyui", "workflow");
            string workflowDirectory = Path.Combine(workflowBaseDirectory, CurProjectItem.WorkPath);
            // A WorkPath containing ".." or an absolute path could land outside the workflow
            // folder, so the whole part stops here.
            if (!IsWithinDirectory(workflowBaseDirectory, workflowDirectory))
            {
                MessageBox.Show(CurProjectItem.WorkPath, "路径无效");
                return;
            }
            Action finish = () =>
            {
                //增加已下载数量
                if (Interlocked.Increment(ref finishCount) == lines.Length)
                {
                    if (Interlocked.Increment(ref CurCount) >= TotalCount)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Title = CurProjectItem.Name ?? "";
                        });
                        if (NetUtils.instance().downloadingDic.ContainsKey(CurProjectItem._id))
                        {
                            NetUtils.instance().downloadingDic.Remove(CurProjectItem._id);
                        }
                        refreshDownloaded();
                        MessageBox.Show("下载完成");
                    }
                }
            };
            foreach (string currentPath in lines)
            {

                // The row is added before the catalogue lookup, so a missing workflow still shows
                // a row.
                DownInfo currentDownInfo = new DownInfo
                {
                    TextInfo = "",
                    Name = "工作流",
                    Progress = 0,
                    Speed = "",
                    TotalProgress = "",
                    DownProcess = null
                };
                DownInfoList.Add(currentDownInfo);

                try
                {
                    Model? modelItem = modelList.Find(item => item.path.Equals(currentPath));
                    if (modelItem == null)
                    {
                        MessageBox.Show(currentPath, "工作流未上传");
                        finish();
                        continue;
                    }
                    NetUtils.instance().downFile(modelItem.url, workflowDirectory, modelItem.hash, currentDownInfo, (info) =>
                        {
                            currentDownInfo = info;
                            if (info.Status == "success" || info.Status == "fail" || info.Status == "cancel")
                            {
                                if (info.Status == "success")
                                {
                                    currentDownInfo.TextInfo = "解压中...";
                                    string fileName = MyUtils.instance().GetFileNameFromUrl(modelItem.url);
                                    string zipFileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                                    var zipPath = Path.Combine(workflowDirectory, fileName);
                                    // The archive is extracted into the same folder it was
                                    // downloaded to and then deleted, leaving only its contents.
                                    NetUtils.instance().decompression(zipPath, workflowDirectory, (zipProgress) =>
                                    {
                                        currentDownInfo.TextInfo = "解压完成";
                                        currentDownInfo.DownProcess = null;
                                        // 删除压缩文件
                                        File.Delete(zipPath);
                                        //完成处理
                                        finish();
                                    });
                                }
                                else
                                {
                                    finish();
                                }
                            }
                        });
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "下载异常");
                    finish();
                }
            }
            // Registered in downloadingDic under the same rule as in downNodes.
            if (CurCount < TotalCount && !NetUtils.instance().downloadingDic.ContainsKey(CurProjectItem._id))
            {
                NetUtils.instance().downloadingDic.Add(CurProjectItem._id, DownInfoList);
            }
            //绑定数据
            Application.Current.Dispatcher.Invoke(() =>
            {
                DownList1.ItemsSource = DownInfoList;
            });
        }
        // 下载hf模型
        private void downHF(string Url)
        {
            // Each line is an hf archive; after downloading it is extracted straight into the
            // comfyui folder of the AI path, so the archive's own folders decide where its files
            // land.
            int finishCount = 0;
            string[] lines = Url.Split(Environment.NewLine);
            Action finish = () =>
            {
                // Same counting as the other parts: one finish per line, and the last one adds to
                // CurCount.
                if (Interlocked.Increment(ref finishCount) == lines.Length)
                {
                    if (Interlocked.Increment(ref CurCount) >= TotalCount)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Title = CurProjectItem.Name ?? "";
                        });
                        if (NetUtils.instance().downloadingDic.ContainsKey(CurProjectItem._id))
                        {
                            NetUtils.instance().downloadingDic.Remove(CurProjectItem._id);
                        }
                        refreshDownloaded();
                        MessageBox.Show("下载完成");
                    }
                }
            };
            foreach (string currentPath in lines)
            {
                Model? modelItem = modelList.Find(item => item.path.Equals(currentPath));
                if (modelItem == null)
                {
                    MessageBox.Show("请联系客服解决", currentPath + "模型丢失");
                    finish();
                    continue;
                }
                DownInfo currentDownInfo = new DownInfo
                {
                    TextInfo = "",
                    Name = currentPath,
                    Progress = 0,
                    Speed = "",
                    TotalProgress = "",
                    DownProcess = null
                };
                DownInfoList.Add(currentDownInfo);
                try
                {
                    string downDirectory = Path.Combine(MyUtils.instance().getDownLoadPath(null), "comfyui");
                    NetUtils.instance().downFile(modelItem.url, downDirectory, modelItem.hash, currentDownInfo, (info) =>
                        {
                            currentDownInfo = info;
                            if (info.Status == "success" || info.Status == "fail" || info.Status == "cancel")
                            {
                                if (info.Status == "success")
                                {
                                    currentDownInfo.TextInfo = "解压中...";
                                    string fileName = MyUtils.instance().GetFileNameFromUrl(modelItem.url);
                                    string zipFileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                                    string ExtractDir = Path.Combine(MyUtils.instance().getAiPath(), "comfyui");
                                    var zipPath = Path.Combine(downDirectory, fileName);
                                    NetUtils.instance().decompression(zipPath, ExtractDir, (zipProgress) =>
                                    {
                                        currentDownInfo.TextInfo = "解压完成";
                                        currentDownInfo.DownProcess = null;
                                        //完成处理
                                        finish();
                                    });
                                }
                                else
                                {
                                    finish();
                                }
                            }
                        });
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "下载失败");
                    finish();
                }
            }
            // Registered in downloadingDic under the same rule as in downNodes.
            if (CurCount < TotalCount && !NetUtils.instance().downloadingDic.ContainsKey(CurProjectItem._id))
            {
                NetUtils.instance().downloadingDic.Add(CurProjectItem._id, DownInfoList);
            }
            //绑定数据
            Application.Current.Dispatcher.Invoke(() =>
            {
                DownList1.ItemsSource = DownInfoList;
            });
        }

        /// <summary>
        /// Replaces the dialog's button handling. Hide is called explicitly only for Close, so
        /// Primary and Secondary run their action and this method does not close the dialog.
        /// </summary>
        protected override async void OnButtonClick(ContentDialogButton button)
        {
            if (button == ContentDialogButton.Primary)
            {
                try
                {
                    // Any exception from the download checks, such as a null Gpu string, is shown
                    // as a message box instead of escaping the async void handler.
                    await StartDown(this.CurProjectItem);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "下载异常");
                }
            }
            else if (button == ContentDialogButton.Secondary)
            {
                // Not awaited; ShareProjectAsync handles its own clipboard errors.
                ShareProjectAsync();
            }
            else if (button == ContentDialogButton.Close)
            {
                // Unsubscribes before hiding so later events do not refresh a closed dialog.
                EventMgr.instance().onEvent -= OnEventFun;
                Hide(ContentDialogResult.None);
            }
        }

        private async Task ShareProjectAsync()
        {
            // Asks OpenLoginUi for a user and stores whatever it returns; null means no login, and
            // sharing stops.
            this.CurUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (this.CurUser == null)
            {
                MessageBox.Show("请先登录");
                return;
            }
            try
            {
                // The text is the name, a divider line, the intro and a personal link. Example:
                // ShareHost "h", shortid "ab", _id "42" gives the link "h/i/ab/p_42".
                string shareStr = $"🔔 {CurProjectItem.Name}\r\n---------------------\u200B\r\n{CurProjectItem.intro}\r\n🚀 项目链接：{GlobalData.ShareHost}/i/{this.CurUser.shortid}/p_{CurProjectItem._id}";
                // Clipboard access can throw when another process holds the clipboard; the catch
                // shows a generic error.
                Clipboard.SetDataObject(shareStr);
                MessageBox.Show(shareStr, "专属链接复制成功，快去分享吧");
            }
            catch (Exception ex)
            {
                MessageBox.Show("链接异常，请稍后再试");
            }
        }
        //用户详情
        private void ToAuthor(object sender, MouseButtonEventArgs e)
        {
            OpenAuthorUi();
        }
        private async void OpenAuthorUi()
        {
            // The event subscription is dropped before the author page opens, so this dialog's
            // button no longer refreshes on events afterwards.
            EventMgr.instance().onEvent -= OnEventFun;
            try
            {
                // Passes the author to other pages through the shared uiSendData map; a failure
                // here is ignored and AuthorUi still opens with the user passed directly.
                MyUtils.instance().uiSendData["toUser"] = this.CurProjectItem.user;
            }
            catch (Exception ex) { }
            await new AuthorUi(MyUtils.instance().contentDialogService.GetContentPresenter(), this.CurProjectItem.user).ShowAsync();
        }
        //下架项目
        [RelayCommand]
        private async void Out()
        {
            // Takes the project offline: asks for confirmation, sets Status 0, uploads, and adopts
            // the server's copy only when it comes back with Status 0.
            if (MessageBox.Show("确定要下架此项目吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return;
            }
            CurProjectItem.Status = 0;
            ProjectItem? projectItem2 = await HttpUtils.instance().UploadProject(CurProjectItem);
            if (projectItem2 != null && projectItem2.Status == 0)
            {
                CurProjectItem = projectItem2;
                MessageBox.Show("下架成功");
            }
        }
        //编辑项目
        [RelayCommand]
        private void OpenEditWindow()
        {
            try
            {
                // ProjectEditWindow receives the project through uiSendData["projectItem"], so
                // this entry is written before the window opens.
                MyUtils.instance().uiSendData["projectItem"] = this.CurProjectItem;
            }
            catch (Exception ex) { }
            MyUtils.instance().windowsProviderService.Show<ProjectEditWindow>();
        }
        /// <summary>
        /// Boots the project through MyUtils. The GPU is passed as its index in the ComboBox as a
        /// string ("0" for the first, "-1" if none selected), the port as the trimmed BootPort
        /// text, and Name as the button name, which may be null.
        /// </summary>
        [RelayCommand]
        private async void OpenPageMy(string? Name = null)
        {
            var selectedGpu = GPUS_ComboBox.SelectedIndex.ToString();
            var boot = BootPort.Text.Trim();
            await MyUtils.instance().BootProjectAsync(this.CurProjectItem, this.CurUser, Name, selectedGpu, boot);

        }
        private void OpenAIPath(object sender, RoutedEventArgs e)
        {
            // A comfyui project opens its workflow folder without checking that it exists.
            if (CurProjectItem.IsComfyui)
            {
                string comfyPath = Path.Combine(MyUtils.instance().getAiPath(), "comfyui", "workflow", CurProjectItem.WorkPath);
                System.Diagnostics.Process.Start("explorer.exe", comfyPath);
            }
            else
            {
                string filePath = Path.Combine(MyUtils.instance().getAiPath(), CurProjectItem.WorkPath);

                // Other projects open WorkPath under the AI path when it exists; otherwise the
                // LocalPath that refreshDownloaded may have found in the cached pathList.
                if (filePath != null && Directory.Exists(filePath))
                {
                    System.Diagnostics.Process.Start("explorer.exe", filePath);
                }
                else
                {
                    if (CurProjectItem.LocalPath == null)
                    {
                        MessageBox.Show("无法找到项目");
                    }
                    else
                    {
                        System.Diagnostics.Process.Start("explorer.exe", CurProjectItem.LocalPath);
                    }
                }
            }
        }

        private void Envs_Button_Click(object sender, RoutedEventArgs e)
        {
            // Shows the project's environment requirements through the shared content dialog
            // service.
            EnvRequire.instance().ShowEnvs(MyUtils.instance().contentDialogService, CurProjectItem.Envs);
        }

        private async void DownLoadingProject(UrlInfo _urlInfo)
        {
            // Installs a non-comfyui project into <AI path>/<WorkPath>: checks the path, creates
            // the folder or asks before overwriting, starts one download per archive, and reports
            // once all archives have ended.
            string aiBasePath = MyUtils.instance().getAiPath();
            string downDirectory = Path.Combine(aiBasePath, CurProjectItem.WorkPath);
            // A WorkPath that resolves outside the AI path is refused before anything is created.
            if (!IsWithinDirectory(aiBasePath, downDirectory))
            {
                MessageBox.Show(CurProjectItem.WorkPath, "路径无效");
                return;
            }
            try
            {
                if (!Directory.Exists(downDirectory))
                {
                    Directory.CreateDirectory(downDirectory);
                }
                else
                {
                    if (System.Windows.MessageBox.Show("检测到项目文件夹" + CurProjectItem.WorkPath + "已经存在，点击确定将执行覆盖安装。", "覆盖安装警告", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        return; // 用户取消下载
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "创建项目文件夹失败");
                return;
            }

            // A route without extra parts becomes one part built from the route's own name and
            // URL, so the loop below always has at least one item.
            if (_urlInfo.UrlInfoExtras.Count <= 0)
            {
                _urlInfo.UrlInfoExtras.Add(new UrlInfoExtra { Name = _urlInfo.Name, DownUrl = _urlInfo.Url });
            }
            // finishCount and failed are shared by all part callbacks. A result code other than
            // 100 marks the install as failed, but the remaining parts still run.
            int finishCount = 0;
            bool failed = false;
            for (int i = 0; i < _urlInfo.UrlInfoExtras.Count; i++)
            {
                UrlInfoExtra urlInfoExtraItem = _urlInfo.UrlInfoExtras[i];
                //执行下载
                NetUtils.instance().downFileAsync(urlInfoExtraItem, CurProjectItem.WorkPath, code =>
                 {
                     if (code != 100)
                     {
                         failed = true;
                     }
                     urlInfoExtraItem.DownProcess = null;
                     urlInfoExtraItem.DownStatus = null;
                     //增加已下载数量，全部结束才完成处理
                     if (Interlocked.Increment(ref finishCount) >= _urlInfo.UrlInfoExtras.Count)
                     {
                         // 成功与否都移出下载中；任一部分失败即为安装失败
                         Dispatcher.Invoke(() =>
                         {
                             CurProjectItem.LocalStatus = null;
                             DownSP2.Visibility = Visibility.Collapsed;
                             //从正在下载中移除刚刚下载的
                             var selectDownUrl = MyUtils.instance().downloadingProject.FirstOrDefault(item => item.projectItem._id.Equals(CurProjectItem._id));
                             if (selectDownUrl != null)
                             {
                                 MyUtils.instance().downloadingProject.Remove(selectDownUrl);
                             }
                             MyUtils.instance().refreshInstalled = true;
                             refreshDownloaded();
                             MessageBox.Show(CurProjectItem.Name + (failed ? "安装失败，请重新下载" : "安装完成"), failed ? "安装失败" : "安装完成");
                         });
                     }
                 });
            }
            // The rows are bound and the project is registered as downloading after all parts have
            // been started; initUI in a later dialog finds this entry to restore progress.
            DownList.ItemsSource = _urlInfo.UrlInfoExtras;
            DownSP2.Visibility = Visibility.Visible;
            MyUtils.instance().downloadingProject.Add(new SelectDownUrl { projectItem = CurProjectItem, urlInfo = _urlInfo });
            CurProjectItem.LocalStatus = "下载中...";
        }
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            // Both paths are resolved with GetFullPath (an empty one counts as "."), so ".."
            // segments and relative paths are resolved first. The path must equal the base or
            // start with the base plus a separator, ignoring case. Example: base C:\ai accepts
            // C:\ai\proj, rejects C:\ai2\x because the separator is part of the prefix, and
            // rejects C:\ai\..\x, which resolves to C:\x.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            string trimmedBase = Path.TrimEndingDirectorySeparator(fullBase);
            if (string.Equals(Path.TrimEndingDirectorySeparator(fullPath), trimmedBase, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return fullPath.StartsWith(trimmedBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        //刷新是否已经安装
        private async void refreshDownloaded()
        {
            string downLoadPath = MyUtils.instance().getAiPath();

            // Sets Downloaded on the project. A comfyui project counts as installed when its
            // workflow folder exists.
            if (CurProjectItem.IsComfyui)
            {
                string workflowDirectory = Path.Combine(downLoadPath, "comfyui", "workflow", CurProjectItem.WorkPath);
                if (Directory.Exists(workflowDirectory))
                {
                    CurProjectItem.Downloaded = Visibility.Visible;
                }
                else
                {
                    CurProjectItem.Downloaded = Visibility.Collapsed;
                }
            }
            else
            {
                // Other projects compare the combined path as an exact string with the subfolders
                // of the AI path, so a different spelling of the same folder counts as missing.
                var directories = Directory.GetDirectories(downLoadPath);
                if (CurProjectItem.WorkPath != null)
                {
                    string myDirectory = Path.Combine(downLoadPath, CurProjectItem.WorkPath);
                    CurProjectItem.Downloaded = directories.Contains(myDirectory) ? Visibility.Visible : Visibility.Collapsed;
                    // As a fallback, the cached "pathList" JSON maps project _id to a folder
                    // elsewhere. A hit marks the project installed and records that folder as
                    // LocalPath, which OpenAIPath then opens.
                    if (CurProjectItem.Downloaded == Visibility.Collapsed && CacheManager.instance().GetFromCache("pathList") != null)
                    {
                        Dictionary<string, string> projectPaths = JsonConvert.DeserializeObject<Dictionary<string, string>>((string)CacheManager.instance().GetFromCache("pathList"));
                        if (projectPaths.ContainsKey(CurProjectItem._id))
                        {
                            CurProjectItem.Downloaded = Visibility.Visible;
                            CurProjectItem.LocalPath = projectPaths[CurProjectItem._id];
                        }
                    }
                }
                else
                {
                    CurProjectItem.Downloaded = Visibility.Collapsed;
                }
            }
        }
        //停止下载
        [RelayCommand]
        public void OnStopDown(UrlInfoExtra urlInfoExtra)
        {
            // Cancels one part of a non-comfyui download after confirmation. Only a part with a
            // running DownProcess is cancelled, and the project is then taken off
            // downloadingProject and its LocalStatus cleared.
            if (MessageBox.Show("确定要取消下载吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                if (urlInfoExtra.DownProcess != null)
                {
                    urlInfoExtra.DownStatus = "正在取消，请稍后..";
                    NetUtils.instance().CancelAsync(urlInfoExtra.DownProcess);
                    //从正在下载中移除刚刚下载的
                    var selectDownUrl = MyUtils.instance().downloadingProject.FirstOrDefault(item => item.projectItem._id.Equals(CurProjectItem._id));
                    if (selectDownUrl != null)
                    {
                        CurProjectItem.LocalStatus = null;
                        MyUtils.instance().downloadingProject.Remove(selectDownUrl);
                    }
                }
            }
        }
        //暂停下载
        [RelayCommand]
        public void OnPauseDown(UrlInfoExtra urlInfoExtra)
        {
            // Pauses the part's process through NetUtils and sets the status text shown in the
            // row.
            NetUtils.instance().Pause(urlInfoExtra.DownProcess);
            urlInfoExtra.DownStatus = "已暂停";
        }
        //继续下载
        [RelayCommand]
        public void OnResumeDown(UrlInfoExtra urlInfoExtra)
        {
            // Resumes the part's process through NetUtils and sets the row text back to
            // "downloading".
            NetUtils.instance().Resume(urlInfoExtra.DownProcess);
            urlInfoExtra.DownStatus = "下载中...";
        }



        /// <summary>
        /// Row commands for comfyui part downloads. Cancelling makes downFile report "cancel"; in
        /// downModels that empties the path stack so both chains stop.
        /// </summary>
        [RelayCommand]
        public void OnStopDown1(DownInfo downInfo)
        {
            if (downInfo.DownProcess != null)
            {
                downInfo.TextInfo = "正在取消，请稍后..";
                NetUtils.instance().CancelAsync(downInfo.DownProcess);
            }
        }
        /// <summary>
        /// Sets the row text to paused before pausing the process.
        /// </summary>
        [RelayCommand]
        public void OnPauseDown1(DownInfo downInfo)
        {
            downInfo.TextInfo = "已暂停";
            NetUtils.instance().Pause(downInfo.DownProcess);
        }
        /// <summary>
        /// Sets the row text back to downloading before resuming the process.
        /// </summary>
        [RelayCommand]
        public void OnResumeDown1(DownInfo downInfo)
        {
            downInfo.TextInfo = "下载中...";
            NetUtils.instance().Resume(downInfo.DownProcess);
        }
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The image's source URI, as a string, is opened in the system's default viewer.
            Wpf.Ui.Controls.Image img = sender as Wpf.Ui.Controls.Image;
            //打开该路径的文件
            MyUtils.instance().OpenImageWithDefaultViewerAsync(img.Source.ToString());
        }

        //开启或者关闭分享
        private async void ShareAILink(ToggleSwitch toggleSwitch, string Name)
        {
            // Turns on online sharing for one button. The user must be logged in, have
            // member_level 4 or above and have frpc.exe installed under soft. On every early exit
            // the switch is turned off again through BeginInvoke, so the reset happens after the
            // current Checked handler has returned.
            CurUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (this.CurUser == null)
            {
                System.Windows.MessageBox.Show("请先登录");
                toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                {
                    toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                }));
                return;
            }
            if (this.CurUser.member_level < 4)
            {
                System.Windows.MessageBox.Show("分享成在线网址，随时随地使用AI。", "钻石会员专享");
                toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                {
                    toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                }));
                return;
            }
            string frpcPath = Path.Combine(MyUtils.instance().getAiPath(), "soft", "frpc.exe");
            if (!System.IO.File.Exists(frpcPath))
            {
                System.Windows.MessageBox.Show("请先安装软件");
                toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                {
                    toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                }));
                new InstallSoftUi(MyUtils.instance().contentDialogService.GetContentPresenter()).ShowAsync();
                return;
            }
            // The switch's Tag holds the button name; First throws if no button has that name.
            ButtonInfo btnInfo = CurProjectItem.Buttons.First(item => item.Name.Equals(Name));
            if (CurProjectItem.IsComfyui)
            {
                // comfyui sharing needs a running engine for this project's Python, because the
                // tunnel points at the engine's port.
                Engine? existingEngine = MyUtils.instance().Engines.FirstOrDefault(e => e.python == CurProjectItem.Python);
                if (existingEngine == null)
                {
                    System.Windows.MessageBox.Show("启动后才能分享哦", "请先启动");
                    toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                    }));
                    return;
                }
                // 启动新进程之前，将传入的文件复制到目标目录
                myProgressBar.Visibility = Visibility.Visible;

                // 准备参数
                string commandFile = btnInfo.CommandFile;
                // The workflow file is copied into ComfyUI/web/workflow, and its name without
                // extension becomes both the record workid and the ?pid value in the link.
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(commandFile);
                // 工作流路径
                string aiPath = MyUtils.instance().getAiPath();
                string workflowRoot = Path.Combine(aiPath, "comfyui", "workflow");
                string sourceFile = Path.Combine(workflowRoot, CurProjectItem.WorkPath, commandFile);

                // 目标路径
                string destinationFile = Path.Combine(aiPath, "comfyui", "ComfyUI", "web", "workflow");
                // Both the source and the target must stay inside their folders, so a CommandFile
                // with ".." is refused and the progress bar is hidden again.
                if (!IsWithinDirectory(workflowRoot, sourceFile) || !IsWithinDirectory(destinationFile, Path.Combine(destinationFile, commandFile)))
                {
                    myProgressBar.Visibility = Visibility.Collapsed;
                    MessageBox.Show(commandFile, "路径无效");
                    toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                    }));
                    return;
                }
                // 确保目标目录存在
                if (!Directory.Exists(destinationFile))
                {
                    Directory.CreateDirectory(destinationFile);
                }
                var destinationFileName = Path.Combine(destinationFile, commandFile);
                // Overwrites any earlier copy so the shared page serves the current workflow.
                System.IO.File.Copy(sourceFile, destinationFileName, true); // true表示允许覆盖同名文件

                async void OnProjectShareStateChanged()
                {
                    try
                    {
                        Gpu gpu = new Gpu
                        {
                            workid = fileNameWithoutExtension,
                            domain = $"https://{existingEngine.sharePort}.{GlobalData.FrpDomain}",
                            project = CurProjectItem,
                            status = 1,
                            category = 0
                        };
                        await HttpUtils.instance().UploadGpu(gpu);
                        var shareUrl = $"https://{existingEngine.sharePort}.{GlobalData.FrpDomain}/?pid={fileNameWithoutExtension}";
                        Clipboard.SetDataObject(shareUrl);
                        MessageBox.Show(shareUrl, "复制成功，在线分享链接：");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("分享链接异常，请联系客服");
                        toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                        }));
                    }
                }
                //分享进程结束后清空分享状态
                void OnProjectshareProcessEnded(System.Diagnostics.Process process)
                {
                    existingEngine.shareProcess = null;
                    existingEngine.sharePort = null;
                }
                // The tunnel belongs to the engine, so every workflow shared through that engine
                // reuses the same tunnel and port.
                if (existingEngine.shareProcess != null && existingEngine.sharePort != null)
                {
                    OnProjectShareStateChanged();
                    myProgressBar.Visibility = Visibility.Collapsed; // 隐藏进度条
                    return;
                }
                //不存在，启动一个
                var (frpcProcess, port) = await WorkflowHttpServer.instance.StartFrpcProcessAsync(existingEngine.port, OnProjectshareProcessEnded);

                if (frpcProcess != null)
                {
                    existingEngine.shareProcess = frpcProcess;
                    existingEngine.sharePort = port;
                    OnProjectShareStateChanged();
                }
                else
                {
                    MessageBox.Show("端口获取失败，请稍后再试");
                    toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                    }));
                }
                myProgressBar.Visibility = Visibility.Collapsed; // 隐藏进度条
                return;
            }
            //是启动中的进程，则直接开启分享
            if (btnInfo.RunProcess == null)
            {
                System.Windows.MessageBox.Show("启动后才能开启哦", "请先启动");
                toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                {
                    toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                }));
                return;
            }
            void OnshareProcessEnded(System.Diagnostics.Process process)
            {
                btnInfo.shareProcess = null;
                btnInfo.sharePort = null;
                btnInfo.ShareUrl = null;
            }
            // The workid is WorkPath plus "_" plus the button's index; WorkPath "demo" and the
            // second button give "demo_1". ShutdownShare builds the same key to switch the record
            // off.
            async void OnShareStateChanged(object sharePort)
            {
                try
                {
                    Gpu gpu = new Gpu
                    {
                        workid = CurProjectItem.WorkPath + "_" + CurProjectItem.Buttons.ToList().FindIndex(item => item.Name.Equals(Name)),
                        domain = $"https://{sharePort}.{GlobalData.FrpDomain}",
                        project = CurProjectItem,
                        status = 1,
                        category = 0
                    };
                    await HttpUtils.instance().UploadGpu(gpu);
                    var shareUrl = $"https://{sharePort}.{GlobalData.FrpDomain}";
                    btnInfo.ShareUrl = $"https://{sharePort}.{GlobalData.FrpDomain}";
                    Clipboard.SetDataObject(shareUrl);
                    MessageBox.Show(shareUrl ?? "", "复制成功，在线分享链接：");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("分享链接异常，请联系客服");
                    toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                    }));
                }
            }
            // The button's existing tunnel is reused; only the record and the clipboard are
            // refreshed.
            if (btnInfo.shareProcess != null)
            {
                OnShareStateChanged(btnInfo.sharePort);
                return;
            }
            //本机服务地址
            string? serverAddress;
            // A digital_human project with digital_port set shares that address; other projects
            // ask the user for the local address, and cancelling the prompt gives null and turns
            // the switch off.
            if (CurProjectItem.digital_human && !string.IsNullOrEmpty(CurProjectItem.digital_port))
            {
                serverAddress = CurProjectItem.digital_port;
            }
            else
            {
                serverAddress = DialogHelper.ShowValidatedInputDialog(System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault(), "请输入启动成功弹出的网址", "示例：http://127.0.0.1:7860");
            }
            if (serverAddress != null)
            {
                myProgressBar.Visibility = Visibility.Visible; // 显示进度条

                //查找可用端口，并创建新进程启动frpc映射
                var (frpcProcess, port) = await WorkflowHttpServer.instance.StartFrpcProcessAsync(serverAddress, OnshareProcessEnded);

                if (frpcProcess != null)
                {
                    btnInfo.shareProcess = frpcProcess;
                    btnInfo.sharePort = port;
                    OnShareStateChanged(btnInfo.sharePort);
                }
                else
                {
                    MessageBox.Show("端口获取失败，请稍后再试");
                    toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                   {
                       toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                   }));
                }

                myProgressBar.Visibility = Visibility.Collapsed; // 隐藏进度条
            }
            else
            {
                toggleSwitch.Dispatcher.BeginInvoke(new Action(() =>
                {
                    toggleSwitch.IsChecked = false; // 重置开关状态为关闭
                }));
            }
        }
        private void ToggleSwitch_Checked_0(object sender, RoutedEventArgs e)
        {
            // 检查sender是否为ToggleSwitch类型
            if (sender is ToggleSwitch toggleSwitch)
            {
                // 调用ShareAILink方法并传递相应的Name参数
                string Name = (string)toggleSwitch.Tag;
                // The Tag must hold a string button name, or the cast throws.
                ShareAILink(toggleSwitch, Name);

            }
        }
        //关闭分享
        private void ToggleSwitch_Unchecked_0(object sender, RoutedEventArgs e)
        {
            // 检查sender是否为ToggleSwitch类型
            if (sender is ToggleSwitch toggleSwitch)
            {
                // 调用ShutdownShare方法并传递相应的Name参数
                string Name = (string)toggleSwitch.Tag;
                // Unchecking the switch stops the share for the button named in the Tag.
                ShutdownShare(Name);
            }
        }
        //关闭网络共享
        private void ShutdownShare(string Name)
        {
            // A comfyui project stops its engine's tunnel, which other shared workflows on that
            // engine also use; other projects stop the button's own tunnel.
            int index = this.CurProjectItem.Buttons.ToList().FindIndex(item => item.Name.Equals(Name));
            {
                // 中止进程：ComfyUI 工作流的分享开在引擎上，按工作流文件名登记
                WorkflowHttpServer.instance.StopProcess(CurProjectItem.IsComfyui ? MyUtils.instance().Engines.FirstOrDefault(e => e.python == CurProjectItem.Python)?.shareProcess : CurProjectItem.Buttons[index].shareProcess);
                // The workid is rebuilt the same way ShareAILink built it, so the status 0 upload,
                // which is not awaited, switches off the same record.
                string workid = CurProjectItem.IsComfyui ? Path.GetFileNameWithoutExtension(CurProjectItem.Buttons[index].CommandFile) : CurProjectItem.WorkPath + "_" + index;
                HttpUtils.instance().UploadGpu(new Gpu { workid = workid, project = CurProjectItem, status = 0 });
            }
        }
        //点击URL直接复制出来查看
        private void ShareUrl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Copies the clicked share URL so it can be pasted into the digital human settings; a
            // clipboard failure only shows a message.
            System.Windows.Controls.TextBlock _sender = sender as System.Windows.Controls.TextBlock;
            try
            {
                Clipboard.SetDataObject(_sender.Text);
                MessageBox.Show(_sender.Text ?? "", "复制成功，请将算力链接填入数字人设置页面：");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("复制异常，请联系客服");
            }
        }

       private async void RefreshModelServers()
        {
            try
            {
                // Only digital_human projects have a server list, so for other projects the grid
                // stays unbound.
                if (!CurProjectItem.digital_human) 
                {
                     return;
                }
                // Servers are looked up by WorkPath. When the service returns none, one empty
                // entry with WorkPath as Value and Name as Label is shown, so the add command has
                // an entry to work on.
                var servers = await HttpUtils.instance().GetModelServers(CurProjectItem.WorkPath);
                if (servers != null && servers.Any())
                {
                    ModelServers = new System.Collections.ObjectModel.ObservableCollection<ModelServer>(servers);
                }
                else
                {
                    // 添加默认项
                    ModelServers = new System.Collections.ObjectModel.ObservableCollection<ModelServer>
                    {
                        new ModelServer
                        {
                            Value = CurProjectItem.WorkPath,
                            Label = CurProjectItem.Name,
                            Servers = new List<ServerConfig>()
                        }
                    };
                }
                
                ModelServerList.ItemsSource = ModelServers;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private ICommand? _addServerCommand;
        /// <summary>
        /// Created on first use and then kept. It adds a blank, enabled ServerConfig to the first
        /// ModelServer, creating that entry and its Servers list first when missing.
        /// </summary>
        public ICommand AddServerCommand => _addServerCommand ??= new RelayCommand(() =>
        {
            try
            {
                if (ModelServers == null)
                {
                    ModelServers = new System.Collections.ObjectModel.ObservableCollection<ModelServer>
                    {
                        new ModelServer
                        {
                            Value = CurProjectItem.WorkPath,
                            Label = CurProjectItem.Name,
                            Servers = new List<ServerConfig>()
                        }
                    };
                }
                
                var existingModelServer = ModelServers.FirstOrDefault();
                if (existingModelServer == null)
                {
                    existingModelServer = new ModelServer
                    {
                        Value = CurProjectItem.WorkPath,
                        Label = CurProjectItem.Name,
                        Servers = new List<ServerConfig>()
                    };
                    ModelServers.Add(existingModelServer);
                }
                
                if (existingModelServer.Servers == null)
                {
                    existingModelServer.Servers = new List<ServerConfig>();
                }
                
                existingModelServer.Servers.Add(new ServerConfig
                {
                    ServerUrl = "",
                    ApiKey = "",
                    Enabled = true,
                    RunningTasks = 0
                });

                // 强制刷新DataGrid
                ModelServerList.ItemsSource = null;
                ModelServerList.ItemsSource = ModelServers;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        });

        // 添加删除服务器命令
        private ICommand? _removeServerCommand;
        /// <summary>
        /// Removes the given config by reference from the first ModelServer only, then rebinds the
        /// grid. Nothing is sent to the service until SaveChanges.
        /// </summary>
        public ICommand RemoveServerCommand => _removeServerCommand ??= new RelayCommand<ServerConfig>(server =>
        {
            try
            {
                if (ModelServers == null || !ModelServers.Any() || server == null)
                {
                    return;
                }
                
                var existingModelServer = ModelServers.First();
                if (existingModelServer.Servers != null)
                {
                    existingModelServer.Servers.Remove(server);
                    
                    // 强制刷新DataGrid
                    ModelServerList.ItemsSource = null;
                    ModelServerList.ItemsSource = ModelServers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        });

        // 添加清空任务命令
        private ICommand? _clearTasksCommand;
        /// <summary>
        /// Sets RunningTasks to zero on the local config only; the change is sent with the next
        /// save.
        /// </summary>
        public ICommand ClearTasksCommand => _clearTasksCommand ??= new RelayCommand<ServerConfig>(server =>
        {
            try
            {
                if (server != null)
                {
                    server.RunningTasks = 0;
                    
                    // 强制刷新DataGrid
                    ModelServerList.ItemsSource = null;
                    ModelServerList.ItemsSource = ModelServers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        });

        //保存修改
        private ICommand? _saveChangesCommand;
        /// <summary>
        /// Checks the first ModelServer before uploading: at least one server, none with a blank
        /// URL or negative RunningTasks, and no duplicate URLs after trimming.
        /// </summary>
        public ICommand SaveChangesCommand => _saveChangesCommand ??= new RelayCommand(async () =>
        {
           try
            {
                // 1. 验证数据是否有效
                if (ModelServers == null || !ModelServers.Any())
                {
                    MessageBox.Show("无效的服务器配置");
                    return;
                }

                var existingModelServer = ModelServers.First();
                if (existingModelServer.Servers == null || !existingModelServer.Servers.Any())
                {
                    MessageBox.Show("请至少添加一个服务器");
                    return;
                }

                // 2. 验证每个服务器配置
                foreach (var server in existingModelServer.Servers)
                {
                    if (string.IsNullOrWhiteSpace(server.ServerUrl))
                    {
                        MessageBox.Show("服务器URL不能为空");
                        return;
                    }
                    
                    if (server.RunningTasks < 0)
                    {
                        MessageBox.Show("运行任务数不能为负数");
                        return;
                    }
                }

                // 3. 检查URL是否有重复
                var urls = existingModelServer.Servers.Select(s => s.ServerUrl.Trim()).ToList();
                if (urls.Count != urls.Distinct().Count())
                {
                    MessageBox.Show("服务器URL不能重复");
                    return;
                }

                // 4: 将修改后的列表发送到服务器

                if (await HttpUtils.instance().UpdateModelServers(existingModelServer.Value, existingModelServer.Servers.Select(s => new ServerConfig
                {
                    ServerUrl = s.ServerUrl.Trim(),
                    ApiKey = s.ApiKey?.Trim() ?? "", // 处理可能为null的情况
                    Enabled = s.Enabled,
                    RunningTasks = s.RunningTasks
                }).ToList()))
                {
                    // 5: 更新成功后刷新数据

                    RefreshModelServers();
                    MessageBox.Show("保存成功");
                }
            }
            catch (Exception ex)
            {
                // The command's lambda is async void, so errors, including those after the await,
                // are caught here and shown.
                MessageBox.Show(ex.Message);
            }
        });

    }
}
