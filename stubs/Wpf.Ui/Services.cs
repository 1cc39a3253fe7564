// Stand-in for the WPF-UI package (Wpf.Ui): the services the program registers in its host.
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace Wpf.Ui
{
    /// <summary>Resolves pages for the navigation.</summary>
    public interface IPageService
    {
        FrameworkElement GetPage(Type pageType);
    }

    public interface INavigationWindow
    {
        bool Navigate(Type pageType);

        void ShowWindow();
    }

    public interface INavigationService
    {
        void SetNavigationControl(INavigationView navigation);

        bool Navigate(Type pageType);
    }

    /// <summary>Navigation without a window: forwards to the navigation control set by the main window.</summary>
    public class NavigationService : INavigationService
    {
        private INavigationView _navigationControl;

        public void SetNavigationControl(INavigationView navigation)
        {
            _navigationControl = navigation;
        }

        public bool Navigate(Type pageType)
        {
            return _navigationControl != null && _navigationControl.Navigate(pageType);
        }
    }

    public interface IContentDialogService
    {
        void SetContentPresenter(ContentPresenter contentPresenter);

        ContentPresenter GetContentPresenter();
    }

    /// <summary>Keeps the presenter in which content dialogs are shown.</summary>
    public class ContentDialogService : IContentDialogService
    {
        private ContentPresenter _contentPresenter;

        public void SetContentPresenter(ContentPresenter contentPresenter)
        {
            _contentPresenter = contentPresenter;
        }

        public ContentPresenter GetContentPresenter()
        {
            return _contentPresenter;
        }
    }

    public interface ISnackbarService
    {
        void SetSnackbarPresenter(SnackbarPresenter snackbarPresenter);

        void Show(string title, string message, ControlAppearance appearance, SymbolIcon icon, TimeSpan timeout);
    }

    /// <summary>Shows timed messages in the presenter set by the main window.</summary>
    public class SnackbarService : ISnackbarService
    {
        private SnackbarPresenter _presenter;

        public void SetSnackbarPresenter(SnackbarPresenter snackbarPresenter)
        {
            _presenter = snackbarPresenter;
        }

        public void Show(string title, string message, ControlAppearance appearance, SymbolIcon icon, TimeSpan timeout)
        {
            _presenter?.Dispatcher.Invoke(() => _presenter.Show(title, message, appearance, icon, timeout));
        }
    }

    public interface IThemeService
    {
    }

    public class ThemeService : IThemeService
    {
    }

    public interface ITaskBarService
    {
    }

    public class TaskBarService : ITaskBarService
    {
    }
}
