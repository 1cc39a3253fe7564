/*
 * Backs the data page. On first navigation it registers itself with the MyUtils singleton and
 * matches the theme toggle to the cached theme. Its commands start a local ComfyUI engine, open
 * the output and workflow folders, and show the install and settings dialogs. To start an engine,
 * Boot gets the CUDA and port values from MyUtils; if an engine on that port is already
 * registered, it just opens that engine's page. Otherwise it picks a Python environment and a CUDA
 * folder under the AI path, adds an Engine to MyUtils.Engines and launches it through ExecuteFile.
 * An entry leaves that shared list when launching throws or when the process callback reports no
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using Wpf.Ui.Appearance;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Demo.Mvvm.Views.Windows;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class DataViewModel : ObservableObject
    {
        public DataPage DataPageUI { get; internal set; }

        /// <summary>
        /// The toolkit generates a notifying CurrentApplicationTheme property from this field, and
        /// OnChangeTheme compares against it so the theme it already shows is not applied again.
        /// </summary>
        [ObservableProperty]
        private ApplicationTheme _currentApplicationTheme = ApplicationTheme.Dark;

        /// <summary>
        /// False when the cached theme is "Dark" and true for any other value, as set in
        /// InitializeViewModel.
        /// </summary>
        [ObservableProperty]
        private bool _themeSwitch = false;

        [ObservableProperty]
        private double _progress = 50;

        [ObservableProperty]
        private string _shenHeCount;

        [ObservableProperty]
        private bool _isExpand = false;

        [ObservableProperty]
        private IEnumerable<ProjectItem> _projectList;

        /// <summary>
        /// Holds the latest process passed to RunComfyUI's callback, including null when that
        /// callback reports none.
        /// </summary>
        [ObservableProperty]
        private Process _myProcess;

        public readonly INavigationService _navigationService;
        public readonly WindowsProviderService _windowsProviderService;
        public readonly IContentDialogService _contentDialogService;
        public readonly ISnackbarService _snackbarService;

        private bool _isInitialized = false;
        private IEnumerable<ProjectItem>? srcProjectList;

        /// <summary>
        /// The services are also copied into the MyUtils singleton so that code without this view
        /// model can reach them.
        /// </summary>
        public DataViewModel(
            INavigationService navigationService,
            WindowsProviderService windowsProviderService,
            IContentDialogService contentDialogService,
            ISnackbarService snackbarService
        )
        {
            MyUtils.instance().windowsProviderService = windowsProviderService;
            MyUtils.instance().contentDialogService = contentDialogService;
            MyUtils.instance().navigationService = navigationService;
            MyUtils.instance().snackbarService = snackbarService;
            _navigationService = navigationService;
            _windowsProviderService = windowsProviderService;
            _contentDialogService = contentDialogService;
            _snackbarService = snackbarService;
        }

        /// <summary>
        /// Only the first navigation initializes, because InitializeViewModel sets the flag before
        /// doing anything else.
        /// </summary>
        public void OnNavigatedTo()
        {
            if (!_isInitialized)
                InitializeViewModel();
        }

        private async Task InitializeViewModel()
        {
            _isInitialized = true;
            // Publishes this instance through MyUtils so other code can reach the page's bound
            // properties.
            MyUtils.instance().DataViewModelInstance = this;

            // Any value other than "Dark", including null, turns the switch on.
            string theme = MyUtils.instance().initTheme();
            if (theme == "Dark")
                ThemeSwitch = false;
            else
                ThemeSwitch = true;
            // Reads the theme the manager actually has applied rather than trusting the cached
            // string.
            CurrentApplicationTheme = ApplicationThemeManager.GetAppTheme();
            HttpUtils.instance().GetComfyUIs();
        }

        [RelayCommand]
        public async void BootComfyUI()
        {
            Boot();
        }

        /// <summary>
        /// "Dark" and "HighContrast" map to those themes and any other string maps to Light. Each
        /// branch returns early if that theme is already current. Otherwise it applies the theme,
        /// updates the property and saves the name under the "theme" cache key for initTheme to
        /// restore.
        /// </summary>
        public void OnChangeTheme(string parameter)
        {
            switch (parameter)
            {
                case "Dark":
                    {
                        if (CurrentApplicationTheme == ApplicationTheme.Dark)
                            break;

                        ApplicationThemeManager.Apply(ApplicationTheme.Dark);
                        CurrentApplicationTheme = ApplicationTheme.Dark;
                        CacheManager.instance().SaveToCache("theme", "Dark");
                        break;
                    }

                case "HighContrast":
                    {
                        if (CurrentApplicationTheme == ApplicationTheme.HighContrast)
                            break;

                        ApplicationThemeManager.Apply(ApplicationTheme.HighContrast);
                        CurrentApplicationTheme = ApplicationTheme.HighContrast;
                        CacheManager.instance().SaveToCache("theme", "HighContrast");
                        break;
                    }
                default:
                    {
                        if (CurrentApplicationTheme == ApplicationTheme.Light)
                            break;

                        ApplicationThemeManager.Apply(ApplicationTheme.Light);
                        CurrentApplicationTheme = ApplicationTheme.Light;
                        CacheManager.instance().SaveToCache("theme", "Light");
                        break;
                    }
            }
        }

        [RelayCommand]
        public async void StopComfyUI()
        {
            // Nothing is stopped here: the message asks the user to save their data and close the
            // command window by hand.
            MessageBox.Show("为了您的数据安全，请保存好数据后再关闭。", "请手动关闭命令弹窗");
        }

        public async void Boot()
        {
            // 不带工作流：用已安装的 python 环境和 CUDA 版本，显卡和端口按工作流项目的默认选
            var (cuda, port) = MyUtils.instance().BootArgs(new ProjectItem(), null, null);
            if (MyUtils.instance().Engines.Any(e => e.port == port))
            {
                MyUtils.openWeb($"http://127.0.0.1:{port}");//打开已有
                return;
            }
            var comfyUIs = await HttpUtils.instance().GetComfyUIs();
            // A null result shows a network error and returns before anything is registered.
            if (comfyUIs == null)
            {
                MessageBox.Show("无法获取环境数据", "网络异常");
                return;
            }
            string comfyDir = Path.Combine(MyUtils.instance().getAiPath(), "comfyui");
            // Sorts entries by ascending index and takes the first whose name is neither "ComfyUI"
            // nor "env" and has a folder under comfyui. For entries env (index 0) and envA (index
            // 1) with an envA folder present, envA is chosen. The result is null when nothing
            // matches.
            string python = comfyUIs.OrderBy(c => c.index).Select(c => c.name).FirstOrDefault(name => name != "ComfyUI" && name != "env" && Directory.Exists(Path.Combine(comfyDir, name)));
            string cudaDir = Path.Combine(comfyDir, "CUDA");
            // The first subfolder name of comfyui\CUDA, or null when that folder is missing or has
            // no subfolders.
            string CUDA = Directory.Exists(cudaDir) ? Directory.GetDirectories(cudaDir).Select(Path.GetFileName).FirstOrDefault() : null;
            var engineItem = new Engine() { port = port, gpu = cuda, python = python };
            // Registered before launching so a second Boot on the same port opens the page
            // instead, and so the callback can remove the entry.
            MyUtils.instance().Engines.Add(engineItem);
            try
            {
                // A null process means the engine is gone, so any shared process is stopped
                // through WorkflowHttpServer and the entry is removed from Engines.
                ExecuteFile.instance.RunComfyUI(myProcess =>
                {
                    MyProcess = myProcess;
                    engineItem.process = myProcess;
                    if (myProcess == null)
                    {
                        if (engineItem.shareProcess != null)
                        {
                            WorkflowHttpServer.instance.StopProcess(engineItem.shareProcess);
                        }
                        MyUtils.instance().Engines.Remove(engineItem);
                    }
                }, python, CUDA, cuda, port);
                // Recorded only when RunComfyUI returns without throwing.
                MyUtils.instance().ComfyUIPort = port;
            }
            catch (Exception e)
            {
                // 没启动成功，不留登记，下次还能启动
                MyUtils.instance().Engines.Remove(engineItem);
                MessageBox.Show(e.Message, "启动异常");
            }
        }

        [RelayCommand]
        public async void InstallComfyUIEnvs()
        {
            // The install dialog is not awaited, so the command finishes at once while the dialog
            // stays open.
            _ = new EnvComfyUI(_contentDialogService.GetContentPresenter()).ShowAsync();
        }

        [RelayCommand]
        public void OpenOutput()
        {
            // If comfyui\ComfyUI\output does not exist, no images have been generated yet and the
            // user is told so instead of Explorer opening.
            string aiPath = Path.Combine(MyUtils.instance().getAiPath(), "comfyui", "ComfyUI", "output");

            if (Directory.Exists(aiPath))
                Process.Start("explorer.exe", aiPath);
            else
                MessageBox.Show("未生成任何图片");
        }

        [RelayCommand]
        public void OpenWorkflow()
        {
            // Same pattern for comfyui\workflow, where a missing folder means no workflow has been
            // downloaded.
            string workflowsPath = Path.Combine(MyUtils.instance().getAiPath(), "comfyui", "workflow");

            if (Directory.Exists(workflowsPath))
                Process.Start("explorer.exe", workflowsPath);
            else
                MessageBox.Show("未下载任何工作流");
        }

        [RelayCommand]
        public void MakeWorkflow()
        {
            // Uses the windows provider that the constructor stored in MyUtils, the same instance
            // as _windowsProviderService.
            MyUtils.instance().windowsProviderService.Show<HomePage>();
        }

        [RelayCommand]
        public async Task OpenSetting()
        {
            // Awaited, so the generated async command keeps running until the settings dialog
            // closes.
            await new SettingUi(_contentDialogService.GetContentPresenter()).ShowAsync();
        }
    }
}
