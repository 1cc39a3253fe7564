/*
 * Code-behind for a window that runs PowerShell commands through its view model. The constructor
 * stores the view model, makes the window its DataContext and leaves startup to the Loaded event.
 * Pressing Enter sends the input text to the execute command. Closing the window asks the view
 * model to close the PowerShell process, and every output change scrolls the view to the bottom.
 */
using Wpf.Ui.Demo.Mvvm.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
 

namespace Wpf.Ui.Demo.Mvvm.Views.Windows
{
    /// <summary>
    /// EditorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EditorWindow 
    {
        public EditorWindowViewModel ViewModel { get; init; }

        public EditorWindow(EditorWindowViewModel viewModel, IPageService pageService, INavigationService navigationService)
        {
            ViewModel = viewModel;
            DataContext = this;

            InitializeComponent();
            // The view model's OnWindowLoaded runs only once the window has loaded, not during
            // construction.
            Loaded += OnWindowLoaded;
        }
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.OnWindowLoaded();
        }
        protected override void OnClosed(EventArgs e)
        {
            // Base close handling runs first, and the view model's process cleanup follows it.
            base.OnClosed(e);

            // 在窗口关闭时关闭 PowerShell 进程
            ViewModel.ClosePowerShellProcess();
        }
        private void InputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ViewModel.ExecutePowerShellCommandCommand.Execute(InputTextBox.Text);
                // The box is cleared after Execute has received the text, so the command gets the
                // typed string and the box is empty for the next one.
                InputTextBox.Clear();
            }
        }

        private void OutputTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The view scrolls to the end on every text change so that newly appended output stays
            // in view.
            OutputScrollViewer.ScrollToEnd();
        }
    }
}
