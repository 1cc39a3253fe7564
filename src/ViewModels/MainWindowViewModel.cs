/*
 * Backs the main window: it fills the sidebar and footer navigation lists, starts background
 * start-up work, and exposes commands for sharing, adding an existing project folder, opening
 * folders in Explorer and showing settings. The constructor calls InitializeViewModel, which
 * builds navigation first and then hands the slower work to Task.Run, so construction returns
 * without waiting for it. That work reads GPU data from NvidiaSmiHelper, starts an AutoUpdater.NET
 * check and reads a cached page setting. Results from background callbacks reach bound properties
 * through the WPF dispatcher. Sharing and adding a project first need a logged-in user from
 * HttpUtils' login dialog, shown in the content presenter that MyUtils holds.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Wpf.Ui.Demo.Mvvm.Models;
using AutoUpdaterDotNET;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Wpf.Ui.Demo.Mvvm.Assets;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Button = Wpf.Ui.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using System.Net.Http;
using System.Collections.Generic;
using System.Net.Http.Json;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using Wpf.Ui.Demo.Mvvm.Services;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class MainWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Set to true only at the end of InitializeViewModel, after the background task has been
        /// queued but not necessarily finished.
        /// </summary>
        private bool _isInitialized;

        [ObservableProperty]
        private string _applicationTitle = string.Empty;

        [ObservableProperty]
        private ObservableCollection<object> _navigationItems = new();

        [ObservableProperty]
        private ObservableCollection<object> _navigationFooter = new();

        /// <summary>
        /// Latest GPU data from the helper's callback, also stored on MyUtils.instance(); both are
        /// assigned on the UI thread.
        /// </summary>
        [ObservableProperty]
        private GpuInfo _myGpuInfo;


        [ObservableProperty] private string _selectedItemContent = string.Empty;


        [ObservableProperty]
        private string _openedFolderPath = string.Empty;
        /// <summary>
        /// Folder picked by the last add-project dialog; while it is null the dialog opens in the
        /// user's Documents folder.
        /// </summary>
        private String lastFolder = null;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Bound switch state, written by the start-up task in InitializeViewModel.
        /// </summary>
        [ObservableProperty]
        private bool _pageMyModelSwitch = false;

        [ObservableProperty]
        private Visibility _myLoading = Visibility.Collapsed;

        [ObservableProperty]
        private Visibility _showPass = Visibility.Collapsed;

        [ObservableProperty]
        private bool _toggleSwitch_Checked = false;

        /// <summary>
        /// _isInitialized is always false on a new instance, so InitializeViewModel runs on every
        /// construction.
        /// </summary>
        public MainWindowViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            if (!_isInitialized)
                InitializeViewModel();
        }

        private void InitializeViewModel()
        {
            ApplicationTitle = Resources.AppName;

            // Four fixed main entries; each TargetPageType is the page the navigation view opens
            // when that entry is selected.
            NavigationItems = new ObservableCollection<object>
            {
                new Wpf.Ui.Controls.NavigationViewItem()
                {
                    Content = Resources.Github,
                    Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.Github24 },
                    TargetPageType = typeof(DashboardPage)
                },
                new Wpf.Ui.Controls.NavigationViewItem()
                {
                    Content = Resources.Cloud,
                    Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.Cloud24 },
                    TargetPageType = typeof(CloudPage)
                },
                new Wpf.Ui.Controls.NavigationViewItem()
                {
                    Content = Resources.Workflow,
                    Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.Workflow24 },
                    TargetPageType = typeof(DataPage)
                },
                new Wpf.Ui.Controls.NavigationViewItem()
                {
                    Content = Resources.Human ,
                    Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.People24 },
                    TargetPageType = typeof(HumanPage)
                },
            };

            // With AppType 1 the footer shows only Installed and Help; any other value adds
            // Settings and UserCenter, giving four entries.
            if (GlobalData.AppType == 1)
                NavigationFooter = new ObservableCollection<object>
                {
                   new Wpf.Ui.Controls.NavigationViewItem()
                    {
                        Content = Resources.Installed,
                        Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.Apps24 },
                        TargetPageType = typeof(PageMy)
                    },
                    new Wpf.Ui.Controls.NavigationViewItem()
                    {
                        Content = Resources.Help,
                        Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.Info24 },
                        TargetPageType = typeof(HelpPage)
                    }
                };
            else
                NavigationFooter = new ObservableCollection<object>
                {
                    new Wpf.Ui.Controls.NavigationViewItem()
                    {
                        Content = Resources.Installed,
                        Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.Apps24 },
                        TargetPageType = typeof(PageMy)
                    },
                    new Wpf.Ui.Controls.NavigationViewItem()
                    {
                        Content = Resources.Help,
                        Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.Info24 },
                        TargetPageType = typeof(HelpPage)
                    },
                     new Wpf.Ui.Controls.NavigationViewItem()
                    {
                        Content = Resources.Settings,
                        Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.Settings24 },
                        TargetPageType = typeof(SettingsPage)
                    },
                    new Wpf.Ui.Controls.NavigationViewItem()
                    {
                        Content = Resources.UserCenter,
                        Icon = new Wpf.Ui.Controls.SymbolIcon { Symbol = Wpf.Ui.Controls.SymbolRegular.PersonCircle24 },
                        TargetPageType = typeof(UserCenterPage)
                    }
                };

            // A single try covers the GPU query, the update check and the cache read, so an
            // exception in an earlier step skips the later ones and is only logged.
            Task.Run(() =>
           {
               try
               {
                   // The callback may run off the UI thread, so the properties are set through the
                   // dispatcher; it is skipped when App.Current is null, and errors in the
                   // assignment are swallowed.
                   NvidiaSmiHelper.instance().ExecuteCommandAsync((GpuInfo _gpuInfo) =>
                   {
                       if (App.Current != null)
                       {
                           App.Current.Dispatcher.Invoke(
                               () =>
                               {
                                   try
                                   {
                                       MyGpuInfo = _gpuInfo;
                                       MyUtils.instance().MyGpuInfo = _gpuInfo;
                                   }
                                   catch (Exception) { }
                               }
                               );
                       }
                   }
                   );

                   // Subscribing to CheckForUpdateEvent makes AutoUpdater.NET pass its result to
                   // AutoUpdaterOnCheckForUpdateEvent instead of showing its own dialog; it is
                   // attached before Start so the first check reaches it.
                   AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
                   AutoUpdater.Start(GlobalData.UpdateXML);

                   AutoUpdater.AppTitle = "亦为AI";

                   // Example: a cached "off" gives false; a missing entry or any other value, such
                   // as "on", gives true.
                   var pageMyModel = CacheManager.instance().GetFromCache("PageMyModel");
                   if (pageMyModel != null && ((String)pageMyModel).Equals("off"))
                   {
                       PageMyModelSwitch = false;
                   }
                   else
                   {
                       PageMyModelSwitch = true;
                   }
               }
               catch (Exception ex)
               {
                   MyLogger.Instance.Error(ex, "检查更新出错");
               }
           }
            );
            // Marked initialized once the background task is queued, not when it completes.
            _isInitialized = true;
        }

        /// <summary>
        /// A null args is ignored; otherwise the user is asked only when IsUpdateAvailable is true,
        /// and answering Yes starts the download.
        /// </summary>
        private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            if (args != null)
            {
                if (args.IsUpdateAvailable)
                    if (System.Windows.Forms.MessageBox.Show(@"新版本 " + args.CurrentVersion + @" 可用。要现在更新吗？", @"更新可用",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Information).Equals(DialogResult.Yes))
                    {
                        // When DownloadUpdate returns true the application is shut down; a false
                        // result leaves it running.
                        try
                        {
                            //You can use Download Update dialog used by AutoUpdater.NET to download the update.

                            if (AutoUpdater.DownloadUpdate(args))
                            {
                                // 更新事件可能不在界面线程上触发
                                App.Current.Dispatcher.Invoke(() => App.Current.Shutdown());
                            }
                        }
                        catch (Exception exception)
                        {
                            // Download failures are shown in a WinForms box titled with the
                            // exception type name, and the app keeps running.
                            System.Windows.Forms.MessageBox.Show(exception.Message, exception.GetType().ToString(), MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                    }
            }
        }

        /// <summary>
        /// Generates ShareInstalledCommand: after login it copies the share link to the clipboard
        /// and shows it.
        /// </summary>
        [RelayCommand]
        private async Task ShareInstalled()
        {
            // A null user is treated as not logged in and ends the command with a prompt.
            User currentUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (currentUser == null)
                MessageBox.Show("请先登录");
            else
            {
                try
                {
                    // Example: with shortid "abc" the link is ShareHost followed by
                    // /i/abc?installed=1.
                    String message = $"🔔 我的全部已装AI项目\r\n---------------------\u200B\r\n🚀 下载链接：{GlobalData.ShareHost}/i/{currentUser.shortid}?installed=1";
                    // Clipboard access can throw while another process holds the clipboard; the
                    // catch turns any such failure into a generic retry message.
                    System.Windows.Clipboard.SetDataObject(message);
                    System.Windows.MessageBox.Show(message, "专属链接复制成功，快去分享吧");
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("链接异常，请稍后再试");
                }
            }
        }

        #region 添加已有项目支持
        /// <summary>
        /// The RelayCommand generator drops the On prefix, so this appears as AddProjectCommand.
        /// Steps: require login, pick one folder, scan it, then show AddProjectUi.
        /// </summary>
        [RelayCommand]
        public async void OnAddProject()
        {
            User currentUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (currentUser == null)
            {
                MessageBox.Show("请先登录");
                return;
            }
            MessageBox.Show("请选择整合包所在文件夹");
            // The dialog starts in the last chosen folder so repeated additions begin where the
            // previous one ended.
            OpenFolderDialog openFolderDialog = new OpenFolderDialog()
            {
                Multiselect = false,
                InitialDirectory = lastFolder != null ? lastFolder : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };
            // A cancelled dialog returns false, and a null result also counts as false through
            // GetValueOrDefault.
            if (!openFolderDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            if (openFolderDialog.FolderNames.Length == 0)
            {
                return;
            }
            // Multiselect is off, so the join yields one path; it is shown through
            // OpenedFolderPath and remembered as the next starting folder.
            OpenedFolderPath = String.Join("\n", openFolderDialog.FolderNames);
            lastFolder = OpenedFolderPath;
            // The folder's file list from MyUtils goes with the path to AddProjectUi, which is
            // awaited so the command ends only when the dialog closes.
            string[] files = MyUtils.instance().FindFileTypeInDirectory(OpenedFolderPath, 0);
            AddProjectUi dialog = new AddProjectUi(MyUtils.instance().contentDialogService.GetContentPresenter(), OpenedFolderPath, files, lastFolder);
            await dialog.ShowAsync();
        }
        #endregion

        /// <summary>
        /// Generated as OpenAiPathCommand; launches Explorer at the folder returned by getAiPath.
        /// </summary>
        [RelayCommand]
        public void OnOpenAiPath()
        {
            String aiPath = MyUtils.instance().getAiPath();
            System.Diagnostics.Process.Start("explorer.exe", aiPath);
        }

        /// <summary>
        /// Same as the AI folder command, using getDownLoadPath with a null argument.
        /// </summary>
        [RelayCommand]
        public void OnOpenDownloadPath()
        {
            String downLoadPath = MyUtils.instance().getDownLoadPath(null);
            System.Diagnostics.Process.Start("explorer.exe", downLoadPath);
        }

        [RelayCommand]
        public void OnOpenSettingUi()
        {
            SettingUi settingUi = new SettingUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            // ShowAsync is not awaited, so the command returns while the settings dialog is still
            // open.
            settingUi.ShowAsync();
        }


    }
}
