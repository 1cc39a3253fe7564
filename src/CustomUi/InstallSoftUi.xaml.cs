/*
 * Content dialog that sets up a helper executable in a "soft" folder under the path from
 * MyUtils.getAiPath(). It tells the user which folder to whitelist in antivirus software, can open
 * that folder in Explorer, and downloads the file through NetUtils.downFile. Download progress
 * comes back through a callback that is dispatched onto the UI thread. The download button is
 * shown again on a final status and progress is displayed otherwise. The folder path is rebuilt in
 * the constructor and in each handler rather than stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using static System.Net.WebRequestMethods;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// InstallSoftUi.xaml 的交互逻辑
    /// </summary>
    public partial class InstallSoftUi : ContentDialog
    {

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public InstallSoftUi(ContentPresenter contentPresenter) : base(contentPresenter)
        {
            this.InitializeComponent();
            // XAML bindings resolve against this dialog's own members.
            this.DataContext = this;

            var softPath = System.IO.Path.Combine(MyUtils.instance().getAiPath(), "soft");
            SoftText.Text = "请将 软件安装目录" + softPath + " 添加到杀毒软件白名单，否则可能导致杀毒软件误杀。";
        }
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // 确保点击发生在Image控件上
            var image = sender as System.Windows.Controls.Image;
            // The Source's string form, its URI, is passed as the file to open in the default
            // viewer; the returned task is not awaited.
            Wpf.Ui.Demo.Mvvm.Helpers.MyUtils.instance().OpenImageWithDefaultViewerAsync(image.Source.ToString());
        }

        private void OpenSoftPath(object sender, RoutedEventArgs e)
        {
            var softPath = System.IO.Path.Combine(MyUtils.instance().getAiPath(), "soft");
            // Creating the folder first lets Explorer open it even before anything has been
            // downloaded.
            if (!Directory.Exists(softPath)) Directory.CreateDirectory(softPath);
            Process.Start("explorer.exe", softPath);
        }
        private void DownSoft(Object sender, RoutedEventArgs e)
        {
            // Hidden for the whole download so it cannot be started twice; the callback shows it
            // again once the download ends.
            DownBtn.Visibility = Visibility.Collapsed;
            string url = "https://modelscope.cn/api/v1/models/BelneLin/AiBox/repo?Revision=AiBox&FilePath=frpc.exe";
            string hash = "7af7f2d48a8f8f6492cd93fa330d121f5b9e47ec58b2d425f3a95b778ada98a1";
            string path = System.IO.Path.Combine(MyUtils.instance().getAiPath(), "soft");
            // 确保目录存在
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // A fresh record with zero progress; the callback receives a DownInfo whose Status and
            // Progress drive the UI.
            var downFile = new Wpf.Ui.Demo.Mvvm.Models.DownInfo { TextInfo = "", Name = "frpc", Progress = 0, Speed = "", TotalProgress = "", DownProcess = null };
            NetUtils.instance().downFile(url, path, hash, downFile, new Action<Models.DownInfo>((info) =>
            {
                // The callback may arrive off the UI thread, so control updates go through the
                // dispatcher; Invoke blocks the caller until they finish.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Success, fail and cancel are final: each restores the button and clears
                        // the text. Any other status shows progress, e.g. Progress 42 displays
                        // "进度：42%".
                        if (info.Status == "success" || info.Status == "fail" || info.Status == "cancel")
                        {
                            DownBtn.Visibility = Visibility.Visible;
                            DownText.Text = $"";
                            if (info.Status == "success")
                            {
                                System.Windows.MessageBox.Show("安装成功");
                            }
                        }
                        else
                        {
                            DownText.Text = $"进度：{info.Progress}%";
                        }
                    }
                    catch (Exception) { }
                });
            }));
        }
    }
}
