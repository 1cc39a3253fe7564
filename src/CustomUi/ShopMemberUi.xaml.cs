/*
 * Shows a membership upgrade dialog. On creation it fetches the current user, builds the list of
 * tiers the user can still buy along with their upgrade prices, and loads the invited-users list.
 * Two toggle tabs switch between invited users and commissions, and each list is cached in a
 * property after its first successful load. Any EventMgr event reloads the user and tier data
 * until a dialog button is clicked, which unsubscribes. A purchase click needs a login result,
 * computes the price difference from the cumulative price table, and opens the payment page with
 * the server's pay object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// ShopMemberUi.xaml 的交互逻辑
    /// </summary>
    public partial class ShopMemberUi : ContentDialog, INotifyPropertyChanged
    {
        private User _curUser;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public List<Member> MemberData1 { get; set; }
        public List<Member> MemberData2 { get; set; }
        public List<User> MergedUsers { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged only when the reference changes, so bindings refresh
        /// after each fetch or login that returns a different user object.
        /// </summary>
        public User CurUser
        {
            get => _curUser;
            set
            {
                if (_curUser != value)
                {
                    _curUser = value;
                    OnPropertyChanged(nameof(CurUser));
                }
            }
        }

        public List<Commission> Commissions { get; set; }


        /// <summary>
        /// Tier titles are indexed by tier number minus one, so titles[0] is tier 1; PayMoney reads
        /// titles[id - 1].
        /// </summary>
        public string[] titles = new string[] { "白银会员", "黄金会员", "铂金会员", "钻石会员" };
        /// <summary>
        /// Cumulative price per tier, where index 0 means no tier. An upgrade costs
        /// MoneyArry[target] - MoneyArry[current]; for example, going from tier 1 to tier 3 costs
        /// 698 - 30 = 668.
        /// </summary>
        public int[] MoneyArry = new int[] { 0, 30, 398, 698, 998 };

        public ShopMemberUi(ContentPresenter contentPresenter) : base(contentPresenter)
        {
            InitializeComponent();
            // Binds the XAML to this dialog's own properties, such as CurUser.
            DataContext = this;
            // Any EventMgr event reruns initUiAsync until OnButtonClick removes this handler.
            EventMgr.instance().onEvent += OnEventFun;
            initUiAsync();
        }

        private async Task initUiAsync()
        {
            CurUser = await HttpUtils.instance().GetUser();
            member_level_Text.Text = $"当前会员等级：{CurUser?.MemberLevel}";
            InviteUrl.Text = GlobalData.ShareHost + "/i/" + CurUser?.shortid;
            // start is the user's current level and the first index of the tiers still offered;
            // with no user it stays 0 and all four tiers are listed.
            var start = 0;
            if (CurUser != null)
            {
                start = CurUser.member_level;
            }

            MemberData1 = new List<Member>();
            var money = new[] { 198, 398, 698, 998 };
            var indexs = new[] { 1, 2, 3, 4 };
            var percents = new[] { "10%、2%", "15%、4%", "20%、6%", "30%、8%" };
            var vipShops = new[] { "10%", "15%", "20%", "30%" };
            var benefits = new[] { "", "", "☑️", "☑️" };
            var serviceQr = new[] { "", "", "", "☑️" };
            // Only tiers above the current level are added. With member_level 1 the loop covers i
            // = 1..3, giving Index 2, 3 and 4 at prices 398-30=368, 698-30=668 and 998-30=968.
            for (var i = start; i < money.Length; i++)
            {
                MemberData1.Add(new Member
                {
                    Index = indexs[i],
                    Title = titles[i],
                    Money = MoneyArry[i + 1] - MoneyArry[start],
                    Percent = percents[i],
                    Benefit = benefits[i]
                });
            }

            MemberButtons.ItemsSource = MemberData1;

            MemberData2 = new List<Member>();
            // MemberData2 is the full table of all four tiers at the fixed prices from money,
            // whatever the user's level.
            for (var i = 0; i < money.Length; i++)
            {
                MemberData2.Add(new Member
                {
                    Title = titles[i],
                    Money = money[i],
                    Percent = percents[i],
                    Benefit = benefits[i],
                    VipShop = vipShops[i],
                    ServiceQr = serviceQr[i]
                });
            }

            // initInviters returns at its first await, so the inviter list keeps loading after
            // this method finishes.
            initInviters();
        }

        /**
       * 佣金
       */
        private async void initCommissions()
        {
            // A non-null result is cached, so later tab switches skip the request. An empty list
            // shows the tip. A null result clears the list source, and because Commissions stays
            // null, the next switch to this tab retries.
            if (Commissions == null)
            {
                myProgressRing.Visibility = Visibility.Visible;
                myListViewTips.Visibility = Visibility.Collapsed;
                Commissions = await HttpUtils.instance().GetCommissions();
                myProgressRing.Visibility = Visibility.Collapsed;
                if (Commissions != null && Commissions.Count <= 0)
                {
                    myListViewTips.Visibility = Visibility.Visible;
                }
                else
                {
                    myListViewTips.Visibility = Visibility.Collapsed;
                    myListView.ItemsSource = Commissions;
                }
            }
        }

        private async void initInviters()
        {
            if (MergedUsers == null)
            {
                // The progress ring and the tip text are shared with the commissions tab.
                myProgressRing.Visibility = Visibility.Visible;
                myListViewTips.Visibility = Visibility.Collapsed;
                var users = await HttpUtils.instance().GetInviters();
                myProgressRing.Visibility = Visibility.Collapsed;
                // On a null or empty result MergedUsers stays null, so the next Tab1 check or
                // event-driven reload fetches again.
                if (users == null || users.Count <= 0)
                {
                    myListViewTips.Visibility = Visibility.Visible;
                }
                else
                {
                    SetUserLevels(users);
                    MergedUsers = users;
                    myListViewTips.Visibility = Visibility.Collapsed;
                    myInvites.ItemsSource = MergedUsers;
                }
            }
        }

        /// <summary>
        /// Changes the users in place before they are bound. Each top-level user is labelled first
        /// level and each of its sub-users second level. Every non-empty subUsers list is replaced
        /// by a copy sorted newest first by createdAt.
        /// </summary>
        public void SetUserLevels(List<User> users)
        {
            foreach (var user in users)
            {
                user.LevelInChinese = "一级"; // 初始化一级用户的级别为"一级"

                if (user.subUsers != null && user.subUsers.Count > 0)
                {
                    // 对子用户按创建时间倒序排序
                    user.subUsers = user.subUsers.OrderByDescending(item => item.createdAt).ToList();

                    foreach (var subUser in user.subUsers)
                    {
                        subUser.LevelInChinese = "二级"; // 二级用户的级别为"二级"
                    }
                }
            }
        }

        /// <summary>
        /// Ignores the event argument and reruns the whole initialization; an inviter list that is
        /// already loaded is kept.
        /// </summary>
        private async void OnEventFun(object para)
        {
            initUiAsync();
        }

        protected override void OnButtonClick(ContentDialogButton button)
        {
            // Unsubscribing here stops EventMgr from reloading this dialog once a button has
            // closed it.
            EventMgr.instance().onEvent -= OnEventFun;
            base.OnButtonClick(button);
        }


        private async void PayMoney(object sender, MouseButtonEventArgs e)
        {
            // The user comes from the login dialog helper; a null result stops here with a prompt
            // to log in.
            CurUser = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            if (CurUser == null)
            {
                MessageBox.Show("请先登录");
                return;
            }

            var border = sender as Border;
            if (border != null)
            {
                // The clicked border's Tag holds the target tier number; if it is not a boxed int,
                // the cast throws.
                int id = (int)border.Tag;
                // This uses the same difference as the listed Money, so buying tier 3 from tier 1
                // gives 668. Zero or less means the user's level is already at or above that tier.
                var delMoney = MoneyArry[id] - MoneyArry[CurUser.member_level];
                if (delMoney > 0)
                {
                    // The border is hidden and the status bar shown while the purchase request
                    // runs; both are restored whatever the result.
                    border.Visibility = Visibility.Hidden;
                    MyStatusBar.Visibility = Visibility.Visible;
                    var payBean = await HttpUtils.instance().BuyShopMember(id);
                    MyStatusBar.Visibility = Visibility.Collapsed;
                    border.Visibility = Visibility.Visible;
                    if (payBean != null)
                    {
                        // The server's pay object gets the tier title and the locally computed
                        // price, then the person page is opened with it on the UI dispatcher.
                        payBean.Title = "开通" + titles[id - 1];
                        payBean.Price = delMoney;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MyUtils.instance().windowsProviderService.Show<Views.Pages.PersonPage>(payBean);
                        });
                    }
                }
                else
                {
                    MessageBox.Show("已开通");
                }
            }
        }


        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            // The share rules panel is shown while the toggle is on and collapsed when it is off.
            ShareRule.Visibility = Visibility.Visible;
        }

        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            ShareRule.Visibility = Visibility.Collapsed;
        }

        private void CopyInviteUrl(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null CurUser or a clipboard failure lands in the catch block and shows the
                // generic error.
                var url = GlobalData.ShareHost + "/i/" + CurUser.shortid;
                Clipboard.SetDataObject(url);
                MessageBox.Show($"专属邀请链接：{url}", "复制成功");
            }
            catch (Exception ex)
            {
                MessageBox.Show("链接异常，请稍后再试");
            }
        }

        /**
       * 我的钱包
       */
        public async void OpenWalletUi(object sender, RoutedEventArgs e)
        {
            var myDialog =
                new WalletUi(MyUtils.instance().contentDialogService.GetContentPresenter());
            await myDialog.ShowAsync();
        }

        private void TabChecked1(object sender, RoutedEventArgs e)
        {
            // Tab1 and Tab2 behave as a pair: checking one unchecks the other, swaps which list is
            // visible and loads that list. The null check skips all of this while the other tab's
            // field is not yet assigned.
            if (Tab1.IsChecked == true)
            {
                // 选中Tab1时，取消选中Tab2
                if (Tab2 != null)
                {
                    Tab2.IsChecked = false;
                    myInvites.Visibility = Visibility.Visible;
                    myListView.Visibility = Visibility.Collapsed;
                    initInviters();
                }
            }
        }

        private void TabChecked2(object sender, RoutedEventArgs e)
        {
            if (Tab2.IsChecked == true)
            {
                // 选中Tab2时，取消选中Tab1
                if (Tab1 != null)
                {
                    Tab1.IsChecked = false;
                    myInvites.Visibility = Visibility.Collapsed;
                    myListView.Visibility = Visibility.Visible;
                    initCommissions();
                }
            }
        }

        private void TabUnchecked1(object sender, RoutedEventArgs e)
        {
            // 如果两个Tab都没有选中，选中Tab1
            if (Tab1.IsChecked == false && Tab2.IsChecked == false)
            {
                // Re-checks the tab that was just unchecked when neither tab is checked, so
                // clicking the active tab again does not leave both tabs off.
                Tab1.IsChecked = true;
            }
        }

        private void TabUnchecked2(object sender, RoutedEventArgs e)
        {
            // 如果两个Tab都没有选中，选中Tab2
            if (Tab2.IsChecked == false && Tab1.IsChecked == false)
            {
                Tab2.IsChecked = true;
            }
        }

        private async void OpenServiceQr(object sender, RoutedEventArgs e)
        {
            // A login result is required before the service QR dialog opens.
            var user = await HttpUtils.instance().OpenLoginUi(MyUtils.instance().contentDialogService
                .GetContentPresenter());
            if (user == null)
            {
                MessageBox.Show("请先登录");
                return;
            }

            var myDialog =
                new ServiceQr(MyUtils.instance().contentDialogService.GetContentPresenter());
            myDialog.ShowAsync();
        }

        private async void ShowMobileQr(object sender, RoutedEventArgs e)
        {
            try
            {
                var url = GlobalData.ShareHost + "/bp";
                // The QR panel replaces the tip button before the fetch starts.
                QrTipsBtn.Visibility = Visibility.Collapsed;
                QrImagePanel.Visibility = Visibility.Visible;
                // The QR image arrives from the server as base64 and is turned into an ImageSource
                // by the converter; any failure in fetching, converting or copying shows the
                // generic error.
                QrImage.Source = new Converter.Base64ToImageSource().Convert(await HttpUtils.instance().GetMobileDataQR(), null, null, null) as System.Windows.Media.ImageSource;
                Clipboard.SetDataObject(url);
                MessageBox.Show($"请在手机打开此链接：{url}", "复制成功");
            }
            catch (Exception ex)
            {
                MessageBox.Show("链接异常，请稍后再试");
            }
        }
    }
}
