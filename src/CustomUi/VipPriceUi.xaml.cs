/*
 * Lets the user edit their VIP price options. It loads the user and binds the user's VipPrice
 * list, or three unchecked items priced 0 if that list is null or empty. Saving needs at least one
 * checked item and every checked item priced above zero. It then sends the whole user with the new
 * list to UpdateUser, and on a non-null reply stores the returned user as HttpUtils' current user.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// VipPriceUi.xaml 的交互逻辑
    /// </summary>
    public partial class VipPriceUi : ContentDialog, INotifyPropertyChanged
    {

        public User CurUser;

        private List<VipItem> _vipPrice;

        /// <summary>
        /// PropertyChanged is raised only for a new list reference; editing the items inside the
        /// list does not raise it.
        /// </summary>
        public List<VipItem> VipPrice
        {
            get => _vipPrice;
            set
            {
                if (_vipPrice != value)
                {
                    _vipPrice = value;
                    OnPropertyChanged(nameof(VipPrice));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public VipPriceUi(ContentPresenter contentPresenter) : base(contentPresenter)
        {
            InitializeComponent();
            DataContext = this;
            initMe();
        }

        private async void initMe()
        {
            // Runs from the constructor without being awaited, so CurUser and VipPrice are filled
            // only after the request completes.
            CurUser = await HttpUtils.instance().GetUser();
            if (CurUser.VipPrice!=null&&CurUser.VipPrice.Count>0)
            {
                VipPrice = CurUser.VipPrice;
            }
            else
            {
                // Three placeholder rows, unchecked and priced 0, give the form something to edit.
                var vipItems = new List<VipItem>();
                vipItems.Add(new VipItem(){Price = 0, IsChecked = false});
                vipItems.Add(new VipItem(){Price = 0, IsChecked = false});
                vipItems.Add(new VipItem(){Price = 0, IsChecked = false});
                VipPrice = vipItems;
            }
        }

        protected override void OnButtonClick(ContentDialogButton button)
        {
            base.OnButtonClick(button);
        }


        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            if (VipPrice == null || !VipPrice.Any(v => v.IsChecked))
            {
                MessageBox.Show("必须勾选一项", "保存失败");
                return;
            }

            // A checked item priced zero or below blocks the save; unchecked items are not
            // price-checked.
            if (VipPrice.Any(v => v.IsChecked && v.Price <= 0))
            {
                MessageBox.Show("勾选项价格不能小于0", "保存失败");
                return;
            }

            // The edited list is put on CurUser before the request is sent.
            CurUser.VipPrice = VipPrice;
            MyProgressRing.Visibility = Visibility.Visible;
            SaveBtn.Visibility = Visibility.Collapsed;
            var res = await HttpUtils.instance().UpdateUser(CurUser);
            MyProgressRing.Visibility = Visibility.Collapsed;
            SaveBtn.Visibility = Visibility.Visible;
            if (res == null)
            {
                MessageBox.Show("请稍后再试，或联系客服","保存失败");
            }
            else
            {
                // The returned user replaces HttpUtils' CurUser, so later reads of it include the
                // saved prices.
                HttpUtils.instance().CurUser = res;
                MessageBox.Show("保存成功");
            }
        }
    }
}
