/*
 * View model for a home page. The constructor copies the injected navigation, window, dialog and
 * snackbar services into its own fields and into the shared MyUtils instance, then starts
 * InitializeViewModel. OnNavigatedTo also starts it, and the _isInitialized flag keeps it to a
 * single run. That startup sets the theme switch, loads the current user and review count, and
 * shows any pending share, password or privacy dialog. It then reports GPU data to the server. The
 * remaining commands open a window, folders or dialogs, and switch the theme, saving the choice to
 * the cache.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using System;
using System.Windows;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Demo.Mvvm.Views.Windows;
using Wpf.Ui.Demo.Mvvm.Models;
using System.Collections.Generic;
using Wpf.Ui.Demo.Mvvm.Services;
using System.Threading.Tasks;
using System.Windows.Media.Effects;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Collections.ObjectModel;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class HumanPageVM : ObservableObject
    {
        /// <summary>
        /// Starts at 50; the attribute generates a public Progress property that raises change
        /// notifications.
        /// </summary>
        [ObservableProperty]
        private double _progress = 50;
        /// <summary>
        /// Stays null unless the user's uType is above 1 and at least one project is waiting for
        /// review.
        /// </summary>
        [ObservableProperty]
        private string _shenHeCount;

        [ObservableProperty]
        private ProjectItem _curProjectItem;

        [ObservableProperty]
        private ApplicationTheme _currentApplicationTheme = ApplicationTheme.Dark;

        [ObservableProperty]
        private bool _themeSwitch;

        [ObservableProperty]
        IEnumerable<ProjectItem> _projectList;
        IEnumerable<ProjectItem> srcProjectList;

        /// <summary>
        /// Set to true at the very start of InitializeViewModel, so the constructor and
        /// OnNavigatedTo together trigger it only once.
        /// </summary>
        bool _isInitialized = false;
        public readonly INavigationService _navigationService;
        public readonly WindowsProviderService _windowsProviderService;
        public readonly IContentDialogService _contentDialogService;
        public readonly ISnackbarService _snackbarService;
        public HumanPageVM(
            INavigationService navigationService,
            WindowsProviderService windowsProviderService,
           IContentDialogService contentDialogService,
            ISnackbarService snackbarService)
        {
            // The services go into the MyUtils singleton before initialization starts, because
            // InitializeViewModel and InstallEnvs get the dialog presenter through MyUtils rather
            // than through these fields.
            MyUtils.instance().windowsProviderService = windowsProviderService;
            MyUtils.instance().contentDialogService = contentDialogService;
            MyUtils.instance().navigationService = navigationService;
            MyUtils.instance().snackbarService = snackbarService;

            _navigationService = navigationService;
            _windowsProviderService = windowsProviderService;
            _contentDialogService = contentDialogService;
            _snackbarService = snackbarService;
            // The returned task is not awaited. The constructor resumes as soon as
            // InitializeViewModel reaches its first await, and errors are handled inside that
            // method.
            if (!_isInitialized)
                InitializeViewModel();

        }


        [ObservableProperty]
        private bool _isExpand = false;

        public void OnNavigatedTo()
        {
            if (!_isInitialized)
                InitializeViewModel();
        }

        private async Task InitializeViewModel()
        {
            // Set before any await, so a call to OnNavigatedTo while the network calls are still
            // pending does not start a second run.
            _isInitialized = true;
            try
            {
                // Only the exact string "Dark" turns the switch off; any other result turns it on.
                // CurrentApplicationTheme is then read from the theme manager.
                if (MyUtils.instance().initTheme() == "Dark")
                {
                    ThemeSwitch = false;
                }
                else
                {
                    ThemeSwitch = true;
                }
                CurrentApplicationTheme = ApplicationThemeManager.GetAppTheme();

                User curUser = await HttpUtils.instance().GetUser();
                // The review count is fetched only for users whose uType is 2 or higher, and
                // ShowPass becomes Visible only when that list has entries.
                if (curUser != null && curUser.uType > 1)
                {
                    var all = await HttpUtils.instance().GetProjects(GlobalData.ProjectsReview, false);
                    if (all != null && all.Count > 0)
                    {
                        ShenHeCount = "待审核项目（" + all.Count + "）";
                        ShowPass = Visibility.Visible;
                    }
                }

                // shareUserId is cleared after the lookup, so the author dialog appears for a
                // given share only once, even if the user is not found.
                if (MyUtils.instance().shareUserId != null)
                {
                    var user = await HttpUtils.instance().GetUserById(MyUtils.instance().shareUserId);
                    MyUtils.instance().shareUserId = null;
                    if (user != null)
                    {
                        try
                        {
                            // The user is stored under "toUser" before the dialog opens. A failed
                            // store is ignored, so the dialog still opens.
                            MyUtils.instance().uiSendData["toUser"] = user;
                        }
                        catch (Exception ex) { 
                        
                        }
                        AuthorUi authorUi = new AuthorUi(MyUtils.instance().contentDialogService.GetContentPresenter(), user);
                        await authorUi.ShowAsync();
                    }
                }
         
                // When AppType is 1, the password dialog is started without awaiting. Otherwise,
                // on a first run with no "Privacy" cache entry, the theme is saved as Dark and the
                // terms dialog opens.
                if (GlobalData.AppType == 1)
                {
                    PasswordDialog passwordDialog = new PasswordDialog(MyUtils.instance().contentDialogService.GetContentPresenter());
                    _ = passwordDialog.ShowAsync();
                }
                else
                {
                    if(CacheManager.instance().GetFromCache("Privacy")==null)
                    {
                        CacheManager.instance().SaveToCache("theme", "Dark");
                        // OnOpenPrivacy is async void, so it returns at its first await, and
                        // "Privacy" is saved while the terms dialog is still open.
                        OnOpenPrivacy();
                        CacheManager.instance().SaveToCache("Privacy", "true");
                    }
                }

                MyUtils.instance().GetServiceQr();


                

                // 性能报告
                if (curUser != null)
                {
                    // GPU data is gathered only when a user was loaded; the UpdateUser call that
                    // sends it is not awaited.
                    var gpuInfos = await NvidiaSmiHelper.instance().GetAllGPUs();
                    curUser.GpuInfos = gpuInfos;
                    HttpUtils.instance().UpdateUser(curUser);
                }
            }catch(Exception ex)
            {
                // Any exception ends the rest of initialization here. Because _isInitialized is
                // already true, later navigation does not retry.
                MyLogger.Instance.Error(ex,"主页出错");
            }
        }

        [RelayCommand]
        public void OpenAdminWindow()
        {
            // Invoke runs the window creation synchronously on the UI thread, whichever thread
            // calls the command.
            App.Current.Dispatcher.Invoke(() =>
            {
                _windowsProviderService.Show<AdminWindow>();
            });

        }



        /// <summary>
        /// 打开个人教程
        /// </summary>
        /// <param name="tutorialUrl"></param>
        public void openTutorial(string tutorialUrl)
        {
            // Passes the URL through unchanged to MyUtils.openWeb.
            MyUtils.openWeb(tutorialUrl);
        }

        [RelayCommand]
        public async Task OpenSetting()
        {
            
            SettingUi settingUi = new SettingUi(_contentDialogService.GetContentPresenter());
            await settingUi.ShowAsync();
        }

        [ObservableProperty]
        private Visibility _showPass = Visibility.Hidden;
        /// <summary>
        /// 隐私协议
        /// </summary>
        public async void OnOpenPrivacy()
        {
            TermsOfUseContentDialog termsUi = new TermsOfUseContentDialog(_contentDialogService.GetContentPresenter());
            await termsUi.ShowAsync();
        }
        /// <summary>
        /// 监听自定义事件回调
        /// </summary>
        /// <param name="parameter"></param>
        public void OnChangeTheme(string parameter)
        {
            // "Dark" and "HighContrast" match exactly; any other value, including null, selects
            // Light. Each branch returns early when that theme is already current. Otherwise it
            // applies the theme with a Mica backdrop, updates the property and saves the name
            // under "theme".
            switch (parameter)
            {
                case "Dark":
                    if (CurrentApplicationTheme == ApplicationTheme.Dark) break;

                    ApplicationThemeManager.Apply(ApplicationTheme.Dark, WindowBackdropType.Mica);
                    CurrentApplicationTheme = ApplicationTheme.Dark;
                    CacheManager.instance().SaveToCache("theme", "Dark");
                    break;
                case "HighContrast":
                    if (CurrentApplicationTheme == ApplicationTheme.HighContrast) break;

                    ApplicationThemeManager.Apply(ApplicationTheme.HighContrast, WindowBackdropType.Mica);
                    CurrentApplicationTheme = ApplicationTheme.HighContrast;
                    CacheManager.instance().SaveToCache("theme", "HighContrast");
                    break;
                default:
                    if (CurrentApplicationTheme != ApplicationTheme.Light)
                    {
                        ApplicationThemeManager.Apply(ApplicationTheme.Light, WindowBackdropType.Mica);
                        CurrentApplicationTheme = ApplicationTheme.Light;
                        CacheManager.instance().SaveToCache("theme", "Light");
                    }

                    break;
            }
        }

        [RelayCommand]
        public void OnOpenAiPath()
        {
            // Explorer opens only if the folder exists; otherwise a message box reports that
            // nothing is installed.
            string aiPath = MyUtils.instance().getAiPath();
            if (System.IO.Directory.Exists(aiPath))
            {
                System.Diagnostics.Process.Start("explorer.exe", aiPath);
            }
            else
            {
                System.Windows.MessageBox.Show("未安装任何项目");
            }
        }

        [RelayCommand]
        public void OnOpenDownloadPath()
        {
            // null is passed as the argument; the folder opens only if it exists, and otherwise a
            // message box reports that nothing was downloaded.
            string downloadPath = MyUtils.instance().getDownLoadPath(null);
            if (System.IO.Directory.Exists(downloadPath))
            {
                System.Diagnostics.Process.Start("explorer.exe", downloadPath);
            }
            else
            {
                System.Windows.MessageBox.Show("未下载任何项目");
            }
        }

        [RelayCommand]
        public void InstallEnvs()
        {
            // Builds two entries, Cpp and Ollama, both checked, and hands them with the shared
            // dialog service to EnvRequire.ShowEnvs.
            ObservableCollection<EnvItem> envList = new ObservableCollection<EnvItem>();

            envList.Add(new EnvItem
            {
                Content = "Cpp",
                IsChecked = true
            });
            envList.Add(new EnvItem
            {
                Content = "Ollama",
                IsChecked = true

            });
            EnvRequire.instance().ShowEnvs(MyUtils.instance().contentDialogService, envList);
        }
    }
}
