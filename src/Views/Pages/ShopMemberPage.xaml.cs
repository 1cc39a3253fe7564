/*
 * Code-behind for a page whose only work is holding the injected ShopMemberVM and making the page
 * its own binding context.
 */
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.ViewModels;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    /// <summary>
    /// Interaction logic for ShopMemberPage.xaml
    /// </summary>
    public partial class ShopMemberPage : INavigableView<ShopMemberVM>
    {
        public ShopMemberVM ViewModel { get; }

        public ShopMemberPage(ShopMemberVM viewModel)
        {
            ViewModel = viewModel;
            // XAML binds through ViewModel on this page, set before InitializeComponent.
            DataContext = this;
            InitializeComponent();
        }
    }
}
