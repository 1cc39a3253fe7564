/*
 * Lets the click through only when the checkbox is ticked. If it is not, a hint is shown and focus
 * returns to the checkbox. If it is, the organization's user is set as the current user and
 * devices are bound to it; on success the remaining count is shown, activation is cached and the
 * base class handles the click.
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
    /// Interaction logic for AuthorDialog.xaml
    /// </summary>
    public partial class AuthorDialog : ContentDialog
    {
        public AuthorDialog(ContentPresenter contentPresenter) : base(contentPresenter)
        {
            InitializeComponent();
        }

        protected async override void OnButtonClick(ContentDialogButton button)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) checkbox does not equal
            // false and falls through to the binding branch.
            if (CheckBox.IsChecked == false)
            {
                TextBlock.Visibility = Visibility.Visible;
                CheckBox.Focus();
            }
            else
            {
                HttpUtils.instance().CurUser = new User()
                {
                    _id = GlobalData.OrganizationID,
                    uType = 1
                };
                User user = await HttpUtils.instance().BindDevices();
                if (user != null)
                {
                    // The remaining count is 100 minus the bound devices, so a user with 3 devices
                    // sees 97.
                    System.Windows.MessageBox.Show("剩余激活码：" + (100 - user.Devices.Count) + "个", "激活成功");
                    CacheManager.instance().SaveToCache("activated", "on");
                }
                else
                {
                    // When binding fails the method returns before base.OnButtonClick, so the base
                    // class never processes this click.
                    return;
                }
                base.OnButtonClick(button);
            }
        }


    }
}
