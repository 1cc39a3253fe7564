// Stand-in for the WPF-UI package (Wpf.Ui.Controls): a dialog shown inside the ContentPresenter given to it.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls
{
    public class ContentDialog : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(ContentDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty PrimaryButtonTextProperty = RegisterText(nameof(PrimaryButtonText));

        public static readonly DependencyProperty SecondaryButtonTextProperty = RegisterText(nameof(SecondaryButtonText));

        // as in WPF-UI, a dialog that names no close button still has one
        public static readonly DependencyProperty CloseButtonTextProperty = RegisterText(nameof(CloseButtonText), "Close");

        public static readonly DependencyProperty PrimaryButtonAppearanceProperty =
            DependencyProperty.Register(nameof(PrimaryButtonAppearance), typeof(ControlAppearance), typeof(ContentDialog),
                new PropertyMetadata(ControlAppearance.Primary));

        private readonly ContentPresenter _host;
        private object _covered;
        private TaskCompletionSource<ContentDialogResult> _tcs;

        static ContentDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentDialog), new FrameworkPropertyMetadata(typeof(ContentDialog)));
        }

        public ContentDialog(ContentPresenter contentPresenter)
        {
            _host = contentPresenter;
        }

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string PrimaryButtonText
        {
            get => (string)GetValue(PrimaryButtonTextProperty);
            set => SetValue(PrimaryButtonTextProperty, value);
        }

        public string SecondaryButtonText
        {
            get => (string)GetValue(SecondaryButtonTextProperty);
            set => SetValue(SecondaryButtonTextProperty, value);
        }

        public string CloseButtonText
        {
            get => (string)GetValue(CloseButtonTextProperty);
            set => SetValue(CloseButtonTextProperty, value);
        }

        public ControlAppearance PrimaryButtonAppearance
        {
            get => (ControlAppearance)GetValue(PrimaryButtonAppearanceProperty);
            set => SetValue(PrimaryButtonAppearanceProperty, value);
        }

        /// <summary>Shows the dialog in its presenter; completes with the button pressed.</summary>
        public Task<ContentDialogResult> ShowAsync(CancellationToken cancellationToken = default)
        {
            if (_tcs != null && !_tcs.Task.IsCompleted)
                return _tcs.Task;
            _tcs = new TaskCompletionSource<ContentDialogResult>();
            cancellationToken.Register(() => Dispatcher.Invoke(() => Hide()));
            // 同一个宿主里已经打开的对话框先盖住，关闭本对话框后再恢复
            _covered = _host.Content;
            _host.Content = this;
            return _tcs.Task;
        }

        /// <summary>Closes the dialog; ShowAsync completes with the given result.</summary>
        public void Hide(ContentDialogResult result = ContentDialogResult.None)
        {
            if (_tcs == null || _tcs.Task.IsCompleted)
                return;
            if (_host.Content == this)
                _host.Content = _covered is ContentDialog d && d._tcs != null && !d._tcs.Task.IsCompleted ? d : null;
            _covered = null;
            _tcs.TrySetResult(result);
        }

        /// <summary>Called for every button; the base closes the dialog with that button's result.</summary>
        protected virtual void OnButtonClick(ContentDialogButton button)
        {
            // Unlike WPF-UI, whose ContentDialog raises its ButtonClicked event for the pressed
            // button before closing, this stub has no such event and only closes the dialog with
            // the button's result.
            Hide(button == ContentDialogButton.Primary ? ContentDialogResult.Primary
                : button == ContentDialogButton.Secondary ? ContentDialogResult.Secondary
                : ContentDialogResult.None);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Hook("PART_PrimaryButton", ContentDialogButton.Primary);
            Hook("PART_SecondaryButton", ContentDialogButton.Secondary);
            Hook("PART_CloseButton", ContentDialogButton.Close);
        }

        private void Hook(string part, ContentDialogButton button)
        {
            if (GetTemplateChild(part) is System.Windows.Controls.Button b)
                b.Click += (s, e) => OnButtonClick(button);
        }

        private static DependencyProperty RegisterText(string name, string defaultValue = null)
        {
            return DependencyProperty.Register(name, typeof(string), typeof(ContentDialog), new PropertyMetadata(defaultValue));
        }
    }
}
