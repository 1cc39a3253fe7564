/*
 * Code-behind for an admin window that holds an injected view model, binds to itself, and reads a
 * ProjectItem from a clicked element's Tag.
 */
using System.Windows;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Wpf.Ui.Demo.Mvvm.Views.Pages;

namespace Wpf.Ui.Demo.Mvvm.Views.Windows;

/// <summary>
/// AdminWindow.xaml 的交互逻辑
/// </summary>
public partial class AdminWindow : FluentWindow, INavigableView<AdminViewModel>
{
    public AdminViewModel ViewModel { get; }

    public AdminWindow(AdminViewModel viewModel)
    {
        ViewModel = viewModel;
        // Bindings in the XAML reach view-model data through the ViewModel property path.
        DataContext = this;

        InitializeComponent();
    }

    private void CancelDownload(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            // A null Tag casts without error; any other non-ProjectItem Tag throws
            // InvalidCastException.
            _ = (ProjectItem)element.Tag;
        }
    }
}
