/*
 * Shows an author's profile as a content dialog that is its own binding source, and loads the
 * author's project count and the GetUser result in the background. Its button and pointer handlers
 * first ask for login through OpenLoginUi. They then either copy a share link to the clipboard or
 * request a VIP payment for the author and open the payment result in PersonPage. A collapsible
 * upload area takes a QR image by drag-and-drop or file picker, uploads it and stores the returned
 * URL in the user's AuthorQr before saving the user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Services;
using Wpf.Ui.Demo.Mvvm.Views.Pages;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// Interaction logic for AuthorUi.xaml
    /// </summary>
    public partial class AuthorUi : ContentDialog, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// _curUser holds the author passed to the constructor; _myUser holds what GetUser returns;
        /// _projectsNum holds the author's project count.
        /// </summary>
        private User _curUser;
        private User _myUser;
        private int _projectsNum;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the property setters call this, and they call it only when the stored value
        /// actually changes.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            //每次属性更改时触发 PropertyChanged 事件，以通知任何绑定到该属性的 UI 元素
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public User CurUser
        {
            get { return _curUser; }
            set
            {
                if (_curUser != value)
                {
                    _curUser = value;
                    OnPropertyChanged(nameof(CurUser));
                }
            }
        }

        public User MyUser
        {
            get { return _myUser; }
            set
            {
                if (_myUser != value)
                {
                    _myUser = value;
                    OnPropertyChanged(nameof(MyUser));
                }
            }
        }

        public int ProjectsNum
        {
            get { return _projectsNum; }
            set
            {
                if (_projectsNum != value)
                {
                    _projectsNum = value;
                    OnPropertyChanged(nameof(ProjectsNum));
                }
            }
        }

        public AuthorUi(ContentPresenter contentPresenter, User user) : base(contentPresenter)
        {
            InitializeComponent();
            // Setting the dialog as its own DataContext lets XAML bindings resolve CurUser, MyUser
            // and ProjectsNum directly.
            DataContext = this;
            // initUI is async void, so the constructor returns before loading finishes, and
            // bindings refresh as each property is assigned.
            initUI(user);
        }

        private async void initUI(User user)
        {
            CurUser = user;
            MyUser = await HttpUtils.instance().GetUser();
            // This reads CurUser._id, so the user passed to the constructor must not be null.
            ProjectsNum = await HttpUtils.instance().GetProjectsCount(CurUser._id);
            // The count text is written directly as well as stored in ProjectsNum.
            ProjectsNumText.Text = "作品数量：" + ProjectsNum;
        }

        /// <summary>
        /// Only the Secondary and Close buttons are handled, and base.OnButtonClick is never
        /// called, so other buttons do nothing here.
        /// </summary>
        protected override void OnButtonClick(ContentDialogButton button)
        {
            switch (button)
            {
                case ContentDialogButton.Secondary:
                    // The task is not awaited, so OnButtonClick returns at once while the login
                    // and clipboard steps continue.
                    ShareAuthorAsync();
                    break;
                case ContentDialogButton.Close:
                    Hide(ContentDialogResult.None);
                    break;
            }
        }

        /// <summary>
        /// The link puts the logged-in user's shortid first and the author's second; with shortids
        /// a1 and b2 the path ends in /i/a1/u_b2.
        /// </summary>
        private async Task ShareAuthorAsync()
        {
            User user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                System.Windows.MessageBox.Show("请先登录");
                return;
            }
            try
            {
                string txt = $"🔔 点击查看作者：《{CurUser.nickname}》分享的整合包大全\r\n---------------------\r\n{GlobalData.ShareHost}/i/{user.shortid}/u_{CurUser.shortid}";
                // The try covers clipboard failures, such as the clipboard being held by another
                // process, and reports them in a message box.
                Clipboard.SetDataObject(txt);
                System.Windows.MessageBox.Show(txt, "链接复制成功，快去分享吧");
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("链接异常，请稍后再试");
            }
        }

        /// <summary>
        /// Requests plan code 0 for the author. The clicked element must be a Border, because the
        /// as-cast result is used without a null check.
        /// </summary>
        private async void PayMonth(object sender, MouseButtonEventArgs e)
        {

            User user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                System.Windows.MessageBox.Show("请先登录");
                return;
            }
            Border borderControl = sender as Border;
            // The border is hidden while the payment request runs and shown again afterwards,
            // whether or not a result came back.
            borderControl.Visibility = Visibility.Hidden;
            PayResult payResult = await HttpUtils.instance().UserpayVip(null, CurUser, 0);
            PayResult payBean = payResult;
            if (payBean != null)
            {
                payBean.Title = "开通 " + CurUser.nickname + " 的专属会员";
                // Dispatcher.Invoke opens the payment page on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MyUtils.instance().windowsProviderService.Show<PersonPage>(payBean);
                }));
            }
            borderControl.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Same flow as PayMonth but with plan code 1.
        /// </summary>
        private async void PayQuarter(object sender, MouseButtonEventArgs e)
        {

            User user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                System.Windows.MessageBox.Show("请先登录");
                return;
            }
            Border borderControl = sender as Border;
            borderControl.Visibility = Visibility.Hidden;
            PayResult payResult = await HttpUtils.instance().UserpayVip(null, CurUser, 1);
            PayResult payBean = payResult;
            if (payBean != null)
            {
                payBean.Title = "开通 " + CurUser.nickname + " 的专属会员";
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MyUtils.instance().windowsProviderService.Show<PersonPage>(payBean);
                }));
            }
            borderControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same flow with plan code 2, except the clicked border is never hidden.
        /// </summary>
        private async void PayYear(object sender, MouseButtonEventArgs e)
        {
            User user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (user == null)
            {
                System.Windows.MessageBox.Show("请先登录");
                return;
            }
            PayResult payResult = await HttpUtils.instance().UserpayVip(null, CurUser, 2);
            PayResult payBean = payResult;
            if (payBean != null)
            {
                payBean.Title = "开通 " + CurUser.nickname + " 的专属会员";
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MyUtils.instance().windowsProviderService.Show<PersonPage>(payBean);
                }));
            }
        }

        #region qr upload

        //文件类型检查
        private bool IsImageFile(string filePath)
        {
            // Lower-casing makes the check case-insensitive, so "QR.PNG" gives ".png" and passes.
            string extension = System.IO.Path.GetExtension(filePath).ToLower();
            return extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".webp";
        }

        private void Border_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            PosterTips.Text = "选择或拖入微信二维码";
        }

        /// <summary>
        /// Copy is allowed only when the drag carries at least one accepted image. Marking the
        /// event handled stops default handling from replacing the chosen effect.
        /// </summary>
        private void Border_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
                if (files != null && files.Any(IsImageFile))
                {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                    PosterTips.Text = "松开上传图片";
                }
                else
                {
                    e.Effects = System.Windows.DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Non-image files are skipped and only the first image is handled; dropping a.txt, b.png
        /// and c.jpg uploads b.png alone.
        /// </summary>
        private void Border_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
                if (files != null)
                {
                    // 只上传第一张图片
                    foreach (string file in files.Where(IsImageFile).Take(1))
                    {
                        HandleFile(file);
                    }
                }
            }
            // The tip text is reset whether or not anything was uploaded.
            PosterTips.Text = "选择或拖入微信二维码";
        }

        private void Button_Click(object sender, MouseButtonEventArgs e)
        {
            // 使用OpenFileDialog让用户选择文件
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.Filter = "压缩文件 (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png";
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string filePath = openFileDialog.FileName;
                    // The filter only narrows what the picker lists, so the chosen path is checked
                    // again before upload.
                    if (IsImageFile(filePath))
                    {
                        HandleFile(filePath);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("请选择一个压缩文件 (*.jpg;*.jpeg;*.png)。");
                    }
                }
            }
        }


        /// <summary>
        /// Shows the progress ring in place of the drop area, uploads the file, then fetches the
        /// user and saves it with AuthorQr set to the returned URL. Each branch restores the
        /// controls itself. After a successful save the drop area stays hidden.
        /// </summary>
        private async void HandleFile(string filePath)
        {
            myProgressRing.Visibility = Visibility.Visible;
            dragDropBorder.Visibility = Visibility.Collapsed;
            (bool isSuccess, string fileUrl, string ex) r = await HttpUtils.instance().UploadFile(filePath);
            if (r.isSuccess)
            {
                string fileUrl = r.fileUrl;
                // The user is fetched only after the upload succeeds, so without a login the file
                // is already uploaded but the user is never updated.
                User user = await HttpUtils.instance().GetUser();
                if (user == null)
                {
                    myProgressRing.Visibility = Visibility.Collapsed;
                    dragDropBorder.Visibility = Visibility.Visible;
                    System.Windows.MessageBox.Show("请先登录");
                    return;
                }
                user.AuthorQr = fileUrl;
                User upUser = await HttpUtils.instance().UpdateUser(user);
                myProgressRing.Visibility = Visibility.Collapsed;
                if (upUser != null)
                {
                    System.Windows.MessageBox.Show("更新成功，重启生效");
                }
                else
                {
                    dragDropBorder.Visibility = Visibility.Visible;
                    System.Windows.MessageBox.Show("更新失败，请稍后再试");
                }
            }
            else
            {
                // On upload failure the controls are restored and the returned error text is not
                // shown.
                myProgressRing.Visibility = Visibility.Collapsed;
                dragDropBorder.Visibility = Visibility.Visible;
            }

            return;

        }

        /// <summary>
        /// Toggles the upload area between Visible and Collapsed on each click.
        /// </summary>
        private void Button_Upload(object sender, RoutedEventArgs e)
        {
            if (UploadArea.Visibility == Visibility.Visible)
            {
                UploadArea.Visibility = Visibility.Collapsed;
                return;
            }
            UploadArea.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
