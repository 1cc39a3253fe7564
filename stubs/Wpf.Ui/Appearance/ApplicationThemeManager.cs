// Stand-in for the WPF-UI package (Wpf.Ui.Appearance): the chosen theme's brushes go into the
// application resources, where the stand-in's styles and windows find them by DynamicResource.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance
{
    public enum ApplicationTheme
    {
        Light,
        Dark,
        HighContrast
    }

    public static class ApplicationThemeManager
    {
        // 画刷的键，及其在浅色、深色、高对比度主题下的颜色
        private static readonly Dictionary<string, string[]> Palette = new Dictionary<string, string[]>
        {
            ["ApplicationBackgroundBrush"] = new[] { "#FFFFFF", "#202020", "#000000" },
            ["ControlFillColorDefaultBrush"] = new[] { "#F3F3F3", "#2D2D2D", "#000000" },
            ["ControlStrokeColorDefaultBrush"] = new[] { "#ABADB3", "#5A5A5A", "#FFFFFF" },
            ["TextFillColorPrimaryBrush"] = new[] { "#000000", "#FFFFFF", "#FFFFFF" },
            ["AccentFillColorDefaultBrush"] = new[] { "#0067C0", "#4CC2FF", "#1AEBFF" },
            ["TextOnAccentFillColorPrimaryBrush"] = new[] { "#FFFFFF", "#000000", "#000000" }
        };

        private static ApplicationTheme _theme = ApplicationTheme.Light;

        /// <summary>Puts the theme's brushes into the application resources: every open window repaints.</summary>
        public static void Apply(ApplicationTheme applicationTheme, WindowBackdropType backgroundEffect = WindowBackdropType.Mica,
            bool updateAccent = true, bool forceBackground = false)
        {
            _theme = applicationTheme;
            var resources = Application.Current?.Resources;
            if (resources == null)
                return;
            foreach (var brush in Palette)
                resources[brush.Key] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(brush.Value[(int)applicationTheme]));
        }

        public static ApplicationTheme GetAppTheme()
        {
            return _theme;
        }

        // 窗口的背景和文字引用主题画刷
        internal static void Paint(Window window)
        {
            window.SetResourceReference(Control.BackgroundProperty, "ApplicationBackgroundBrush");
            window.SetResourceReference(Control.ForegroundProperty, "TextFillColorPrimaryBrush");
        }
    }

    public static class SystemThemeWatcher
    {
        // Follows no system theme here: paints the window with the current theme, which the program sets itself.
        public static void Watch(Window window, WindowBackdropType backdrop = WindowBackdropType.Mica, bool updateAccents = true)
        {
            ApplicationThemeManager.Paint(window);
            ApplicationThemeManager.Apply(ApplicationThemeManager.GetAppTheme());
        }
    }
}
