/*
 * Backs the settings page, initialising once on the first navigation, where it shows the entry
 * assembly version, applies the cached theme, restores the cached language index and fills UserId
 * with a device identifier. Theme and language changes are written to CacheManager under "theme",
 * "LanguageIndex" and "LanguageName". Those cached values are what initialisation reads back on
 * the next run. OnShare and CopyId both open the login dialog through HttpUtils and act only on
 * the user it returns. Other commands copy identifiers to the clipboard or open folders and
 * windows.
 */
using System;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class SettingsViewModel : ObservableObject, INavigationAware
    {
        private readonly ISnackbarService _snackbarService;

        private readonly IContentDialogService _contentDialogService;

        /// <summary>
        /// Opens separate windows by page type; OpenBuyAPI is its only user here.
        /// </summary>
        private readonly WindowsProviderService _windowsProviderService;
        
        /// <summary>
        /// 是否已加载
        /// </summary>
        private bool _isInitialized = false;
                
        /// <summary>
        /// 版本号
        /// </summary>
        [ObservableProperty]
        private string _appVersion = string.Empty;
        
        /// <summary>
        /// id
        /// </summary>
        [ObservableProperty]
        private string _userId;

        /// <summary>
        /// 选中的语言 0:英文 1:中文
        /// </summary>
        [ObservableProperty]
        private int _selectedLanguage = 1;

        [ObservableProperty] private string _vipTitle = "";
        [ObservableProperty] private Visibility _payBtnStatus = Visibility.Collapsed;
        /// <summary>
        /// Set by OnShare only when login returns a user, but CopyId assigns the login result
        /// directly, so after a cancelled login there it becomes null.
        /// </summary>
        [ObservableProperty] private User? _curUser;
        [ObservableProperty] private string? _bindQr;
        [ObservableProperty] private string _wxStatus =  "绑定微信";
        /// <summary>
        /// The Dark default is replaced in InitializeViewModel by the theme actually applied;
        /// OnChangeTheme compares against it to skip re-applying the current theme.
        /// </summary>
        [ObservableProperty]
        private ApplicationTheme _currentApplicationTheme = ApplicationTheme.Dark;

        public SettingsViewModel(
            ISnackbarService snackbarService, IContentDialogService contentDialogService, WindowsProviderService windowsProviderService)
        {
            _snackbarService = snackbarService;
            _contentDialogService = contentDialogService;
            _windowsProviderService = windowsProviderService;
        }

        /// <summary>
        /// Declared async void but awaits nothing; it only guards initialisation so it runs on the
        /// first visit.
        /// </summary>
        public async void OnNavigatedTo()
        {
            if (!_isInitialized)
                InitializeViewModel();

        }

        public void OnNavigatedFrom() { }

        /// <summary>
        /// The flag is set first so a re-entrant navigation cannot start a second initialisation.
        /// initTheme runs before GetAppTheme so the property reflects the cached theme rather than
        /// the default. Assigning SelectedLanguage goes through the generated setter, which skips
        /// OnSelectedLanguageChanging when the value is unchanged. For example, a cached 1 matches
        /// the default of 1, so no culture is set or saved on this path.
        /// </summary>
        private async void InitializeViewModel()
        {
            _isInitialized = true;
            AppVersion = $"版本号 - {System.Reflection.Assembly.GetEntryAssembly().GetName().Version}";
            MyUtils.instance().initTheme();
            CurrentApplicationTheme = ApplicationThemeManager.GetAppTheme();
            var index = CacheManager.instance().GetFromCache("LanguageIndex");
            if (index != null)
            {
                this.SelectedLanguage = Convert.ToInt32(index);
            }
    
            UserId = MyUtils.instance().CreateDeviceIdentifier();

        }

        /// <summary>
        /// Only "Dark" and "HighContrast" are matched; any other parameter, including null, selects
        /// Light. Each branch returns early when that theme is already current, so there is no
        /// re-apply and no cache write. Every change uses the Mica backdrop and stores the theme
        /// name under the "theme" key.
        /// </summary>
        [RelayCommand]
        private void OnChangeTheme(string parameter)
        {
            switch (parameter)
            {
                case "Dark":
                    if (CurrentApplicationTheme == ApplicationTheme.Dark)
                        break;

                    ApplicationThemeManager.Apply(ApplicationTheme.Dark, Controls.WindowBackdropType.Mica, true);
                    CurrentApplicationTheme = ApplicationTheme.Dark;
                    CacheManager.instance().SaveToCache("theme","Dark");
                    break;
                case "HighContrast":
                    if (CurrentApplicationTheme == ApplicationTheme.HighContrast)
                        break;
                    ApplicationThemeManager.Apply(ApplicationTheme.HighContrast, Controls.WindowBackdropType.Mica, true);
                    CurrentApplicationTheme = ApplicationTheme.HighContrast;
                    CacheManager.instance().SaveToCache("theme","HighContrast");
                    break;
                default:
                    if (CurrentApplicationTheme != ApplicationTheme.Light)
                    {
                        ApplicationThemeManager.Apply(ApplicationTheme.Light, Controls.WindowBackdropType.Mica, true);
                        CurrentApplicationTheme = ApplicationTheme.Light;
                        CacheManager.instance().SaveToCache("theme","Light");
                    }

                    break;
            }
        }

        /// <summary>
        /// Runs before the backing field changes and cannot cancel it. 0 sets the current thread's
        /// UI culture to en-US and 1 to zh-CN, then both the index and the culture name are cached.
        /// Any other value still becomes the property value, but leaves the culture and cache
        /// untouched.
        /// </summary>
        partial void OnSelectedLanguageChanging(int value)
        {
            String name = null;
            switch (value)
            {
                case 0:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    name = "en-US";
                    break;
                case 1:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                    name = "zh-CN";
                    break;
                default:
                    return;
            }
            
            CacheManager.instance().SaveToCache("LanguageIndex",value);
            CacheManager.instance().SaveToCache("LanguageName",name);
        }

        
        [RelayCommand]
        public async void  OnShare()
        {
      
            // A null result means the login was not completed, so the user is told to log in and
            // nothing is copied.
            var user =
                    await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
                  
            if (user == null)
            {
                MessageBox.Show("请先登录");
                return;
            }
            this.CurUser = user;
            try
            {
                // The link is ShareHost followed by "/i/" and the user's shortid; a shortid of
                // "abc" gives ShareHost + "/i/abc". A clipboard failure falls to the catch below.
                var message = "专属邀请链接：" +GlobalData.ShareHost+"/i/" + CurUser.shortid;
                System.Windows.Clipboard.SetDataObject(GlobalData.ShareHost + "/i/"+ CurUser.shortid);
                MessageBox.Show(message,"复制成功，快去分享吧");
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("链接异常，请稍后再试");
            }
        }
        
        
        /// <summary>
        /// Copies the device identifier built during initialisation, not the account id, and shows
        /// it in a snackbar for eight seconds.
        /// </summary>
        [RelayCommand]
        void CopyButton_Click()
        {
            try
            {
                System.Windows.Clipboard.SetText(UserId);
                _snackbarService.Show(
                    UserId,
                    "复制我的ID成功",
                    Controls.ControlAppearance.Secondary,
                    new SymbolIcon(SymbolRegular.Copy24),
                    TimeSpan.FromSeconds(8)
                );
            }
            catch (Exception e)
            {
                MessageBox.Show("复制失败，请稍后再试");
            }
            
            
        }


        [RelayCommand]
        void OpenBuyAPI()
        {
            _windowsProviderService.Show<PersonPage>();
        }

        [RelayCommand]
        void BuyGPT()
        {
        }

        [RelayCommand]
        void BuyAPI()
        {
        }
        
        
        [RelayCommand]
        void OpenDownload()
        {
            // Passing null asks MyUtils for its default download path, which Explorer then opens.
            var path = MyUtils.instance().getDownLoadPath(null);
            Process.Start("explorer.exe", path);
        }
        
        [RelayCommand]
        void OpenAi()
        {
            var path = MyUtils.instance().getAiPath();
            Process.Start("explorer.exe", path);
        }



        /// <summary>
        /// Unlike CopyButton_Click this copies the logged-in account's _id. Exceptions from either
        /// the login dialog or the clipboard land in the same catch. A null login result simply
        /// does nothing.
        /// </summary>
        [RelayCommand]
        async void CopyId()
        {
            // 打开登录Ui
            try
            {
                CurUser = await 
                        HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
                if (CurUser != null)
                {
                    System.Windows.Clipboard.SetText(CurUser._id);
               
                    _snackbarService.Show(
                        CurUser._id,
                        "复制我的ID成功",
                        Controls.ControlAppearance.Secondary,
                        new SymbolIcon(SymbolRegular.CopySelect24),
                        TimeSpan.FromSeconds(5)
                    );
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("复制ID失败，请稍后再试");
            }
            
           
        }
        
    }
}
