/*
 * Code-behind for a page that lists projects. It sets the view model as the data context and hands
 * the XAML list view to the view model. Menu, hyperlink and button clicks go to view model
 * methods, which get the sender's string Tag as the project key. The AI and download folders open
 * straight in Explorer. Clicking a list row fetches the current user over HTTP, then shows a
 * project dialog for that row.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using Button = Wpf.Ui.Controls.Button;
using Hyperlink = System.Windows.Documents.Hyperlink;
using ListView = System.Windows.Controls.ListView;
using MenuItem = Wpf.Ui.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    /// <summary>
    /// Interaction logic for PageMy.xaml
    /// </summary>
    public partial class PageMy : INavigableView<PageMyViewModel>
    {
        public PageMyViewModel ViewModel { get; }

        public PageMy(PageMyViewModel viewModel)
        {
            ViewModel = viewModel;
            // XAML bindings on this page resolve against the view model itself, not against the
            // page.
            DataContext = viewModel;

            InitializeComponent();
            // myListView is created by InitializeComponent, so this has to run after it or the
            // view model would get null.
            ViewModel.myListView = myListView;
        }

        private void OpenPath_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // A non-string Tag makes the cast throw InvalidCastException, and a null Tag is
                // passed on as null. A sender that is not a MenuItem is silently ignored.
                ViewModel.OnOpenPath((string)menuItem.Tag);
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                ViewModel.EditProject((string)menuItem.Tag);
            }
        }

        private void DeleteProject_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                ViewModel.OnDelete((string)menuItem.Tag);
            }
        }

        /// <summary>
        /// Opens Explorer at the AI path directly, whereas OpenAi below goes through the view
        /// model's OnOpenAiPath.
        /// </summary>
        private void OnOpenAiPath(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string projectAiPath = MyUtils.instance().getAiPath();
            System.Diagnostics.Process.Start("explorer.exe", projectAiPath);
        }

        private void OpenAi(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ViewModel.OnOpenAiPath();
        }
        private void OpenDownload(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var downloadPath = MyUtils.instance().getDownLoadPath();
            System.Diagnostics.Process.Start("explorer.exe", downloadPath);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var hyperlink = sender as Hyperlink;
            if (hyperlink != null)
            {
                // Hyperlinks and the CheckEnvs menu item both reach the same CheckEnvs call, each
                // passing its own string Tag.
                ViewModel.CheckEnvs((string)hyperlink.Tag);
            }
        }

        private void CheckEnvs_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                ViewModel.CheckEnvs((string)menuItem.Tag);
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // CommandParameter is passed as the first argument and Tag as the second, and both
                // must be strings or the cast throws.
                ViewModel.OnRun((string)button.CommandParameter, (string)button.Tag);
            }
        }

        /// <summary>
        /// The handler is async void, so the catch below keeps exceptions from GetUser, dialog
        /// construction or ShowAsync off the dispatcher and shows them in a message box instead.
        /// </summary>
        private async void ListView_ItemClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // OriginalSource is the innermost element under the mouse, and it inherits the
                // row's ProjectItem as its DataContext. A click on empty list space yields the
                // view model instead, which fails the type check and does nothing.
                var clickedItem = (e.OriginalSource as FrameworkElement)?.DataContext;

                if (clickedItem is ProjectItem projectItem)
                {
                    // 在这里处理单击事件
                    User user = await HttpUtils.instance().GetUser();
                    var projectUi = new ProjectUi(MyUtils.instance().contentDialogService.GetContentPresenter(), projectItem) {
                        CurProjectItem = projectItem,
                        CurUser = user
                    };
                    // The dialog binds to itself, so its XAML can read CurProjectItem and CurUser.
                    projectUi.DataContext = projectUi;
                    await projectUi.ShowAsync();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "打开项目失败");
            }
        }
    }
}
