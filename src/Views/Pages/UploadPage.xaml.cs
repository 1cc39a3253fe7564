/*
 * Code-behind that derives from FluentWindow, not a page, while still implementing INavigableView
 * with an UploadViewModel. The constructor stores the injected view model and sets the window as
 * its own DataContext before InitializeComponent. Because of that order, XAML bindings resolve
 * through the ViewModel property when the window loads.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Button = Wpf.Ui.Controls.Button;
using ListView = System.Windows.Controls.ListView;
using MenuItem = Wpf.Ui.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    /// <summary>
    /// Interaction logic for UploadPage.xaml
    /// </summary>
    public partial class UploadPage : FluentWindow, INavigableView<UploadViewModel>
    {
        public UploadViewModel ViewModel { get; }

        public UploadPage(UploadViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = this;
            InitializeComponent();
        }
    }
}
