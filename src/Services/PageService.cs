/*
 * Resolves a page by type from the service container after checking that the type is a WPF
 * element.
 */
using System.Windows;

namespace Wpf.Ui.Demo.Mvvm.Services
{
    /// <summary>
    /// 通过宿主的服务容器取得页面
    /// </summary>
    public class PageService : IPageService
    {
        private readonly IServiceProvider _serviceProvider;

        public PageService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public FrameworkElement GetPage(Type pageType)
        {
            if (!typeof(FrameworkElement).IsAssignableFrom(pageType))
            {
                throw new InvalidOperationException($"{pageType.Name} 不是页面");
            }

            // Gives null if the type is not registered; the check above only rejects types that
            // are not elements.
            return _serviceProvider.GetService(pageType) as FrameworkElement;
        }
    }
}
