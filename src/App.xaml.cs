/*
 * Boots the desktop app: on startup it shows a tray icon, registers the "aistore" link scheme,
 * reads project and user ids from a launching link, shows a splash window, applies the cached UI
 * language and starts the generic host. The host's container holds one shared instance of each
 * listed window, page and view model, and GetService is the static way other code resolves them.
 * The tray menu and double-click bring the main window back, and exit disposes the tray icon,
 * stops the workflow server's processes, then stops and disposes the host. The splash window is
 * closed by whichever of its two timers fires first.
 */
using AutoUpdaterDotNET;
using CommunityToolkit.Mvvm.DependencyInjection;
using Downloader;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Wpf.Ui.Demo.Mvvm.Views;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Demo.Mvvm.Views.Windows;

namespace Wpf.Ui.Demo.Mvvm;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App
{



    // The.NET Generic Host provides dependency injection, configuration, logging, and other services.
    // https://docs.microsoft.com/dotnet/core/extensions/generic-host
    // https://docs.microsoft.com/dotnet/core/extensions/dependency-injection
    // https://docs.microsoft.com/dotnet/core/extensions/configuration
    // https://docs.microsoft.com/dotnet/core/extensions/logging
    private static readonly IHost _host = Host
        .CreateDefaultBuilder()
        .ConfigureAppConfiguration(c => { c.SetBasePath(Path.GetDirectoryName(AppContext.BaseDirectory)!); })
        .ConfigureServices((context, services) =>
        {
            // App Host
            services.AddHostedService<ApplicationHostService>();

            // Page resolver service
            services.AddSingleton<IPageService, PageService>();

            // Theme manipulation
            services.AddSingleton<IThemeService, ThemeService>();

            // TaskBar manipulation
            services.AddSingleton<ITaskBarService, TaskBarService>();

            // Service containing navigation, same as INavigationWindow... but without window
            services.AddSingleton<INavigationService, NavigationService>();

            // Every window, page and view model below is a singleton, so navigating back to a page
            // reuses the same instance and any state it holds persists for the life of the
            // process.
            services.AddSingleton<WindowsProviderService>();

            // Main window container with navigation
            services.AddSingleton<ISnackbarService, SnackbarService>();
            services.AddSingleton<IContentDialogService, ContentDialogService>();
            services.AddSingleton<INavigationWindow, MainWindow>();
            services.AddSingleton<MainWindowViewModel>();

            services.AddSingleton<EditorWindow>();
            services.AddSingleton<EditorWindowViewModel>();
            services.AddSingleton<ProjectEditWindow>();
            services.AddSingleton<ProjectEditWindowVM>();

            services.AddSingleton<PreviewWindow>();
            services.AddSingleton<PreviewWindowVM>();
            



            services.AddSingleton<HomePage>();
            services.AddSingleton<HomeViewModel>();
            services.AddSingleton<UploadPage>();
            services.AddSingleton<UploadViewModel>();
            services.AddSingleton<HumanPage>();
            services.AddSingleton<HumanPageVM>();
            
            services.AddSingleton<DashboardPage>();
            services.AddSingleton<DashboardViewModel>();
            services.AddSingleton<DataPage>();
            services.AddSingleton<DataViewModel>();
            services.AddSingleton<SettingsPage>();
            services.AddSingleton<SettingsViewModel>();
            services.AddSingleton<PageMy>();
            services.AddSingleton<PageMyViewModel>();

            services.AddSingleton<HelpPage>();
            services.AddSingleton<HelpPageViewModel>();
            services.AddSingleton<PersonPage>();
            services.AddSingleton<PersonViewModel>();
            services.AddSingleton<UserCenterPage>();// UserCenterPage
            services.AddSingleton<UserCenterViewModel>();// UserCenterViewModel
            services.AddSingleton<AdminWindow>();
            services.AddSingleton<AdminViewModel>();

            services.AddSingleton<ShopMemberPage>();
            services.AddSingleton<ShopMemberVM>();
            services.AddSingleton<CloudPage>();
            services.AddSingleton<CloudPageVM>();
            // Configuration
            services.Configure<AppConfig>(context.Configuration.GetSection(nameof(AppConfig)));
        }).Build();

