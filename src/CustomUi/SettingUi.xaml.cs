/*
 * A settings dialog that shows and changes the install and download folders and manages the local
 * cache. It also shows the terms dialog and copies the user ID or the device ID to the clipboard.
 * Folder paths are read from and written through `MyUtils`. A new path appears on screen only when
 * the setter returns non-null. Changing the install folder also emits a page event through
 * `EventMgr`.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    public partial class SettingUi : ContentDialog
    {
        /// <summary>
        /// Plain field holding the last login result from `CopyIdButton`. It raises no change
        /// notification.
        /// </summary>
        public User CurUser;
        public SettingUi(ContentPresenter contentPresenter) : base(contentPresenter)
        {
            InitializeComponent();
            DataContext = this;
            // `initMe` has no await, so it fills both path boxes synchronously before the
            // constructor returns.
            initMe();
        }

        private async void initMe(){
            InstallPathText.Text = MyUtils.instance().getAiPath();
            DownLoadPathText.Text = MyUtils.instance().getDownLoadPath();
        }

        protected override void OnButtonClick(ContentDialogButton button)
        {
            // Leaves all button handling to the base dialog.
            base.OnButtonClick(button);
            
        }

        private async Task OpenPrivacyCommandAsync(object sender, RoutedEventArgs e)
        {
            var termsDialog = new TermsOfUseContentDialog(MyUtils.instance().contentDialogService.GetContentPresenter());
            // Waits here until the terms dialog is closed.
            await termsDialog.ShowAsync();
        }

        private void ClearCacheCommand(object sender, RoutedEventArgs e){
            // The cache is cleared only when the user confirms with OK. The prompt warns that the
            // install folder must then be set again.
            if(MessageBox.Show("清除后您需要重新设置安装目录 以识别历史安装项目。","提示",MessageBoxButton.OKCancel) == MessageBoxResult.OK){
                CacheManager.clearCache();
            }
        }

        private void LoginOutCommand(object sender, RoutedEventArgs e){
            // Only hides the dialog with a None result.
            Hide(ContentDialogResult.None);
        }

        private async void CopyIdButton(object sender, RoutedEventArgs e){
            try
            {
                // Runs the login UI on every click. A null result does nothing, and any exception
                // from login or the clipboard shows a failure message.
                CurUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
                if(CurUser != null){
                    Clipboard.SetText(CurUser._id!);
                    var _=  MessageBox.Show("我的ID："+CurUser._id,"复制成功");
                }
            }
            catch (System.Exception)
            {
                MessageBox.Show("复制ID失败，请稍后再试");
            }
        }

        private void SetAiPath(object sender, RoutedEventArgs e)
        {
            var curPath = MyUtils.instance().getAiPath();
            string selectedPath;
            var folderDialog = new OpenFolderDialog
            {
                Multiselect = false,
                InitialDirectory = curPath ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };

            if (folderDialog.ShowDialog() != true)
                return;

            var selectedDocumentsPaths = folderDialog.FolderNames;
            if (selectedDocumentsPaths.Length == 0)
                return;

            // `Multiselect` is false, so normally one folder comes back and the join returns it
            // unchanged. For example, ["D:\AI"] becomes "D:\AI".
            selectedPath = string.Join("\n", selectedDocumentsPaths);
            // A non-null return is treated as saved. Only then is the text updated and the page
            // event emitted.
            if (MyUtils.instance().setAiPath(selectedPath) != null)
            {
                InstallPathText.Text = selectedPath;
                EventMgr.instance().emitPageMy();
            }
        }

        //配置下载目录
        private void SetDownLoadPath(object sender, RoutedEventArgs e)
        {
            var curPath = MyUtils.instance().getDownLoadPath();
            string selectedPath;
            var folderDialog = new OpenFolderDialog
            {
                Multiselect = false,
                InitialDirectory = curPath ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };

            if (folderDialog.ShowDialog() != true)
                return;

            var selectedDocumentsPaths = folderDialog.FolderNames;
            if (selectedDocumentsPaths.Length == 0)
                return;

            selectedPath = string.Join("\n", selectedDocumentsPaths);
            // Same rule as the install path, but no page event is emitted.
            if (MyUtils.instance().setDownLoadPath(selectedPath) != null)
            {
                DownLoadPathText.Text = selectedPath;
            }
        }

        private void OpenCachePath(object sender, RoutedEventArgs e){
            // The cache folder is `GlobalData.CachePath` under the local application data folder.
            // Explorer is started on it without checking that it exists.
            var cacheDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), GlobalData.CachePath);
            Process.Start("explorer.exe", cacheDir);
        }

        private void OpenPrivacy(object sender, RoutedEventArgs e){
            var termsDialog = new TermsOfUseContentDialog(MyUtils.instance().contentDialogService.GetContentPresenter());
            // The dialog task is discarded, so this handler returns immediately.
            _=  termsDialog.ShowAsync();
        }

        private void CopyDeviceID(object sender, RoutedEventArgs e){
            try
            {
                // Any exception while creating or copying the device ID falls through to the
                // failure message.
                var deviceID = MyUtils.instance().CreateDeviceIdentifier();
                Clipboard.SetText(deviceID);
                var _=  MessageBox.Show(deviceID,"复制设备ID成功");
            }
            catch (System.Exception)
            {
                MessageBox.Show("复制设备ID失败，请稍后再试");
            }
        }
    }
}
