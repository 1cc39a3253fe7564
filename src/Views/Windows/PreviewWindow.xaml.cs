/*
 * Code-behind for a video preview window with a media element and paired play and pause buttons.
 * onShow takes the source as an object, stores it as a string in ViewModel.PosterVideo and starts
 * playback. The media-opened handler and the button clicks keep exactly one of btnPlay and
 * btnPause visible, showing pause while playing. When playback ends, the position returns to the
 * start.
 */
using System;
using System.Windows;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.ViewModels;

namespace Wpf.Ui.Demo.Mvvm.Views.Windows
{
    /// <summary>
    /// PreviewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewWindow 
    {
        public PreviewWindowVM ViewModel { get; init; }

        public PreviewWindow(PreviewWindowVM viewModel,IPageService pageService, INavigationService navigationService)
        {
            ViewModel = viewModel;
            DataContext = this;

            InitializeComponent();
       
        }


        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

           

        }

        public void onShow(object sendData)
        {

            // This is a direct cast, so a non-string argument throws InvalidCastException, while
            // null is stored as null.
            ViewModel.PosterVideo = (string)sendData;
             // Play is called right after the source property is set, and the button swap waits
             // for MediaOpened.
             mediaElement.Play();

        }

        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            btnPlay.Visibility = Visibility.Collapsed;
            btnPause.Visibility = Visibility.Visible;
        }

        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // This only rewinds to the start: it calls neither Play nor Pause and leaves the
            // buttons as they are.
            mediaElement.Position = TimeSpan.Zero;
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
           
            mediaElement.Play();
            
            // Play is hidden and pause shown at once, without waiting for MediaOpened.
            btnPlay.Visibility = Visibility.Collapsed;
            btnPause.Visibility = Visibility.Visible;
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            mediaElement.Pause();
            btnPlay.Visibility = Visibility.Visible;
            btnPause.Visibility = Visibility.Collapsed;
        }
    }
}
