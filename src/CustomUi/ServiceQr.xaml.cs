/*
 * A content dialog that shows the signed-in user's service QR code and lets them replace it with
 * an image or clear it. The dialog binds to itself and loads the user in the background. `CurUser`
 * raises `PropertyChanged` whenever it changes, so the bindings refresh after each reload. An
 * image arriving by drag-drop or from the file picker goes through `HandleFile`. That method
 * uploads the image, fetches the user again, stores the returned URL in `ServiceQr` and sends the
 * user back. The secondary button runs login and then opens the member shop dialog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    public partial class ServiceQr : ContentDialog, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for `CurUser`. Assign through the property so that bindings are notified.
        /// </summary>
        private User _curUser;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public User CurUser
        {
            get => _curUser;
            set
            {
                // Skips the notification when the same value is assigned again.
                if (_curUser != value)
                {
                    _curUser = value;
                    OnPropertyChanged(nameof(CurUser));
                }
            }
        }

        public ServiceQr(ContentPresenter contentPresenter) : base(contentPresenter)
        {
            InitializeComponent();
            // Binding to itself lets the XAML resolve `CurUser` against this dialog.
            DataContext = this;
            // `initUI` is async void, so the constructor returns before the user arrives and
            // `CurUser` stays null until then.
            initUI();
        }

        private async void initUI()
        {
            CurUser = await HttpUtils.instance().GetUser();
            // Users at level 4 or above get the secondary button text blanked. For example, level
            // 3 keeps the button text and level 4 loses it.
            if (CurUser != null && CurUser.member_level >= 4)
            {
                SecondaryButtonText = "";
            }
        }

        /// <summary>
        /// Only Secondary and Close are handled here. Any other button matches no case and does
        /// nothing.
        /// </summary>
        protected override void OnButtonClick(ContentDialogButton button)
        {
            switch (button)
            {
                case ContentDialogButton.Secondary:
                    // The task is not awaited, so this returns at the first await while the login
                    // and shop dialogs run.
                    OpenShopAsync();
                    break;
                case ContentDialogButton.Close:
                    Hide(ContentDialogResult.None);
                    break;
            }
        }

        private async Task OpenShopAsync()
        {
            // `CurUser` takes the login result even when it is null. A null result stops with a
            // "please log in first" message.
            CurUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (CurUser == null)
            {
                var _ = MessageBox.Show("请先登录");
                return;
            }
            var shopMemberUi = new ShopMemberUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            await shopMemberUi.ShowAsync();

        }

        // 检查压缩文件格式
        private bool IsImageFile(string filePath)
        {
            // Lowercasing makes the check case-insensitive. For example, "QR.PNG" gives ".png" and
            // is accepted, while a name with no extension gives "" and is rejected.
            var extension = System.IO.Path.GetExtension(filePath).ToLower();
            return extension == ".jpg" || extension == ".jpeg" ||extension == ".png"|| extension == ".webp";
        }


        /// <summary>
        /// Restores the hint text that `Border_DragOver` changed while files hovered.
        /// </summary>
        private void Border_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            this.PosterTips.Text = "选择或拖入二维码";
        }

        private void Border_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                var files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
                // One image among several dragged files is enough to allow the copy.
                if (files != null && files.Any(IsImageFile))
                {
                    // 如果拖动的文件中包含压缩文件，则显示复制指示符
                    e.Effects = System.Windows.DragDropEffects.Copy;
                    // Tells the user to release to upload. `Border_DragLeave` or `Border_Drop`
                    // puts the original hint back.
                    this.PosterTips.Text = "松开上传图片";
                }
                else
                {
                    // 否则禁止拖放操作
                    e.Effects = System.Windows.DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
            // Marks the event handled so it stops routing after the effect has been chosen here.
            e.Handled = true;
        }

        private void Border_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // Non-image files are skipped and only the first image is handled. If there is no
                // image, nothing is uploaded.
                var files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
                if (files != null)
                {
                    // 只上传第一张图片
                    foreach (var file in files.Where(IsImageFile).Take(1))
                    {
                        HandleFile(file);
                    }
                }
            }
            // The hint is reset whether or not an image was handled.
            this.PosterTips.Text = "选择或拖入二维码";
        }

        private void Button_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                // The filter offers .jpg, .jpeg and .png. The chosen name is still checked by
                // `IsImageFile`, which also accepts .webp.
                openFileDialog.Filter = "压缩文件 (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png";
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var filePath = openFileDialog.FileName;
                    if (IsImageFile(filePath))
                    {
                        HandleFile(filePath);
                    }
                    else
                    {
                        var _ = MessageBox.Show("请选择一个压缩文件 (*.jpg;*.jpeg;*.png)。");
                    }
                }
            }
        }

        /// <summary>
        /// Shows the progress ring and hides the drop area while the upload and update run.
        /// </summary>
        private async void HandleFile(string filePath)
        {
            myProgressRing.Visibility = Visibility.Visible;
            dragDropBorder.Visibility = Visibility.Collapsed;
            var uploadResult = await HttpUtils.instance().UploadFile(filePath);
            // `Item1` is the upload success flag and `Item2` the uploaded file URL. A failed
            // upload restores the drop area without a message.
            if (uploadResult.Item1)
            {
                var fileUrl = uploadResult.Item2;
                // Fetches the user again rather than using `CurUser`, and updates that fresh copy.
                var user = await HttpUtils.instance().GetUser();
                if (user == null)
                {
                    myProgressRing.Visibility = Visibility.Collapsed;
                    dragDropBorder.Visibility = Visibility.Visible;
                    var _ = MessageBox.Show("请先登录");
                    return;
                }
                user.ServiceQr = fileUrl;
                var _user = await HttpUtils.instance().UpdateUser(user);
                // After a successful update the drop area stays hidden. Only the failure paths
                // show it again.
                myProgressRing.Visibility = Visibility.Collapsed;
                // A non-null result from `UpdateUser` counts as success and replaces `CurUser`.
                // The message says the change takes effect after a restart.
                if (_user != null)
                {
                    CurUser = _user;
                    var _ = MessageBox.Show("更新成功，重启生效");
                }
                else
                {
                    dragDropBorder.Visibility = Visibility.Visible;
                    var _ = MessageBox.Show("更新失败，请稍后再试");
                }
            }
            else
            {
                myProgressRing.Visibility = Visibility.Collapsed;
                dragDropBorder.Visibility = Visibility.Visible;
            }
        }

        private void Button_Upload(object sender, RoutedEventArgs e)
        {
            // Switches between the QR display and the upload area, keeping exactly one of them
            // visible.
            if(this.UploadArea.Visibility == Visibility.Visible){
                this.ServiceQrGrid.Visibility = Visibility.Visible;
                this.UploadArea.Visibility = Visibility.Collapsed;
            }else{
                this.ServiceQrGrid.Visibility = Visibility.Collapsed;
                this.UploadArea.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Follows the same fetch-then-update flow as `HandleFile`, but sends `ServiceQr` as an
        /// empty string.
        /// </summary>
        private async void Button_Clear(object sender, RoutedEventArgs e)
        {
           myProgressRing.Visibility = Visibility.Visible;
            var user = await HttpUtils.instance().GetUser();
            if (user == null)
            {
                myProgressRing.Visibility = Visibility.Collapsed;
                var _ = MessageBox.Show("请先登录");
                return;
            }
            user.ServiceQr = "";
            var _user = await HttpUtils.instance().UpdateUser(user);
            myProgressRing.Visibility = Visibility.Collapsed;
            if (_user != null)
            {
                CurUser = _user;
                var _ = MessageBox.Show("更新成功，重启生效");
            }
            else
            {
                var _ = MessageBox.Show("更新失败，请稍后再试");
            }
        }
    }
}
