// Stand-in for the WPF-UI package (Wpf.Ui.Controls): shows one timed message at the bottom of its area.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Wpf.Ui.Controls
{
    public class SnackbarPresenter : ContentControl
    {
        private DispatcherTimer _timer;

        internal void Show(string title, string message, ControlAppearance appearance, SymbolIcon icon, TimeSpan timeout)
        {
            var text = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
            text.Children.Add(new System.Windows.Controls.TextBlock { Text = title, FontWeight = FontWeights.Bold });
            text.Children.Add(new System.Windows.Controls.TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            if (icon != null)
                row.Children.Add(icon);
            row.Children.Add(text);
            var bar = new Border
            {
                Child = row,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(24),
                MaxWidth = 600,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom
            };
            if (!ButtonBase.Paint(bar, Border.BackgroundProperty, TextElement.ForegroundProperty, appearance))
            {
                bar.Background = Brushes.DimGray;
                TextElement.SetForeground(bar, Brushes.White);
            }
            Content = bar;

            // A new message replaces the one on screen and restarts the timer. WPF-UI's presenter
            // queues messages and shows them in turn.
            _timer?.Stop();
            _timer = new DispatcherTimer { Interval = timeout };
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                if (Content == bar)
                    Content = null;
            };
            _timer.Start();
        }
    }
}
