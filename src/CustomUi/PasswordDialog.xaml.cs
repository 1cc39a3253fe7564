/*
 * Password gate dialog: every button press compares the entered text, lower-cased, against a fixed
 * string. On a match, a missing "activated" cache entry opens an AuthorDialog instead of closing
 * this one. Otherwise the base class handles the button and HttpUtils.CurUser becomes the
 * organization user with uType 1. On a mismatch an error text is shown and focused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// PasswordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordDialog : ContentDialog
    {
        public PasswordDialog(ContentPresenter contentPresenter) : base(contentPresenter)
        {
            InitializeComponent();
        }
        protected override async void OnButtonClick(ContentDialogButton button)
        {
            if(!String.IsNullOrEmpty(password.Text) && password.Text.ToLower().Equals("password_placeholder"))
            {
                var temp = CacheManager.instance().GetFromCache("activated");
                if (temp == null)
                {
                    AuthorDialog dialog = new AuthorDialog(MyUtils.instance().contentDialogService.GetContentPresenter());
                    // Shown without awaiting; this dialog stays open.
                    _ = dialog.ShowAsync();
                }
                else
                {
                    base.OnButtonClick(button);
                    HttpUtils.instance().CurUser = new User {_id = GlobalData.OrganizationID , uType = 1};
                }
               
            }
            else
            {
                TextBlock.Visibility = Visibility.Visible;
                TextBlock.Focus();
            }
           
        }
    }
}
