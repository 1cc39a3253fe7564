/*
 * Keeps one window per type. The first Show takes the window from the service container, later
 * calls reuse it while it is open, and a closed one is rebuilt. Each shown window is owned by the
 * main window and, when data is passed, receives it by reflection.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace Wpf.Ui.Demo.Mvvm.Services
{
    /// <summary>
    /// 从服务容器取得窗口并显示，归主窗口所有
    /// </summary>
    public class WindowsProviderService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly Dictionary<Type, Window> _windows = new();

        /// <summary>页面之间传递的事件（已装页面订阅）</summary>
        public event Action<object> onEvent;

        public WindowsProviderService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public void Show<T>(object sendData = null) where T : class
        {
            // A null entry marks a type whose window was closed; a missing key means the window
            // was never shown.
            _windows.TryGetValue(typeof(T), out Window window);
            if (window == null)
            {
                // 首次取容器中的单例；关闭过的窗口不能再显示，重新创建
                window = (_windows.ContainsKey(typeof(T))
                        ? ActivatorUtilities.CreateInstance(_serviceProvider, typeof(T))
                        : _serviceProvider.GetService(typeof(T))) as Window
                    ?? throw new InvalidOperationException($"{typeof(T).Name} 不是已注册的窗口");
                // The key stays with a null value, so the next Show builds a new instance instead
                // of asking the container again.
                window.Closed += (s, e) => _windows[typeof(T)] = null;
                _windows[typeof(T)] = window;
            }

            // The main window itself is skipped, since a window cannot own itself.
            if (window.Owner == null && Application.Current.MainWindow != window)
            {
                window.Owner = Application.Current.MainWindow;
            }
            window.Show();
            window.Activate();

            if (sendData != null)
            {
                // 窗口以 sendData 属性或 onShow(object) 方法接收数据
                typeof(T).GetProperty("sendData")?.SetValue(window, sendData);
                // Both hooks are tried, so a window may offer either, both or neither. The method
                // lookup only matches a public onShow with a single object parameter.
                typeof(T).GetMethod("onShow", new[] { typeof(object) })?.Invoke(window, new[] { sendData });
            }
        }
    }
}
