/*
 * Runs once when the host starts. It applies the configured server root address. Then, unless a
 * MainWindow is already open, it takes the navigation window from the container, makes it the
 * application's main window, shows it and navigates to the dashboard. StopAsync does nothing.
 */
using System.Windows;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Views;
using Wpf.Ui.Demo.Mvvm.Views.Pages;

namespace Wpf.Ui.Demo.Mvvm.Services
{
    /// <summary>
    /// 程序宿主服务：启动时设置服务器地址，显示主窗口并打开首页
    /// </summary>
    public class ApplicationHostService : IHostedService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly AppConfig _appConfig;

        public ApplicationHostService(IServiceProvider serviceProvider, IOptions<AppConfig> appConfig)
        {
            _serviceProvider = serviceProvider;
            _appConfig = appConfig.Value;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // 在任何页面加载之前设置服务器地址
            if (!string.IsNullOrWhiteSpace(_appConfig.BaseUrl))
            {
                GlobalData.BaseUrl = _appConfig.BaseUrl.TrimEnd('/');
            }

            // If a MainWindow is already open, no second navigation window is shown.
            if (!Application.Current.Windows.OfType<MainWindow>().Any())
            {
                var navigationWindow = (INavigationWindow)_serviceProvider.GetService(typeof(INavigationWindow));
                // 启动画面先创建，成了 Application.MainWindow；改为主窗口，供对话框作所有者
                Application.Current.MainWindow = (Window)navigationWindow;
                navigationWindow.ShowWindow();
                navigationWindow.Navigate(typeof(DashboardPage));
            }

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