    /// <summary>
    /// Gets registered service.
    /// </summary>
    /// <typeparam name="T">Type of the service to get.</typeparam>
    /// <returns>Instance of the service or <see langword="null"/>.</returns>
    public static T GetService<T>()
        where T : class
    {
        // Returns null when T was never registered, since the non-generic GetService yields null
        // and the "as" cast passes it through.
        return _host.Services.GetService(typeof(T)) as T;
    }
    /// <summary>
    /// Created in InitializeNotifyIcon and disposed on either exit path; the null-conditional calls
    /// keep those paths working if it was never created.
    /// </summary>
    private System.Windows.Forms.NotifyIcon _notifyIcon;

    /// <summary>
    /// Writes the per-scheme registry entries under ClassesRoot so that opening an "aistore:" link
    /// starts this executable with the full link as its first argument, which OnStartup then reads
    /// from e.Args[0].
    /// </summary>
    public static void RegisterUriScheme()
    {
        string protocolName = "aistore";  // 协议名称
        string appPath = Process.GetCurrentProcess().MainModule.FileName; // 获取当前应用程序的路径

        try
        {
            // 打开 ClassesRoot 子键
            var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(protocolName, true);
            // A first run creates the whole entry; the empty "URL Protocol" value is what marks
            // the key as a URL scheme handler for Windows.
            if (key == null)
            {
                // 创建新的注册表项
                key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(protocolName);
                key.SetValue("", "URL:AIStore Protocol");
                key.SetValue("URL Protocol", "");
                var shellkey = key.CreateSubKey(@"shell\open\command");
                shellkey.SetValue("", $"\"{appPath}\" \"%1\"");
                shellkey.Close();
                
            }
            else
            {
                // When the scheme already exists only the open command is rewritten, so it always
                // points at the executable now running even if the install folder has changed.
                var shellkey = key.OpenSubKey(@"shell\open\command", true);
                if(shellkey== null)
                shellkey = key.CreateSubKey(@"shell\open\command");
                shellkey.SetValue("", $"\"{appPath}\" \"%1\"");
                shellkey.Close();
               
            }

            // Any exception from opening or writing the keys is caught below and ignored, so
            // startup carries on without the scheme.
            key.Close();
        }
        catch (Exception)
        {
        }


    }

    private void GetProjectIdFromUri(string uri)
    {
        Uri parsedUri= new Uri(uri);
        var queryParams = System.Web.HttpUtility.ParseQueryString(parsedUri.Query);

        // 从查询参数中获取所需的值
        string projectid = queryParams["projectid"];
        string userid = queryParams["userid"];
        if(projectid != null)
        {
            MyUtils.instance().shareProjectId = projectid;
        }
        if (userid != null)
        {
            MyUtils.instance().shareUserId=userid;
        }
    }
    /// <summary>
    /// Order matters: the link ids are stored in MyUtils and the culture is set before the host
    /// starts, so both are in place for whatever the host brings up.
    /// </summary>
    private async void OnStartup(object sender, StartupEventArgs e)
    {
        
        InitializeNotifyIcon();

        RegisterUriScheme();
        if (e.Args.Length > 0)
        {
            GetProjectIdFromUri(e.Args[0]);
        }


        // ShowLoadingWindow is async void and returns at its first await, so startup continues
        // while the splash stays on screen.
        ShowLoadingWindow();

        // Falls back to "zh-CN" when no language was cached; setting DefaultThreadCurrentUICulture
        // as well makes threads started later use the same language.
        object langName = CacheManager.instance().GetFromCache("LanguageName");
        if (langName != null)
        {
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo((string)langName);
            // 设置当前线程的文化信息
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }
        else
        {
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("zh-CN");
            // 设置当前线程的文化信息
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }


        await _host.StartAsync();

        // After the host has started the splash stays one more second; it closes here or at its
        // own five-second timer, whichever comes first.
        await Task.Delay(1000);
        CloseLoadingWindow();

    }
    /// <summary>
    /// The icon is read from the application's embedded Assets resources rather than from a file on
    /// disk.
    /// </summary>
    private void InitializeNotifyIcon()
    {
        _notifyIcon = new System.Windows.Forms.NotifyIcon
        {
            Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Assets/applicationIcon-256.ico")).Stream),
            Visible = true,
        };

        // 创建右键菜单
        _notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
        // Both menu entries and the double-click go to handlers that act on the main window
        // resolved from the container.
        _notifyIcon.ContextMenuStrip.Items.Add("显示", null, ShowWindow);
        _notifyIcon.ContextMenuStrip.Items.Add("退出", null, ExitApplication);

        // 双击事件处理程序
        _notifyIcon.DoubleClick += (s, e) => ShowWindow(s, e);

    }

