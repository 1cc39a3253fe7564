/*
 * Modal prompts built on InputDialog. ShowInputDialog returns the entered text or null on cancel,
 * and ShowValidatedInputDialog repeats it until the user enters an absolute http or https URL or
 * cancels.
 */
using System.Windows;
using Wpf.Ui.Demo.Mvvm.CustomUi;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    public static class DialogHelper
    {
        // 弹出输入框，返回输入的文本，取消时返回 null
        public static string ShowInputDialog(Window owner, string title, string defaultText = "")
        {
            var dialog = new InputDialog(title, defaultText);
            if (owner != null)
            {
                dialog.Owner = owner;
            }
            // ShowDialog returns bool?, so both false and null count as cancel.
            return dialog.ShowDialog() == true ? dialog.ResponseText : null;
        }

        // 输入 http/https 网址，不合法时提示并重新输入，取消时返回 null
        public static string ShowValidatedInputDialog(Window owner, string title, string defaultText = "")
        {
            while (true)
            {
                // The ?. keeps a cancel as null while trimming spaces around a typed URL; each
                // retry reopens with the original defaultText, not the rejected input.
                string text = ShowInputDialog(owner, title, defaultText)?.Trim();
                if (text == null)
                {
                    return null;
                }
                if (Uri.TryCreate(text, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    return text;
                }
                MessageBox.Show("请输入有效的网址，例如：http://127.0.0.1:7860", "网址无效");
            }
        }
    }
}
