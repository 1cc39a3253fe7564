/*
 * Main application window: it implements INavigationWindow by wrapping its RootNavigation control
 * and connects the snackbar, navigation and dialog services to their presenters in its XAML. It
 * publishes its view model and title progress bar on the shared MyUtils instance so other code can
 * reach them, and it passes search text, page selection and the PageMy switch on to EventMgr and
 * CacheManager. Closing only hides it, so the single instance lives until the application shuts
 * down.
 */
using AutoUpdaterDotNET;
using CommunityToolkit.Mvvm.ComponentModel;
using Downloader;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.ViewModels;

namespace Wpf.Ui.Demo.Mvvm.Views;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : INavigationWindow
{
    private readonly INavigationService _navigationService;

    private void Restart_Click(object sender, RoutedEventArgs e)
    {
        // Restarting is left entirely to MyUtils.
        MyUtils.instance().RestartApplication();
    }
    public MainWindowViewModel ViewModel
    {
        get;
    }


    public MainWindow(MainWindowViewModel viewModel, IPageService pageService, INavigationService navigationService, ISnackbarService snackbarService,
        IContentDialogService contentDialogService)
    {
        _navigationService = navigationService;
        ViewModel = viewModel;
        // Bindings in the XAML go through the window itself, so they reach the view model through
        // the ViewModel property.
        DataContext = this;

        SystemThemeWatcher.Watch(
            this,                                   // Window class
            WindowBackdropType.Mica,                // Background type
            true                                    // Whether to change accents automatically
        );

        // The service hookups below use named controls, which exist only after InitializeComponent
        // has run.
        InitializeComponent();
        SetPageService(pageService);

        snackbarService.SetSnackbarPresenter(SnackbarPresenter);
        navigationService.SetNavigationControl(RootNavigation);
        contentDialogService.SetContentPresenter(RootContentDialog);

        // Other code reads these shared MyUtils references to update the main view model and the
        // title progress bar.
        MyUtils.instance().MainWindowVM = ViewModel;
        AutoSuggestBox.TextChanged += AutoSuggestBox_TextChanged;

        MyUtils.instance().TitleProgressBar = this.TitleProgressBar;

    }

    public INavigationView GetNavigation() => RootNavigation;

    public bool Navigate(Type pageType)
    {
        return RootNavigation.Navigate(pageType);
    }

    public void SetPageService(IPageService pageService)
    {
        RootNavigation.SetPageService(pageService);
    }

    public void ShowWindow()
    {
        Show();
    }

    public void CloseWindow()
    {
        Close();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Cancelling keeps the singleton window alive for the tray icon to show again; only
        // Application.Current.Shutdown actually ends the app.
        e.Cancel = true; // 取消默认的关闭行为
        Hide(); // 隐藏窗口
        base.OnClosing(e);
    }

    /// <inheritdoc />
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        
    }

    public void SetServiceProvider(IServiceProvider serviceProvider)
    {
    }

  
    private void Setting_Click(object sender, RoutedEventArgs e)
    {

        // Shows the window again and takes it out of the minimized state before navigating, so the
        // target page is visible at once.
        this.Show();
        this.WindowState = WindowState.Normal;
        _navigationService.Navigate(typeof(Wpf.Ui.Demo.Mvvm.Views.Pages.SettingsPage));

    }

    private void Home_Click(object sender, RoutedEventArgs e)
    {
        this.Show();
        this.WindowState = WindowState.Normal;
        _navigationService.Navigate(typeof(Wpf.Ui.Demo.Mvvm.Views.Pages.DashboardPage));
    }

    private void ExitApplication_Click(object sender, RoutedEventArgs e)
    {
        // Shutdown, unlike closing the window, really ends the process.
        Application.Current.Shutdown();
    }
    private async void RootNavigation_SelectionChanged(NavigationView sender, RoutedEventArgs args)
    {
        if (sender.SelectedItem is NavigationViewItem selectedItem)
        {
            string content = selectedItem.Content.ToString();
            ViewModel.SelectedItemContent = content;
            // The flag is consumed once: it is cleared here, and the PageMy event is raised half a
            // second later on a pool thread, so handlers run off the UI thread.
            if (MyUtils.instance().refreshInstalled)
            {
                MyUtils.instance().refreshInstalled= false;
                _ = Task.Run(async () =>
                {
                    await Task.Delay(500);
                    EventMgr.instance().emitPageMy(null);
                });
            }

            // Compares against the localized resource string, so it matches the Help item in
            // whichever UI language was applied at startup.
            if (content.Equals(global::Wpf.Ui.Demo.Mvvm.Assets.Resources.Help))
            {
                EventMgr.instance().EmitOnShow(null);
            }
        }
    }

    private void AutoSuggestBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // 在用户输入时触发，可以获取用户输入的文本
        string userInputText = args.Text;
        // Every keystroke is forwarded without debouncing; each EventMgr search listener decides
        // what to do with the text.
        EventMgr.instance().emitSearch(userInputText);
    }

    private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
    {
        // Both switch handlers store the state under "PageMyModel" and broadcast it with the same
        // "on"/"off" value, so the stored and announced states agree.
        CacheManager.instance().SaveToCache("PageMyModel", "on");
        EventMgr.instance().emitEventSwitch("on");
    }

    private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
    {
        EventMgr.instance().emitEventSwitch("off");
        CacheManager.instance().SaveToCache("PageMyModel", "off");
    }
}
