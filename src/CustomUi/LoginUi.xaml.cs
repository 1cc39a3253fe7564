/*
 * QR-code login dialog: on construction it fetches a base64 QR image, shows it and polls
 * HttpUtils.GetUser once a second. The caller's onUserLogin callback receives the user on success,
 * or null when a dialog button is pressed. The shouldContinue flag is shared by the polling loop
 * and the button handler. If no QR image comes back, polling never starts.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Converter;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// LoginUi.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUi : ContentDialog
    {
        private readonly Action<User?> _onUserLogin;
        public LoginUi(ContentPresenter contentPresenter, Action<User?> onUserLogin) : base(contentPresenter)
        {
            _onUserLogin = onUserLogin;
            InitializeComponent();
            this.DataContext = this;
            // initMe is async void, so the constructor returns before the QR code arrives.
            initMe();
        }
        private async void initMe()
        {
            string base64 = await HttpUtils.instance().GetLoginQR();
            if (base64 != null)
            {
                var imageConverter = new Base64ToImageSource();
                // 字符串转图片
                QrImage.Source = imageConverter.Convert(base64, typeof(BitmapImage), null, System.Globalization.CultureInfo.InvariantCulture) as BitmapImage;
                // Not awaited: the loop runs up to its first await, then control returns here and
                // the status bar is collapsed while polling goes on.
                LoopStatusAsync();
                MyStatusBar.Visibility = Visibility.Collapsed;
            }
        }
        protected override void OnButtonClick(ContentDialogButton button)
        {
            // Clearing the flag stops polling at the loop's next check.
            shouldContinue = false;
            base.OnButtonClick(button);
            // 通知登录已取消
            _onUserLogin?.Invoke(null);
        }
        public bool shouldContinue { get; private set; } // 标志变量
        /// <summary>
        /// Sets the flag, then polls: a non-null user ends the loop, hides the dialog and is passed
        /// to the callback; null waits one second and retries.
        /// </summary>
        public async Task LoopStatusAsync()
        {
            shouldContinue = true;
            while (shouldContinue)
            {
                User? user = await HttpUtils.instance().GetUser();
                if (user != null)
                {
                    shouldContinue = false;
                    Hide(); // 隐藏对话框
                    // 触发事件通知登录成功
                    _onUserLogin?.Invoke(user);
                }
                else
                {
                    await Task.Delay(1000); // 等待1秒后继续循环
                }
            }
        }
        private void OnOpenPrivacy(object sender, MouseButtonEventArgs e)
        {
            MyUtils.openWeb("https://www.sample-vendor.example/privacy.html");
        }
    }
}
