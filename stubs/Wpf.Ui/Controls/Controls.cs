// Stand-in for the WPF-UI package (Wpf.Ui.Controls): plain WPF controls with the few properties the program sets.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Wpf.Ui.Appearance;
using Wpf.Ui.Extensions;

namespace Wpf.Ui.Controls
{
    public class FluentWindow : Window
    {
        public FluentWindow()
        {
            ApplicationThemeManager.Paint(this);
        }
    }

    public class TitleBar : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(TitleBar), new PropertyMetadata(null));

        static TitleBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(typeof(TitleBar)));
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }

    public class ButtonBase : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(ButtonBase), new PropertyMetadata(null, OnIconChanged));

        public static readonly DependencyProperty AppearanceProperty =
            DependencyProperty.Register(nameof(Appearance), typeof(ControlAppearance), typeof(ButtonBase),
                new PropertyMetadata(ControlAppearance.Secondary, OnAppearanceChanged));

        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public ControlAppearance Appearance
        {
            get => (ControlAppearance)GetValue(AppearanceProperty);
            set => SetValue(AppearanceProperty, value);
        }

        /// <summary>
        /// In this stub the icon is shown only by becoming the Content, and only when the button
        /// has no content or still shows the old icon. WPF-UI's button draws its icon beside the
        /// content, so here a button with text shows no icon.
        /// </summary>
        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // 只有图标的按钮：把图标当作内容显示
            var button = (ButtonBase)d;
            if (button.Content == null || button.Content == e.OldValue)
                button.Content = e.NewValue;
        }

        private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Paint((ButtonBase)d, BackgroundProperty, ForegroundProperty, (ControlAppearance)e.NewValue);
        }

        // 按外观着色：主题色（Primary、Info）引用主题画刷，Secondary 不着色并返回 false
        internal static bool Paint(FrameworkElement element, DependencyProperty background, DependencyProperty foreground, ControlAppearance appearance)
        {
            Color color;
            switch (appearance)
            {
                case ControlAppearance.Primary:
                case ControlAppearance.Info:
                    element.SetResourceReference(background, "AccentFillColorDefaultBrush");
                    element.SetResourceReference(foreground, "TextOnAccentFillColorPrimaryBrush");
                    return true;
                case ControlAppearance.Success:
                    color = Color.FromRgb(0x0F, 0x7B, 0x0F);
                    break;
                case ControlAppearance.Caution:
                    color = Color.FromRgb(0xCA, 0x50, 0x10);
                    break;
                case ControlAppearance.Danger:
                    color = Color.FromRgb(0xC4, 0x2B, 0x1C);
                    break;
                default:
                    element.ClearValue(background);
                    element.ClearValue(foreground);
                    return false;
            }
            element.SetValue(background, new SolidColorBrush(color));
            element.SetValue(foreground, Brushes.White);
            return true;
        }
    }

    public class Button : ButtonBase
    {
    }

    /// <summary>Button that opens NavigateUri in the default browser when clicked.</summary>
    public class HyperlinkButton : ButtonBase
    {
        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register(nameof(NavigateUri), typeof(string), typeof(HyperlinkButton), new PropertyMetadata(null));

        public string NavigateUri
        {
            get => (string)GetValue(NavigateUriProperty);
            set => SetValue(NavigateUriProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (string.IsNullOrEmpty(NavigateUri))
                return;
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(NavigateUri) { UseShellExecute = true });
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // 打不开的地址不处理，和程序的 openWeb 一样
            }
        }
    }

    public class RadioButton : System.Windows.Controls.RadioButton
    {
    }

    /// <summary>
    /// This stub draws as a plain check box, not as the switch WPF-UI shows.
    /// </summary>
    public class ToggleSwitch : System.Windows.Controls.CheckBox
    {
        public ToggleSwitch()
        {
            // 系统的 CheckBox 样式用固定的文字颜色
            SetResourceReference(ForegroundProperty, "TextFillColorPrimaryBrush");
        }
    }

    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }

    public class TextBlock : System.Windows.Controls.TextBlock
    {
    }

    /// <summary>TextBox that shows a placeholder while it is empty.</summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(TextBox), new PropertyMetadata(null));

        static TextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }
    }

    /// <summary>
    /// Unlike WPF-UI's NumberBox, this stub has no Value, Maximum or spin buttons. It only keeps
    /// Text and, on losing focus, raises a parsed number below Minimum to Minimum. Text that does
    /// not parse stays as typed.
    /// </summary>
    public class NumberBox : TextBox
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumberBox), new PropertyMetadata(double.MinValue));

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        // 输入完（失去焦点）时，小于 Minimum 的数改为 Minimum
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (double.TryParse(Text, out var value) && value < Minimum)
                Text = Minimum.ToString();
        }
    }

    public class AutoSuggestBoxTextChangedEventArgs : RoutedEventArgs
    {
        public AutoSuggestBoxTextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    /// <summary>Search box: raises TextChanged with the typed text.</summary>
    public class AutoSuggestBox : TextBox
    {
        /// <summary>
        /// This stub raises TextChanged on every change of Text, whether typed or set from code.
        /// Its arguments carry only the text, without the change reason WPF-UI gives.
        /// </summary>
        public new event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxTextChangedEventArgs> TextChanged;

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            TextChanged?.Invoke(this, new AutoSuggestBoxTextChangedEventArgs(Text));
        }
    }

    /// <summary>
    /// Unlike WPF-UI's ring, this stub draws a flat progress bar, at least 60 wide and 6 high.
    /// </summary>
    public class ProgressRing : System.Windows.Controls.ProgressBar
    {
        static ProgressRing()
        {
            MinWidthProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(60.0));
            MinHeightProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(6.0));
        }
    }

    public class Card : System.Windows.Controls.ContentControl
    {
        static Card()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }
    }

    /// <summary>Image clipped to rounded corners.</summary>
    public class Image : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(Image), new PropertyMetadata(new CornerRadius()));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            var r = CornerRadius.TopLeft;
            Clip = new RectangleGeometry(new Rect(sizeInfo.NewSize), r, r);
        }
    }

    /// <summary>Icon drawn as a glyph of the Segoe MDL2 Assets font.</summary>
    public class SymbolIcon : System.Windows.Controls.TextBlock
    {
        public static readonly DependencyProperty SymbolProperty =
            DependencyProperty.Register(nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon),
                new PropertyMetadata(SymbolRegular.Info24, (d, e) => ((SymbolIcon)d).Text = ((SymbolRegular)e.NewValue).GetString()));

        public SymbolIcon()
        {
            FontFamily = new FontFamily("Segoe MDL2 Assets");
            VerticalAlignment = VerticalAlignment.Center;
            Text = Symbol.GetString();
        }

        public SymbolIcon(SymbolRegular symbol, double fontSize = 14) : this()
        {
            Symbol = symbol;
            FontSize = fontSize;
        }

        public SymbolRegular Symbol
        {
            get => (SymbolRegular)GetValue(SymbolProperty);
            set => SetValue(SymbolProperty, value);
        }
    }

    /// <summary>{ui:SymbolIcon Name} in XAML.</summary>
    [MarkupExtensionReturnType(typeof(SymbolIcon))]
    public class SymbolIconExtension : MarkupExtension
    {
        public SymbolIconExtension(SymbolRegular symbol)
        {
            Symbol = symbol;
        }

        [ConstructorArgument("symbol")]
        public SymbolRegular Symbol { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SymbolIcon(Symbol);
        }
    }
}
