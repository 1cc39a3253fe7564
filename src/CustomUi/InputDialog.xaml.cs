/*
 * Modal text-input window: the caller shows it as a dialog and reads DialogResult, which is true
 * only after Submit, when ResponseText holds the typed text; after Cancel, ResponseText is never
 * assigned.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    public partial class InputDialog : FluentWindow
    {
        public string ResponseText { get; private set; }

        public InputDialog(string title = "请输入文本", string defaultText = "")
        {
            InitializeComponent();
            // 设置标题和初始文本
            MyTitleBar.Title = title;
            // defaultText is shown only as the placeholder hint, not as the box's initial text.
            InputTextBox.PlaceholderText = defaultText;
            // 获取焦点并全选
            InputTextBox.Focus();
            InputTextBox.SelectAll();
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            // 获取用户输入
            ResponseText = InputTextBox.Text;
            DialogResult = true; // 设置对话框为确定状态
            Close(); // 关闭对话框
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false; // 设置对话框为取消状态
            Close(); // 关闭对话框
        }
    }
}
