/*
 * Edits one project record (a ProjectItem) and sends it to a server through HttpUtils. Setting
 * TabName reloads the form: "Admin" re-fetches an item handed over through MyUtils' uiSendData,
 * and any other value builds a blank item. Links, buttons and tags are each edited through a set
 * of commands. In each set a Switch command opens and closes the editor, an Add command commits, a
 * ClickSelect command loads an entry, and a Delete command removes the selected entry. The
 * commands in a set share an "editor open" flag, a selected index kept as a string, and an input
 * value. Poster files are checked against size limits, uploaded, and the returned address is
 * stored on the item. Publish, Save, Update, Delete, Pass, Rejected and Out set Status where
 * needed, upload or delete the item, and notify other pages through EventMgr.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using static System.Net.Mime.MediaTypeNames;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using DataFormats = System.Windows.Forms.DataFormats;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Text.RegularExpressions;
using System.Windows.Shapes;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using DragEventArgs = System.Windows.DragEventArgs;
using static System.Net.WebRequestMethods;
using System.Linq;
using File = System.IO.File;
using System.Windows.Threading;
using Path = System.IO.Path;


namespace Wpf.Ui.Demo.Mvvm.Components
{
    /// <summary>
    /// ProjectEditComp.xaml 的交互逻辑
    /// </summary>
    /// 


    public partial class ProjectEditComp : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Bindings in the XAML resolve against this control, because the constructor makes it its
        /// own DataContext, so every plain property below reports its changes here.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A dependency property, so a host page can set or bind the tab. Every change runs
        /// OnTabNameChanged, which reinitialises the whole form.
        /// </summary>
        public string TabName
        {
            get { return (string)GetValue(TabNameProperty); }
            set { SetValue(TabNameProperty, value); }
        }

        // 使用 DependencyProperty 作为 TabName 的后备存储
        public static readonly DependencyProperty TabNameProperty =
            DependencyProperty.Register(
                "TabName",
                typeof(string),
                typeof(ProjectEditComp),
                new PropertyMetadata(string.Empty, OnTabNameChanged));

        // 使用 PropertyChangedCallback 响应 DependencyProperty 变化
        private static async void OnTabNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // WPF invokes this callback only when the stored value actually differs, so setting
            // the same TabName twice does not reload the form.
            var control = d as ProjectEditComp;
            if (control != null)
            {
                // Only the exact string "Admin" loads an existing project. Any other value,
                // including the empty default, starts a new blank one.
                if (control.TabName == "Admin")
                {
                    // The caller must have stored a ProjectItem under the "projectItem" key before
                    // switching TabName to "Admin". The cast assumes that entry is present.
                    var projectItem = (ProjectItem)MyUtils.instance().uiSendData["projectItem"];
                    control.initUi(projectItem);
                    // initUi already holds its own reference to the item, so removing the entry
                    // here consumes the handoff; a later "Admin" load needs a fresh entry.
                    MyUtils.instance().uiSendData.Remove("projectItem");
                }
                else
                {
                    control.initUi();
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Filled on each initUi from HttpUtils.GetUser, after the item itself has been loaded.
        /// </summary>
        private User _curUser;
        public User CurUser
        {
            get { return _curUser; }
            set
            {
                if (_curUser != value)
                {
                    _curUser = value;
                    OnPropertyChanged(nameof(CurUser));
                }
            }
        }

        /// <summary>
        /// The item under edit. Most commands mutate it in place, which raises no change for this
        /// property. Only replacing the whole object (initUi, or the server copy after an upload)
        /// notifies bindings.
        /// </summary>
        private ProjectItem _curProjectItem;
        public ProjectItem CurProjectItem
        {
            get { return _curProjectItem; }
            set
            {
                if (_curProjectItem != value)
                {
                    _curProjectItem = value;
                    OnPropertyChanged(nameof(CurProjectItem));
                }
            }
        }


        /// <summary>
        /// A string used as a flag: "True" when on and null when off. initUi and the toggle switch
        /// handlers are what set it.
        /// </summary>
        private string _fullMode;
        public string FullMode
        {
            get { return _fullMode; }
            set
            {
                if (_fullMode != value)
                {
                    _fullMode = value;
                    OnPropertyChanged(nameof(FullMode));
                }
            }
        }

        /// <summary>
        /// "True" while the link editor is open and null while it is closed; SwitchEditUrl flips
        /// it.
        /// </summary>
        private string _editUrl;
        public string EditUrl
        {
            get { return _editUrl; }
            set
            {
                if (_editUrl != value)
                {
                    _editUrl = value;
                    OnPropertyChanged(nameof(EditUrl));
                }
            }
        }

        /// <summary>
        /// The link being edited. It is either a fresh UrlInfo or the very object stored in
        /// UrlList, so edits to a selected link already change the list entry before AddUrl runs.
        /// </summary>
        private UrlInfo _inputUrl = new UrlInfo();
        public UrlInfo InputUrl
        {
            get { return _inputUrl; }
            set
            {
                if (_inputUrl != value)
                {
                    _inputUrl = value;
                    OnPropertyChanged(nameof(InputUrl));
                }
            }
        }

        /// <summary>
        /// The UrlList index of the selected link, kept as text. It is null when a new link is
        /// being added, and DeleteUrl parses it back with int.Parse.
        /// </summary>
        private string _selectUrl;
        public string SelectUrl
        {
            get { return _selectUrl; }
            set
            {
                if (_selectUrl != value)
                {
                    _selectUrl = value;
                    OnPropertyChanged(nameof(SelectUrl));
                }
            }
        }

        /// <summary>
        /// "True" while the button editor is open, null otherwise; SwitchButtonInfo toggles it.
        /// </summary>
        private string _editButtonInfo;
        public string EditButtonInfo
        {
            get { return _editButtonInfo; }
            set
            {
                if (_editButtonInfo != value)
                {
                    _editButtonInfo = value;
                    OnPropertyChanged(nameof(EditButtonInfo));
                }
            }
        }

        /// <summary>
        /// The button being edited. As with InputUrl, after ClickSelectButtonInfo it is the same
        /// object that sits in CurProjectItem.Buttons.
        /// </summary>
        private ButtonInfo _inputButtonInfo = new ButtonInfo();
        public ButtonInfo InputButtonInfo
        {
            get { return _inputButtonInfo; }
            set
            {
                if (_inputButtonInfo != value)
                {
                    _inputButtonInfo = value;
                    OnPropertyChanged(nameof(InputButtonInfo));
                }
            }
        }

        /// <summary>
        /// The Buttons index of the selected button as text, or null when adding; AddButtonInfo
        /// uses it to choose between updating and appending.
        /// </summary>
        private string _selectButtonInfo;
        public string SelectButtonInfo
        {
            get { return _selectButtonInfo; }
            set
            {
                if (_selectButtonInfo != value)
                {
                    _selectButtonInfo = value;
                    OnPropertyChanged(nameof(SelectButtonInfo));
                }
            }
        }

        /// <summary>
        /// "True" while the tag editor is open, null otherwise.
        /// </summary>
        private string _editTag;
        public string EditTag
        {
            get { return _editTag; }
            set
            {
                if (_editTag != value)
                {
                    _editTag = value;
                    OnPropertyChanged(nameof(EditTag));
                }
            }
        }

        /// <summary>
        /// Tags are plain strings, so this holds a copy rather than a reference, and AddTag must
        /// write it back by index.
        /// </summary>
        private string _inputTag;
        public string InputTag
        {
            get { return _inputTag; }
            set
            {
                if (_inputTag != value)
                {
                    _inputTag = value;
                    OnPropertyChanged(nameof(InputTag));
                }
            }
        }

        /// <summary>
        /// The Tags index of the selected tag as text, or null when a new tag is being typed.
        /// </summary>
        private string _selectTag;
        public string SelectTag
        {
            get { return _selectTag; }
            set
            {
                if (_selectTag != value)
                {
                    _selectTag = value;
                    OnPropertyChanged(nameof(SelectTag));
                }
            }
        }

        /// <summary>
        /// Read only by PublishLink, which turns it into the single link of a new item.
        /// </summary>
        private string _tinyUrl;
        public string TinyUrl
        {
            get { return _tinyUrl; }
            set
            {
                if (_tinyUrl != value)
                {
                    _tinyUrl = value;
                    OnPropertyChanged(nameof(TinyUrl));
                }
            }
        }


        /// <summary>
        /// Six checkbox states. Entry i being true means the integer i belongs in the button's
        /// InnerCommands list. Elements are changed in place, which raises nothing, so
        /// SwitchButtonInfo notifies explicitly.
        /// </summary>
        private bool[] _innerCommands = new bool[6];
        public bool[] InnerCommands
        {
            get { return _innerCommands; }
            set
            {
                if (_innerCommands != value)
                {
                    _innerCommands = value;
                    OnPropertyChanged(nameof(InnerCommands));
                }
            }
        }

        /// <summary>
        /// Starts true so the form shows as loading until initUi finishes. Each upload or delete
        /// also sets it true for the duration of the server call.
        /// </summary>
        private bool _loadingStatus = true;
        public bool LoadingStatus
        {
            get { return _loadingStatus; }
            set
            {
                if (_loadingStatus != value)
                {
                    _loadingStatus = value;
                    OnPropertyChanged(nameof(LoadingStatus));
                }
            }
        }

        private readonly Regex UrlRegex = new Regex(
            @"^(http|https)://([\w-]+(\.[\w-]+)+)([/#?]?.*)$",
            RegexOptions.Compiled);

        /// <summary>
        /// Binding depends on DataContext being this control, so the properties above must raise
        /// PropertyChanged for the form to update.
        /// </summary>
        public ProjectEditComp()
        {
            InitializeComponent();
            DataContext = this; // 设置 DataContext 以支持数据绑定
            
        }



        /// <summary>
        /// Called with no argument to start a new project, or with an item to reload it from the
        /// server. Publish and Delete also call it without waiting, to reset the form to blank.
        /// </summary>
        internal async void initUi(ProjectItem projectItem = null)
        {
            // A new item starts at version "1.0.0" with empty button and link lists, so AddUrl and
            // AddButtonInfo find non-null collections.
            if (projectItem == null)
            {
                FullMode = null;
                projectItem = new ProjectItem();
                projectItem.Version = "1.0.0";
                projectItem.Buttons = new ObservableCollection<ButtonInfo>();
                projectItem.UrlList = new ObservableCollection<UrlInfo>();
            }
            else
            {
                FullMode = "True";
                // Replaces the passed-in reference with the server's copy. GetProject's result is
                // used directly, so a null result means nothing was loaded.
                projectItem = await HttpUtils.instance().GetProject(projectItem);
            }
            LoadingStatus = false;
            // On a null fetch the previous CurProjectItem stays in place, and LoadingStatus has
            // already been cleared just above.
            if (projectItem == null)
            {
                return;
            }
            // Normalised to empty so bindings and later code never see a null Reason.
            if (projectItem.Reason == null)
            {
                projectItem.Reason = "";
            }

            
            CurUser = await HttpUtils.instance().GetUser();

            // Both fixed environment entries are added unchecked only when no entry with that
            // Content exists yet, so repeated loads of the same item do not create duplicates.
            if (projectItem.Envs == null)
            {
                projectItem.Envs = new ObservableCollection<EnvItem>();
            }
            if (!projectItem.Envs.Any(envItem => envItem.Content == "Cpp"))
            {
                projectItem.Envs.Add(new EnvItem { Content = "Cpp", IsChecked = false });
            }

            if (!projectItem.Envs.Any(envItem => envItem.Content == "Ollama"))
            {
                projectItem.Envs.Add(new EnvItem { Content = "Ollama", IsChecked = false });
            }

            // Assigned only after the item is fully normalised, so bindings see the final Envs and
            // Reason.
            CurProjectItem = projectItem;
            // Setting IsChecked raises the Checked or Unchecked handlers, which copy the value
            // back into CurProjectItem. For that reason these two lines must come after
            // CurProjectItem is assigned.
            IsComfyuiSwitch.IsChecked = CurProjectItem.IsComfyui;
            digital_human_Switch.IsChecked = CurProjectItem.digital_human;

        }



        /// <summary>
        /// The extension is lowercased, so "A.PNG" counts. A path with no extension yields an empty
        /// string and is rejected. Video extensions are accepted here as well as images and gif.
        /// </summary>
        private bool IsPosterFile(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower();
            return extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".webp" || extension == ".gif" || extension == ".mp4" || extension == ".avi" || extension == ".mov";
        }
        /// <summary>
        /// Restores the three idle hints that DragOver may have replaced.
        /// </summary>
        private void Border_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            PosterTips.Text = "选择或拖入图片，建议比例4:3，推荐格式：png、jpg";
            PosterGifTips.Text = "选择或拖入动图，建议比例4:3，推荐格式：gif";
            PosterVideoTips.Text = "选择或拖入视频，建议比例4:3，推荐格式：mp4";

        }
        /// <summary>
        /// The drop is accepted when any dropped path is a poster type. The hint, however, follows
        /// the first path's extension: .mp4/.avi/.mov change the video tip, .gif changes the gif
        /// tip, and everything else changes the image tip.
        /// </summary>
        private void Border_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                var filePaths = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
                if (filePaths != null && filePaths.Any(IsPosterFile))
                {
                    // 获取文件路径和扩展名
                    string extension = Path.GetExtension(filePaths[0]).ToLower();

                    e.Effects = System.Windows.DragDropEffects.Copy;

                    if (extension == ".mp4" || extension == ".avi" || extension == ".mov")
                    {

                        PosterVideoTips.Text = "松开上传视频";
                    }
                    else if (extension == ".gif")
                    {
                        PosterGifTips.Text = "松开上传动图";
                    }
                    else
                    {
                        PosterTips.Text = "松开上传图片";
                    }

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
            // Marking the routed event handled keeps other handlers from overriding the Effects
            // chosen here.
            e.Handled = true;
        }

        /// <summary>
        /// Every dropped path is passed on, whatever its type; HandleFile itself rejects
        /// unsupported extensions. HandleFile is async void, so several files upload without
        /// waiting for one another.
        /// </summary>
        private void Border_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // 处理拖放的文件
                var filePaths = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
                if (filePaths != null)
                {
                    foreach (var filePath in filePaths)
                    {
                        HandleFile(filePath);
                    }
                }
            }
            PosterTips.Text = "选择或拖入图片，建议比例4:3，推荐格式：gif、jpg";
            PosterGifTips.Text = "选择或拖入动图，建议比例4:3，推荐格式：gif";
            PosterVideoTips.Text = "选择或拖入视频，建议比例4:3，推荐格式：mp4";
        }

        /// <summary>
        /// Uses a WinForms open dialog from a WPF mouse event. The dialog filter offers only image
        /// and gif types, and IsPosterFile still checks the chosen name.
        /// </summary>
        private void Button_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.Filter = "图片文件 (*.jpg;*.jpeg;*.png;*.webp;*.gif)|*.jpg;*.jpeg;*.png;*.webp;*.gif";

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var filePath = openFileDialog.FileName;
                    if (IsPosterFile(filePath))
                    {
                        HandleFile(filePath);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("请选择一个图片文件 (*.jpg;*.jpeg;*.png;*.webp;*.gif)。");
                    }
                }
            }
        }


        /// <summary>
        /// Validates a local poster file, asks the user to log in, uploads the file, and stores the
        /// returned address on CurProjectItem. A path that does not exist is ignored silently.
        /// </summary>
        public async void HandleFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                // 获取文件大小
                FileInfo fileInfo = new FileInfo(filePath);
                // Size is converted to binary megabytes. For example, 11,000,000 bytes / 1,048,576
                // ≈ 10.49, which is above the 10 limit for jpg/png/webp, while the same file as a
                // .gif would pass the 50 limit.
                long fileSize = fileInfo.Length;
                string fileExtension = fileInfo.Extension.ToLower();

                // 将文件大小转换为M
                var fileSizeMB = fileSize / 1024.0 / 1024.0;
                // The upload is allowed while this stays true. Each branch below clears it and
                // supplies the message that will be shown.
                var postLimit = true;
                var reasonLimit = "";

                // 判断文件类型和大小限制
                if (fileExtension == ".jpg" || fileExtension == ".jpeg" || fileExtension == ".png" || fileExtension == ".webp")
                {
                    if (fileSizeMB > 10)
                    {
                        postLimit = false;
                        reasonLimit = "图片文件应小于10M，是否跳转到图片压缩网站？";
                    }
                }
                else if (fileExtension == ".gif")
                {
                    if (fileSizeMB > 50)
                    {
                        postLimit = false;
                        reasonLimit = "GIF文件应小于50M，是否跳转到图片压缩网站？";
                    }
                }
                else if (fileExtension == ".mp4" || fileExtension == ".avi" || fileExtension == ".mov")
                {
                    if (fileSizeMB > 500)
                    {
                        postLimit = false;
                        reasonLimit = "视频文件应小于500M，是否跳转到视频压缩网站？";
                    }
                }
                else
                {
                    // Any other extension is refused outright. Drag-and-drop can reach this branch
                    // because Border_Drop does not filter paths.
                    postLimit = false;
                    reasonLimit = "不支持的文件格式。";
                }

                if (!postLimit)
                {
                    // Confirming with OK only opens a compression site for image/gif or video
                    // types; an unsupported extension opens nothing. In every case the method then
                    // returns without uploading.
                    if (System.Windows.MessageBox.Show(
                        reasonLimit,
                        "文件大小超限",
                        MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        if (fileExtension == ".jpg" || fileExtension == ".jpeg" || fileExtension == ".png" || fileExtension == ".webp" || fileExtension == ".gif")
                        {
                            MyUtils.openWeb("https://tinify.cn/");
                        }
                        else if (fileExtension == ".mp4" || fileExtension == ".avi" || fileExtension == ".mov")
                        {
                            MyUtils.openWeb("https://www.video-compressor.com/");
                        }
                    }
                    return;
                }


                // Uploading requires a logged-in user. A null result (login declined or failed)
                // stops here with nothing changed.
                var user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
                if (user == null)
                {
                    return;
                }

                // The drop area is swapped for a progress ring during the upload and restored
                // afterwards, whether the upload succeeded or not.
                dragDropBorder.Visibility = Visibility.Collapsed;
                dragDropBorderProgressRing.Visibility = Visibility.Visible;
                var res = await HttpUtils.instance().UploadFile(filePath);
                dragDropBorder.Visibility = Visibility.Visible;
                dragDropBorderProgressRing.Visibility = Visibility.Hidden;


                // Item1 is the success flag and Item3 the stored address. The address goes into
                // the field that matches the file type: PosterVideo, PosterGif, or Poster for
                // still images.
                if (res.Item1 == true)
                {
                    string compressedUrl = res.Item3;
                    if (fileExtension == ".mp4" || fileExtension == ".avi" || fileExtension == ".mov")
                    {
                        mediaElementBorder.Visibility = Visibility.Hidden;
                        CurProjectItem.PosterVideo = compressedUrl;
                    }
                    else if (fileExtension == ".gif")
                    {

                        gifBorder.Visibility = Visibility.Hidden;
                        CurProjectItem.PosterGif = compressedUrl;
                    }
                    else
                    {
                        CurProjectItem.Poster = compressedUrl;
                    }
                }
                else
                {
                    MessageBox.Show("文件上传失败！请稍后再试");
                }
            }

        }
        /// <summary>
        /// Together with the Unchecked handler below, keeps FullMode mirroring the switch: "True"
        /// when on, null when off.
        /// </summary>
        private void ToggleSwitch_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            FullMode = "True";
        }

        private void ToggleSwitch_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            FullMode = null;
        }

        /// <summary>
        /// Both handlers read the switch's current state instead of assuming true or false, so they
        /// stay correct even when initUi sets IsChecked programmatically.
        /// </summary>
        private void Comfyui_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CurProjectItem.IsComfyui = IsComfyuiSwitch.IsChecked.Value;
        }
        private void Comfyui_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CurProjectItem.IsComfyui = IsComfyuiSwitch.IsChecked.Value;
        }


        /// <summary>
        /// Same pattern as the IsComfyui handlers, writing the switch state into digital_human.
        /// </summary>
        private void digital_human_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CurProjectItem.digital_human = digital_human_Switch.IsChecked.Value;
        }

        private void digital_human_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CurProjectItem.digital_human = digital_human_Switch.IsChecked.Value;
        }

        /// <summary>
        /// The price dialog opens only after a successful login. It is shown without awaiting, so
        /// this handler returns at once.
        /// </summary>
        private async void OpenVipPriceUi(object sender, System.Windows.RoutedEventArgs e)
        {
            var user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                return;
            }
            var contentDialog = new Wpf.Ui.Demo.Mvvm.CustomUi.VipPriceUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            _ = contentDialog.ShowAsync();
        }


        /// <summary>
        /// Closing the editor resets InputUrl to a fresh object and clears the selection, so the
        /// next open starts a new link. Opening leaves InputUrl as it is, which is why
        /// ClickSelectUrl sets it before calling here.
        /// </summary>
        [RelayCommand]
        private void SwitchEditUrl()
        {
            if (EditUrl != null)
            {
                InputUrl = new UrlInfo();
                EditUrl = null;
                SelectUrl = null;
            }
            else
            {
                EditUrl = "True";
            }
        }


        /// <summary>
        /// Appends only when nothing is selected. When an existing link is selected, InputUrl is
        /// the list entry itself, so the edits are already in place and the method just closes the
        /// editor.
        /// </summary>
        [RelayCommand]
        private void AddUrl()
        {
            if (SelectUrl == null)
            {


                if (CurProjectItem.UrlList == null)
                {
                    CurProjectItem.UrlList = new ObservableCollection<Wpf.Ui.Demo.Mvvm.Models.UrlInfo>();
                }
                // A link without a Name is dropped silently, and Contains keeps the same InputUrl
                // object from being added twice.
                if (InputUrl != null)
                {
                    if (!string.IsNullOrEmpty(InputUrl.Name))
                    {
                        if (!CurProjectItem.UrlList.Contains(InputUrl))
                        {
                            CurProjectItem.UrlList.Add(InputUrl);
                        }

                    }

                }
            }


            SwitchEditUrl();
        }

        [RelayCommand]
        private void ClickSelectUrl(UrlInfo url)
        {

            // 按对象查找，同名链接也能选中被点的那条
            int index = CurProjectItem.UrlList.IndexOf(url);
            // Expects the editor to be closed. If EditUrl were already "True", the SwitchEditUrl
            // call below would close it and clear the values set here.
            SelectUrl = index.ToString();
            InputUrl = CurProjectItem.UrlList[index];
            SwitchEditUrl();
        }

        /// <summary>
        /// Removes by the stored SelectUrl index rather than by the parameter, so it works only
        /// while a link is selected.
        /// </summary>
        [RelayCommand]
        private void DeleteUrl(string Name)
        {
            CurProjectItem.UrlList.Remove(CurProjectItem.UrlList[int.Parse(SelectUrl)]);
            SwitchEditUrl();
        }

        /// <summary>
        /// Adds a blank extra to InputUrl. When an existing link is selected, the blank extra
        /// therefore goes straight into that list entry.
        /// </summary>
        [RelayCommand]
        private void AddUrlInfoExtra()
        {

            if (InputUrl.UrlInfoExtras == null)
            {
                InputUrl.UrlInfoExtras = new ObservableCollection<Wpf.Ui.Demo.Mvvm.Models.UrlInfoExtra>();
            }

            InputUrl.UrlInfoExtras.Add(new UrlInfoExtra()
            );


        }



        /// <summary>
        /// Removes only the first extra whose DownUrl equals the argument. If several blank extras
        /// share the same DownUrl, each call removes one of them.
        /// </summary>
        [RelayCommand]
        private void DeleteUrlInfoExtra(string downUrl)
        {
            var itemToRemove = InputUrl.UrlInfoExtras.FirstOrDefault(x => x.DownUrl == downUrl);
            if (itemToRemove != null)
            {
                InputUrl.UrlInfoExtras.Remove(itemToRemove);
            }
        }

        /// <summary>
        /// Opening copies the button's integer list into the six checkboxes. For example, [0, 3]
        /// becomes [T, F, F, T, F, F]; values of 6 or more have no checkbox and are not shown.
        /// Closing resets the input object and the selection, just as SwitchEditUrl does.
        /// </summary>
        [RelayCommand]
        private void SwitchButtonInfo()
        {
            if (EditButtonInfo != null)
            {
                InputButtonInfo = new Wpf.Ui.Demo.Mvvm.Models.ButtonInfo();
                EditButtonInfo = null;
                SelectButtonInfo = null;
            }
            else
            {
                EditButtonInfo = "True";
                if (InputButtonInfo.InnerCommands == null)
                {
                    InputButtonInfo.InnerCommands = new List<int>();
                }
                for (int i = 0; i < InnerCommands.Length; i++)
                {
                    InnerCommands[i] = false;
                    if (InputButtonInfo.InnerCommands.Contains(i))
                    {
                        InnerCommands[i] = true;
                    }
                    OnPropertyChanged(nameof(InnerCommands));
                }


            }
        }
        /// <summary>
        /// Maps each flag to 1 or 0, keeping positions; for example, [true, false, true] becomes
        /// [1, 0, 1].
        /// </summary>
        public int[] ConvertBoolArrayToIntArray(bool[] boolArray)
        {
            return boolArray.Select(b => b ? 1 : 0).ToArray();
        }

        /// <summary>
        /// For a selected button, syncs its existing list with the checkboxes: newly ticked indices
        /// are appended and unticked ones removed, while entries already kept stay in their order.
        /// SwitchButtonInfo guaranteed that this list is non-null when the editor opened.
        /// </summary>
        [RelayCommand]
        private void AddButtonInfo()
        {
            if (SelectButtonInfo != null)
            {
                for (int i = 0; i < InnerCommands.Length; i++)
                {
                    if (InnerCommands[i])
                    {
                        if (!InputButtonInfo.InnerCommands.Contains(i))
                        {
                            InputButtonInfo.InnerCommands.Add(i);
                        }
                    }
                    else
                    {
                        if (InputButtonInfo.InnerCommands.Contains(i))
                        {
                            InputButtonInfo.InnerCommands.Remove(i);
                        }
                    }
                }
            }
            else
            {

                if (CurProjectItem.Buttons == null)
                {
                    CurProjectItem.Buttons = new ObservableCollection<Wpf.Ui.Demo.Mvvm.Models.ButtonInfo>();
                }
                if (InputUrl != null)
                {
                    // A new button gets a freshly built list in ascending order. For example,
                    // checkboxes [F, T, F, F, T, F] give [1, 4].
                    if (!CurProjectItem.Buttons.Contains(InputButtonInfo))
                    {
                        InputButtonInfo.InnerCommands = new List<int>();
                        for (int i = 0; i < InnerCommands.Length; i++)
                        {
                            if (InnerCommands[i])
                            {
                                InputButtonInfo.InnerCommands.Add(i);
                            }
                        }
                        CurProjectItem.Buttons.Add(InputButtonInfo);
                    }

                }
            }


            SwitchButtonInfo();
        }

        [RelayCommand]
        private void ClickSelectButtonInfo(Wpf.Ui.Demo.Mvvm.Models.ButtonInfo button)
        {

            // 按对象查找，同名按钮也能选中被点的那个
            int index = CurProjectItem.Buttons.IndexOf(button);
            // Stores the index as text and makes InputButtonInfo the list's own object, so edits
            // apply directly to that button.
            SelectButtonInfo = index.ToString();
            InputButtonInfo = CurProjectItem.Buttons[index];
            SwitchButtonInfo();
        }

        [RelayCommand]
        private void DeleteButtonInfo(string Name)
        {
            // Like DeleteUrl, this relies on SelectButtonInfo holding a valid index and does not
            // use the parameter.
            CurProjectItem.Buttons.Remove(CurProjectItem.Buttons[int.Parse(SelectButtonInfo)]);
            SwitchButtonInfo();
        }

        /// <summary>
        /// Closing clears InputTag to an empty string rather than null, so AddTag's blank check
        /// rejects it until something is typed.
        /// </summary>
        [RelayCommand]
        private void SwitchEditTag()
        {
            if (EditTag != null)
            {
                InputTag = "";
                EditTag = null;
                SelectTag = null;
            }
            else
            {
                EditTag = "True";
            }
        }


        [RelayCommand]
        private void AddTag()
        {
            // When editing, the new text replaces the tag at the stored index only if it is
            // non-blank and not already present. For example, with Tags ["a", "b"], changing index
            // 1 to "a" leaves it as "b".
            if (SelectTag != null)
            {
                // 与添加时相同：不存空标签或重复标签
                if (!string.IsNullOrWhiteSpace(InputTag) && !CurProjectItem.Tags.Contains(InputTag))
                    CurProjectItem.Tags[int.Parse(SelectTag)] = InputTag;
            }
            else
            {
                // When adding, the collection is created on demand. Blank or duplicate text is
                // ignored, but the editor still closes.
                if (CurProjectItem.Tags == null)
                {
                    CurProjectItem.Tags = new ObservableCollection<string>();
                }
                if (!string.IsNullOrWhiteSpace(InputTag))
                {
                    if (!CurProjectItem.Tags.Contains(InputTag))
                    {
                        CurProjectItem.Tags.Add(InputTag);
                    }

                }
            }


            SwitchEditTag();
        }

        [RelayCommand]
        private void ClickTag(string Name)
        {

            // The search is by value. Because AddTag keeps tags unique, the first match is the tag
            // that was clicked. ToList is used because ObservableCollection has no FindIndex.
            int index = CurProjectItem.Tags.ToList().FindIndex(u => u == Name);
            SelectTag = index.ToString();
            InputTag = CurProjectItem.Tags[index];
            SwitchEditTag();
        }

        [RelayCommand]
        private void DeleteTag(string Name)
        {
            // Deletes by the SelectTag index set in ClickTag, not by the Name argument.
            CurProjectItem.Tags.Remove(CurProjectItem.Tags[int.Parse(SelectTag)]);
            SwitchEditTag();
        }



        public bool ValidateUrlList(ObservableCollection<UrlInfo> urlList)
        {
            if (urlList == null) return false;

            foreach (var item in urlList)
            {
                if (string.IsNullOrWhiteSpace(item.Name))
                    return false;

                if (!IsValidUrl(item.Url))
                    return false;
            }

            return true;
        }

        private bool IsValidUrl(string url)
        {
            if (url == null) return false;
            return UrlRegex.IsMatch(url);
        }

        /// <summary>
        /// Discards the current item and publishes a new one whose only link carries a fixed
        /// display name and TinyUrl. For Publish's link check to pass, TinyUrl must match UrlRegex.
        /// </summary>
        [RelayCommand]
        private async void PublishLink()
        {
            CurProjectItem = new ProjectItem();
            CurProjectItem.Buttons = new ObservableCollection<ButtonInfo>();
            CurProjectItem.UrlList = new ObservableCollection<Wpf.Ui.Demo.Mvvm.Models.UrlInfo>{new Wpf.Ui.Demo.Mvvm.Models.UrlInfo()
            {
                Name = "普通线路",
                Url = TinyUrl,
                UrlInfoExtras = new ObservableCollection<Wpf.Ui.Demo.Mvvm.Models.UrlInfoExtra>
                {
                }
            }};
            Publish();
        }

        [RelayCommand]
        private async void PublishProject()
        {
            // Publishes the item as currently edited; the checks and confirmation all happen
            // inside Publish.
            Publish();
        }

        /// <summary>
        /// The checks run in this order: link validity, login, unlock price, then the user's
        /// confirmation. Only after all of them is the item uploaded with UnderReview status.
        /// </summary>
        private async void Publish()
        {
            bool isValid = ValidateUrlList(CurProjectItem.UrlList);
            bool linkOk = true;

            // Items with IsComfyui set skip the link check. Other items need either a fully valid
            // UrlList or at least one button with a CloudUrl; for example, an invalid link plus a
            // button with a CloudUrl still passes.
            if (!CurProjectItem.IsComfyui && !isValid)
            {
                //只有非comfyui需要上传链接
                linkOk = false;
                foreach (var item in CurProjectItem.Buttons)
                {
                    if(!string.IsNullOrEmpty(item.CloudUrl))
                    {
                        linkOk = true;
                        break;
                    }
                }
            }

            if (!linkOk)
            {
                MessageBox.Show("请输入有效的整合包链接", "整合包链接无效");
                return;
            }
            var user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                return;
            }

            // UnlockLevel 1 requires a positive Price on the item, and UnlockLevel 2 requires the
            // logged-in user to have a VipPrice. Other levels need neither.
            if (CurProjectItem.UnlockLevel == 1)
            {
                if (CurProjectItem.Price <= 0)
                {
                    MessageBox.Show("请先设置解锁下载价格", "失败");
                    return;
                }
            }
            if (CurProjectItem.UnlockLevel == 2)
            {
                if(user.VipPrice == null)
                {
                    MessageBox.Show("请先设置会员价格", "失败");
                    return;
                }
            }




            if (System.Windows.MessageBox.Show("审核期间无法编辑项目", "确定要提交审核吗？", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Status is set before the upload. If the server returns null, nothing else
                // happens and the local item keeps UnderReview.
                CurProjectItem.Status = EProjectStatus.UnderReview;
                LoadingStatus = true;
                var res = await HttpUtils.instance().UploadProject(CurProjectItem);
                LoadingStatus = false;
                if (res != null)
                {
                    // Resets the form to a blank project without waiting for it. Other pages are
                    // then notified with the server's id, and the app navigates to UserCenterPage.
                    initUi();
                    System.Windows.MessageBox.Show("提审成功");
                    EventMgr.instance().emitPageMy(res._id);
                    EventMgr.instance().emitEventRefreshList("");

                    MyUtils.instance().navigationService.Navigate(typeof(UserCenterPage));
                }


            }


        }



        /// <summary>
        /// Saves a draft: it needs a login and a WorkPath, marks the item ToBeModified, and clears
        /// Reason. The local item is replaced by the server copy only if the server reports the
        /// same status back.
        /// </summary>
        [RelayCommand]
        private async void Save()
        {
            var user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(CurProjectItem.WorkPath))
            {
                MessageBox.Show("请填写项目文件夹");
                return;
            }
            CurProjectItem.Status = EProjectStatus.ToBeModified;
            CurProjectItem.Reason = "";
            LoadingStatus = true;
            var res = await HttpUtils.instance().UploadProject(CurProjectItem);
            LoadingStatus = false;
            if (res != null)
            {
                if (res.Status == EProjectStatus.ToBeModified)
                {
                    CurProjectItem = res;
                    EventMgr.instance().emitPageMy(res._id);
                    EventMgr.instance().emitEventRefreshList("");
                    System.Windows.MessageBox.Show("保存成功");
                }

            }
        }



        [RelayCommand]
        private async void Delete()
        {
            // Requires a login first. Then only an explicit OK continues, because any other dialog
            // result returns Cancel.
            var user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                return;
            }
            if (System.Windows.MessageBox.Show("确定要删除吗？删除后无法还原", "警告！", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return;
            }
            LoadingStatus = true;
            var res = await HttpUtils.instance().DeleteProject(CurProjectItem._id);
            LoadingStatus = false;
            if (res)
            {
                // The id is read here before initUi replaces CurProjectItem with a blank item,
                // which is why the notification comes first.
                EventMgr.instance().emitPageMy(CurProjectItem._id);
                initUi();
                EventMgr.instance().emitEventRefreshList("");
                System.Windows.MessageBox.Show("删除成功");
            }
        }
        [RelayCommand]
        private async void Update()
        {

            // Uploads the item with its Status unchanged. Any non-null reply replaces the local
            // item and triggers both notifications.
            var user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                return;
            }
            LoadingStatus = true;
            var res = await HttpUtils.instance().UploadProject(CurProjectItem);
            LoadingStatus = false;
            if (res != null)
            {
                CurProjectItem = res;

                EventMgr.instance().emitPageMy(res._id);
                EventMgr.instance().emitEventRefreshList("");
            }
        }


        [RelayCommand]
        private async void Pass()
        {
            // Sets the item Online and clears Reason without asking for a login. The reply is
            // adopted only when the server echoes Online, and only the list refresh is emitted.
            CurProjectItem.Status = EProjectStatus.Online;
            CurProjectItem.Reason = "";
            LoadingStatus = true;
            var res = await HttpUtils.instance().UploadProject(CurProjectItem);
            LoadingStatus = false;
            if (res != null)
            {
                if (res.Status == EProjectStatus.Online)
                {
                    CurProjectItem = res;
                    EventMgr.instance().emitEventRefreshList("");
                    System.Windows.MessageBox.Show("上线成功");
                }

            }
        }
        [RelayCommand]
        private async void Rejected()
        {
            // Unlike Pass and Save, Reason is left untouched, so whatever Reason text is set goes
            // to the server with the rejection.
            CurProjectItem.Status = EProjectStatus.Rejected;
            LoadingStatus = true;
            var res = await HttpUtils.instance().UploadProject(CurProjectItem);
            LoadingStatus = false;
            if (res != null)
            {
                if (res.Status == EProjectStatus.Rejected)
                {
                    CurProjectItem = res;
                    EventMgr.instance().emitEventRefreshList("");
                    System.Windows.MessageBox.Show("驳回成功");
                }

            }
        }

        [RelayCommand]
        private async void Out()
        {
            // After confirmation, takes the item offline by moving it back to ToBeModified. The
            // reply is adopted only when the server echoes that status.
            if (System.Windows.MessageBox.Show("确定要下架此项目吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return;
            }
            CurProjectItem.Status = EProjectStatus.ToBeModified;
            LoadingStatus = true;
            var res = await HttpUtils.instance().UploadProject(CurProjectItem);
            LoadingStatus = false;
            if (res != null)
            {
                if (res.Status == EProjectStatus.ToBeModified)
                {
                    CurProjectItem = res;
                    EventMgr.instance().emitEventRefreshList("");
                    System.Windows.MessageBox.Show("下架成功");
                }

            }
        }
    }
}
