/*
 * Backs a user center page. It shows a guest user at once, swaps in the user fetched through
 * HttpUtils, and exposes commands, most of which first obtain a user from
 * HttpUtils.instance().OpenLoginUi and stop when that returns null. initUi must run only after
 * CurUi is assigned, because initUser and most commands call CurUi.refreshUi. Shared state lives
 * in singletons: HttpUtils holds the current user and a cache of project lists, MyUtils holds a
 * dialog service and the service QR, and EventMgr events trigger a reload of the user.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using System.Windows;
using Newtonsoft.Json;
using System.IO;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Rebar;
using File = System.IO.File;
using MessageBox = System.Windows.MessageBox;
using System.Net.Mail;
using System.Windows.Media.TextFormatting;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;


namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class UserCenterViewModel : ObservableObject
    {
        private readonly ISnackbarService _snackbarService;
        private readonly IContentDialogService _contentDialogService;
        private readonly WindowsProviderService _windowsProviderService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Must be set before initUi or any command runs; refreshUi is called on it without a null
        /// check.
        /// </summary>
        public UserCenterPage CurUi { get; internal set; }

        [ObservableProperty]
        private string _appVersion = string.Empty;

        [ObservableProperty]
        private bool _themeSwitch;

        [ObservableProperty]
        private Visibility _loadingStatus;

        [ObservableProperty]
        private User _curUser;

        [ObservableProperty]
        private IEnumerable<ProjectItem> _projectList;
        IEnumerable<ProjectItem> srcProjectList;


        [ObservableProperty]
        private IEnumerable<ProjectItem> _unlockedProjectList;


        [ObservableProperty]
        private Visibility _showPass = Visibility.Hidden;



        [ObservableProperty]
        private string _tabName = "";

        public UserCenterViewModel(ISnackbarService snackbarService, IContentDialogService contentDialogService, WindowsProviderService windowsProviderService, INavigationService navigationService)
        {
            _snackbarService = snackbarService;
            _contentDialogService = contentDialogService;
            _windowsProviderService = windowsProviderService;
            _navigationService = navigationService;
        }


        /// <summary>
        /// Entry point for the page: sets the version text, subscribes to events, then starts
        /// loading the user without waiting for it.
        /// </summary>
        public void initUi()
        {
            AppVersion = $"版本 - {Assembly.GetEntryAssembly().GetName().Version.ToString().Substring(2)}";
            // The event payload is ignored; any EventMgr event only refetches the user.
            EventMgr.instance().onEvent += OnEventFun;
            initUser();
        }
        /// <summary>
        /// A guest placeholder is assigned before the await so the bindings have a user while the
        /// request runs.
        /// </summary>
        async void initUser()
        {
            User user = new User();
            user.headimgurl = GlobalData.Logo;
            user.nickname = "游客";
            CurUser = user;
            User cur = await HttpUtils.instance().GetUser();
            if (cur != null)
            {
                CurUser = cur;
                // The two tabs are refreshed only when a real user was returned.
                CurUi.refreshUi("MyPublish", "MyBuy");
            }
            // The spinner is hidden whether or not a user was found.
            LoadingStatus = Visibility.Hidden;
        }
        async void OnEventFun(object para)
        {
            // Unlike initUser, the result is assigned without a null check, so CurUser takes
            // whatever GetUser returns.
            CurUser = await HttpUtils.instance().GetUser();
        }

        [RelayCommand]
        public async void OnLoginWx()
        {
            User cur = await HttpUtils.instance().OpenLoginUi(_contentDialogService.GetContentPresenter());
            if (cur != null)
            {
                CurUser = cur;
                CurUi.refreshUi("MyPublish", "MyBuy");
                // After a successful login, the service QR is requested as well.
                MyUtils.instance().GetServiceQr();
            }
        }
        /// <summary>
        /// This method has no RelayCommand attribute, so no command is generated for it.
        /// </summary>
        public async void OnOpenSettingUi()
        {
            SettingUi settingUi = new SettingUi(_contentDialogService.GetContentPresenter());
            await settingUi.ShowAsync();
        }

        [RelayCommand]
        public async void OnAddProject()
        {
            User user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                return;
            }

            // The message box blocks until dismissed, so the prompt always appears before the
            // folder dialog.
            MessageBox.Show("请选择整合包所在文件夹");

            OpenFolderDialog folderBrowserDialog = new OpenFolderDialog
            {
                Multiselect = false,
                InitialDirectory = lastFolder != null ? lastFolder : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            };

            if (folderBrowserDialog.ShowDialog() == true)
            {
                if (folderBrowserDialog.FolderNames.Length == 0)
                {
                    return;
                }
                // With Multiselect off there is one name, so the join adds no newline; for
                // example, "D:\Pack" stays "D:\Pack".
                string folderPath = string.Join("\n", folderBrowserDialog.FolderNames);
                // Remembered so the next dialog opens here; it is also passed to AddProjectUi.
                lastFolder = folderPath;
                string[] files = MyUtils.instance().FindFileTypeInDirectory(folderPath, 0);
                AddProjectUi addProjectUi = new AddProjectUi(MyUtils.instance().contentDialogService.GetContentPresenter(), folderPath, files, lastFolder);
                await addProjectUi.ShowAsync();
            }

        }

        /// <summary>
        /// Stays null until the first folder is picked, which makes the dialog start in My
        /// Documents.
        /// </summary>
        string lastFolder = null;

        [RelayCommand]
        private async Task OpenPrivacy()
        {
            TermsOfUseContentDialog contentDialog = new TermsOfUseContentDialog(MyUtils.instance().contentDialogService.GetContentPresenter());
            await contentDialog.ShowAsync();
        }

        [RelayCommand]
        public async void OpenWalletUi()
        {
            // On a successful login, CurUser and the tabs are updated before the wallet dialog
            // opens.
            User user = await HttpUtils.instance().OpenLoginUi(_contentDialogService.GetContentPresenter());
            if (user == null)
            {
                return;
            }
            CurUser = user;
            CurUi.refreshUi("MyPublish", "MyBuy");
            WalletUi walletUi = new WalletUi(_contentDialogService.GetContentPresenter());
            await walletUi.ShowAsync();
        }

        [RelayCommand]
        public async void OpenShopMember()
        {
            User user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                // Unlike OpenWalletUi, a null user here produces a message rather than a silent
                // return.
                MessageBox.Show("请先登录");
                return;
            }
            CurUser = user;
            ShopMemberUi shopMemberUi = new ShopMemberUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            await shopMemberUi.ShowAsync();
        }


        [RelayCommand]
        public async void LoginOut()
        {
            if (MessageBox.Show("确定要退出登录吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The spinner covers only the logout request; it is hidden before the result is
                // checked.
                LoadingStatus = Visibility.Visible;
                User user = await HttpUtils.instance().Logout();
                LoadingStatus = Visibility.Hidden;
                // The logout is treated as successful only when a user comes back with a null
                // pcid; in every other case nothing changes and no message is shown.
                if (user != null && user.pcid == null)
                {
                    // Clears the shared user so later HttpUtils calls no longer see the old
                    // account.
                    HttpUtils.instance().CurUser = null;
                    // 本账号的列表按地址缓存，换账号后要重新取
                    HttpUtils.instance().ProjectListMap.Remove(GlobalData.Projects);
                    HttpUtils.instance().ProjectListMap.Remove(GlobalData.ProjectsBuy);
                    // The returned object is reused as the guest user, with the openid removed and
                    // the guest logo and nickname set.
                    user.openid = null;
                    user.headimgurl = GlobalData.Logo;
                    user.nickname = "游客";
                    CurUser = user;
                    // Drops the cached service QR so the next login fetches a new one.
                    MyUtils.instance().ServiceQr = null;
                    // Empty tab names are passed to clear both tabs.
                    CurUi.refreshUi("", "");
                    MessageBox.Show("退出登录成功");
                }
            }
        }

        [RelayCommand]
        public async void OnShare()
        {
            User user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                MessageBox.Show("请先登录");
                return;
            }
            CurUser = user;
            try
            {
                // The dialog shows a labelled message, while the clipboard receives only the bare
                // link built from ShareHost and shortid.
                string message = $"专属邀请链接：{GlobalData.ShareHost}/i/{CurUser.shortid}";
                // Clipboard access can throw when another process holds the clipboard, which the
                // catch below turns into a retry message.
                Clipboard.SetDataObject($"{GlobalData.ShareHost}/i/{CurUser.shortid}");
                MessageBox.Show(message, "复制成功，快去分享吧");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("链接异常，请稍后再试");
            }
        }

        [RelayCommand]
        public async void OnPublishProject()
        {
            User user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                MessageBox.Show("请先登录");
                return;
            }
            CurUser = user;
            CurUi.refreshUi("MyPublish", "MyBuy");
            // The upload window is opened through MyUtils' provider, not the injected
            // _windowsProviderService.
            MyUtils.instance().windowsProviderService.Show<UploadPage>();
        }
    }
}