    private void ShowWindow(object sender, EventArgs e)
    {
        // The main window hides itself instead of closing, so Show, restoring the normal state and
        // Activate bring back the same instance.
        var window = GetService<INavigationWindow>() as Window;
        if (window != null)
        {
            window.Show();
            window.WindowState = WindowState.Normal;
            window.Activate();
        }
    }

    /// <summary>
    /// Disposes the icon before shutting down so it is removed from the tray right away.
    /// </summary>
    private void ExitApplication(object sender, EventArgs e)
    {
        _notifyIcon?.Dispose();
        System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// Stops the processes owned by the workflow server before stopping the host, then disposes the
    /// host; the tray icon is disposed first so it leaves the tray at once.
    /// </summary>
    private async void OnExit(object sender, ExitEventArgs e)
    {
        _notifyIcon?.Dispose();

        WorkflowHttpServer.instance.StopAllProcesses();

        await _host.StopAsync();

        _host.Dispose();
    }

    /// <summary>
    /// Occurs when an exception is thrown by an application but not handled.
    /// </summary>
    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // For more info see https://docs.microsoft.com/en-us/dotnet/api/system.windows.application.dispatcherunhandledexception?view=windowsdesktop-6.0
    }

    /// <summary>
    /// Builds the 200x200 borderless, topmost splash in code: the logo and the text sit in the same
    /// grid cell and the progress bar lies along the bottom edge.
    /// </summary>
    private async void ShowLoadingWindow()
    {
        // 创建进度条
        ProgressBar progressBar = new ProgressBar
        {
            IsIndeterminate = true,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
            Height = 10
        };

        // 创建Logo图标
        System.Windows.Controls.Image logoImage = new System.Windows.Controls.Image
        {
            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/logo.png")),
            Width = 120,
            Height = 120,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 50)
        };

        // 创建加载文本
        TextBlock loadingText = new TextBlock
        {
            Text = "启动中...",
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
            FontSize = 22,
            Margin = new Thickness(0, 0, 0, 50)
        };

        // 创建窗口内容
        var content = new Grid();
        content.Children.Add(logoImage);
        content.Children.Add(progressBar);
        content.Children.Add(loadingText);

        // 创建 Loading 窗口
        _loadingWindow = new System.Windows.Window
        {
            Width = 200,
            Height = 200,
            Content = content,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Topmost = true
        };

        // 显示 Loading 窗口
        _loadingWindow.Show();

        // 模拟启动过程，延迟 5 秒
        await Task.Delay(5000);

        // 关闭 Loading 窗口
        CloseLoadingWindow();
    }
    /// <summary>
    /// Holds the splash window only while it is open; null means there is nothing left to close.
    /// </summary>
    private System.Windows.Window _loadingWindow;
    private void CloseLoadingWindow()
    {
        // 关闭 Loading 窗口
        if (_loadingWindow != null)
        {
            _loadingWindow.Close();
            // Clearing the field makes a second call a no-op, which matters because both OnStartup
            // and the splash timer call this method.
            _loadingWindow = null;
        }
    }

}
