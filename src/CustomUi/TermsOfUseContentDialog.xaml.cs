/*
 * Passes button clicks on to the base dialog only when its check box is ticked; otherwise it shows
 * the hidden text block and moves focus back to the box.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    public partial class TermsOfUseContentDialog : Wpf.Ui.Controls.ContentDialog
    {
        public TermsOfUseContentDialog(ContentPresenter contentPresenter)
            : base(contentPresenter)
        {
            InitializeComponent();
        }

        protected override void OnButtonClick(Wpf.Ui.Controls.ContentDialogButton button)
        {
            // Only an explicit false blocks the click; an indeterminate (null) state goes to the
            // base handler just like a ticked box.
            if (CheckBox.IsChecked == false)
            {
                TextBlock.Visibility = System.Windows.Visibility.Visible;
                CheckBox.Focus();
            }
            else
            {
                base.OnButtonClick(button);
            }
        }
    }
}
