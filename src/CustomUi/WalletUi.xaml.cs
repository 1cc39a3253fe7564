/*
 * A wallet dialog loads the current user from the shared HttpUtils instance, shows the balance
 * (kept in hundredths and divided by 100 for display) and lists past withdrawals. The user can set
 * a payment QR image by dropping a file or choosing one in a file dialog; either way HandleFile
 * uploads it and saves the returned URL on the user. Cash_Click checks the input and the account,
 * sends a withdrawal, lowers the local balance and reloads the list. CurUser is filled
 * asynchronously from the constructor, so handlers that run before that load finishes see it as
 * null.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Win32;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using System.Collections.Generic;
using System;
using System.Linq;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;
using Button = Wpf.Ui.Controls.Button;
using ListView = System.Windows.Controls.ListView;
using RichTextBox = System.Windows.Controls.RichTextBox;
using TextBox = System.Windows.Controls.TextBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    ///     Interaction logic for WalletUi.xaml
    /// </summary>
    public partial class WalletUi : ContentDialog
    {
        /// <summary>
        /// Filled by initMe and changed in place by HandleFile and Cash_Click; money is in
        /// hundredths, so 1250 shows as 12.5元.
        /// </summary>
        public User CurUser {get;set;}
        public List<Withdrawal> Withdrawals { get; set; }
        public WalletUi(ContentPresenter contentPresenter) : base(contentPresenter)
        {
            InitializeComponent();
            // Binding to the dialog itself lets the XAML reach CurUser and Withdrawals.
            DataContext = this;
            initMe();
        }

        /// <summary>
        /// Runs as async void from the constructor, so the dialog shows before this finishes. If no
        /// user comes back it stops early: the QR area stays hidden and withdrawals are never
        /// loaded.
        /// </summary>
        async void initMe()
        {
            CurUser = await HttpUtils.instance().GetUser();
            if(CurUser == null)
            {
                return;
            }
            myMoney.Text = (CurUser.money/100.0).ToString() + "元";
            // The QR upload area is shown only when the balance is positive.
            if(CurUser.money > 0)
            {
                UserWalletQr.Visibility = Visibility.Visible;
            }
            await initWithdrawals();
        }

        protected override void OnButtonClick(ContentDialogButton button)
        {
            base.OnButtonClick(button);
        }

        private bool IsImageFile(string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLower();
            return extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".webp";
        }

        private void Border_DragLeave(object sender, DragEventArgs e)
        {
            PosterTips.Text = "选择或拖入收款码图片来收款";
        }

        /// <summary>
        /// Copy is allowed when at least one dropped path has an image extension. Setting Handled
        /// keeps the chosen Effects from being overridden.
        /// </summary>
        private void Border_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null && files.Any(file => IsImageFile(file)))
                {
                    e.Effects = DragDropEffects.Copy;
                    PosterTips.Text = "松开上传图片";
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Of several dropped files, only the first with an image extension is uploaded, and the
        /// prompt text is restored either way.
        /// </summary>
        private void Border_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null)
                {
                    // 只上传第一张图片
                    foreach (var file in files.Where(IsImageFile).Take(1))
                    {
                        HandleFile(file);
                    }
                }
            }
            PosterTips.Text = "选择或拖入收款码图片来收款";
        }

        private void Button_Click(object sender, MouseButtonEventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog())
            {
                // This filter lists jpg, jpeg and png, while IsImageFile also accepts .webp for
                // dropped files.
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
                        MessageBox.Show("请选择一个压缩文件 (*.jpg;*.jpeg;*.png)。");
                    }
                }
            }
        }

        /// <summary>
        /// The spinner is hidden again whether the upload succeeds or not. The success box appears
        /// only when both the upload and the user update return a result.
        /// </summary>
        private async void HandleFile(string filePath)
        {
            myProgressRing.Visibility = Visibility.Visible;
            var result = await HttpUtils.instance().UploadFile(filePath);
            if(result.success)
            {
                CurUser.WalletQr = result.url;
                var res = await HttpUtils.instance().UpdateUser(CurUser);
                if(res != null)
                {
                    MessageBox.Show("收款码上传成功，可以提现啦","提示");
                }
            }

            myProgressRing.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The checks run in order from input format to account state, and each one stops at the
        /// first failure with its own message.
        /// </summary>
        async void Cash_Click(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(InputMoney.Text))
            {
                MessageBox.Show("请输入提现金额","提示");
                return;
            }
            if(!double.TryParse(InputMoney.Text, out var inputMoney))
            {
                MessageBox.Show("请输入正确的提现金额","提示");
                return;
            }
            if(inputMoney <= 0)
            {
                MessageBox.Show("提现金额不能为0","提示");
                return;
            }
            if(CurUser == null)
            {
                MessageBox.Show("请先登录","提示");
                return;
            }
            if(CurUser.money <= 0)
            {
                MessageBox.Show("余额不足","提示");
                return;
            }
            if(CurUser.WalletQr == null)
            {
                MessageBox.Show("请先上传收款码","提示");
                return;
            }
            // Rounding before the cast keeps float error from losing a cent: 12.34*100 is
            // 1233.999…, which rounds to 1234. An amount above the balance is cut down to it, so a
            // 10.00 request with 500 left withdraws 500.
            var money = (int)Math.Round(inputMoney*100);
            if(money > CurUser.money)
            {
                money = CurUser.money;
            }
            myProgressRing2.Visibility = Visibility.Visible;
            tips2.Visibility = Visibility.Collapsed;
            var withdrawal = new Withdrawal();
            withdrawal.amount = money;
            var withdrawalRes = await HttpUtils.instance().UploadWithdrawal(withdrawal);
            if(withdrawalRes != null)
            {
                InputMoney.Text = "0";
                CurUser.money -= money;
                myMoney.Text = (CurUser.money/100.0).ToString() + "元";
                // Writes the lowered balance back to the shared HttpUtils user, so later reads
                // there see the new amount.
                HttpUtils.instance().CurUser = CurUser;
                await initWithdrawals();
                double doubleValue = double.Parse((money/100.0).ToString());
                MessageBox.Show($"提现金额：{doubleValue}元","提现成功");
            }
            myProgressRing2.Visibility = Visibility.Collapsed;
            // This check is repeated here because tips2 was collapsed above, and initWithdrawals
            // does not run when the withdrawal fails.
            if(Withdrawals == null || Withdrawals.Count <= 0)
            {
                tips2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the spinner while fetching, binds the list (which may be null) and shows the
        /// empty-state tip when nothing comes back.
        /// </summary>
        public async Task initWithdrawals()
        {
            myProgressRing2.Visibility = Visibility.Visible;
            tips2.Visibility = Visibility.Collapsed;
            Withdrawals = await HttpUtils.instance().GetWithdrawals();
            WithdrawalsListView.ItemsSource = Withdrawals;
            myProgressRing2.Visibility = Visibility.Collapsed;

            if(Withdrawals == null || Withdrawals.Count <= 0)
            {
                tips2.Visibility = Visibility.Visible;
            }
        }
    }
}
