/*
 * Shows an environment-check dialog for a collection of EnvItem entries, exposing three visibility
 * properties for the XAML to bind to. Each one is Visible only when an item with the matching
 * Content is checked, and all three are computed once when the dialog is built. The buttons open
 * help pages in the default browser, and clicking an image opens its source in the default viewer.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Wpf.Ui.Demo.Mvvm.Models;
using Image = System.Windows.Controls.Image;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// 环境检测
    /// </summary>
	public partial class EnvPop : ContentDialog, INotifyPropertyChanged
    {
        private Visibility _visibilityC;
        private Visibility _visibilityCuda;
        private Visibility _visibilityOllama;
        private ObservableCollection<EnvItem> _envs;
        public ObservableCollection<EnvItem> Envs
        {
            get { return _envs; }
            set { _envs = value; OnPropertyChanged(); }
        }
        public Visibility VisibilityC
        {
            get { return _visibilityC; }
            private set { _visibilityC = value; OnPropertyChanged(); }
        }
        public Visibility VisibilityCuda
        {
            get { return _visibilityCuda; }
            private set { _visibilityCuda = value; OnPropertyChanged(); }
        }

        public Visibility VisibilityOllama
        {
            get { return _visibilityOllama; }
            private set { _visibilityOllama = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Envs is set before InitializeComponent and the visibilities are computed afterwards.
        /// Later changes to the items do not recompute the visibilities.
        /// </summary>
        public EnvPop(System.Windows.Controls.ContentPresenter contentPresenter, ObservableCollection<EnvItem> envs) : base(contentPresenter)
		{
            Envs = envs;
            InitializeComponent();
            DataContext = this;
            UpdateVisibility();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void UpdateVisibility()
        {
            // Content must match exactly, including case. An unmatched or unchecked entry gives
            // Hidden rather than Collapsed, so the element keeps its layout space.
            VisibilityC = _envs.Any(envItem => envItem.Content.Equals("Cpp") && envItem.IsChecked) ? Visibility.Visible : Visibility.Hidden;
            VisibilityCuda = _envs.Any(envItem => envItem.Content.Equals("Cuda") && envItem.IsChecked) ? Visibility.Visible : Visibility.Hidden;
            VisibilityOllama = _envs.Any(envItem => envItem.Content.Equals("Ollama") && envItem.IsChecked) ? Visibility.Visible : Visibility.Hidden;
        }
        private void CheckC(object sender, RoutedEventArgs e)
        {
            string url = "https://visualstudio.microsoft.com/zh-hans/visual-cpp-build-tools/";
            // Running "cmd /c start" with the URL hands it to the system's default handler without
            // showing a console window. The returned process is disposed at once because nothing
            // waits on it.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("cmd", "/c start " + url) { CreateNoWindow = true };
            System.Diagnostics.Process.Start(startInfo)?.Dispose();
        }

        private void CheckCUDA(object sender, RoutedEventArgs e)
        {
            string url = "https://guides.example/article/details/134940429";
            // Works the same way as CheckC, with a different page.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("cmd", "/c start " + url) { CreateNoWindow = true };
            System.Diagnostics.Process.Start(startInfo)?.Dispose();
        }

        private void Check_ollama(object sender, RoutedEventArgs e)
        {
            string url = "https://ollama.com/download";
            // Works the same way as CheckC, for the third environment's download page.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("cmd", "/c start " + url) { CreateNoWindow = true };
            System.Diagnostics.Process.Start(startInfo)?.Dispose();
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Image image = sender as Image;
            // The image's Source is converted to a string, its URI, and passed to the helper
            // without awaiting. The sender is assumed to be an Image.
            MyUtils.instance().OpenImageWithDefaultViewerAsync(image.Source.ToString());
        }
    }


}
