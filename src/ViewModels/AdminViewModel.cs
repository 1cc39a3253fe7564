/*
 * Holds the state behind an admin view: the theme, the version text, the loading and password
 * visibility, and the current user. The constructor hands the snackbar, dialog and window services
 * to the object MyUtils.instance() returns and keeps its own copies. It then starts loading the
 * user through HttpUtils without waiting, so CurUser stays null until that request finishes and
 * the generated property raises its change notification.
 */
using System.Net.NetworkInformation;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Wpf.Ui.Demo.Mvvm.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using Wpf.Ui.Appearance;
using Wpf.Ui.Demo.Mvvm.Models;
using CommunityToolkit.Mvvm.Collections;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
namespace Wpf.Ui.Demo.Mvvm.ViewModels;

public partial class AdminViewModel : ObservableObject 
{
    private readonly ISnackbarService _snackbarService;
    private readonly IContentDialogService _contentDialogService;
    private readonly WindowsProviderService _windowsProviderService;
    private readonly INavigationService _navigationService;

    private bool _isInitialized = false;
    /// <summary>
    /// Each [ObservableProperty] field generates a public property, such as ThemeSwitch or
    /// AppVersion, that raises change notifications for bindings.
    /// </summary>
    [ObservableProperty] private bool _themeSwitch;
    [ObservableProperty]
    private string _appVersion = string.Empty;
    [ObservableProperty] private ApplicationTheme _currentApplicationTheme = ApplicationTheme.Dark;
    

    [ObservableProperty]
    private Visibility _loadingStatus = Visibility.Visible;

    [ObservableProperty]
    private User? _curUser;

    [ObservableProperty]
    private Visibility _showPass = Visibility.Collapsed;
    
  public AdminViewModel(ISnackbarService snackbarService, IContentDialogService contentDialogService, WindowsProviderService windowsProviderService, INavigationService navigationService)
    {
        MyUtils.instance().contentDialogService = contentDialogService;
        MyUtils.instance().windowsProviderService = windowsProviderService;
        MyUtils.instance().snackbarService = snackbarService;
        _snackbarService = snackbarService;
        _contentDialogService = contentDialogService;
        _windowsProviderService = windowsProviderService;
        _navigationService = navigationService;


        // The returned task is not awaited, so the constructor returns at once and any exception
        // from the request stays on that task.
        if (!_isInitialized)
            InitializeViewModel();
        
    }
    public void OnNavigatedFrom()
    {
        
    }
    
  

    private async Task InitializeViewModel()
    {
        // This is set before the await, so a call made while the request is still pending already
        // sees the view model as initialized.
        _isInitialized = true;
        
        CurUser = await HttpUtils.instance().GetUser();

        

    }
    
    
    
    
}
