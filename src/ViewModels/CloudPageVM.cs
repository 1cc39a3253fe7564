/*
 * Backs the main cloud page: it holds the theme, the project list and UI toggles as observable
 * properties, and exposes commands that open windows, dialogs, folders and an environment
 * installer. The constructor copies the navigation, window, dialog and snackbar services onto the
 * object MyUtils.instance() returns and into its own fields, then reads the active theme.
 * OnChangeTheme applies a theme, mirrors it in CurrentApplicationTheme and writes it to the cache
 * under the key "theme". CurrentApplicationTheme lets it skip that work when the chosen theme is
 * already active.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using System.IO;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using CommunityToolkit.Mvvm.Input;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Demo.Mvvm.Views.Windows;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using System.Collections.ObjectModel;
using Wpf.Ui.Demo.Mvvm.Models;
using System.Diagnostics.Metrics;
using System.Windows;
namespace Wpf.Ui.Demo.Mvvm.ViewModels;


 public partial class CloudPageVM : ObservableObject  {
    
    [ObservableProperty]
    private double _progress =50;

    [ObservableProperty] private string? _shenHeCount;

    [ObservableProperty]
    private ProjectItem? _curProjectItem;


    [ObservableProperty] private ApplicationTheme _currentApplicationTheme = ApplicationTheme.Dark;


	[ObservableProperty] private bool _themeSwitch;


	[ObservableProperty] private IEnumerable<ProjectItem>? _projectList;
	private IEnumerable<ProjectItem> srcProjectList;


	[ObservableProperty]
	private Visibility _showPass = Visibility.Collapsed;


	private bool _isInitialized = false;

	 public readonly INavigationService _navigationService;
	 public readonly WindowsProviderService _windowsProviderService;

	 public readonly IContentDialogService _contentDialogService;

	 public readonly ISnackbarService _snackbarService;

	[ObservableProperty]
	private bool _isExpand;
	

	public CloudPageVM(INavigationService navigationService, WindowsProviderService windowsProviderService,IContentDialogService contentDialogService,ISnackbarService snackbarService)
	{

		 MyUtils.instance().windowsProviderService = windowsProviderService;
		 MyUtils.instance().contentDialogService = contentDialogService;
		 MyUtils.instance().navigationService = navigationService;
		 MyUtils.instance().snackbarService = snackbarService;

		_navigationService = navigationService;
		_windowsProviderService = windowsProviderService;
        _contentDialogService = contentDialogService;
        _snackbarService = snackbarService;


		// _isInitialized only turns true inside InitializeViewModel, so after this call
		// OnNavigatedTo no longer re-reads the theme.
		if (!_isInitialized)
			 InitializeViewModel();

	}

	public void OnNavigatedTo()
	{
		if (!_isInitialized)
			 InitializeViewModel();
	}

	/// <summary>
	/// There is no await here, so this completes synchronously. It only syncs
	/// CurrentApplicationTheme with the theme the theme manager reports.
	/// </summary>
	private async Task InitializeViewModel()
	{
		_isInitialized = true;
		CurrentApplicationTheme = ApplicationThemeManager.GetAppTheme();
	}

	/// <summary>
	/// RelayCommand generates an OpenAdminWindowCommand for binding. The body goes through the
	/// dispatcher so the window is shown on the UI thread.
	/// </summary>
	[RelayCommand]
	public void OpenAdminWindow()
	{
		App.Current.Dispatcher.Invoke(() =>
		{
			_windowsProviderService.Show<AdminWindow>();

		});
	}

	/// <summary>
	/// This generates an async OpenSettingCommand, which stays running until ShowAsync completes.
	/// </summary>
	[RelayCommand]
	public async Task OpenSetting()
	{
		SettingUi ui = new SettingUi(_contentDialogService.GetContentPresenter());              
		await ui.ShowAsync();
	}




	public async void OnOpenPrivacy() {
        TermsOfUseContentDialog ui = new TermsOfUseContentDialog(_contentDialogService.GetContentPresenter());
		await ui.ShowAsync();
	}

    public void openTutorial(string tutorialUrl) {
		MyUtils.openWeb(tutorialUrl);
	}

	


	/// <summary>
	/// Any parameter other than "Dark" or "HighContrast", including "Light" or null, takes the
	/// Light branch. For example, "Dark" while Light is active applies Dark with the Mica backdrop,
	/// sets CurrentApplicationTheme to Dark and caches "Dark". A second "Dark" breaks out before
	/// touching the theme or the cache.
	/// </summary>
	public void OnChangeTheme(string parameter)
	{

		switch (parameter)
		{
			case "Dark":
			{
					if (CurrentApplicationTheme == ApplicationTheme.Dark)
						break;
					Wpf.Ui.Appearance.ApplicationThemeManager.Apply(ApplicationTheme.Dark, Wpf.Ui.Controls.WindowBackdropType.Mica, true);
					CurrentApplicationTheme = ApplicationTheme.Dark;

					CacheManager.instance().SaveToCache("theme", "Dark");
				
					break;
			}
				

			case "HighContrast":
			{
				if (CurrentApplicationTheme == ApplicationTheme.HighContrast)
					break;

				Wpf.Ui.Appearance.ApplicationThemeManager.Apply(ApplicationTheme.HighContrast, Wpf.Ui.Controls.WindowBackdropType.Mica, true);
				CurrentApplicationTheme = ApplicationTheme.HighContrast;
				CacheManager.instance().SaveToCache("theme", "HighContrast");

				break;
			}
				

			default:
			{
				if (CurrentApplicationTheme == ApplicationTheme.Light)
					break;

				Wpf.Ui.Appearance.ApplicationThemeManager.Apply(ApplicationTheme.Light, Wpf.Ui.Controls.WindowBackdropType.Mica, true);
				CurrentApplicationTheme = ApplicationTheme.Light;
                CacheManager.instance().SaveToCache("theme", "Light");
                break;
			}
				
		}
    }

    [RelayCommand]
	public void OnOpenAiPath() {
		// Explorer opens the folder only if it exists; otherwise a message box says that nothing
		// is installed.
		var aiPathStr = MyUtils.instance().getAiPath();
		if (Directory.Exists(aiPathStr)) {
			Process.Start("explorer.exe", aiPathStr);
		} else {
			System.Windows.MessageBox.Show("未安装任何项目");
		}
    }

    [RelayCommand]
    public void OnOpenDownloadPath() {
        // This follows the same pattern as the AI path, but for the download folder.
        var downloadPath = MyUtils.instance().getDownLoadPath();
        if (Directory.Exists(downloadPath))
        {
            Process.Start("explorer.exe", downloadPath);
        }
        else
        {
            System.Windows.MessageBox.Show("未下载任何项目");
        }
    }

    [RelayCommand]
	public void InstallEnvs() {
       // Both entries start checked, so Cpp and Ollama are selected by default when the list is
       // shown.
       ObservableCollection<EnvItem> envs = new ObservableCollection<EnvItem>();
        envs.Add(new EnvItem()
        {
            Content = "Cpp",
            IsChecked = true

        });      
        
        envs.Add(new EnvItem()
        {
            Content = "Ollama",
            IsChecked = true

        });
         
        // This uses the dialog service stored on MyUtils.instance() by the constructor, which was
        // set from the same argument as _contentDialogService.
        EnvRequire.instance().ShowEnvs(MyUtils.instance().contentDialogService,envs);

   
    }

   


   

}
