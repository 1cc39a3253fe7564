/*
 * Code-behind for the settings page. It shows the AI install path and the download path, and lets
 * the user change each one through a single-folder picker stored via MyUtils. It also clears the
 * cache after an OK/Cancel warning, and copies the user ID (after a login through HttpUtils) or
 * the device ID to the clipboard. Other handlers open the cache folder, a network debug window and
 * the terms dialog. Only a change of the AI path raises EventMgr.emitPageMy.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.ViewModels;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Mvvm.Views.Pages
{
    public partial class SettingsPage : INavigableView<SettingsViewModel>
    {
        /// <summary>
        /// Holds the user returned by the last CopyIdButton login, and stays null if that login
        /// returned null.
        /// </summary>
        public User CurUser;

        public SettingsViewModel ViewModel { get; }

        public SettingsPage(SettingsViewModel viewModel)
        {
            ViewModel = viewModel;

            // The page is its own data context, so XAML reaches view model data through the
            // ViewModel property.
            DataContext = this;

            InitializeComponent();

            // Both text fields are filled once here. After that, only SetAiPath and
            // SetDownLoadPath update them.
            InstallPathText.Text = MyUtils.instance().getAiPath();
            DownLoadPathText.Text = MyUtils.instance().getDownLoadPath();
        }

        private async System.Threading.Tasks.Task OpenPrivacyCommandAsync(object sender, RoutedEventArgs e)
        {
            await new TermsOfUseContentDialog(MyUtils.instance().contentDialogService.GetContentPresenter()).ShowAsync();
        }

        private void ClearCacheCommand(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("不建议清除，除非你知道自己在干什么！清除后安装记录将丢失，你需要重设安装路径来扫描历史安装项目。", "警告", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
            {
                // Runs only when the user presses OK; Cancel or closing the box leaves the cache
                // untouched.
                CacheManager.clearCache();
            }
        }

        private async void CopyIdButton(object sender, RoutedEventArgs e)
        {
            try
            {
                CurUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
                if (CurUser != null)
                {
                    // The ID is copied and shown only when the login returned a user. Any
                    // exception from the login or the clipboard ends in the generic failure
                    // message.
                    Clipboard.SetText(CurUser._id);
                    MessageBox.Show("我的ID：" + CurUser._id, "复制成功");
                }
            }
            catch (System.Exception) { MessageBox.Show("复制ID失败，请稍后再试"); }
        }

        private void SetAiPath(object sender, RoutedEventArgs e)
        {
            string path = MyUtils.instance().getAiPath();
            OpenFolderDialog openFolderDialog = new OpenFolderDialog
            {
                Multiselect = false,
                InitialDirectory = path ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments)
            };

            if (openFolderDialog.ShowDialog() != true)
            {
                return;
            }
            if (openFolderDialog.FolderNames.Length == 0)
            {
                return;
            }

            // Because Multiselect is false, FolderNames holds a single entry, so the join returns
            // that one path unchanged.
            path = string.Join("\n", openFolderDialog.FolderNames);
            // A non-null return from setAiPath is taken as success. On null, the text field and
            // the event are left as they were.
            if(MyUtils.instance().setAiPath(path) != null)
            {
                InstallPathText.Text = path;
                // Only the AI path raises this event; SetDownLoadPath below updates just its own
                // text field.
                Helpers.EventMgr.instance().emitPageMy(null);
            }
        }
        private void SetDownLoadPath(object sender, RoutedEventArgs e)
        {
            string path = MyUtils.instance().getDownLoadPath();
            OpenFolderDialog openFolderDialog = new OpenFolderDialog
            {
                Multiselect = false,
                InitialDirectory = path ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments)
            };

            if (openFolderDialog.ShowDialog() != true)
            {
                return;
            }
            if (openFolderDialog.FolderNames.Length == 0)
            {
                return;
            }

            path = string.Join("\n", openFolderDialog.FolderNames);
            if(MyUtils.instance().setDownLoadPath(path) != null)
            {
                DownLoadPathText.Text = path;
            }
        }

        private void OpenCachePath(object sender, RoutedEventArgs e)
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The cache folder is GlobalData.CachePath under the per-user local application data
            // folder.
            string cachePath = Path.Combine(appData, GlobalData.CachePath);
            Process.Start("explorer.exe", cachePath);
        }

        private void OpenNetworkDebug(object sender, RoutedEventArgs e)
        {
            new Views.Windows.NetworkDebugWindow().Show();
        }

        private void OpenPrivacy(object sender, RoutedEventArgs e)
        {
            // ShowAsync is not awaited here, so the handler returns while the dialog is still
            // open.
            new TermsOfUseContentDialog(MyUtils.instance().contentDialogService.GetContentPresenter()).ShowAsync();
        }

        private void CopyDeviceID(object sender, RoutedEventArgs e)
        {
            try
            {
                // An exception from building the identifier or from writing the clipboard shows
                // the generic failure message instead.
                string did = MyUtils.instance().CreateDeviceIdentifier();
                Clipboard.SetText(did);
                MessageBox.Show(did, "复制设备ID成功");
            }
            catch (System.Exception) { MessageBox.Show("复制设备ID失败，请稍后再试"); }
        }
    }
}
