/*
 * Backs the dashboard page: the constructor hands the injected navigation, window, dialog and
 * snackbar services to the MyUtils singleton and starts a one-time asynchronous initialization.
 * That initialization syncs the theme toggle, loads the current user, shows a pending-review count
 * to users whose uType exceeds 1, and may open a share, password or privacy dialog before
 * reporting GPU details with the user. Commands open the admin window, the settings dialog,
 * folders in Explorer and an environment installer. Theme choices and first-run flags are kept
 * through CacheManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Demo.Mvvm.Views.Windows;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class DashboardViewModel : ObservableObject
    {
        [ObservableProperty] private double _progress = 50;
        [ObservableProperty]
        private ApplicationTheme _currentApplicationTheme = ApplicationTheme.Dark;
        [ObservableProperty]
        private string _shenHeCount;
        [ObservableProperty]
        private ProjectItem _curProjectItem;
        [ObservableProperty] private bool _themeSwitch;
        [ObservableProperty] private Visibility _showPass = Visibility.Collapsed;

        [ObservableProperty] private IEnumerable<ProjectItem> _projectList;
        private IEnumerable<ProjectItem> srcProjectList;
        /// <summary>
        /// Set at the very start of InitializeViewModel, before its first await, so OnNavigatedTo
        /// cannot start a second pass while the first is still running.
        /// </summary>
        private bool _isInitialized = false;
        public readonly INavigationService _navigationService;
        public readonly WindowsProviderService _windowsProviderService;
        public readonly IContentDialogService _contentDialogService;
        public readonly ISnackbarService _snackbarService;
        [ObservableProperty]
        private bool _isExpand = false;

        public DashboardViewModel(INavigationService navigationService,
            WindowsProviderService windowsProviderService,
            IContentDialogService contentDialogService,
            ISnackbarService snackbarService)
        {
            // Other code reads these services from the singleton instead of receiving them
            // directly, such as the dialogs built in InitializeViewModel and InstallEnvs.
            MyUtils.instance().windowsProviderService = windowsProviderService;
            MyUtils.instance().contentDialogService = contentDialogService;
            MyUtils.instance().navigationService = navigationService;
            MyUtils.instance().snackbarService = snackbarService;
            _navigationService = navigationService;
            _windowsProviderService = windowsProviderService;
            _contentDialogService = contentDialogService;
            _snackbarService = snackbarService;


            // The flag is always false in a new instance, so this always starts initialization.
            // The task is not awaited: the constructor returns at the first await inside it, and
            // the rest continues afterwards.
            if (!_isInitialized)
                InitializeViewModel();
        }

        public void OnNavigatedTo()
        {
            if (!_isInitialized) InitializeViewModel();
        }

        /// <summary>
        /// All steps share one try block, so the first exception is logged and every later step is
        /// skipped, including the GPU report.
        /// </summary>
        private async Task InitializeViewModel()
        {
            _isInitialized = true;
            try
            {
                var curTheme=MyUtils.instance().initTheme();
                // Only the exact string "Dark" turns the switch off; any other value, null
                // included, turns it on.
                if (curTheme == "Dark")
                {
                    ThemeSwitch = false;
                }
                else
                {
                    ThemeSwitch = true;
                }
                CurrentApplicationTheme = ApplicationThemeManager.GetAppTheme();
                User curUser = await HttpUtils.instance().GetUser();

                // The review count is only fetched for a signed-in user with uType above 1.
                // Nothing resets ShowPass here, so the label stays collapsed unless the list has
                // entries.
                if (curUser != null && curUser.uType > 1)
                {
                    var projectList = await HttpUtils.instance().GetProjects(GlobalData.ProjectsReview, false);
                    if (projectList != null && projectList.Count > 0)
                    {
                        ShenHeCount = "待审核项目（" + projectList.Count.ToString() + "）";
                        ShowPass = Visibility.Visible;
                    }
                }

                if (MyUtils.instance().shareUserId != null)
                {
                    var toUser = await HttpUtils.instance().GetUserById(MyUtils.instance().shareUserId);
                    // Cleared right after the lookup, whether or not a user was found, so the
                    // share dialog is shown at most once for a given id.
                    MyUtils.instance().shareUserId = null;
                    if (toUser != null)
                    {
                        // A failure while storing the target user is ignored, so the dialog below
                        // still opens.
                        try
                        {
                            MyUtils.instance().uiSendData["toUser"] = toUser;
                        }
                        catch (Exception)
                        {
                        }

                        var contentDialog = new AuthorUi(
                            MyUtils.instance().contentDialogService.GetContentPresenter(), toUser);

                        await contentDialog.ShowAsync();
                    }
                }

                if (GlobalData.AppType == 1)
                {
                    var contentDialog = new PasswordDialog(
                        MyUtils.instance().contentDialogService.GetContentPresenter());

                    // Started without awaiting, so the GPU query and user update below run while
                    // the password dialog is still open.
                    _ = contentDialog.ShowAsync();
                }else if (CacheManager.instance().GetFromCache("Privacy") == null)
                {
                    // On this first run the cached theme is also reset to "Dark".
                    CacheManager.instance().SaveToCache("theme", "Dark");
                    OnOpenPrivacy();
                    // OnOpenPrivacy is async void and returns once the dialog starts, so this flag
                    // is saved as soon as the dialog opens, not when it is closed.
                    CacheManager.instance().SaveToCache("Privacy", "true");
                   
                }
                MyUtils.instance().GetServiceQr();
                var gpuInfos = await NvidiaSmiHelper.instance().GetAllGPUs();
                if (curUser != null)
                {
                    curUser.GpuInfos = gpuInfos;
                    HttpUtils.instance().UpdateUser(curUser);
                }
            }
            catch (Exception e)
            {
                MyLogger.Instance.Error(e,"主页出错");
            }
        }

        [RelayCommand]
        public void OpenAdminWindow()
        {
            // Invoke runs the call on the UI thread and blocks the caller until the window has
            // been shown, so the command also works when called from another thread.
            Application.Current.Dispatcher.Invoke(delegate
            {
                _windowsProviderService.Show<AdminWindow>();
                
            });
            
        }

        public async void OnOpenPrivacy()
        {
            var contentDialog = new TermsOfUseContentDialog(_contentDialogService.GetContentPresenter());

            await contentDialog.ShowAsync();
        }

       public void openTutorial(string tutorialUrl)
        {
           MyUtils.openWeb(tutorialUrl);
        }

        [RelayCommand]
        public async Task OpenSetting()
        {
            var contentDialog = new SettingUi(_contentDialogService.GetContentPresenter());

            await contentDialog.ShowAsync();
        }

        public void OnChangeTheme(string parameter)
        {
            switch (parameter)
            {
                case "Dark":
                    // When Dark is already the current theme, nothing is re-applied or written to
                    // the cache.
                    if (CurrentApplicationTheme == ApplicationTheme.Dark)
                    break;

                    Wpf.Ui.Appearance.ApplicationThemeManager.Apply(Wpf.Ui.Appearance.ApplicationTheme.Dark, Wpf.Ui.Controls.WindowBackdropType.Mica);
                    CurrentApplicationTheme = ApplicationTheme.Dark;
                    CacheManager.instance().SaveToCache("theme", "Dark");
                    break;

                case "HighContrast":
                    if (CurrentApplicationTheme == ApplicationTheme.HighContrast)
                        break;

                    Wpf.Ui.Appearance.ApplicationThemeManager.Apply(ApplicationTheme.HighContrast, Wpf.Ui.Controls.WindowBackdropType.Mica);
                    CurrentApplicationTheme = ApplicationTheme.HighContrast;
                    CacheManager.instance().SaveToCache("theme", "HighContrast");
                    break;

                // Any parameter other than "Dark" or "HighContrast", including null, selects
                // Light. Light is only applied and cached when it is not already current.
                default:
                    if (CurrentApplicationTheme != ApplicationTheme.Light)
                    {
                        Wpf.Ui.Appearance.ApplicationThemeManager.Apply(ApplicationTheme.Light, Wpf.Ui.Controls.WindowBackdropType.Mica);
                        CurrentApplicationTheme = ApplicationTheme.Light;
                        CacheManager.instance().SaveToCache("theme", "Light");
                    }

                    break;
            }
        }
        [RelayCommand]
        public void OnOpenAiPath()
        {
          // If the folder does not exist, the user gets a message box and Explorer is not started.
          string curAiPath=  MyUtils.instance().getAiPath();
          if (!Directory.Exists(curAiPath))
          {
              System.Windows.MessageBox.Show("未安装任何项目");
              return;
          }
          Process.Start("explorer.exe",curAiPath);

        }
        [RelayCommand]
        public void OnOpenDownloadPath()
        {
            // A null argument is passed to get the download folder; as with the AI path, Explorer
            // only opens when the folder exists.
            string downloadPath=  MyUtils.instance().getDownLoadPath(null);
            if (!Directory.Exists(downloadPath))
            {
                System.Windows.MessageBox.Show("未下载任何项目");
                return;
            }
            Process.Start("explorer.exe",downloadPath);

        }
        
        [RelayCommand]
        public void InstallEnvs()
        {
            // Both environments start checked, so confirming the dialog unchanged selects both of
            // them.
            var envs = new ObservableCollection<EnvItem>()
            {
                new EnvItem() { Content = "Cpp", IsChecked = true },
                new EnvItem() { Content = "Ollama", IsChecked = true },
            };
            // The dialog service comes from the MyUtils singleton that the constructor filled in.
            EnvRequire.instance().ShowEnvs(MyUtils.instance().contentDialogService,envs);
        }
    }
}
