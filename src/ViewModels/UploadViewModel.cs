/*
 * View model for an upload page: at construction it hands the dialog and navigation services to
 * MyUtils.instance() and keeps the snackbar service itself, then initializes on navigation when
 * not yet flagged as initialized.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Button = Wpf.Ui.Controls.Button;

namespace Wpf.Ui.Demo.Mvvm.ViewModels;

public class UploadViewModel : ObservableObject
{
    private readonly ISnackbarService _snackbarService;
    
    /// <summary>
    /// 是否已加载
    /// </summary>
    private bool _isInitialized = false;
    
    public UploadViewModel(ISnackbarService snackbarService,INavigationService navigationService,IContentDialogService contentDialogService)
    {
        // These services go onto the object from MyUtils.instance(), not into fields here, so code
        // elsewhere reaches them through MyUtils.
        MyUtils.instance().contentDialogService = contentDialogService;
        MyUtils.instance().navigationService = navigationService;
        _snackbarService = snackbarService;
    }
    
    public void OnNavigatedTo()
    {
        if (!_isInitialized)
            InitializeViewModel();

    }
    
    public void OnNavigatedFrom() { }
    
    private async void InitializeViewModel()
    {
        
    }
    
    
}
