/*
 * A window bound to itself that hands itself to its PersonViewModel, forwards data passed to
 * onShow as a PayResult, and cancels the view model's task when the window closes.
 */
using System.Windows.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Wpf.Ui.Demo.Mvvm.Views.Pages;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages;

/// <summary>
/// Interaction logic for PersonPage.xaml
/// </summary>
public partial class PersonPage : FluentWindow ,INavigableView<PersonViewModel>
{
    public object? sendData { get; internal set; }

    public PersonViewModel ViewModel { get; }

    public PersonPage(PersonViewModel viewModel)
    {
        ViewModel = viewModel;
        // XAML bindings resolve against this window, so they reach the view model through the
        // ViewModel property.
        DataContext = this;
        InitializeComponent();

        viewModel.curPage = this;
  
    }
    
    public void onShow(object sendData) { 
    
       // The cast throws InvalidCastException when sendData is not a PayResult, while null passes
       // through.
       ViewModel.onShow((PayResult)sendData);

    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        ViewModel.cancelTask();
    }
}
